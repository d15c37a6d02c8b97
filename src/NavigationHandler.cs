using UnityEngine;
using DG.Tweening;

/// <summary>
/// Facade that forwards input and mode changes to the navigation camera and UI controller, and
/// broadcasts mode activation and deactivation to its own observers.
/// </summary>
public class NavigationHandler : SubjectObserver
{
    #region Public Const
    /// <summary>
    /// Notification fired when the navigation mode is deactivated.
    /// Take advantage of the the BroadcastMessage of sNotification if using this key
    /// </summary>
    public const string DEACTIVATE_NAVIGATION_MODE_KEY = "DeactivateNavigationMode";
    /// <summary>
    /// Notification fired when the navigation mode is activated.
    /// Take advantage of the the BroadcastMessage of sNotification if using this key
    /// </summary>
    public const string ACTIVATE_NAVIGATION_MODE_KEY = "ActivateNavigationMode";
    #endregion

    #region Private SerializeFields
    [Header("Components")]
    [SerializeField] private NavigationUIController m_NavigationUIController;
    [SerializeField] private NavigationCamera m_NavigationCamera;
    #endregion

    #region Public methodes and properies
    public NavigationCamera NavigationCamera
    {
        get { return m_NavigationCamera; }
    }

    /// <summary>
    /// Initialize the NavigationHandler.
    /// </summary>
    public void Initialize()
    {
        m_NavigationUIController.Initialize();
        // Registered after the UI controller is initialized, so the handler observes it only once
        // it is set up.
        m_NavigationUIController.RegisterObserver(this);
        m_NavigationCamera.Initialize();
    }

    /// <summary>
    /// Prepare the camera to start looking at an already placed train.
    /// </summary>
    /// <param name="basicTrain">BasicTrain where the camera will be started looking at</param>
    public void SetReady(BasicTrain basicTrain)
    {
        // The camera is prepared before the UI shows and observers are told, so listeners reacting
        // to the activation notification find the camera already on the train.
        m_NavigationCamera.SetCameraReady(basicTrain);
        m_NavigationUIController.ActivateUI();
        NotifyObservers(new sNotification(ACTIVATE_NAVIGATION_MODE_KEY));
    }

    /// <summary>
    /// Start the transition to start the navigation camera view for a train
    /// </summary>
    public void ActivateNavigationCamera()
    {
        m_NavigationCamera.ActivateCamera();
    }

    /// <summary>
    /// Deactivate the navigation mode.
    /// </summary>
    public void DeactivateNavigationMode()
    {
        m_NavigationCamera.Deactivate();
        m_NavigationUIController.DeactivateUI();
        // Observers hear of deactivation only after the camera and UI are already off.
        NotifyObservers(new sNotification(DEACTIVATE_NAVIGATION_MODE_KEY));
    }

    /// <summary>
    /// The player reselected the same train while in navigation mode.
    /// </summary>
    public void OnSameTrainReselected()
    {
        m_NavigationCamera.OnSameTrainReselected();
    }

    /// <summary>
    /// The screen was touch but not dragged yet.
    /// </summary>
    /// <param name="touchPosition">Current position of the screen touch position</param>
    public void OnScreenTouchDown(Vector2 touchPosition)
    {
        m_NavigationCamera.OnScreenTouchDown(touchPosition);
    }

    /// <summary>
    /// The screen is being dragged.
    /// </summary>
    /// <param name="deltaPosition">Delta position of the dragged touch.</param>
    public void OnScreenDragged(Vector2 deltaPosition)
    {
        // Only the horizontal drag reaches the camera, scaled down: a 100 pixel drag becomes 35.
        m_NavigationCamera.OnScreenDragged(deltaPosition.x * 0.35f);
    }

    /// <summary>
    /// The screen was released while in navigation mode.
    /// </summary>
    /// <param name="touchPosition">Last point where the screen was touch</param>
    public void OnScreenRelease(Vector2 touchPosition)
    {
        m_NavigationCamera.OnScreenRelease(touchPosition);
    }
    #endregion
}
