/*
 * Places each tray container's item by blending between anchor poses that the tray controller
 * provides for the item's type. Every LateUpdate, unless the game is paused, SetAnchors picks the
 * anchor set that matches the data item's type. UpdatePositionScale then finds the two anchors
 * nearest to the container along x. It weights them by distance and writes the weighted local
 * position, rotation and scale onto the item. SetGoToStoreOffset and ResetGoToStoreOffset slide
 * the container sideways and back, and the two share the cached start position.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//-----------------------------------------------------------------------------
public class BuilderModeTrayItemContainer : ItemContainer
{
    //-----------------------------------------------------------------------------
    public const float GO_TO_STORE_X_OFFSET = 500f;
    /// <summary>
    /// Filled lazily from m_ScrollController on the first update, by casting it to
    /// BuilderModeTrayController.
    /// </summary>
    private BuilderModeTrayController m_BuilderItemController;
    protected BuilderModeTrayDataItem.ItemType m_LastBuilderItemType;

    //-----------------------------------------------------------------------------
    protected Dictionary<Vector3, BuilderModeTrayController.AnchorItemTransformData> m_AnchorDatas = null;
    /// <summary>
    /// Key list of m_AnchorDatas, kept so it can be indexed and looked up in the dictionary.
    /// </summary>
    protected List<Vector3> m_AnchorPositions = null;

    //-----------------------------------------------------------------------------
    private float m_InterAnchorDistance = 0f;
    /// <summary>
    /// The two slots for the nearest anchors. They are reused every frame after ResetData.
    /// </summary>
    private AnchorToItemData m_AnchorToItemData1 = new AnchorToItemData();
    private AnchorToItemData m_AnchorToItemData2 = new AnchorToItemData();
    /// <summary>
    /// Position saved by SetGoToStoreOffset, which ResetGoToStoreOffset returns to.
    /// </summary>
    private Vector3 m_CachedPosition = Vector3.zero;

    //-----------------------------------------------------------------------------
    private class AnchorToItemData
    {
        //-----------------------------------------------------------------------------
        public BuilderModeTrayController.AnchorItemTransformData m_AnchorData = null;
        /// <summary>
        /// float.MaxValue marks an empty slot in UpdatePositionScale.
        /// </summary>
        public float m_DistanceToAnchor = float.MaxValue;
        public float m_RatioOfInfluence = 0f;
        public Vector3 m_AnchorPosition = new Vector3();

        //-----------------------------------------------------------------------------
        public AnchorToItemData() : base()
        {
            ResetData();
        }

        //-----------------------------------------------------------------------------
        public AnchorToItemData(
            BuilderModeTrayController.AnchorItemTransformData anchorData,
            float distanceToAnchor,
            float ratioOfInfluence,
            Vector3 anchorPosition) : base()
        {
            m_AnchorData = anchorData;
            m_DistanceToAnchor = distanceToAnchor;
            m_RatioOfInfluence = ratioOfInfluence;
            m_AnchorPosition = anchorPosition;
        }

        //-----------------------------------------------------------------------------
        public void ResetData()
        {
            // Zero vectors for position, angles and scale, so an unfilled slot adds nothing to the
            // blended result.
            m_AnchorData = new BuilderModeTrayController.AnchorItemTransformData(
                Vector3.zero, Vector3.zero, Vector3.zero);
            m_DistanceToAnchor = float.MaxValue;
            m_RatioOfInfluence = 0f;
            m_AnchorPosition = new Vector3();
        }
    }

    //-----------------------------------------------------------------------------
    private void LateUpdate()
    {
        if (PauseManager.IsInstanceNull == false && PauseManager.Instance.IsPaused)
        {
            return;
        }

        UpdatePositionScale();
        // Copies the data item's id every frame, because BuilderModeTrayDataItem can change it
        // while a grid loads.
        m_ItemId = m_ScrollDataItem.ItemId;
    }

    /// <summary>
    /// Offset the datacontainer position.
    /// </summary>
    /// <param name="centerPosition">Center from where we wanna go away</param>
    /// <param name="immediate">Are we doing this instantly.</param>
    /// <param name="duration">if not instant how long?</param>
    //-----------------------------------------------------------------------------
    public void SetGoToStoreOffset(Vector3 centerPosition, bool immediate, float duration)
    {
        m_CachedPosition = transform.position;
        // The side follows the container's position relative to the centre. For example, a
        // container at x = -200 with centre 0 gets sign -1 and moves to -700. Mathf.Sign returns 1
        // for 0, so a centred container moves right.
        float sign = Mathf.Sign(transform.position.x - centerPosition.x);
        float finalX = transform.position.x + sign * GO_TO_STORE_X_OFFSET;
        if (immediate == false)
        {
            transform.DOMoveX(finalX, duration).SetEase(Ease.Linear);
        }
        else
        {
            Vector3 position = transform.position;
            position.x += sign * GO_TO_STORE_X_OFFSET;
            transform.position = position;
        }
    }

    /// <summary>
    /// Will reset the offset if any.
    /// </summary>
    /// <param name="immediate">Are we resetting immediately?</param>
    /// <param name="duration">If not, how long?</param>
    //-----------------------------------------------------------------------------
    public void ResetGoToStoreOffset(bool immediate, float duration)
    {
        // Kills any running move tween first, so an unfinished offset does not keep pushing
        // against the return.
        DOTween.Kill(transform);
        if (immediate == true)
        {
            transform.position = m_CachedPosition;
        }
        else
        {
            transform.DOMove(m_CachedPosition, duration);
        }
    }

    //-----------------------------------------------------------------------------
    private void UpdatePositionScale()
    {
        if (m_BuilderItemController == null)
        {
            m_BuilderItemController = (BuilderModeTrayController)m_ScrollController;
        }
        m_AnchorToItemData1.ResetData();
        m_AnchorToItemData2.ResetData();

        SetAnchors();

        // Keeps the two anchors nearest in x. The first two anchors fill the empty slots. After
        // that, a closer anchor replaces whichever slot is currently farther, and an anchor
        // farther than both is ignored.
        for (int i = 0; i < m_AnchorPositions.Count; i++)
        {
            float distance = Mathf.Abs(transform.position.x - m_AnchorPositions[i].x);
            if (Mathf.Approximately(m_AnchorToItemData1.m_DistanceToAnchor, float.MaxValue))
            {
                m_AnchorToItemData1.m_AnchorData = m_AnchorDatas[m_AnchorPositions[i]];
                m_AnchorToItemData1.m_AnchorPosition = m_AnchorPositions[i];
                m_AnchorToItemData1.m_DistanceToAnchor = distance;
                continue;
            }
            else if (Mathf.Approximately(m_AnchorToItemData2.m_DistanceToAnchor, float.MaxValue))
            {
                m_AnchorToItemData2.m_AnchorData = m_AnchorDatas[m_AnchorPositions[i]];
                m_AnchorToItemData2.m_AnchorPosition = m_AnchorPositions[i];
                m_AnchorToItemData2.m_DistanceToAnchor = distance;
                continue;
            }

            if (distance <= m_AnchorToItemData1.m_DistanceToAnchor && m_AnchorToItemData1.m_DistanceToAnchor >= m_AnchorToItemData2.m_DistanceToAnchor)
            {
                m_AnchorToItemData1.m_AnchorData = m_AnchorDatas[m_AnchorPositions[i]];
                m_AnchorToItemData1.m_AnchorPosition = m_AnchorPositions[i];
                m_AnchorToItemData1.m_DistanceToAnchor = distance;
            }
            else if (distance <= m_AnchorToItemData2.m_DistanceToAnchor)
            {
                m_AnchorToItemData2.m_AnchorData = m_AnchorDatas[m_AnchorPositions[i]];
                m_AnchorToItemData2.m_AnchorPosition = m_AnchorPositions[i];
                m_AnchorToItemData2.m_DistanceToAnchor = distance;
            }
        }

        m_InterAnchorDistance = Mathf.Abs(m_AnchorToItemData1.m_AnchorPosition.x - m_AnchorToItemData2.m_AnchorPosition.x);
        // Weight is 1 minus distance over the gap between the two anchors. For example, anchors at
        // x = 0 and 100 with the container at 25 give weights 0.75 and 0.25, and a distance beyond
        // the gap gives 0.
        m_AnchorToItemData1.m_RatioOfInfluence = m_AnchorToItemData1.m_DistanceToAnchor <= m_InterAnchorDistance ? 1f - (m_AnchorToItemData1.m_DistanceToAnchor / m_InterAnchorDistance) : 0f;
        m_AnchorToItemData2.m_RatioOfInfluence = m_AnchorToItemData2.m_DistanceToAnchor <= m_InterAnchorDistance ? 1f - (m_AnchorToItemData2.m_DistanceToAnchor / m_InterAnchorDistance) : 0f;

        // If one of them is set to 1 (the center) while the other is 0, we flip the situation
        // Since the inner function uses the ratio of the first anchor and normalizes based on position
        // to get the second we need to be sure it's not 0 in the initial setup
        if (Mathf.Approximately(m_AnchorToItemData1.m_RatioOfInfluence, 0f) == false && Mathf.Approximately(m_AnchorToItemData2.m_RatioOfInfluence, 0f) == true)
        {
            m_AnchorToItemData1.m_RatioOfInfluence = 1f;
        }
        else if (Mathf.Approximately(m_AnchorToItemData1.m_RatioOfInfluence, 0f) == true && Mathf.Approximately(m_AnchorToItemData2.m_RatioOfInfluence, 0f) == false)
        {
            m_AnchorToItemData2.m_RatioOfInfluence = 1f;
        }

        // Both weights are zero when the container is farther than the gap from both anchors. For
        // example, anchors at 0 and 10 with the container at 50 give distances 50 and 40, so the
        // second, nearer anchor gets the full weight.
        if (Mathf.Approximately(m_AnchorToItemData1.m_RatioOfInfluence, 0f) == true &&
            Mathf.Approximately(m_AnchorToItemData2.m_RatioOfInfluence, 0f) == true)
        {
            if (m_AnchorToItemData1.m_DistanceToAnchor <= m_AnchorToItemData2.m_DistanceToAnchor)
            {
                m_AnchorToItemData1.m_RatioOfInfluence = 1f;
                m_AnchorToItemData2.m_RatioOfInfluence = 0f;
            }
            else
            {
                m_AnchorToItemData1.m_RatioOfInfluence = 0f;
                m_AnchorToItemData2.m_RatioOfInfluence = 1f;
            }
        }

        // Position, angles and scale are weighted sums of the two anchor poses. When one weight is
        // 1 and the other is 0, the item copies a single anchor.
        Item.transform.localPosition = (m_AnchorToItemData1.m_AnchorData.m_LocalPosition * m_AnchorToItemData1.m_RatioOfInfluence) + (m_AnchorToItemData2.m_AnchorData.m_LocalPosition * m_AnchorToItemData2.m_RatioOfInfluence);
        Item.transform.localEulerAngles = (m_AnchorToItemData1.m_AnchorData.m_LocalEulerAngles * m_AnchorToItemData1.m_RatioOfInfluence) + (m_AnchorToItemData2.m_AnchorData.m_LocalEulerAngles * m_AnchorToItemData2.m_RatioOfInfluence);
        Vector3 finalScale = (m_AnchorToItemData1.m_AnchorData.m_LocalScale * m_AnchorToItemData1.m_RatioOfInfluence) + (m_AnchorToItemData2.m_AnchorData.m_LocalScale * m_AnchorToItemData2.m_RatioOfInfluence);
        // Absolute values keep the blended scale from going negative when anchor scales have
        // negative components.
        finalScale.x = Mathf.Abs(finalScale.x);
        finalScale.y = Mathf.Abs(finalScale.y);
        finalScale.z = Mathf.Abs(finalScale.z);
        Item.transform.localScale = finalScale;
    }

    //-----------------------------------------------------------------------------
    private void SetAnchors()
    {
        BuilderModeTrayDataItem.ItemType builderItemType = ((BuilderModeTrayDataItem)m_ScrollDataItem).DataItemType;
        // The set is rebuilt when nothing is cached yet, or when the data item's type differs from
        // m_LastBuilderItemType. A data item switched to BOOKLET by UnlockStoreBox then blends
        // between booklet anchors.
        if (m_AnchorDatas == null || m_LastBuilderItemType != builderItemType)
        {
            switch (builderItemType)
            {
                case BuilderModeTrayDataItem.ItemType.BUILDER_MODE:
                    {
                        m_AnchorDatas = m_BuilderItemController.AnchorItemTransformDatas;
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.STORE_BOX:
                    {
                        m_AnchorDatas = m_BuilderItemController.StoreBoxAnchorItemTransformDatas;
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX:
                    {
                        m_AnchorDatas = m_BuilderItemController.StoreMiniBoxAnchorItemTransformDatas;
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.BOOKLET:
                    {
                        m_AnchorDatas = m_BuilderItemController.BookletsAnchorItemTransformDatas;
                        break;
                    }
            }
        }

        // The key list is rebuilt under the same condition, so it matches the dictionary chosen
        // above.
        if (m_AnchorPositions == null || m_LastBuilderItemType != builderItemType)
        {
            switch (builderItemType)
            {
                case BuilderModeTrayDataItem.ItemType.BUILDER_MODE:
                    {
                        m_AnchorPositions = m_BuilderItemController.AnchorItemTransformDatas.Keys.ToList();
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.STORE_BOX:
                    {
                        m_AnchorPositions = m_BuilderItemController.StoreBoxAnchorItemTransformDatas.Keys.ToList();
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX:
                    {
                        m_AnchorPositions = m_BuilderItemController.StoreMiniBoxAnchorItemTransformDatas.Keys.ToList();
                        break;
                    }
                case BuilderModeTrayDataItem.ItemType.BOOKLET:
                    {
                        m_AnchorPositions = m_BuilderItemController.BookletsAnchorItemTransformDatas.Keys.ToList();
                        break;
                    }
            }
        }
    }
}
