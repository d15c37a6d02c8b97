/*
 * Subscribes a button's fired event while the whistle is active and, on each press, sends a
 * whistle notification to the train the navigation camera has selected.
 */
using UnityEngine;

/// <summary>
/// The driver-mode whistle button: while active, a press tells the driven train "WhistleEvent",
/// which its WhistleComponent plays.
/// </summary>
public class Whistle : MonoBehaviour
{
    public const string WHISTLE_EVENT = "WhistleEvent";

    [SerializeField]
    protected UIButton m_Button;

    public void
    ActivateWhistle()
    {
        if (m_Button != null)
        {
            m_Button.ButtonFiredResponse -= OnWhistlePressed;
            // Removing the handler first keeps repeated activations from subscribing it twice, so
            // one press sends one event.
            m_Button.ButtonFiredResponse += OnWhistlePressed;
        }
    }

    public void
    DeactivateWhistle()
    {
        if (m_Button != null)
        {
            m_Button.ButtonFiredResponse -= OnWhistlePressed;
        }
    }

    public void
    OnWhistlePressed()
    {
        GameUIController gameUIController = ToolProvider.GetGameUIController();
        // Any missing link in this chain ends the press with nothing sent; a null selected train
        // below does the same.
        if (gameUIController == null || gameUIController.NavigationHandler == null || gameUIController.NavigationHandler.NavigationCamera == null)
        {
            return;
        }
        BasicTrain train = gameUIController.NavigationHandler.NavigationCamera.SelectedTrain;
        if (train != null)
        {
            train.TrainEventHandler.HandleEvent(new sNotification(WHISTLE_EVENT));
        }
    }
}
