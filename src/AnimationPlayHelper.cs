/*
 * Advances the states of an Animation by real elapsed time rather than scaled game time, so
 * playback still moves when Time.timeScale is zero. play captures the states, and updateState must
 * then be called every frame until they finish.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationPlayHelper {
	public delegate void AnimationEvent();
	
	public event AnimationEvent animationEndEvent;
	
	private List<AnimationState> animationStateArray;
	public bool isPlaying = false;
	public bool isLoop = false;
	
	private float lastRealTime = 0.0f;

	public void play(Animation anim, bool loop, AnimationEvent animEndEvent)
	{	
		lastRealTime = Time.realtimeSinceStartup;
		
		isPlaying = true;
		isLoop = loop;
		// Assigns rather than adds, so a new play call replaces any earlier end handler.
		animationEndEvent = animEndEvent;
		if (animationStateArray == null) {
			animationStateArray = new List<AnimationState> ();
		}
		
		animationStateArray.Clear ();
		foreach (AnimationState animState in anim) {
			animationStateArray.Add (animState);	
		}
	}

	public void updateState ()
	{
		if ( animationStateArray == null|| !isPlaying) {
			return;	
		}
				
		for (int i = animationStateArray.Count - 1; i >= 0; i--) {
			AnimationState animState = animationStateArray [i];
			animState.weight = 1;
			animState.enabled = true;
			// Adds the real seconds since the previous play or updateState call, because
			// lastRealTime is reset at the end of every update.
			animState.time += Time.realtimeSinceStartup - lastRealTime;
			
			// Looping states are never removed, so with isLoop set the end event never fires.
			if (animState.time >= animState.length && !isLoop) {
				animationStateArray.RemoveAt(i);
			} 
		}
		// Fires once, when the last non-looping state passes its length; for example, with 1s and
		// 2s clips it fires after the 2s one.
		if (animationStateArray.Count == 0) {
			isPlaying = false;			
			if (animationEndEvent != null) {
				animationEndEvent();
			}
		}		
		lastRealTime = Time.realtimeSinceStartup;
	}

}
