using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the named sprite animations of this object, one at a time: a clip runs for its length,
/// then stops (or starts over when looping, or gives way to a clip queued behind it).
/// </summary>
public class BudgeAnimator : MonoBehaviour
{
    public enum eAnimationParameters
    {
        WRAP_MODE
    }

    [Serializable]
    public class Clip
    {
        public string m_Name;
        public float m_Length;
        public WrapMode m_WrapMode = WrapMode.Once;
    }

    protected const string QUEUE_KEY = "QUEUE";

    [SerializeField]
    protected List<Clip> m_Clips = new List<Clip>();
    [SerializeField]
    protected string m_DefaultAnimation = string.Empty;

    protected Clip m_CurrentClip;
    protected WrapMode m_CurrentWrapMode;
    protected float m_Time;
    protected Clip m_QueuedClip;
    protected WrapMode m_QueuedWrapMode;

    public float
    GetAnimationClipLength(string clipName)
    {
        Clip clip = m_Clips.Find(c => c.m_Name == clipName);
        return clip != null ? clip.m_Length : 0f;
    }

    public bool
    IsPlaying()
    {
        return m_CurrentClip != null;
    }

    public void
    PlayDefaultAnimation()
    {
        Play(m_DefaultAnimation, null);
    }

    /// <summary>
    /// Parameters: "QUEUE" true waits for the clip playing; WRAP_MODE overrides the clip's wrap mode.
    /// </summary>
    public void
    Play(string clipName, Hashtable parameters)
    {
        Clip clip = m_Clips.Find(c => c.m_Name == clipName);
        if (clip == null)
        {
            return;
        }
        WrapMode wrapMode = parameters != null && parameters.ContainsKey(eAnimationParameters.WRAP_MODE) ? (WrapMode)parameters[eAnimationParameters.WRAP_MODE] : clip.m_WrapMode;
        if (parameters != null && parameters.ContainsKey(QUEUE_KEY) && (bool)parameters[QUEUE_KEY] && IsPlaying())
        {
            m_QueuedClip = clip;
            m_QueuedWrapMode = wrapMode;
            return;
        }
        m_CurrentClip = clip;
        m_CurrentWrapMode = wrapMode;
        m_Time = 0f;
    }

    public void
    Stop()
    {
        m_CurrentClip = null;
        m_QueuedClip = null;
    }

    protected void
    Update()
    {
        if (m_CurrentClip == null)
        {
            return;
        }
        m_Time += Time.deltaTime;
        if (m_Time < m_CurrentClip.m_Length)
        {
            return;
        }
        if (m_QueuedClip != null)
        {
            m_CurrentClip = m_QueuedClip;
            m_CurrentWrapMode = m_QueuedWrapMode;
            m_QueuedClip = null;
            m_Time = 0f;
        }
        else if (m_CurrentWrapMode == WrapMode.Loop)
        {
            m_Time = 0f;
        }
        else
        {
            m_CurrentClip = null;
        }
    }
}
