/*
 * Serializable settings: each entry names target and source Animation components, addition clips
 * and animations, and lists of clip names to exclude. The component only stores an array of these
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AnimationMixerEntry
{
	public Animation targetAnimClips;
	public Animation sourceAnimClips;
	public List<string> excludeSourceClipName;
	public AnimationClip[] additionClips;
	public Animation[] additionAnimations;
	public List<string> excludeAdditionClipName;
	public string defaultClipNameB = "Take 001";
}

public class AnimationMixer : MonoBehaviour
{
	public AnimationMixerEntry[] animationMixArray;
}
