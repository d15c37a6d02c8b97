using UnityEngine;

/// <summary>
/// This only exposes three inspector-assigned AudioSource references as read-only properties. It
/// never plays, stops or sequences them, so the begin, loop and end order must be driven by
/// whichever component holds it.
/// </summary>
public class ThreeDimensionLoopingSFXHandler_OUTDATED : MonoBehaviour
{
    #region Audio Sources

        //A wrapper class around 3 AudioSource
        //1. BeginSFX-> Played once at start which transitions to looping audio
        //2. LoopingSFX-> Plays continuously
        //3. EndSFX-> Plays after loop is exited
        //Need reference to this class in components that require 3D Looping SFX
        //Example-> Train Engine and Smoke

        [SerializeField]
        private AudioSource m_BeginAudioSource;
        [SerializeField]
        private AudioSource m_LoopingAudioSource;
        [SerializeField]
        private AudioSource m_EndAudioSource;

        public AudioSource BeginAudioSource
        {
            get
            {
                return m_BeginAudioSource;
            }
        }

        public AudioSource LoopingAudioSource
        {
            get
            {
                return m_LoopingAudioSource;
            }
        }

        public AudioSource EndAudioSource
        {
            get
            {
                return m_EndAudioSource;
            }
        }

    #endregion

}
