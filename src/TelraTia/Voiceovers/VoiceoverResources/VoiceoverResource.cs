using UnityEngine;

namespace TelraTia.Voiceovers.VoiceoverResources
{
    /// <summary>
    /// One voice-over line; its clip is Resources "Voiceovers/&lt;name&gt;".
    /// </summary>
    public class VoiceoverResource : ScriptableObject
    {
        [SerializeField]
        protected AudioClip m_AudioClip;

        public string Name
        {
            get { return name; }
        }

        public virtual AudioClip AudioClip
        {
            get { return m_AudioClip ?? (m_AudioClip = Resources.Load<AudioClip>(VOController.VO_Path + name)); }
        }

        /// <summary>
        /// While true, playing it waits for the voice-over in progress instead of being dropped.
        /// </summary>
        public bool IsQueueable { get; set; }

        public float PlaybackDuration
        {
            get { return AudioClip != null ? AudioClip.length : 0f; }
        }
    }
}
