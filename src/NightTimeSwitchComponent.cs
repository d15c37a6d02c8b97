/*
 * Links a placed track piece to the NightTimeSwitch lever that its AutoLoader generates. On Awake
 * it registers as an observer of that loader. When the loader reports AUTO_LOAD_COMPLETED, it
 * fetches the lever from the generated object and adds it to the current AmbienceController. Only
 * after that load do clicks and placing the piece call the controller's parameterless Switch.
 */
using System;
using ResourceAssetLoader;
using UnityEngine;
using Object = UnityEngine.Object;

public class NightTimeSwitchComponent: GridObjectComponent
{
    [SerializeField]
    protected TrackEvent m_Trigger;
    [SerializeField]
    protected TrackPieceComponent m_TrackPieceComponent;

    /// <summary>
    /// Set when loading completes. Clicks and placement send nothing until then.
    /// </summary>
    protected bool m_IsLoaded;

    protected NightTimeSwitch m_NightTimeSwitch;
    public NightTimeSwitch NightTimeSwitch => m_NightTimeSwitch;

    protected override void Awake()
    {
        base.Awake();
        
        Initialize();
    }

    public override void OnGridObjectPlaced(GridHandler gridHandler)
    {
        base.OnGridObjectPlaced(gridHandler);

        // A piece placed before its asset has finished loading does not trigger Switch.
        if (m_IsLoaded && ToolProvider.GetCurrentBuilderMode().AmbienceController != null)
        {
            ToolProvider.GetCurrentBuilderMode().AmbienceController.Switch();
        }
    }

    /// <summary>
    /// Callback when clicked.
    /// </summary>
    public override void OnClicked()
    {
        base.OnClicked();
        if (m_IsLoaded && ToolProvider.GetCurrentBuilderMode().AmbienceController != null)
        {
            ToolProvider.GetCurrentBuilderMode().AmbienceController.Switch();
        }
    }

    protected virtual void Initialize()
    {
        m_Trigger.Initialize(OnTriggered, null);
        m_TrackPieceComponent.AutoLoader.RegisterObserver(this);
    }

    protected void OnTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        
    }
    
    protected void OnLoadingDone()
    {
        m_IsLoaded = true;
        // The lever lives on the object the AutoLoader instantiated, not on this GameObject.
        m_NightTimeSwitch = m_TrackPieceComponent.AutoLoader.GeneratedGameObject.GetComponent<NightTimeSwitch>();
        
        if (ToolProvider.GetCurrentBuilderMode().AmbienceController != null)
        {
            ToolProvider.GetCurrentBuilderMode().AmbienceController.AddNightTimeSwitch(m_NightTimeSwitch);
        }
    }
    
    protected override void EnableTrackEvents()
    {
        base.EnableTrackEvents();
        m_Trigger.Enable();
    }

    protected override void DisableTrackEvents()
    {
        base.DisableTrackEvents();
        m_Trigger.Disable();
    }
    
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);
        
        // The exact type comparison means a subclass of AutoLoader will not match. The instance
        // check ignores other loaders, and the key check ignores other notifications. args must be
        // an sNotification here, or the cast throws.
        if (subject.GetType() == typeof(ResourceAssetLoader.AutoLoader))
        {
            if ((AutoLoader)subject == m_TrackPieceComponent.AutoLoader)
            {
                if (string.Equals(((sNotification)args).Key, AUTO_LOAD_COMPLETED))
                {
                    OnLoadingDone();
                }
            }

        }
    }
}
