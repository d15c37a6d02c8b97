using UnityEngine;

// The class is in charge of the builder tray components
public class BuilderTrayData : MonoBehaviour
{
    #region inspector
    public TrayController m_TrayController;
    public TrayTabsController m_TrayTabsController;
    public BudgeSprite m_TrashBinSprite;
    public Transform m_TrashBinTopLeftAnchor;
    public Transform m_TrashBinBottomRightAnchor;
    #endregion
}
