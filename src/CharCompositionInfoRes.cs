/*
 * Inspector-edited list of compositions, each mapping required characters to a resulting character
 * and quality, with a disable flag.
 */
using UnityEngine;
using System;

public class CharCompositionInfoRes : MonoBehaviour
{
    [Serializable]
    public class CompositionInfo
    {
        public bool isDisabled;
        public CharInfo[] reqCharInfo;	// requirement char

        public CharInfo charInfo;	// result char
        public int quality;
    }

    public CompositionInfo[] compositionInfoArray;
}
