using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class FtuxProgressionPanel : MonoBehaviour
{
    /// <summary>
    ///     Checkmark Clip Names
    /// </summary>
    private static readonly List<string> CHECKMARK_SFXS = new List<string>
    {
        "TRSB_UI_Checkmark_1",
        "TRSB_UI_Checkmark_2",
        "TRSB_UI_Checkmark_3"
    };
    
    [Header("Components")]
    [SerializeField]
    private UIPanel m_Panel;
    [SerializeField]
    private List<GameObject> m_CheckMarks = new List<GameObject>();
    
    private List<AudioClip> m_CheckMarkClips = new List<AudioClip>();

    public UIPanel Panel
    {
        get { return m_Panel; }
    }
    
    private void Awake()
    {
        // All check marks start hidden, whatever their state in the scene.
        ResetProgress();

        GetCheckMarkSFXs();
    }

    /// <summary>
    ///     Displays panel without any transitions
    /// </summary>
    public void ShowPanel()
    {
        m_Panel.Show(true, true);
    }
    
    /// <summary>
    ///     Hides panel without any transitions
    /// </summary>
    public void HidePanel()
    {
        m_Panel.Hide(true, true);
    }

    /// <summary>
    ///     Turns On checkmark object only if index is valid
    /// </summary>
    public void TurnOnCheckMark(int index)
    {
        // Indexes above the check mark count are ignored; negative indexes are not checked.
        if (m_CheckMarks.Count > index)
        {
            m_CheckMarks[index].SetActive(true);

            // pulse anim
            m_CheckMarks[index].transform.localScale = Vector3.zero;

            var seq = DOTween.Sequence();
            seq.Append(m_CheckMarks[index].transform.DOScale(Vector3.one, 0.25f));
            // Punch of 0.2 over 0.5s with 3 vibrations gives a short bounce after the 0.25s grow.
            seq.Append(m_CheckMarks[index].transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 0.5f, 3, 0.5f));

            // Play Cheer VO.
            VOController.PlayCheerVo(true);

            // Play CheckMark SFX.
            AudioManager.Instance.PlaySFX(m_CheckMarkClips[index]);
        }
    }

    /// <summary>
    ///     Resets progress by hiding all ckeck marks
    /// </summary>
    public void ResetProgress()
    {
        for (int i = 0; i < m_CheckMarks.Count; i++)
        {
            m_CheckMarks[i].SetActive(false);
        }
    }

    private void GetCheckMarkSFXs()
    {
        for (int i = 0; i < CHECKMARK_SFXS.Count; i++)
        {
            m_CheckMarkClips.Add(AudioManager.Instance.GetSFXClip(CHECKMARK_SFXS[i]));
        }
    }
}
