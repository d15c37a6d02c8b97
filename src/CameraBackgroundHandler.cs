/*
 * Blends two color ramp textures on a camera background material by a ratio taken from a scrolling
 * builder mode tray. Awake makes each handler use one material instance held by ToolProvider. The
 * priority list is filled from the tray's component list and sorted so that the item nearest the
 * horizontal center comes first. That item's distance from center, scaled by half the tray width,
 * becomes the ratio. UpdateRendererMaterial writes the ramps and the ratio to the shader
 * properties, and OnDestroy releases both collections.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

public class CameraBackgroundHandler : MonoBehaviour
{
    #region PRIVATE_MEMBER_VARIABLES

    const string COLOR_RAMP_01 = "_RampTex1";
    const string COLOR_RAMP_02 = "_RampTex2";
    const string BLEND_RATIO   = "_Ratio";

    [SerializeField]
    Renderer   m_BackgroundRenderer;
    [SerializeField]
    BuilderModeTrayController m_BuilderModeTrayController;

    /// <summary>
    /// Ramp textures keyed by name; both the current and the next ramp names must be keys here
    /// before textures are pushed.
    /// </summary>
    Dictionary<string, Texture> m_Name_To_ColorRamp = new Dictionary<string, Texture>();
    List<ScrollDataItem>        m_DataItemPriorityList = new List<ScrollDataItem>();

    string m_CurrentBackgroundRampName = string.Empty;
    string m_NextBackgroundRampName = string.Empty;
    /// <summary>
    /// Blend value sent to _Ratio; UpdateRatio keeps it between 0 and 1.
    /// </summary>
    float  m_Ratio = 1;
    #endregion // PRIVATE_MEMBER_VARIABLES


    #region UNITY_MONOBEHAVIOUR_METHODS

    void Awake()
    {
        if (m_BackgroundRenderer != null)
        {
            // cache the cameraBackground material for lazy loading, once loaded the arkit sets the material to null
            if (ToolProvider.SharedCameraBackgroundMaterial != null)
            {
                m_BackgroundRenderer.material = ToolProvider.SharedCameraBackgroundMaterial;
            }
            else
            {
                // create an instance for the default background color, need it to be a new instance otherwise it gets overidden by the camera background
                m_BackgroundRenderer.material = new Material(m_BackgroundRenderer.material);
                // Later Awake calls find this instance and reuse it instead of copying the
                // material again.
                ToolProvider.SharedCameraBackgroundMaterial = m_BackgroundRenderer.sharedMaterial;
            }
        }
    }

    protected void OnDestroy()
    {
        if (m_Name_To_ColorRamp != null)
        {
            m_Name_To_ColorRamp.Clear();
            m_Name_To_ColorRamp = null;
        }
        if (m_DataItemPriorityList != null)
        {
            m_DataItemPriorityList.Clear();
            m_DataItemPriorityList = null;
        }
    }

    #endregion // UNITY_MONOBEHAVIOUR_METHODS

    #region PRIVATE_METHODS

    bool TryInitializeAndSortDataItemPriorityList()
    {
        // Fills the list only when it is empty and the tray has items. A list that already has
        // items is kept and only re-sorted, while missing or empty tray data empties it.
        if (m_DataItemPriorityList.Count <= 0 &&
            m_BuilderModeTrayController != null && 
            m_BuilderModeTrayController.ScrollData != null &&
            m_BuilderModeTrayController.ScrollData.ComponentList.Count > 0)
        {
            m_DataItemPriorityList.AddRange(m_BuilderModeTrayController.ScrollData.ComponentList);
        }
        else if (m_BuilderModeTrayController == null ||
            m_BuilderModeTrayController.ScrollData == null ||
            m_BuilderModeTrayController.ScrollData.ComponentList.Count <= 0)
        {
            m_DataItemPriorityList.Clear();
        }


        if (m_DataItemPriorityList.Count > 0)
        {
            m_DataItemPriorityList.Sort(new SortOnCenterDistance());
            return true;
        }
        else
        {
            return false;
        }
    }

    bool UpdateColorRampsBasedOnPriority()
    {
        bool hasUpdatedMaterials = false;

        // Only the ratio is recalculated here; the result stays false.
        UpdateRatio();
        return hasUpdatedMaterials;

    }

    bool UpdateCurrentColorRampBasedOnSelectedBuilderMode()
    {
        if (ToolProvider.GetBuilderMode(ToolProvider.SelectedBuilderModeId) == null)
        {
            return false;
        }
        bool hasUpdatedMaterials = false;

        string newSelectedBuilderMode       = ToolProvider.SelectedBuilderModeId
             ;
        m_Ratio = 0;
       return hasUpdatedMaterials;
    }

    void UpdateRatio()
    {
        if (m_BuilderModeTrayController != null && m_DataItemPriorityList.Count > 0)
        {
            // Distance of the nearest item from x = 0 over half the tray width. For example,
            // TotalWidth 10 and x = -2 gives 2 / 5 = 0.4, while x = 7 clamps to 1. Items must be
            // BuilderModeTrayDataItem, or the cast throws.
            float normalizedPosition = Mathf.Abs(((BuilderModeTrayDataItem)m_DataItemPriorityList[0]).VisualContainerTransform.position.x) / (m_BuilderModeTrayController.TotalWidth / 2f);
            m_Ratio = Mathf.Clamp01(normalizedPosition);
        }
        else
        {
            m_Ratio = 0;
        }
    }

    void UpdateRendererMaterial(bool updateTextures)
    {
        if (updateTextures)
        {
            // Dictionary indexing throws KeyNotFoundException if either ramp name is not a key.
            m_BackgroundRenderer.sharedMaterial.SetTexture(COLOR_RAMP_01, m_Name_To_ColorRamp[m_CurrentBackgroundRampName]);
            m_BackgroundRenderer.sharedMaterial.SetTexture(COLOR_RAMP_02, m_Name_To_ColorRamp[m_NextBackgroundRampName]);
        }
        m_BackgroundRenderer.sharedMaterial.SetFloat(BLEND_RATIO, m_Ratio);
    }

    public class SortOnCenterDistance : IComparer<ScrollDataItem>
    {
        public int Compare(ScrollDataItem a, ScrollDataItem b)
        {
           BuilderModeTrayDataItem dataItemA = (BuilderModeTrayDataItem)a;
           BuilderModeTrayDataItem dataItemB = (BuilderModeTrayDataItem)b;
            // Orders by absolute x, nearest to center first; equal distances return 1, never 0.
            if (Mathf.Abs(dataItemA.VisualContainerTransform.position.x) < Mathf.Abs(dataItemB.VisualContainerTransform.position.x))
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }

    #endregion PRIVATE_METHODS
}
