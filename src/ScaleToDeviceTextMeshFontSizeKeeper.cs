/*
 * Stores a text's base font size and, per screen ratio, a local position and rotation for the text
 * plus a center and size for its box collider; ScaleToDevice.ResizeText reads these values.
 * Getters return the first entry for a ratio, or an all-zero transform when there is none. Setters
 * update matching entries and never add one.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleToDeviceTextMeshFontSizeKeeper : MonoBehaviour
{
    #region Methods
    #region Nested
    [System.Serializable]
    public struct sDeviceSpecificTransforms
    {
        public ScaleToDevice.eScreenRatio screenRatio;
        public sTransform transform;

        /// <summary>
        /// Scale starts at one, unlike the all-zero sTransform the getters return for a missing
        /// ratio.
        /// </summary>
        public sDeviceSpecificTransforms(ScaleToDevice.eScreenRatio ratio)
        {
            screenRatio = ratio;
            transform.position = Vector3.zero;
            transform.rotation = Vector3.zero;
            transform.scale = Vector3.one;
        }
    }
    [System.Serializable]
    public struct sTransform
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
    }

    #endregion
    #endregion

    #region Variables
    /// <summary>
    /// Multiplied by the ratio's font scale; if left at 0, the text ends up at size 0.
    /// </summary>
    public int FontSize = 0;
    /// <summary>
    /// There is no iPhone_X entry by default, so lookups for that ratio get the zero transform.
    /// </summary>
    public List<sDeviceSpecificTransforms> m_deviceSpecificTransforms = new List<sDeviceSpecificTransforms>
    {
        new sDeviceSpecificTransforms(ScaleToDevice.eScreenRatio.iPad_4_3),
        new sDeviceSpecificTransforms(ScaleToDevice.eScreenRatio.iPhone_16_9),
        new sDeviceSpecificTransforms (ScaleToDevice.eScreenRatio.iPhone_3_2),
        new sDeviceSpecificTransforms (ScaleToDevice.eScreenRatio.ratio_16_10)
    };
    public List<sDeviceSpecificTransforms> m_deviceSpecificColliderTransforms = new List<sDeviceSpecificTransforms>
    {
        new sDeviceSpecificTransforms(ScaleToDevice.eScreenRatio.iPad_4_3),
        new sDeviceSpecificTransforms(ScaleToDevice.eScreenRatio.iPhone_16_9),
        new sDeviceSpecificTransforms (ScaleToDevice.eScreenRatio.iPhone_3_2),
        new sDeviceSpecificTransforms (ScaleToDevice.eScreenRatio.ratio_16_10)
    };
    #endregion

    #region Methods
    #region Getters/Setters
    public sTransform GetTransform(ScaleToDevice.eScreenRatio ratio)
    {
        for (int i = 0; i < m_deviceSpecificTransforms.Count; i++)
        {
            if (m_deviceSpecificTransforms[i].screenRatio == ratio)
            {
                return m_deviceSpecificTransforms[i].transform;
            }
        }

        // Scale is zero too, so a collider sized from this becomes (0,0,0).
        return new sTransform();
    }

    public sTransform GetBoxColliderTransform(ScaleToDevice.eScreenRatio ratio)
    {
        for (int i = 0; i < m_deviceSpecificColliderTransforms.Count; i++)
        {
            if (m_deviceSpecificColliderTransforms[i].screenRatio == ratio)
            {
                return m_deviceSpecificColliderTransforms[i].transform;
            }
        }

        return new sTransform();
    }

    public void SetTransform(ScaleToDevice.eScreenRatio ratio, sTransform newTransform)
    {
        for (int i = 0; i < m_deviceSpecificTransforms.Count; i++)
        {
            if (m_deviceSpecificTransforms[i].screenRatio == ratio)
            {
                // List elements are struct copies, so the entry is copied, changed and written
                // back; assigning to the indexer's field directly does not compile.
                sDeviceSpecificTransforms copy = m_deviceSpecificTransforms[i];
                copy.transform = newTransform;
                m_deviceSpecificTransforms[i] = copy;
            }
        }
    }

    public void SetBoxColliderTransform(ScaleToDevice.eScreenRatio ratio, sTransform newTransform)
    {
        for (int i = 0; i < m_deviceSpecificColliderTransforms.Count; i++)
        {
            if (m_deviceSpecificColliderTransforms[i].screenRatio == ratio)
            {
                sDeviceSpecificTransforms copy = m_deviceSpecificColliderTransforms[i];
                copy.transform = newTransform;
                m_deviceSpecificColliderTransforms[i] = copy;
            }
        }
    }
    #endregion

    public void SelfDestruct()
    {
        // Removes only this component, not its game object, and does so at once rather than at the
        // end of the frame.
        DestroyImmediate(this);
    }
    #endregion
}
