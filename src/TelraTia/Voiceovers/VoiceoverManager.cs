using System;
using System.Collections.Generic;
using TelraTia.Voiceovers.VoiceoverResources;
using UnityEngine;

namespace TelraTia.Voiceovers
{
    /// <summary>
    /// Plays voice-overs one at a time, each line's clip on the manager's source, for its clip's
    /// length in game time, and at least one frame. While one plays, a queueable voice-over waits
    /// its turn and any other is dropped. A sequence plays its lines in order, calling the end
    /// callback after each; a random voice-over plays one of its variants.
    /// </summary>
    public class VoiceoverManager : SingletonComponent<VoiceoverManager>
    {
        private class Request
        {
            public VoiceoverResource m_Resource;
            public Action<VoiceoverResource> m_OnStart;
            public Action<VoiceoverResource> m_OnEnd;
        }

        private readonly List<Request> m_Queue = new List<Request>();
        private Request m_Current;
        private float m_TimeLeft;
        private bool m_IsPaused;
        private AudioSource m_AudioSource;

        protected override void
        Initialize()
        {
            base.Initialize();
            m_AudioSource = gameObject.AddComponent<AudioSource>();
        }

        public bool IsPlaying
        {
            get { return m_Current != null; }
        }

        public void
        Play(VoiceoverResource resource)
        {
            Play(resource, null, null);
        }

        public void
        Play(VoiceoverResource resource, Action<VoiceoverResource> onStart, Action<VoiceoverResource> onEnd)
        {
            if (resource == null)
            {
                return;
            }
            Request request = new Request { m_Resource = resource, m_OnStart = onStart, m_OnEnd = onEnd };
            if (m_Current == null)
            {
                Begin(request);
            }
            else if (resource.IsQueueable)
            {
                m_Queue.Add(request);
            }
        }

        public void
        Pause()
        {
            m_IsPaused = true;
        }

        public void
        Resume()
        {
            m_IsPaused = false;
        }

        /// <summary>
        /// Ends everything, queue included, without end callbacks.
        /// </summary>
        public void
        Stop()
        {
            m_Queue.Clear();
            m_Current = null;
            m_AudioSource.Stop();
        }

        /// <summary>
        /// Ends the current voice-over without its end callback; the next queued one starts.
        /// </summary>
        public void
        StopCurrent()
        {
            m_Current = null;
            m_AudioSource.Stop();
            PlayNextQueued();
        }

        private void
        Update()
        {
            if (m_Current == null || m_IsPaused)
            {
                return;
            }
            m_TimeLeft -= Time.deltaTime;
            if (m_TimeLeft > 0f)
            {
                return;
            }

            Request ended = m_Current;
            VoiceoverSequence sequence = ended.m_Resource as VoiceoverSequence;
            bool isDone = sequence == null || sequence.IsCurrentLast;
            if (isDone)
            {
                m_Current = null;
            }
            if (ended.m_OnEnd != null)
            {
                ended.m_OnEnd(ended.m_Resource);
            }
            // The end callback may have stopped this voice-over or started another.
            if (isDone)
            {
                PlayNextQueued();
            }
            else if (m_Current == ended)
            {
                sequence.CurrentIndex++;
                Say(sequence.Voiceovers[sequence.CurrentIndex]);
            }
        }

        private void
        Begin(Request request)
        {
            m_Current = request;
            VoiceoverResource line = request.m_Resource;
            if (line is VoiceoverSequence)
            {
                ((VoiceoverSequence)line).CurrentIndex = 0;
                line = ((VoiceoverSequence)line).Voiceovers[0];
            }
            else if (line is RandomVoiceover)
            {
                line = ((RandomVoiceover)line).PickVoiceover();
            }
            Say(line);
            if (request.m_OnStart != null)
            {
                request.m_OnStart(request.m_Resource);
            }
        }

        private void
        Say(VoiceoverResource line)
        {
            m_TimeLeft = line.PlaybackDuration;
            m_AudioSource.clip = line.AudioClip;
            m_AudioSource.Play();
        }

        private void
        PlayNextQueued()
        {
            if (m_Current == null && m_Queue.Count > 0)
            {
                Request next = m_Queue[0];
                m_Queue.RemoveAt(0);
                Begin(next);
            }
        }
    }
}
