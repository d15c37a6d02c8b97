/*
 * Plays music, one-shot effects and tagged looping effects through AudioSources that it creates
 * under itself, loading every clip by name from Resources under CLIP_PATH on each call. Music goes
 * to one source and every one-shot effect, 2D or "3D", to a second source through PlaySFX, which
 * alone checks the effects mute. Each looping effect gets its own AudioSource object, tracked in
 * m_LoopingSFXs by tag and owner. StartLoop replaces any loop with the same pair, and StopLoop
 * removes the entry, destroys its object and may play the end clip. The two fixed sources exist
 * only once Initialize has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music, sound effects (2D and 3D) and looping effects. The music plays on its own source, every
/// effect on the effects' source, each looping effect (by tag and owner) on a source of its own; the last
/// effect is kept as state, and clips are Resources "Audio/&lt;name&gt;".
/// </summary>
public class AudioManager : SingletonComponent<AudioManager>
{
    /// <summary>
    /// Prefix for every Resources load; for example, TILE_DROPPING_SFX loads
    /// "Audio/TRSB_Builder_TileFall".
    /// </summary>
    private const string CLIP_PATH = "Audio/";
    private const string TILE_DROPPING_SFX = "TRSB_Builder_TileFall";

    /// <summary>
    /// How a 3D effect's source is set up.
    /// </summary>
    public class AudioSourceData
    {
        /// <summary>
        /// Of these fields only m_Volume is read here, when a 3D loop starts; the one-shot 3D calls
        /// pass the object on without reading it.
        /// </summary>
        public bool m_IsLooping;
        public float m_Volume;
        public float m_SpatialBlend;
        public float m_MinDistance;
        public float m_MaxDistance;
        public AudioRolloffMode m_VolumeRolloffMode;

        public AudioSourceData(bool isLooping, float volume, float spatialBlend, float minDistance, float maxDistance, AudioRolloffMode volumeRolloffMode)
        {
            m_IsLooping = isLooping;
            m_Volume = volume;
            m_SpatialBlend = spatialBlend;
            m_MinDistance = minDistance;
            m_MaxDistance = maxDistance;
            m_VolumeRolloffMode = volumeRolloffMode;
        }
    }

    /// <summary>
    /// A start/loop/end effect under one tag, ready to start and stop.
    /// </summary>
    public class LoopingSFXHelper
    {
        private readonly string m_Start;
        private readonly string m_Loop;
        private readonly string m_End;
        private readonly string m_Tag;

        public LoopingSFXHelper(string start, string loop, string end, string tag)
        {
            m_Start = start;
            m_Loop = loop;
            m_End = end;
            m_Tag = tag;
        }

        public void
        PlayLoopingSFX(bool fadeIn = false)
        {
            // The loop starts with no owner at volume 1, so it can be found and stopped by tag
            // alone; fadeIn reaches StartLoop's caller but StartLoop takes no such argument.
            Instance.PlayLoopingSFX(m_Tag, m_Start, m_Loop, m_End, 1f, fadeIn);
        }

        public void
        StopLoopingSFX()
        {
            // Uses StopLoopingSFX's default, so the end clip plays.
            Instance.StopLoopingSFX(m_Tag);
        }
    }

    /// <summary>
    /// One live loop. m_Owner is null for the 2D overloads, a null m_Parent means the source sits
    /// under the manager, and m_End is played when the loop is stopped with its end clip.
    /// </summary>
    private class LoopingSFX
    {
        public string m_Tag;
        public MonoBehaviour m_Owner;
        public Transform m_Parent;
        public AudioSource m_Source;
        public AudioClip m_End;
    }

    [SerializeField]
    protected bool m_IsVOEnabled = true;

    /// <summary>
    /// At most one entry per tag and owner pair, since StartLoop stops any match before adding.
    /// </summary>
    private readonly List<LoopingSFX> m_LoopingSFXs = new List<LoopingSFX>();
    private bool m_IsMusicMuted;
    private bool m_IsSFXMuted;
    private bool m_IsMusicLooping = true;
    /// <summary>
    /// Name of the latest effect PlaySFX started; StopSFX clears it, and nothing else here reads
    /// it.
    /// </summary>
    private string m_LastSFX;
    private AudioSource m_MusicSource;
    private AudioSource m_SFXSource;

    protected override void
    Initialize()
    {
        base.Initialize();
        // The sources are children named "Music" and "SFX", so under the object the start creates
        // they show in printed paths as AudioManager/Music and AudioManager/SFX.
        m_MusicSource = new GameObject("Music").AddComponent<AudioSource>();
        m_MusicSource.transform.SetParent(transform, false);
        m_SFXSource = new GameObject("SFX").AddComponent<AudioSource>();
        m_SFXSource.transform.SetParent(transform, false);
    }

    public bool IsMusicMuted
    {
        get { return m_IsMusicMuted; }
    }

    public bool IsSFXMuted
    {
        get { return m_IsSFXMuted; }
    }

    public bool IsVOEnabled
    {
        get { return m_IsVOEnabled; }
    }

    public void
    MuteMusic(bool isMuted)
    {
        m_IsMusicMuted = isMuted;
    }

    public void
    MuteSFX(bool isMuted)
    {
        m_IsSFXMuted = isMuted;
    }

    #region Music

    public void
    SetMusicAsLooping(bool isLooping)
    {
        m_IsMusicLooping = isLooping;
    }

    /// <summary>
    /// Replaces the current music; there is no fade to model here.
    /// </summary>
    public void
    PlayMusic(string musicName, bool fadeIn, float volume = 1f)
    {
        m_MusicSource.clip = GetSFXClip(musicName);
        // The looping flag is read at play time, so SetMusicAsLooping must come before PlayMusic
        // to affect that track.
        m_MusicSource.loop = m_IsMusicLooping;
        m_MusicSource.volume = volume;
        m_MusicSource.Play();
    }

    /// <summary>
    /// A jingle played once in place of the music.
    /// </summary>
    public void
    PlayMusicClipOnce(string musicName)
    {
        // The flag stays false afterwards: later PlayMusic calls play once too until
        // SetMusicAsLooping(true).
        m_IsMusicLooping = false;
        PlayMusic(musicName, false);
    }

    public void
    StopMusic(bool fadeOut = false)
    {
        m_MusicSource.Stop();
    }

    #endregion

    #region Sound effects

    public AudioClip
    GetSFXClip(string clipName)
    {
        return Resources.Load<AudioClip>(CLIP_PATH + clipName);
    }

    /// <summary>
    /// Plays a 2D effect unless effects are muted; no name plays nothing.
    /// </summary>
    public void
    PlaySFX(string clipName = null, bool isLooping = false, float delay = 0f, float volume = 1f)
    {
        // Mute and empty names stop the effect before any clip is loaded, and m_LastSFX keeps its
        // previous value.
        if (!m_IsSFXMuted && !string.IsNullOrEmpty(clipName))
        {
            m_LastSFX = clipName;
            // PlayOneShot lets effects overlap on the one source, with volume scaling each shot.
            m_SFXSource.PlayOneShot(GetSFXClip(clipName), volume);
        }
    }

    public void
    PlaySFX(AudioClip clip)
    {
        if (clip != null)
        {
            // Goes back through the name, so the clip played is whatever "Audio/" plus clip.name
            // loads, and the mute check applies.
            PlaySFX(clip.name);
        }
    }

    public void
    TryPlaySFX(string clipName)
    {
        PlaySFX(clipName);
    }

    public void
    StopSFX(string clipName = null)
    {
        // A null name or the last name clears the record; any other name leaves it.
        if (clipName == null || clipName == m_LastSFX)
        {
            m_LastSFX = null;
        }
    }

    /// <summary>
    /// Voice-overs played as effects stop with the effects.
    /// </summary>
    public void
    StopVOSFX()
    {
        StopSFX();
    }

    public void
    Play3DSFXAtPosition(MonoBehaviour owner, Vector3 position, string clipName, AudioSourceData audioSourceData = null)
    {
        // Position, owner and source data are not used: the effect plays as a 2D one-shot.
        PlaySFX(clipName);
    }

    public void
    Play3DSFXAtPosition(MonoBehaviour owner, Vector3 position, AudioClip clip, AudioSourceData audioSourceData = null)
    {
        PlaySFX(clip);
    }

    public void
    Play3DSFXUnderTransform(MonoBehaviour owner, Transform parent, string clipName, AudioSourceData audioSourceData = null)
    {
        PlaySFX(clipName);
    }

    public void
    Play3DSFXUnderTransform(MonoBehaviour owner, Transform parent, AudioClip clip, AudioSourceData audioSourceData = null)
    {
        PlaySFX(clip);
    }

    public void
    PlayTileDroppingSFXAtPosition(Vector3 position)
    {
        Play3DSFXAtPosition(this, position, TILE_DROPPING_SFX, Global.SFXData.AudioSourceDatas.INTRO_TILE_FALLING_AUDIO_SOURCE_DATA);
    }

    #endregion

    #region Looping effects

    public void
    PlayLoopingSFX(string tag, string loopClipName, float volume = 1f, bool fadeIn = false)
    {
        // With no start or end clip the loop starts at once and stops silently, since PlaySFX
        // skips a null clip.
        PlayLoopingSFX(tag, null, GetSFXClip(loopClipName), null, volume, fadeIn);
    }

    public void
    PlayLoopingSFX(string tag, string startClipName, string loopClipName, string endClipName, float volume = 1f, bool fadeIn = false)
    {
        PlayLoopingSFX(tag, GetSFXClip(startClipName), GetSFXClip(loopClipName), GetSFXClip(endClipName), volume, fadeIn);
    }

    /// <summary>
    /// The start clip plays once, then the loop until stopped; one loop per tag.
    /// </summary>
    public void
    PlayLoopingSFX(string tag, AudioClip startClip, AudioClip loopClip, AudioClip endClip, float volume = 1f, bool fadeIn = false)
    {
        // No owner and no parent: a 2D loop keyed by its tag alone.
        StartLoop(tag, null, null, startClip, loopClip, endClip, volume);
    }

    public void
    Play3DLoopingSFXUnderTransform(MonoBehaviour owner, Transform parent, string startClipName, string loopClipName, string endClipName, string tag, AudioSourceData audioSourceData = null)
    {
        Play3DLoopingSFXUnderTransform(owner, parent, GetSFXClip(startClipName), GetSFXClip(loopClipName), GetSFXClip(endClipName), tag, audioSourceData);
    }

    public void
    Play3DLoopingSFXUnderTransform(MonoBehaviour owner, Transform parent, AudioClip startClip, AudioClip loopClip, AudioClip endClip, string tag, AudioSourceData audioSourceData = null)
    {
        // Volume comes from the source data or defaults to 1; the other data fields are not
        // applied.
        StartLoop(tag, owner, parent, startClip, loopClip, endClip, audioSourceData != null ? audioSourceData.m_Volume : 1f);
    }

    public bool
    IsLoopingSFXPlaying(string tag)
    {
        // The tag lookups here match only loops with a null owner, so a 3D loop started with an
        // owner is found only by StopLooping3DSFX or by its parent.
        return FindLoop(tag, null) != null;
    }

    public void
    ChangeLoopingSFXVolume(string tag, float volume)
    {
        LoopingSFX loop = FindLoop(tag, null);
        if (loop != null)
        {
            loop.m_Source.volume = volume;
        }
    }

    /// <summary>
    /// 0 when nothing loops under the tag.
    /// </summary>
    public float
    GetLoopingSFXVolume(string tag)
    {
        LoopingSFX loop = FindLoop(tag, null);
        return loop != null ? loop.m_Source.volume : 0f;
    }

    /// <summary>
    /// Stops the loop, playing its end clip unless playEndClip is false.
    /// </summary>
    public void
    StopLoopingSFX(string tag, bool playEndClip = true)
    {
        StopLoop(FindLoop(tag, null), playEndClip);
    }

    /// <summary>
    /// Drops the loop at once, without its end clip.
    /// </summary>
    public void
    RemoveLoopingSFX(string tag)
    {
        StopLoop(FindLoop(tag, null), false);
    }

    public void
    StopLooping3DSFX(string tag, MonoBehaviour owner)
    {
        StopLoop(FindLoop(tag, owner), true);
    }

    public void
    StopAllLooping3DSFXUnderTransform(Transform parent)
    {
        // FindAll copies the matches, so StopLoop can remove from the list during the loop; a null
        // parent matches every loop kept under the manager.
        foreach (LoopingSFX loop in m_LoopingSFXs.FindAll(l => l.m_Parent == parent))
        {
            StopLoop(loop, false);
        }
    }

    private void
    StartLoop(string tag, MonoBehaviour owner, Transform parent, AudioClip startClip, AudioClip loopClip, AudioClip endClip, float volume)
    {
        // A loop already running for this tag and owner is dropped without its end clip before the
        // new one starts.
        StopLoop(FindLoop(tag, owner), false);
        AudioSource source = new GameObject(tag).AddComponent<AudioSource>();
        // With no parent the source sits under the manager, which
        // StopAllLooping3DSFXUnderTransform(null) then matches.
        source.transform.SetParent(parent != null ? parent : transform, false);
        source.clip = loopClip;
        source.loop = true;
        source.volume = volume;
        m_LoopingSFXs.Add(new LoopingSFX { m_Tag = tag, m_Owner = owner, m_Parent = parent, m_Source = source, m_End = endClip });
        // The start clip goes through PlaySFX, so it is muted with effects and recorded as the
        // last effect; the loop source itself is not muted.
        PlaySFX(startClip);
        // The loop waits out the start clip: a 1.5 s start clip means the loop begins 1.5 s later.
        source.PlayDelayed(startClip != null ? startClip.length : 0f);
    }

    private void
    StopLoop(LoopingSFX loop, bool playEndClip)
    {
        // Remove failing means the loop was already stopped, so a second stop does nothing.
        if (loop != null && m_LoopingSFXs.Remove(loop))
        {
            loop.m_Source.Stop();
            // The source is stopped first so it falls silent at once, whatever the timing of the
            // object's destruction.
            Destroy(loop.m_Source.gameObject);
            if (playEndClip)
            {
                PlaySFX(loop.m_End);
            }
        }
    }

    private LoopingSFX
    FindLoop(string tag, MonoBehaviour owner)
    {
        return m_LoopingSFXs.Find(loop => loop.m_Tag == tag && loop.m_Owner == owner);
    }

    #endregion
}
