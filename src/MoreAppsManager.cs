using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "more apps" button: made from its anchor prefab at a location, hidden on request. A tap
/// opens the content verification (GameConstants.GO_TO_MORE_APPS_KEY); once it is passed, the
/// overlay screen opens and tells moreAppsTappedCallback; closing the overlay tells
/// moreAppsFinishedCallback. The button's and overlay's UIButtons (if their prefabs have one) do
/// the tapping and closing.
/// </summary>
public class MoreAppsManager : SingletonComponent<MoreAppsManager>
{
    private const string DEFAULT_OVERLAY_PATH = "Prefabs/MoreApps/MoreAppsOverlayScreen";

    private string m_OverlayPath = DEFAULT_OVERLAY_PATH;
    private GameObject m_Button;
    private string m_ButtonPrefabPath;
    private GameObject m_Overlay;

    public event Action moreAppsTappedCallback;
    public event Action moreAppsFinishedCallback;

    public void
    SetCustomOverlayPath(string overlayPath)
    {
        m_OverlayPath = overlayPath;
    }

    public void
    ShowMoreAppsButton(string location, string buttonPrefabPath)
    {
        if (m_Button == null || m_ButtonPrefabPath != buttonPrefabPath)
        {
            HideMoreAppsButtonImmediately(true);
            m_ButtonPrefabPath = buttonPrefabPath;
            m_Button = Instantiate(Resources.Load<GameObject>(buttonPrefabPath));
            m_Button.name = location + "_MoreAppsButton";
            OnFired(m_Button, OnMoreAppsButtonTapped);
        }
        m_Button.SetActive(true);
    }

    public void
    HideMoreAppsButton()
    {
        HideMoreAppsButtonImmediately(false);
    }

    /// <summary>
    /// Hides at once; destroy also drops the button, to be made again on the next show.
    /// </summary>
    public void
    HideMoreAppsButtonImmediately(bool destroy)
    {
        if (m_Button == null)
        {
            return;
        }
        m_Button.SetActive(false);
        if (destroy)
        {
            Destroy(m_Button);
            m_Button = null;
        }
    }

    private void
    OnMoreAppsButtonTapped()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("PARAMETER", (Action)OpenOverlay);
        FlowManager.Instance.TriggerAction(GameConstants.GO_TO_MORE_APPS_KEY, parameters);
    }

    private void
    OpenOverlay()
    {
        if (m_Overlay == null)
        {
            m_Overlay = Instantiate(Resources.Load<GameObject>(m_OverlayPath));
            OnFired(m_Overlay, OnOverlayClosed);
        }
        if (moreAppsTappedCallback != null)
        {
            moreAppsTappedCallback();
        }
    }

    private void
    OnOverlayClosed()
    {
        Destroy(m_Overlay);
        m_Overlay = null;
        if (moreAppsFinishedCallback != null)
        {
            moreAppsFinishedCallback();
        }
    }

    private static void
    OnFired(GameObject buttonObject, UIButtonResponse response)
    {
        UIButton button = buttonObject.GetComponentInChildren<UIButton>(true);
        if (button != null)
        {
            button.ButtonFiredResponse += response;
        }
    }
}
