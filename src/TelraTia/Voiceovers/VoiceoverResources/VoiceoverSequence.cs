/*
 * Holds lines in order with the playing line's index, which also picks the clip reported.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.Voiceovers.VoiceoverResources
{
    /// <summary>
    /// Lines played one after the other; VoiceoverManager moves CurrentIndex along.
    /// </summary>
    public class VoiceoverSequence : VoiceoverResource
    {
        public List<VoiceoverResource> Voiceovers = new List<VoiceoverResource>();

        public int CurrentIndex { get; set; }

        public bool IsCurrentLast
        {
            // With three lines this is true from index 2; an empty list makes it true at once.
            get { return CurrentIndex >= Voiceovers.Count - 1; }
        }

        public override AudioClip AudioClip
        {
            // An index past the end reads the last line's clip.
            get { return Voiceovers[Mathf.Clamp(CurrentIndex, 0, Voiceovers.Count - 1)].AudioClip; }
        }
    }
}
