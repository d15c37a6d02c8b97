/*
 * Fits an object and its text meshes to the screen's aspect ratio once play starts. ScreenRatio
 * sorts the width-to-height ratio into one of five buckets, and that bucket keys a row of scale,
 * position and rotation offsets, a font scale and objects to toggle. Start builds a lookup from
 * those rows and resets the transform to the stored initial values. It then applies the row's
 * transform, then text sizes and colliders, and last the toggles.
 */
using UnityEngine;
using System.Collections.Generic;
using TelraTia.Extensions;

[System.Serializable]
[ExecuteInEditMode]
public class ScaleToDevice : MonoBehaviour
{
    #region Methods
    public enum eScreenRatio
    {
        iPhone_16_9 = 0,
        ratio_16_10,
        iPhone_3_2,
        iPad_4_3,
        iPhone_X
    }

    /// <summary>
    /// One row of per-ratio adjustments; the multiplier and offsets apply on top of the initial
    /// values, not on top of the current transform.
    /// </summary>
    [System.Serializable]
    public class ScreenRatioTransform
    {
        public eScreenRatio m_ScreenRatio;
        public Vector3 m_ScaleMultiplier = Vector3.one;
        public float m_FontScale = 1.0f;
        public Vector3 m_PositionOffset = Vector3.zero;
        public Vector3 m_RotationOffset = Vector3.zero;
        public List<GameObject> m_ObjectsToToggleOn;
        public List<GameObject> m_ObjectsToToggleOff;

        public ScreenRatioTransform(eScreenRatio ratio)
        {
            m_ScreenRatio = ratio;
            m_ScaleMultiplier = Vector3.one;
            m_FontScale = 1.0f;
            m_PositionOffset = Vector3.zero;
            m_RotationOffset = Vector3.zero;
            m_ObjectsToToggleOn = new List<GameObject>();
            m_ObjectsToToggleOff = new List<GameObject>();
        }

        /// <summary>
        /// Deactivation runs first, so an object listed in both lists ends up active.
        /// </summary>
        public void Toggle()
        {
            for (int i = 0; i < m_ObjectsToToggleOff.Count; i++)
            {
                m_ObjectsToToggleOff[i].SetActive(false);
            }

            for (int i = 0; i < m_ObjectsToToggleOn.Count; i++)
            {
                m_ObjectsToToggleOn[i].SetActive(true);
            }
        }

