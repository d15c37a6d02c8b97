/*
 * Builds one booklet per level of a blueprint pack and parks them at start poses. On show, it
 * slides the unlocked booklets to end poses picked by the pack's current level and darkens the
 * locked rest. The placer list is indexed by level minus one, and the lists inside a placer are
 * indexed by booklet position. A payoff show marks pending blueprints acquired, animates the
 * earlier level, then chains a forced plain show. The last moved booklet drives OnMoveDone, which
 * re-enables the unlocked booklets and fires m_OnPayoffDone once. Booklet open and close events
 * toggle input on the whole set and track the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using System;

public class BookletsPack : MonoBehaviour
{
    /// <summary>
    /// Per-level layout: anchors that host booklets at creation, plus the start and end transforms
    /// booklets are parented to while hidden and shown, each list indexed by booklet position.
    /// </summary>
    [System.Serializable]
    protected struct BookletsPalcer
    {
        public List<Transform> m_BookletsAnchor;
        public List<Transform> m_StartPosition;
        public List<Transform> m_EndPosition;
    }
    /// <summary>
    /// Invoked by OnMoveDone and then cleared, so a handler assigned here runs once per assignment.
    /// </summary>
    public Action m_OnPayoffDone;

    protected string m_PackId = null;
    /// <summary>
    /// Stops ShowBooklets from re-running while shown; HideBooklets clears it and a forced show
    /// bypasses it.
    /// </summary>
    protected bool m_IsOpen = false;
    protected Booklet m_SelectedBooklet = null;
    /// <summary>
    /// Count of leading booklets unlocked by the last show; OnBookletClose and OnMoveDone re-enable
    /// only these.
    /// </summary>
    protected int m_CurrentLevel = 0;

    [SerializeField]
    protected List<BookletsPalcer> m_BookletsPlacers = new List<BookletsPalcer>();
    protected List<Booklet> m_Booklets = new List<Booklet>();

    public Booklet SelectedBooklet { get { return m_SelectedBooklet; } }
    public List<Booklet> Booklets { get { return m_Booklets; } }

    protected void Awake()
    {
        m_SelectedBooklet = null;
        m_IsOpen = false;     
    }

    protected virtual void OnDestroy()
    {
        m_Booklets.Clear();
        m_Booklets = null;       
    }

    public void InitBookletsPack(string PackID)
    {       
        m_Booklets.Clear();

        m_PackId = PackID;
        string prefabPath = "Prefabs/Booklet/Booklets/BaseBooklet";

        // Creation always uses the highest-level placer; each anchor is snapped to its start pose
        // first, so the booklet parented under it begins there, and booklet i is initialised with
        // level index i.
        int index = Global.Blueprints.MAX_LEVEL_BY_PACK - 1;
        for (int i = 0; i < Global.Blueprints.MAX_LEVEL_BY_PACK; i++)
        {
            m_BookletsPlacers[index].m_BookletsAnchor[i].localPosition = m_BookletsPlacers[index].m_StartPosition[i].localPosition;
            m_BookletsPlacers[index].m_BookletsAnchor[i].localEulerAngles = m_BookletsPlacers[index].m_StartPosition[i].localEulerAngles;

            Booklet newBooklet = Instantiate(Resources.Load<Booklet>(prefabPath));
            newBooklet.transform.parent = m_BookletsPlacers[index].m_BookletsAnchor[i];
            newBooklet.transform.Reset();
            newBooklet.InitBooklet(PackID, i);
            m_Booklets.Add(newBooklet);
        }
    }

    public void OnSelected(bool enable = true, bool instante = false, bool payoff = false)
    {
        if (enable)
        {
            ShowBooklets(instante, payoff);
        }
        else
        {
            HideBooklets();
        }
    }

    /// <summary>
    /// selectedBooklet is a position in m_Booklets and must be within its count.
    /// </summary>
    public void OpenBooklet(int selectedBooklet, bool instantly = false)
    {
        m_Booklets[selectedBooklet].Open(instantly);
        m_SelectedBooklet = m_Booklets[selectedBooklet];
    }

    public void CloseBooklets()
    {
        m_SelectedBooklet = null;
        for (int i = 0; i < m_Booklets.Count; i++)
        {
            if (m_Booklets[i].IsOpen)
            {
                m_Booklets[i].Close();
            }
        }
    }

    /// <summary>
    /// force lets Payoffpart2 run a second pass while m_IsOpen is already set by the payoff pass.
    /// </summary>
    public void ShowBooklets(bool instant = false, bool Payoff = false, bool force = false)
     {
        if (m_IsOpen && force == false)
            return;

        m_IsOpen = true;

        List<string> BlueprintsCompletedButNerAquired = Global.Blueprints.GetBlueprintCompletedButNotAquiredbyPack(m_PackId);

        // Example: current level 4 with 2 completed-but-not-acquired blueprints gives level 2 and
        // placer index 1 in payoff mode; outside payoff it stays level 4, placer index 3.
        int level = Global.Blueprints.CurrentBlueprintLevel(m_PackId) + (Payoff == true ? -BlueprintsCompletedButNerAquired.Count : 0);
        int index = level - 1;
        BookletsPalcer placer = m_BookletsPlacers[index];

        for (int i = 0; i < m_Booklets.Count; i++)
        {
            // Every booklet stays disabled while moving; OnMoveDone re-enables the unlocked ones
            // after the last move ends.
            m_Booklets[i].Enable(false);         
        }

        if (Payoff)
        {
            for (int i = 0; i < BlueprintsCompletedButNerAquired.Count; i++)
            {
                // Marked acquired before any tween starts; the follow-up pass from Payoffpart2
                // only runs after the last tween ends.
                Global.Blueprints.SetAquired(BlueprintsCompletedButNerAquired[i], true);
            }
        }

        m_CurrentLevel = level;
        for (int i = 0; i < level; i++)
        {
            if (Payoff)
            {
                m_Booklets[i].transform.parent = placer.m_EndPosition[i];
                Sequence seq = DOTween.Sequence();
                seq.Append(m_Booklets[i].transform.DOLocalMove(Vector3.zero, 1.0f));
                Tweener localRotTween = m_Booklets[i].transform.DOLocalRotate(Vector3.zero, 1.0f);
                seq.Join(localRotTween);

                // All tweens last 1 second, so the last unlocked booklet's rotation end stands for
                // the whole move and chains the second, non-payoff pass.
                if (i == index)
                {
                    localRotTween.OnComplete(Payoffpart2);
                }

            }
            else
            {
                if (instant)
                {
                    m_Booklets[i].transform.parent = m_BookletsPlacers[index].m_EndPosition[i];
                    m_Booklets[i].transform.localPosition = Vector3.zero;
                    m_Booklets[i].transform.localEulerAngles = Vector3.zero;

                    // Instant placement has no tween to wait for, so completion runs as soon as
                    // the last unlocked booklet is placed.
                    if (i == index)
                    {
                        OnMoveDone();
                    }
                }
                else
                {
                    m_Booklets[i].transform.parent = m_BookletsPlacers[index].m_EndPosition[i];

                    Sequence seq = DOTween.Sequence();
                    seq.Append(m_Booklets[i].transform.DOLocalMove(Vector3.zero, 1.0f));
                    seq.Join(m_Booklets[i].transform.DOLocalRotate(Vector3.zero, 1.0f));

                    if (i == index)
                    {
                        seq.OnComplete(OnMoveDone);
                    }
                }
            }
        }

        for (int i = 0; i < m_Booklets.Count; i++)
        {
            // Removing before adding keeps a single subscription per booklet across repeated
            // shows; removing an absent handler does nothing.
            m_Booklets[i].m_OnBookletOpen -= OnBookletOpen;
            m_Booklets[i].m_OnBookletOpen += OnBookletOpen;

            m_Booklets[i].m_OnBookletClose -= OnBookletClose;
            m_Booklets[i].m_OnBookletClose += OnBookletClose;

            // Booklets at position level and above are locked and get darkened.
            m_Booklets[i].StartUpdateDarken(i >= level);
        }
    }

    protected void Payoffpart2()
    {
        ShowBooklets(false, false, true);
    }

    protected void OnBookletOpen(Booklet selectedBooklet)
    {        
        for (int i = 0; i < m_Booklets.Count; i++)
        {
            m_Booklets[i].Enable(false);
        }
        m_SelectedBooklet = selectedBooklet;
    }

    /// <summary>
    /// Only the unlocked booklets come back to life, so locked ones stay disabled after a close.
    /// </summary>
    protected void OnBookletClose()
    {
        for (int i = 0; i < m_CurrentLevel; i++)
        {
            m_Booklets[i].Enable(true);
        }
        m_SelectedBooklet = null;
    }

    protected void OnMoveDone()
    {
        if (m_OnPayoffDone != null)
        {
            m_OnPayoffDone.Invoke();
            m_OnPayoffDone = null;
        }

        for (int i = 0; i < m_CurrentLevel; i++)
        {
            m_Booklets[i].Enable(true);
        }
    }

    /// <summary>
    /// Hidden booklets go back to the start transforms of the highest-level placer; joining every
    /// tween into one sequence moves them together over 0.5 seconds.
    /// </summary>
    public void HideBooklets()
    {
        m_IsOpen = false;
        int index = Global.Blueprints.MAX_LEVEL_BY_PACK - 1;

       Sequence seq = DOTween.Sequence();
        for (int i = 0; i < m_Booklets.Count; i++)
        {
            m_Booklets[i].Enable(false);
            m_BookletsPlacers[index].m_BookletsAnchor[i].localPosition = m_BookletsPlacers[index].m_StartPosition[i].localPosition;
            m_BookletsPlacers[index].m_BookletsAnchor[i].localEulerAngles = m_BookletsPlacers[index].m_StartPosition[i].localEulerAngles;

            m_Booklets[i].transform.parent = m_BookletsPlacers[index].m_StartPosition[i];
            
            seq.Join(m_Booklets[i].transform.DOLocalMove(Vector3.zero, 0.5f));
            seq.Join(m_Booklets[i].transform.DOLocalRotate(Vector3.zero, 0.5f));

            m_Booklets[i].StartUpdateDarken(false);
        }
    }

    public void ResetBlurprint()
    {
        // Does nothing when no booklet is selected; otherwise the saved grid for its blueprint is
        // deleted before build mode is regenerated from scratch.
        if (m_SelectedBooklet != null)
        {
            GridLoader.DeleteSaveFile(m_SelectedBooklet.BlueprintId);
            m_SelectedBooklet.GenerateBuildMode();
        }
    }
}
