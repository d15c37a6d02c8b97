using System.Collections.Generic;
using UnityEngine;

/// This is a static toolbox where needed class can be referenced globally
public class ToolProvider
{
    protected static Dictionary<string, BuilderMode> m_BuilderModes = new Dictionary<string, BuilderMode>();
    protected static BuilderMode m_CurrentActiveBuilderMode = null;
    /// <summary>
    /// Keeps insertion order of ids in step with the dictionary so loops can walk and remove by
    /// index.
    /// </summary>
    protected static List<string> m_BuilderKeys = new List<string>();

    protected static GameUIController m_GameUIController;
    protected static MainMenuUIController m_MainMenuUIController;
    protected static BuilderModeFtuxController m_BuilderModeFtuxController;

    private static Camera m_SceneTransitionCamera;
    private static Material m_SharedCameraBackgroundMaterial;
    protected static GridObjectHighlightManager m_GridObjectHighlightManager;
    protected static TrackHelper m_TrackHelper;

    private static StaticUIController m_StaticUIController;
    private static GridPainter m_GridPainter;

    private static string m_SeletedBuilderModeId = string.Empty;
    public static string SelectedBuilderModeId { get { return m_SeletedBuilderModeId; } set { m_SeletedBuilderModeId = value; } }

    // This camera is used to move painted Gridobject or left behind if the player leaves the builder
    public static Camera SceneTransitionCamera { get { return m_SceneTransitionCamera; } set { m_SceneTransitionCamera = value; } }

    // This material is used for all the active camera the the Builder is using for background transparency
    public static Material SharedCameraBackgroundMaterial { get { return m_SharedCameraBackgroundMaterial; } set { m_SharedCameraBackgroundMaterial = value; } }

    // This component is use for highlighting 3D object when viewing glbuilder 3d mode
    public static GridObjectHighlightManager GridObjectHighLightManager { get { return m_GridObjectHighlightManager; } set { m_GridObjectHighlightManager = value; } }

    // This component is used to manage track craft connection and track related handling
    public static TrackHelper TrackHelper { get { return m_TrackHelper; } set { m_TrackHelper = value; } }

    /// This component controls the buttons for the dev and binoculars menu on the top right corner of the screen
    public static StaticUIController StaticUIController
    {
        get { return m_StaticUIController; }
        set { m_StaticUIController = value; }
    }

    /// The grid painter for the builder.
    /// Getter might return null if BuilderFTUX is not running
    public static GridPainter GridPainter
    {
        get { return m_GridPainter; }
        // Setting a different painter cleans up the old one first; setting the same one again does
        // nothing.
        set
        {
            //We need to clean up the old grid painter
            if (m_GridPainter != null && m_GridPainter != value)
            {
                m_GridPainter.CleanUp();
            }
            m_GridPainter = value;
        }
    }

    public static AudioListener m_GuiAudioListener { get; set; }
    public static AudioListener m_BuilderCameraAudioListener { get; set; }
    public static AudioListener m_NavigationCameraAudioListener { get; set; }
    public static AudioListener m_ARCameraAudioListener { get; set; }

    public static GameEnums.eAudioListenerType m_CurrentAudioListenerType { get; set; }

    /// Adds the builder mode to the dictionary and asigns the key
    /// mirred from glBuilder
    public static void AddBuilderMode(string id, BuilderMode builderMode, bool isCurrentActive = false)
    {
        if ((m_BuilderModes.ContainsKey(id)) &&
            ((m_BuilderModes[id] == null) ||
            (m_BuilderModes[id] != builderMode)))
        {
            // The removed mode is not destroyed here, and if it was current it stays current.
            RemoveBuilderMode(id);
        }

        if (!m_BuilderModes.ContainsKey(id))
        {
            m_BuilderModes.Add(id, builderMode);
            m_BuilderKeys.Add(id);
        }

        if (isCurrentActive)
        {
            SetCurrentBuilderMode(builderMode);
        }
    }

    /// Removes the builder mode form the dictonary
    /// mirred from glBuilder
    public static void RemoveBuilderMode(string id)
    {
        if (m_BuilderModes.ContainsKey(id))
        {
            m_BuilderModes.Remove(id);
            m_BuilderKeys.Remove(id);
        }
    }

    // Clears all the builder mode in the provider
    public static void ClearAllBuilderMode()
    {
        for (int i = m_BuilderKeys.Count - 1; i >= 0; --i)
        {
            if (m_BuilderKeys[i] != null)
            {
                string key = m_BuilderKeys[i];
                Object.DestroyImmediate(m_BuilderModes[key]);
                m_BuilderModes.Remove(key);
                m_BuilderKeys.Remove(key);
            }
        }
    }

    /// Gets the builder mode with the given key
    /// mirred from glBuilder
    public static BuilderMode GetBuilderMode(string id)
    {
        if (m_BuilderModes.ContainsKey(id))
        {
            return m_BuilderModes[id];
        }
        return null;
    }