        /// <summary>
        /// Vectors are copied by value, but both object lists are assigned by reference, so the two
        /// rows then share the same lists.
        /// </summary>
        public void Clone(ScreenRatioTransform screenRatioTransform)
        {
            m_ScreenRatio = screenRatioTransform.m_ScreenRatio;
            m_ScaleMultiplier = screenRatioTransform.m_ScaleMultiplier;
            m_FontScale = screenRatioTransform.m_FontScale;
            m_PositionOffset = screenRatioTransform.m_PositionOffset;
            m_RotationOffset = screenRatioTransform.m_RotationOffset;
            m_ObjectsToToggleOn = screenRatioTransform.m_ObjectsToToggleOn;
            m_ObjectsToToggleOff = screenRatioTransform.m_ObjectsToToggleOff;
        }
    }
    /// <summary>
    /// Find the aspect ratio of the current device
    /// </summary>
    public static eScreenRatio ScreenRatio
    {
        // Recomputed from the screen size on every access. Width over height ignores orientation:
        // 1920x1080 gives 1.778 (iPhone_16_9) and 2436x1125 gives about 2.1653 (iPhone_X).
        // 1024x768 (1.333) and any portrait size such as 1080x1920 (0.5625) fall through to
        // iPad_4_3. A zero height gives infinity, or NaN when width is zero too; NaN fails every
        // test and also ends in iPad_4_3.
        get
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            float ratio = (float)screenWidth / (float)screenHeight;

            if (ratio >= 2.165f)
            {
                return eScreenRatio.iPhone_X;
            }
            else if (ratio >= 1.775f) // 16:9
            {
                return eScreenRatio.iPhone_16_9;
            }
            else if (ratio >= 1.599f) // 16:10
            {
                return eScreenRatio.ratio_16_10;
            }
            else if (ratio >= 1.5f) // 3:2
            {
                return eScreenRatio.iPhone_3_2;
            }
            else
            {
                return eScreenRatio.iPad_4_3;
            }
        }
    }

    /// <summary>
    /// Find the font scale for the current device
    /// </summary>
    public float FontScale
    {
        // Reads the serialized list rather than the lookup built in Start, so it works before
        // Start. The first matching row wins, and 1 is returned when none matches.
        get
        {
            for (int i = 0; i < m_ScreenRatioTransforms.Count; i++)
            {
                if (m_ScreenRatioTransforms[i].m_ScreenRatio == ScreenRatio)
                {
                    return m_ScreenRatioTransforms[i].m_FontScale;
                }
            }

            return 1.0f;
        }
        // Writes every matching row and drops the value when none matches; texts change only when
        // ResizeText runs again.
        set
        {
            for (int i = 0; i < m_ScreenRatioTransforms.Count; i++)
            {
                if (m_ScreenRatioTransforms[i].m_ScreenRatio == ScreenRatio)
                {
                    m_ScreenRatioTransforms[i].m_FontScale = value;
                }
            }
        }
    }
    #endregion

    #region Variables
    /// <summary>
    /// When set, its size at Start, scaled per ratio, becomes the size of each text's BoxCollider;
    /// when empty, each text's keeper supplies that size.
    /// </summary>
    public BoxCollider m_TextBoundingBox;

    [Header ("Initial values, overrides the object transform")]
    [SerializeField]
    protected Vector3 m_InitialPosition = Vector3.zero;
    [SerializeField]
    protected Vector3 m_InitialRotation = Vector3.zero;
    [SerializeField]
    protected Vector3 m_InitialLocalScale = Vector3.one;

    [Header ("DeviceScales alterations")]
    [SerializeField]
    protected List<ScreenRatioTransform> m_ScreenRatioTransforms = new List<ScreenRatioTransform>
    {
        new ScreenRatioTransform(eScreenRatio.iPhone_X),
        new ScreenRatioTransform(eScreenRatio.iPad_4_3),
        new ScreenRatioTransform(eScreenRatio.iPhone_3_2),
        new ScreenRatioTransform(eScreenRatio.iPhone_16_9),
        new ScreenRatioTransform(eScreenRatio.ratio_16_10)
    };

    /// <summary>
    /// Captured once in Start so that resizes multiply from the original size instead of
    /// compounding.
    /// </summary>
    Vector3 m_BoundingBoxSize = Vector3.one;
    /// <summary>
    /// Built only in Start during play, so ResizeReposition, ResizeText and Toggle throw a
    /// NullReferenceException if called before that.
    /// </summary>
    Dictionary<eScreenRatio, ScreenRatioTransform> m_ScreenRatioTransformsDictionary;
    #endregion

    #region Core
    void Start()
    {
        // ExecuteInEditMode runs Start in the editor too; this guard leaves the transform alone
        // while editing.
        if (Application.isPlaying)
        {
            // If m_TextBoundingBox is assigned, assume that we'll keep its initial size for all devices
            if (m_TextBoundingBox != null)
            {
                m_BoundingBoxSize = m_TextBoundingBox.size;
            }

            if (m_ScreenRatioTransformsDictionary == null)
            {
                m_ScreenRatioTransformsDictionary = m_ScreenRatioTransforms.ConvertToScreenRatioTransformDictionnary();
            }

            // Resetting first still applies the initial values when the ratio has no row and the
            // calls below return early.
            SetInitialValues();
            ResizeReposition();
            ResizeText();
            Toggle();
        }
    }

    void Update()
    {
    }
    #endregion

    #region Interface
    /// <summary>
    /// Find the correct scale for the object depending on current device
    /// </summary>
    public virtual void ResizeReposition()
    {
        if (!m_ScreenRatioTransformsDictionary.ContainsKey(ScreenRatio))
        {
            return;
        }

        // Scale is a component-wise product: an initial scale of (2,2,1) times a multiplier of
        // (0.5,1,1) gives (1,2,1). Offsets add to the initial values, so repeated calls give the
        // same result.
        transform.localScale = Vector3.Scale(m_InitialLocalScale, m_ScreenRatioTransformsDictionary[ScreenRatio].m_ScaleMultiplier);
        transform.localPosition = m_InitialPosition + m_ScreenRatioTransformsDictionary[ScreenRatio].m_PositionOffset;
        Quaternion localRotation = transform.localRotation;
        localRotation.eulerAngles = m_InitialRotation + m_ScreenRatioTransformsDictionary[ScreenRatio].m_RotationOffset;
        transform.localRotation = localRotation;
    }

    /// <summary>
    /// Returns the scale multiplier used for the current device
    /// </summary>
    public virtual Vector3 GetCurrentScaleMultiplier()
    {
        for (int i = 0; i < m_ScreenRatioTransforms.Count; i++)
        {
            if (m_ScreenRatioTransforms[i].m_ScreenRatio == ScreenRatio)
            {
                return m_ScreenRatioTransforms[i].m_ScaleMultiplier;
            }
        }

        return Vector3.one;
    }
    #endregion

    #region Private
    protected virtual void Toggle()
    {
        if (!m_ScreenRatioTransformsDictionary.ContainsKey(ScreenRatio))
        {
            return;
        }

        m_ScreenRatioTransformsDictionary[ScreenRatio].Toggle();
    }

    protected virtual void SetInitialValues()
    {
        transform.localScale = m_InitialLocalScale;
        transform.localPosition = m_InitialPosition;
        Quaternion localRotation = transform.localRotation;
        localRotation.eulerAngles = m_InitialRotation;
        transform.localRotation = localRotation;
    }

    protected virtual void ResizeText()
    {
        if (!m_ScreenRatioTransformsDictionary.ContainsKey(ScreenRatio))
        {
            return;
        }

        // Finds TextMesh components on this object and its active children only.
        TextMesh[] allTexts = GetComponentsInChildren<TextMesh>();

        for (int i = 0; i < allTexts.Length; i++)
        {
            ScaleToDeviceTextMeshFontSizeKeeper textSizeKeeper = allTexts[i].GetComponent<ScaleToDeviceTextMeshFontSizeKeeper>();
            if (textSizeKeeper == null)
            {
                continue;
            }

            // Font size is floored: 30 * 0.85 = 25.5 becomes 25.
            allTexts[i].fontSize = Mathf.FloorToInt(textSizeKeeper.FontSize * m_ScreenRatioTransformsDictionary[ScreenRatio].m_FontScale);
            // The keeper returns an all-zero transform for a ratio it lacks. Its default list has
            // no iPhone_X entry, so on such screens the text moves to local zero with zero
            // rotation.
            ScaleToDeviceTextMeshFontSizeKeeper.sTransform transform = textSizeKeeper.GetTransform(ScreenRatio);
            allTexts[i].transform.localPosition = transform.position;
            Quaternion localRotation = allTexts[i].transform.localRotation;
            localRotation.eulerAngles = transform.rotation;
            allTexts[i].transform.localRotation = localRotation;

            BoxCollider collider = allTexts[i].GetComponent<BoxCollider>();
            if (collider != null)
            {
                Vector3 size;
                // Size is either the captured bounding box times the ratio's multiplier, or the
                // keeper's collider scale. For example, a box of (4,1,1) and a multiplier of
                // (0.5,1,1) give (2,1,1).
                if (m_TextBoundingBox != null)
                {
                    Vector3 currentScaleMultiplier = m_ScreenRatioTransformsDictionary[ScreenRatio].m_ScaleMultiplier;
                    size = new Vector3(m_BoundingBoxSize.x * currentScaleMultiplier.x, m_BoundingBoxSize.y * currentScaleMultiplier.y, m_BoundingBoxSize.z * currentScaleMultiplier.z);
                }
                else
                {
                    size = textSizeKeeper.GetBoxColliderTransform(ScreenRatio).scale;
                }

                collider.size = size;
                // The center always comes from the keeper, whichever source gave the size.
                collider.center = textSizeKeeper.GetBoxColliderTransform(ScreenRatio).position;
            }
        }
    }
    #endregion
}
