using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.Voiceovers.VoiceoverResources
{
    /// <summary>
    /// Variants of one line; each play picks one of them at random.
    /// </summary>
    public class RandomVoiceover : VoiceoverResource
    {
        public List<VoiceoverResource> Voiceovers = new List<VoiceoverResource>();

        /// <summary>
        /// The first variant's clip, for callers asking before a play has picked one.
        /// </summary>
        public override AudioClip AudioClip
        {
            get { return Voiceovers[0].AudioClip; }
        }

        public VoiceoverResource
        PickVoiceover()
        {
            return Voiceovers[Random.Range(0, Voiceovers.Count)];
        }
    }
}