    /// Gets the current builder mode
    /// mirred from glBuilder
    public static BuilderMode GetCurrentBuilderMode()
    {
        return m_CurrentActiveBuilderMode;
    }

    /// Sets the current builder mode with the given key
    /// mirred from glBuilder
    public static void SetCurrentBuilderMode(string id)
    {
        if (m_BuilderModes.ContainsKey(id))
        {
            if (m_CurrentActiveBuilderMode != null &&
                m_CurrentActiveBuilderMode != m_BuilderModes[id])
            {
                m_CurrentActiveBuilderMode.CleanUpCallbacks(false);
            }

            m_CurrentActiveBuilderMode = m_BuilderModes[id];

            if (m_CurrentActiveBuilderMode != null &&
                m_CurrentActiveBuilderMode.BuilderCamera != null)
            {
                // Registers the new mode's camera listener so sound follows the active builder
                // camera.
                m_CurrentActiveBuilderMode.BuilderCamera.ForceRegisterAudioListener();
            }
        }
    }

    /// Sets the current builder mode, using a builder mode reference
    /// mirred from glBuilder
    public static void SetCurrentBuilderMode(BuilderMode builderMode)
    {
        if (m_CurrentActiveBuilderMode != null &&
            m_CurrentActiveBuilderMode != builderMode)
        {
            m_CurrentActiveBuilderMode.CleanUpCallbacks(false);
        }

        m_CurrentActiveBuilderMode = builderMode;

        if (m_CurrentActiveBuilderMode != null &&
            m_CurrentActiveBuilderMode.BuilderCamera != null)
        {
            m_CurrentActiveBuilderMode.BuilderCamera.ForceRegisterAudioListener();
        }
    }

    /// Checks if there is a grid object currently being dragged in the current builder mode
    public static bool IsCurrentBuilderModeDraggingGridObject()
    {
        if (m_CurrentActiveBuilderMode != null &&
            m_CurrentActiveBuilderMode.DraggedGridObjectsCount > 0)
        {
            return true;
        }

        return false;
    }

    public static void SetGameUIController(GameUIController uiController)
    {
        m_GameUIController = uiController;
    }

    public static GameUIController GetGameUIController()
    {
        return m_GameUIController;
    }

    public static void SetMainMenuUiController(MainMenuUIController mainMenuUi)
    {
        m_MainMenuUIController = mainMenuUi;
    }

    public static MainMenuUIController GetMainMenuUIController()
    {
        return m_MainMenuUIController;
    }

    public static void SetBuilderModeFtuxController(BuilderModeFtuxController FtuxController)
    {
        m_BuilderModeFtuxController = FtuxController;
    }

    public static BuilderModeFtuxController GetBuilderModeFtuxController()
    {
        return m_BuilderModeFtuxController;
    }

    /// <summary>
    /// Assumes each mode under a key has a train controller.
    /// </summary>
    public static void UnRegisterObserverFromAllBuilderModes(IObserver observerToUnregister)
    {
        for (int i = m_BuilderKeys.Count - 1; i >= 0; --i)
        {
            if (m_BuilderKeys[i] != null)
            {
                string key = m_BuilderKeys[i];
                m_BuilderModes[key].TrainController.UnregisterObserver(observerToUnregister);
            }
        }
    }

    /// <summary>
    /// The first-time tutorial controller's whole game object is destroyed at once; builder modes
    /// and other references are left alone.
    /// </summary>
    public static void ResetCurrentTools()
    {
        if (m_TrackHelper != null)
        {
            m_TrackHelper.CleanUp();
            m_TrackHelper = null;
        }

        m_GameUIController = null;

        if (m_BuilderModeFtuxController != null)
        {
            GameObject.DestroyImmediate(m_BuilderModeFtuxController.gameObject);
            m_BuilderModeFtuxController = null;
        }
    }

    /// <summary>
    /// Exactly the listener matching the type is enabled and all others disabled; listeners not
    /// assigned yet are skipped.
    /// </summary>
    public static void SetAudioListener(GameEnums.eAudioListenerType listenerType)
    {
        m_CurrentAudioListenerType = listenerType;

        if (m_GuiAudioListener != null)
        {
            m_GuiAudioListener.enabled = listenerType == GameEnums.eAudioListenerType.GUI_CAMERA;
        }

        if (m_BuilderCameraAudioListener != null)
        {
            m_BuilderCameraAudioListener.enabled = listenerType == GameEnums.eAudioListenerType.BUILDER_CAMERA;
        }

        if (m_NavigationCameraAudioListener != null)
        {
            m_NavigationCameraAudioListener.enabled = listenerType == GameEnums.eAudioListenerType.NAVIGATION_CAMERA;
        }

        if (m_ARCameraAudioListener != null)
        {
            m_ARCameraAudioListener.enabled = listenerType == GameEnums.eAudioListenerType.AR_CAMERA;
        }
    }
}
