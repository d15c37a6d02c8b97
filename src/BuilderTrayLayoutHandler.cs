/*
 * Lazily instantiates the builder tray prefab chosen by the device's tray layout mode, parents it
 * under this object, and destroys that instance when this handler is destroyed.
 */
using UnityEngine;

public class BuilderTrayLayoutHandler : MonoBehaviour
{
    private bool m_IsTrayLoaded = false;
    private BuilderTrayData m_BuilderTrayData = null;

    void OnDestroy()
    {
        if (m_BuilderTrayData != null)
        {
            Destroy(m_BuilderTrayData.gameObject);
            m_BuilderTrayData = null;
        }
    }

    // load the builder tray
    public BuilderTrayData LoadBuilderTray()
    {
        // Only the first call loads the tray; later calls return the same instance.
        if(m_IsTrayLoaded == false)
        {
            m_IsTrayLoaded = true;

            // The device layout mode indexes the table of resource paths to pick the tray prefab.
            this.m_BuilderTrayData = Instantiate(Resources.Load<BuilderTrayData>
                (Global.TrayItemData.BUILDER_TRAY_LAYOUT_LOCATIONS[Global.Device.BuilderTrayLayoutMode]));
            this.m_BuilderTrayData.transform.SetParent(transform);
            this.m_BuilderTrayData.transform.localPosition = Vector3.zero;
        }
        return this.m_BuilderTrayData;
    }
}
