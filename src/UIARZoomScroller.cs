using System.Collections.Generic;

/// <summary>
/// UIPanel that is the AR zoom scroller.
/// </summary>
public class UIARZoomScroller : UIPanel 
{
    /// <summary>
    /// Each button id maps to the zoom ratio sent to the AR controller: 0 is max at 0.6, 1 is
    /// medium at 0.2 and 2 is min at 0.04.
    /// </summary>
    protected const float MIN_MAX_BUTTON_VALUE_DIFF = 0.1f;
    public const int MAX_ZOOM_BUTTON_ID = 0;
    public const int MEDIUM_ZOOM_BUTTON_ID = 1;
    public const int MIN_ZOOM_BUTTON_ID = 2;
    public static readonly Dictionary<int, float> ZOOM_BUTTONS_TO_RATIOS_DICTIONARY = new Dictionary<int, float>()
    {
        {0, 0.6f},
        {1, 0.2f},
        {2, 0.04f}
    };

    [UnityEngine.SerializeField]
    protected UISlider m_Slider;

    [UnityEngine.SerializeField]
    protected ToggleButtonGroup m_ToggleButtonGroup;

    protected ARUIController m_ARUIController;

    /// <summary>
    /// Initialize the UIARZoomScroller.
    /// </summary>
    /// <param name="arUIController">Ar user interface controller instance</param>
    public void Init(ARUIController arUIController)
    {
        m_ARUIController = arUIController;
        m_ToggleButtonGroup.RegisterObserver(this);
    }

    public override void Show(bool playSFX = true, bool canPause = true)
    {
        base.Show(playSFX, canPause);
    }

    public override void Hide(float duration, bool playSFX = true, bool canPause = true)
    {
        base.Hide(duration, playSFX, canPause);
    }

    /// <summary>
    /// Callback when the user is pinch zooming.
    /// </summary>
    /// <param name="diff">Pinch zoom difference</param>
    public void OnPinchZoom(float diff)
    {
        m_Slider.Ratio += diff;
        m_ARUIController.OnZoomSliderMoved(m_Slider.Ratio);
    }

    /// <summary>
    /// Selects the min zoom button and applies 0.04 directly, without waiting for the button group
    /// to notify.
    /// </summary>
    public void ResetGridScale()
    {
        m_ToggleButtonGroup.SetActiveButton(MIN_ZOOM_BUTTON_ID);
        m_ARUIController.OnZoomSliderMoved(ZOOM_BUTTONS_TO_RATIOS_DICTIONARY[MIN_ZOOM_BUTTON_ID]);
    }

    /// <summary>
    /// Callback when the max zoom is reached.
    /// </summary>
    public void OnMaxZoomReached()
    {
    }

    /// <summary>
    /// Callback when the min zoom is reached.
    /// </summary>
    public void OnMinZoomReached()
    {
    }

    public void OnOtherZoomReached()
    {

    }

    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);
        if (aSubject is UISlider)
        {
            m_ARUIController.OnZoomSliderMoved(m_Slider.Ratio);
        }
        else if (aSubject is ToggleButtonGroup && aArgs != null)
        {
            // ToggleButtonGroup sends the selected index as a boxed int; ids outside the
            // dictionary are ignored.
            int selectionId = (int)aArgs;
            if (ZOOM_BUTTONS_TO_RATIOS_DICTIONARY.ContainsKey(selectionId))
            {
                float zoomRatio = ZOOM_BUTTONS_TO_RATIOS_DICTIONARY[selectionId];
                m_ARUIController.OnZoomSliderMoved(zoomRatio);
            }
        }
    }
}
