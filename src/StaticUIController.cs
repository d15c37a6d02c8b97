/*
 * Awake stores this component in ToolProvider.StaticUIController for other code to reach, then
 * calls SetActivateVignetteObject with false.
 */
using UnityEngine;

public class StaticUIController : MonoBehaviour
{
	#region Components
    [SerializeField]
    private GameObject m_VignetteObject;
    #endregion

    #region MonoBehaviour Functions
    private void Awake()
    {
        ToolProvider.StaticUIController = this;
        SetActivateVignetteObject(false);
    }
    #endregion

    public void SetActivateVignetteObject(bool activate)
    {
    }
}
