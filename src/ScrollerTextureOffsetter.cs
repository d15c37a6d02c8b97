/*
 * Scrolls the textures of a set of renderers along with the tray's item containers. Each
 * LateUpdate compares every container's position with its position from the previous frame and
 * counts identical small moves. The move shared by the most containers becomes the scroll amount,
 * scaled per renderer. Initialize must run before any scrolling, and SetUpdateStatus pauses or
 * resumes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//-----------------------------------------------------------------------------
public class ScrollerTextureOffsetter : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    private ScrollItemController m_ScrollController;
    /// <summary>
    /// Set once by the first Initialize, so renderer materials are copied only once across repeated
    /// initializations.
    /// </summary>
    private bool m_HasInit;
    private bool m_IsStarted = false;

    //-----------------------------------------------------------------------------
    [Header("Components")]
    [SerializeField]
    private List<Renderer> m_Renderers = new List<Renderer>();

    //-----------------------------------------------------------------------------
    [Header("Parameters")]
    [SerializeField]
    private List<float> m_ConversionFactors = new List<float>();
    /// <summary>
    /// Per-frame x moves of this size or larger are not counted, so large position jumps do not
    /// drive the scroll.
    /// </summary>
    [SerializeField]
    private float m_MovementThreshold = 50f;

    //-----------------------------------------------------------------------------
    private Vector3 m_ContainersMovement = Vector3.zero;
    /// <summary>
    /// Last known position of each container, keyed by GameObject name.
    /// </summary>
    private Dictionary<string, Vector3> m_PreviousPositions = new Dictionary<string, Vector3>();
    /// <summary>
    /// Each frame's moves mapped to how many containers made them. A move seen once has a count of
    /// 0.
    /// </summary>
    private Dictionary<Vector3, int> m_PositionDiffDictionary = new Dictionary<Vector3, int>();

    //-----------------------------------------------------------------------------
    private void LateUpdate()
    {
        if (PauseManager.IsInstanceNull == false && PauseManager.Instance.IsPaused)
        {
            return;
        }
        if (m_HasInit == false || m_IsStarted == false)
        {
            return;
        }

        CalculateContainerMovement();

        for (int i = 0; i < m_Renderers.Count; i++)
        {
            Vector2 textureXOffset = m_Renderers[i].sharedMaterial.mainTextureOffset;
            // Each renderer uses its own conversion factor, so m_ConversionFactors needs at least
            // as many entries as m_Renderers. For example, a movement of 2 with factor 0.01 adds
            // 0.02 to the offset.
            textureXOffset.x += m_ContainersMovement.x * m_ConversionFactors[i];
            m_Renderers[i].sharedMaterial.mainTextureOffset = textureXOffset;
        }
    }

    //-----------------------------------------------------------------------------
    public void Initialize(ScrollItemController scrollController)
    {
        m_PreviousPositions.Clear();
        m_ScrollController = scrollController;
        for (int i = 0; i < m_ScrollController.ItemContainers.Count; i++)
        {
            // Dictionary.Add throws when two containers share a name.
            m_PreviousPositions.Add(m_ScrollController.ItemContainers[i].name, m_ScrollController.ItemContainers[i].transform.position);
        }

        if (m_HasInit == false)
        {
            for (int i = 0; i < m_Renderers.Count; i++)
            {
                // Each renderer gets its own copy of its material, so offset changes do not reach
                // the shared material asset.
                m_Renderers[i].sharedMaterial = new Material(m_Renderers[i].sharedMaterial);
            }
        }

        m_IsStarted = true;
        m_HasInit = true;
    }

    //-----------------------------------------------------------------------------
    public void SetUpdateStatus(bool isUpdating)
    {
        m_IsStarted = isUpdating;
    }

    //-----------------------------------------------------------------------------
    private void CalculateContainerMovement()
    {
        if (m_ScrollController != null)
        {
            m_PositionDiffDictionary.Clear();

            for (int i = 0; i < m_ScrollController.ItemContainers.Count; i++)
            {
                GameObject item = m_ScrollController.ItemContainers[i];
                // A container not seen before is only recorded this frame and counted from the
                // next frame on.
                if (m_PreviousPositions.ContainsKey(item.name))
                {
                    Vector3 posDif = item.transform.position - m_PreviousPositions[item.name];
                    if (Mathf.Abs(posDif.x) < m_MovementThreshold)
                    {
                        if (m_PositionDiffDictionary.ContainsKey(posDif))
                        {
                            m_PositionDiffDictionary[posDif]++;
                        }
                        else
                        {
                            m_PositionDiffDictionary.Add(posDif, 0);
                        }
                    }
                    m_PreviousPositions[item.name] = item.transform.position;
                }
                else
                {
                    m_PreviousPositions.Add(item.name, item.transform.position);
                }
            }

            int max = 0;
            List<Vector3> keys = m_PositionDiffDictionary.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                // The strict comparison from 0 means a move wins only if at least two containers
                // made exactly the same move. When none did, m_ContainersMovement keeps its
                // previous value.
                if (m_PositionDiffDictionary[keys[i]] > max)
                {
                    max = m_PositionDiffDictionary[keys[i]];
                    m_ContainersMovement = keys[i];
                }
            }
        }
    }
}
