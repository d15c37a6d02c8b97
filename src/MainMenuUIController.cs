/*
 * Drives the main-menu button layer. Initialize registers this instance with ToolProvider and
 * wires each UIButton to a private handler, and each handler forwards to a public Action, so
 * outside code subscribes to those Actions rather than to the buttons. ShowPanels chooses which
 * action panel to reveal (showcase, new-grid or play) from the selected tray item's type and saved
 * state, and HidePanels reverses it. The shared m_IsHidden flag makes the settings and collection
 * group change only when the menu moves between hidden and shown. Initialize has to run before
 * ShowPanels or HidePanels, because it subscribes the handlers and starts m_IsHidden at true.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

using TelraTia.IxteLio;

public class MainMenuUIController : MonoBehaviour 
{
  /// <summary>
  /// Holds nine store item ids, each mapped to a display title; the blueprint maps below also have
  /// a COUNTRYSIDE entry, which this map lacks.
  /// </summary>
  public static readonly Dictionary<string, string> ItemIdToTitleName = new Dictionary<string, string> 
  {
    { "MINI_PACK_1", "IRON BERT'S MINI PACK" },
    { "MINI_PACK_2", "HIRO'S MINI PACK" },
    { "MINI_PACK_3", "VICTOR'S MINI PACK" },
    { "MINI_PACK_4", "MILLIE'S MINI PACK" },
    { "AQUA_PARK", "SPENCER'S AQUA PARK" },
    { "JURASSIC_COVE", "JAMES' JURASSIC COVE" },
    { "SPOOKY_FOREST", "PERCY'S SPOOKY FOREST" },
    { "WINTER_WONDERLAND", "GORDON'S WINTER WONDERLAND" },
    { "CITY_BLOCK", "TOBY'S CITY BLOCK" }
  };

  /// <summary>
  /// Same keys as ItemIdToTitleName, but each id maps to a title sprite name instead of a display
  /// title.
  /// </summary>
  public static readonly Dictionary<string, string> ItemIdToTitleSprite = new Dictionary<string, string>
  {
    { "MINI_PACK_1", "IronBertTitleMM" },
    { "MINI_PACK_2", "HiroTitleMM" },
    { "MINI_PACK_3", "VictorTitleMM" },
    { "MINI_PACK_4", "MillieTitleMM" },
    { "AQUA_PARK", "SpencerTitleMM" },
    { "JURASSIC_COVE", "JamesTitleMM" },
    { "SPOOKY_FOREST", "PercyTitleMM" },
    { "WINTER_WONDERLAND", "GordonTitleMM" },
    { "CITY_BLOCK", "TobyTitleMM" }
  };

  /// <summary>
  /// Covers ten ids, COUNTRYSIDE included; for several ids the title here differs from the one in
  /// ItemIdToTitleName.
  /// </summary>
  public static readonly Dictionary<string, string> ItemIdToBluePrintTitleName = new Dictionary<string, string> 
  {
    { "COUNTRYSIDE", "COUNTRYSIDE" },
    { "MINI_PACK_1", "IRON BERT'S MINI PACK" },
    { "MINI_PACK_2", "HIRO'S MINI PACK" },
    { "MINI_PACK_3", "VICTOR'S MINI PACK" },
    { "MINI_PACK_4", "MILLIE'S MINI PACK" },
    { "AQUA_PARK", "AQUA PARK Booklet" },
    { "JURASSIC_COVE", "JURASSIC COVE" },
    { "SPOOKY_FOREST", "SPOOKY FOREST" },
    { "WINTER_WONDERLAND", "WINTER WONDERLAND" },
    { "CITY_BLOCK", "CITY BLOCK" }
  };

  /// <summary>
  /// COUNTRYSIDE maps to the same sprite name as CITY_BLOCK.
  /// </summary>
  public static readonly Dictionary<string, string> ItemIdToBluePrintTitleSprite = new Dictionary<string, string> 
  {
    { "COUNTRYSIDE", "TobyTitleMM" },
    { "MINI_PACK_1", "IronBertTitleMM" },
    { "MINI_PACK_2", "HiroTitleMM" },
    { "MINI_PACK_3", "VictorTitleMM" },
    { "MINI_PACK_4", "MillieTitleMM" },
    { "AQUA_PARK", "SpencerTItleMM" },
    { "JURASSIC_COVE", "JamesTitleMM" },
    { "SPOOKY_FOREST", "PercyTitleMM" },
    { "WINTER_WONDERLAND", "GordonTitleMM" },
    { "CITY_BLOCK", "TobyTitleMM" }
  };

  /// <summary>
  /// ShowShowcaseButton writes these names into the showcase IconedActionButton, using each pair as
  /// its up and down sprite names.
  /// </summary>
  private const string LOCK_SPRITE_NAME = "Button_Lock_Up";
  private const string LOCK_PRESSED_SPRITE_NAME = "Button_Lock_Down";
  private const string PLAY_SPRITE_NAME = "Button_Play_Down";
  private const string PLAY_PRESSED_SPRITE_NAME = "Button_Play_Up";
  private const string FREE_SPRITE_NAME = "BuyButton";
  private const string FREE_PRESSED_SPRITE_NAME = "BuyButtonPress";
  private const string LOCK_BUTTON_SPRITE_NAME = "Lock_V02";
  private const string LOCK_BUTTON_PRESSED_SPRITE_NAME = "LockPress_V02";
  /// <summary>
  /// Delay in seconds that ShowPanels passes to ShowPlayButton for a booklet that is not yet open;
  /// an already opened booklet gets a delay of 0.
  /// </summary>
  private const float BOOKLET_OPENING_DURATION = 1.0f;

  /// <summary>
  /// SetSeasonalContent applies this scale and position only in the iPhone tray layout, using 1.4
  /// on all three axes; other layouts keep the anchor's existing transform.
  /// </summary>
  private const float SEASONAL_CONTENT_IPHONE_SCALE_MULTIPLIER = 1.4f;
  private Vector3 SEASONAL_CONTENT_IPHONE_POSITION = new Vector3(4.0f, 5.0f, -4.0f);

  /// <summary>
  /// Fallback for MaxAnimationTime when none of the six panels it reads is assigned.
  /// </summary>
  private const float DEFAULT_UI_ANIMATION_TIME = 0.3f;

  #region Events Delegates
  /// <summary>
  /// Owners assign these public hooks. Each private handler null-checks its action before invoking
  /// it, so a tap with no subscriber does nothing beyond the handler's own side effects.
  /// </summary>
  public Action m_OnPlayButtonFired;
  public Action m_OnPlayBluePrintFired;
  public Action m_OnNewButtonFired;
  public Action m_OnShowcaseButtonFired;
  public Action m_OnSettingsButtonFired;
  public Action m_OnCollectionButtonFired;
  public Action m_OnBackButtonFired;
  public Action m_OnBagExplosionDone;
  public Action m_OnAutoScrollLeftButtonfired;
  public Action m_OnAutoScrollRightButtonfired;
  #endregion

  #region Play Button

  [Header("Play Button")]
  [SerializeField] private UIScaleButtonPanel m_PlayButtonPanel;
  [SerializeField] private UIButton m_PlayButton;
  #endregion

  #region New Builder Mode Button

  [Header("New Builder Mode Button")]
  [SerializeField] private NewGridButtonController m_NewGridButtonController;
  #endregion

  #region Bomb Button

  [Header("Bomb Button")] 
  [SerializeField] private BombDeletionBehaviour m_BombDeletionBehaviour;

  public BombDeletionBehaviour BombDeletionBehaviour
  {
    get { return m_BombDeletionBehaviour; }
  }

  [SerializeField] private UIPanel m_BombButtonPanel;

  public UIPanel CollectionPanel
  {
    get { return m_CollectionPanel; }
  }

  /// <summary>
  /// Reads the bomb panel's own IsHidden rather than m_IsHidden, so it also reflects ShowPlayButton
  /// and ShowNewGridButton toggling the bomb panel by itself.
  /// </summary>
  public bool IsBombPanelShown
  {
    get { return !m_BombButtonPanel.IsHidden; }
  }

  public UIPanel BombPanel
  {
    get { return m_BombButtonPanel; }
  }
  #endregion

  #region Showcase Button

  [Header("Showcase Button")]
  [SerializeField] private UIPanel m_ShowcasePlayPanel;
  [SerializeField] private UIButton m_ShowcasePlayButton;
  [SerializeField] private BudgeSprite m_ShowcaseBackground;
  [SerializeField] private LocalizedText m_ShowcaseTitleText;
  [SerializeField] private Renderer m_TextFree;

  //Seasonal Event Specific
  [SerializeField] private Transform m_SeasonalContentAnchor;
  [SerializeField] private SeasonalContentHandler m_SeasonalContentHandler;

  private string m_FreePack = string.Empty;
  public string FreePack
  {
    get { return m_FreePack; }
    set { m_FreePack = value; }
  }
  #endregion

  #region Settings Button
  [Header("Settings Button")]
  [SerializeField] private UIPanel m_SettingsPanel;
  [SerializeField] private UIButton m_SettingsButton;
  #endregion

  #region Collection Button

  [Header("Collection Button")]
  [SerializeField] private UIPanel m_CollectionPanel;
  [SerializeField] private UIButton m_CollectionButton;
  [SerializeField] private ButtonGlowHint m_CollectionNewItemEffect;
  #endregion

  #region Back Button

  [Header("Back Button")]
  [SerializeField] private UIPanel m_BackPanel;
  [SerializeField] private UIButton m_BackButton;
  #endregion

  #region Other VisualComponents for Main Menu View
  [Header("Other VisualComponents")]
  [SerializeField] private GameObject m_VignetteFrame;
  [SerializeField] private GameObject m_Darken;
  #endregion

  #region AutoScroll Left And Right button
  [Header("Aut Scroll Left & Right")]
  [SerializeField] private UIButton m_AutoScrollLeft;
  [SerializeField] private UIButton m_AutoScrollRight;
  #endregion

  /// <summary>
  /// Longest duration among the assigned panels: for example back 0.3, play 0.5 and settings 0.4
  /// give 0.5. The play panel adds its AnimationDuration property and the others add their
  /// m_AnimationDuration field; the new-grid panel is not counted. A new list is built on each
  /// read.
  /// </summary>
  public float MaxAnimationTime
  {
    get
    {
      List<float> list = new List<float>();
      if (m_BackPanel != null)
        list.Add(m_BackPanel.m_AnimationDuration);
      if (m_BombButtonPanel != null)
        list.Add(m_BombButtonPanel.m_AnimationDuration);
      if (m_CollectionPanel != null)
        list.Add(m_CollectionPanel.m_AnimationDuration);
      if (m_PlayButtonPanel != null)
        list.Add(m_PlayButtonPanel.AnimationDuration);
      if (m_SettingsPanel != null)
        list.Add(m_SettingsPanel.m_AnimationDuration);          
      if (m_ShowcasePlayPanel != null)
        list.Add(m_ShowcasePlayPanel.m_AnimationDuration);     

      return list.Count > 0 ? Mathf.Max(list.ToArray()) : DEFAULT_UI_ANIMATION_TIME;
    }
  }

  /// <summary>
  /// True while the settings and collection group is hidden. ShowPanels shows that group only when
  /// this flag is true, and HidePanels returns early while it is true unless the hide is forced.
  /// </summary>
  private bool m_IsHidden;
  /// <summary>
  /// Records whether SetMoreAppsButton last showed the Marketing button, so repeated show or hide
  /// calls reach Marketing only once per change.
  /// </summary>
  private bool m_MoreAppsShown;
  private Tweener m_PulseCollection;

  #region Framework Functions

  /// <summary>
  /// Keeps the vignette and the darken overlay off until Initialize or SetDarken turns them on.
  /// m_Darken is not null-checked, so it must be assigned.
  /// </summary>
  private void Awake()
  {
    if (m_VignetteFrame != null)
      m_VignetteFrame.SetActive(false);

    m_Darken.SetActive(false);
  }

  /// <summary>
  /// Clears the ToolProvider registration only while it still points to this instance, so another
  /// controller that registered itself later stays registered. It then releases the references held
  /// in the public actions.
  /// </summary>
  protected void OnDestroy()
  {
    if (ToolProvider.GetMainMenuUIController() != null &&
        ToolProvider.GetMainMenuUIController() == this)
    {
      ToolProvider.SetMainMenuUiController(null);
    }
    m_OnPlayButtonFired = null;
    m_OnPlayBluePrintFired = null;
    m_OnNewButtonFired = null;
    m_OnShowcaseButtonFired = null;
    m_OnSettingsButtonFired = null;
    m_OnCollectionButtonFired = null;
    m_OnBackButtonFired = null;
    if (m_PulseCollection != null)
    {
      m_PulseCollection = null;
    }
    m_OnAutoScrollLeftButtonfired = null;
    m_OnAutoScrollRightButtonfired = null;
  }

  #endregion

  #region functions

  public void Initialize()
  {
    // From here on, ToolProvider.GetMainMenuUIController returns this instance until OnDestroy
    // clears it.
    ToolProvider.SetMainMenuUiController(this);

    if(m_VignetteFrame != null)
      m_VignetteFrame.SetActive(true);

    m_PlayButton.SetActive(true);

    m_BombDeletionBehaviour.Initialize();

    // Each button's handler is removed before it is added, so calling Initialize again leaves one
    // subscription per handler.
    m_PlayButton.ButtonFiredResponse -= OnPlayButtonFired;
    m_PlayButton.ButtonFiredResponse += OnPlayButtonFired;

    // The new-grid button is wired through its controller, which applies the same remove-then-add
    // step.
    m_NewGridButtonController.RegisterButtonFiredResponse(new UIButtonResponse(OnNewButtonFired));

    m_ShowcasePlayButton.ButtonFiredResponse -= OnShowcasePlayButtonFired;
    m_ShowcasePlayButton.ButtonFiredResponse += OnShowcasePlayButtonFired;

    m_SettingsButton.ButtonFiredResponse -= OnSettingsButtonFired;
    m_SettingsButton.ButtonFiredResponse += OnSettingsButtonFired;

    m_CollectionButton.ButtonFiredResponse -= OnCollectionButtonFired;
    m_CollectionButton.ButtonFiredResponse += OnCollectionButtonFired;

    m_BackButton.ButtonFiredResponse -= OnBackButtonFired;
    m_BackButton.ButtonFiredResponse += OnBackButtonFired;

    m_AutoScrollLeft.ButtonFiredResponse -= OnAutoScrollLeftButtonFired;
    m_AutoScrollLeft.ButtonFiredResponse += OnAutoScrollLeftButtonFired;

    m_AutoScrollRight.ButtonFiredResponse -= OnAutoScrollRightButtonFired;
    m_AutoScrollRight.ButtonFiredResponse += OnAutoScrollRightButtonFired;

    // Starts hidden so that the first ShowPanels call reveals the settings and collection panels.
    m_IsHidden = true;

    // Any non-empty saved value under NewItemsInCollection starts the glow hint on the collection
    // button; an empty or missing value stops it.
    if (!string.IsNullOrEmpty(SaveManager.Instance.Load("NewItemsInCollection", string.Empty)))
    {
      m_CollectionNewItemEffect.PlayEffect();
    }
    else
    {
      m_CollectionNewItemEffect.StopEffect();
    }
  }

  /// <summary>
  /// Past the guard, it always hides the play, new-grid, bomb, showcase and back panels. With
  /// builderModeRelatedOnly set, the settings and collection panels and the More Apps button are
  /// left alone, but m_IsHidden is still set, so the next ShowPanels shows settings and collection
  /// again. forceHideMoreApps bypasses the already-hidden guard and is passed on as a forced hide.
  /// </summary>
  public void HidePanels(bool builderModeRelatedOnly = false, bool forceHideMoreApps = false)
  {

    if (m_IsHidden && !forceHideMoreApps)
      return;

    m_IsHidden = true;

    m_PlayButtonPanel.Hide();

    m_NewGridButtonController.Hide();

    // The bomb wick is reset each time the bomb panel is hidden here, and ShowNewGridButton does
    // the same.
    m_BombButtonPanel.Hide(true, true);
    if(m_BombDeletionBehaviour != null)
      m_BombDeletionBehaviour.ResetBombWick();

    m_ShowcasePlayPanel.Hide(true, true);
    m_SeasonalContentAnchor.gameObject.SetActive(false);

    m_BackPanel.Hide(true, true);

    if (builderModeRelatedOnly == false)
    {
      m_SettingsPanel.Hide(true, true);
      m_CollectionPanel.Hide(true, true);
      SetMoreAppsButton(false, forceHideMoreApps);
    }
  }

  /// <summary>
  /// Nothing is shown until the saved flag FTUX_COMPLETED is true. Store boxes get the locked
  /// showcase button. Builder-mode items get the play button if they have saved content and the
  /// new-grid button otherwise. Booklets get the play button, delayed unless already opened. Any
  /// other item type changes no action panel.
  /// </summary>
  public void ShowPanels(string selectedItemId, BuilderModeTrayDataItem.ItemType selectedItemType = BuilderModeTrayDataItem.ItemType.BUILDER_MODE, bool isBookletAndAlreadyOpened = false)
  {
    if (SaveManager.Instance.Load("FTUX_COMPLETED", false) == false)
    {
      return;
    }

    if (selectedItemType == BuilderModeTrayDataItem.ItemType.STORE_BOX ||
      selectedItemType == BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX)
    {
      ShowShowcaseButton(true, false, selectedItemId);
    }
    else if (selectedItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE)
    {
      // The checks short-circuit in order, so GetBuilderMode runs only for an id that GridLoader
      // reports as existing; the new-grid button covers EmptyBuilder, unknown ids and grids with
      // no snap objects.
      if (selectedItemId == "EmptyBuilder" || 
          GridLoader.DoesBuilderModeIdExist(selectedItemId) == false ||
          ToolProvider.GetBuilderMode(selectedItemId).SnapGridObjects.Count == 0)
      {
        ShowNewGridButton();
      }
      else
      {
        ShowPlayButton(selectedItemId);
      }
    }
    else if (selectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET)
    {
      if(isBookletAndAlreadyOpened == true)
        ShowPlayButton(selectedItemId, 0);
      else
        ShowPlayButton(selectedItemId, BOOKLET_OPENING_DURATION);
    }
    
    // The settings and collection group is shown only when moving from hidden to shown. Picking
    // another item while the menu is shown only repeats the action-panel choice above.
    if (m_IsHidden == true)
    {
      m_IsHidden = false;

      m_SettingsPanel.Show(true, true);

      m_CollectionPanel.Show(true, true);

      SetMoreAppsButton(true, false);

      m_BackPanel.Hide(true, true);
    }
  }

  /// <summary>
  /// Only sets the collection button's local scale back to one on each axis.
  /// </summary>
  public void PulseCollectionButton()
  {       
    if (m_CollectionButton != null)
    {
      m_CollectionButton.transform.localScale = Vector3.one;
    }
  }

  public void SetDarken(bool visible)
  {
    m_Darken.SetActive(visible);
  }

  /// <summary>
  /// Both scroll buttons are toggled together; their handlers also ignore taps unless the current
  /// view is a MainMenuView.
  /// </summary>
  public void SetAutoScrollButtonStatus(bool buttonsActivated)
  {
    m_AutoScrollLeft.gameObject.SetActive(buttonsActivated);
    m_AutoScrollRight.gameObject.SetActive(buttonsActivated);
  }
  #endregion

  /// <summary>
  /// Sets the blueprint reward flag on WinnableObjectManager first, so it is already set when the
  /// collection tap's telemetry and subscriber run.
  /// </summary>
  protected void OnBagMoveDone()
  {
    Singleton<WinnableObjectManager>.Instance.IsWinningBlueprintReward = true;
    OnCollectionButtonFired();
  }

  #region delegates

  private void OnPlayButtonFired()
  {
    if (m_OnPlayButtonFired != null)
      m_OnPlayButtonFired();
  }

  private void OnPlayBluePrintFired()
  {
    if (m_OnPlayBluePrintFired != null)
    {
      m_OnPlayBluePrintFired();
    }
  }

  /// <summary>
  /// Telemetry is sent before the subscriber runs, even when no subscriber is assigned.
  /// </summary>
  private void OnNewButtonFired()
  {
    Telemetry.NewGrid_Started();

    if (m_OnNewButtonFired != null)
    {
      m_OnNewButtonFired();
    }
  }

  private void OnShowcasePlayButtonFired()
  {
    if (m_OnShowcaseButtonFired != null)
      m_OnShowcaseButtonFired();
  }

  private void OnSettingsButtonFired()
  {
    // Store settings configuration is refreshed before the settings subscriber runs.
    GenericFunctions.UpdateStoreSettingsConfigurations();

    if (m_OnSettingsButtonFired != null)
      m_OnSettingsButtonFired();
  }

  /// <summary>
  /// A running pulse tween is stopped and dropped before the tap is forwarded; with true, DOTween's
  /// Kill completes the tween first, so the button ends in the tween's final state.
  /// </summary>
  private void OnCollectionButtonFired()
  {
    Telemetry.Collection_Tapped();

    if (m_PulseCollection != null)
    {
      m_PulseCollection.Kill(true);
      m_PulseCollection = null;
    }

    if (m_OnCollectionButtonFired != null)
      m_OnCollectionButtonFired();
  }

  private void OnBackButtonFired()
  {
    if (m_OnBackButtonFired != null)
    {
      m_OnBackButtonFired();
    }
  }

  private void OnAutoScrollLeftButtonFired()
  {
    // The as-cast gives null for any other view type, so taps are ignored unless FlowManager's
    // current view is a MainMenuView.
    if ((FlowManager.Instance.CurrentView as MainMenuView) == null)
      return;

    if (m_OnAutoScrollLeftButtonfired != null)
    {
      m_OnAutoScrollLeftButtonfired();
    }
  }

  private void OnAutoScrollRightButtonFired()
  {
    if ((FlowManager.Instance.CurrentView as MainMenuView) == null)
      return;

    if (m_OnAutoScrollRightButtonfired != null)
    {
      m_OnAutoScrollRightButtonfired();
    }
  }
  #endregion

  #region private functions

  /// <summary>
  /// Shows the button only if it is not already shown and hides it only if it is shown; force
  /// applies only to the hide. If Marketing.Instance is null, the method returns and
  /// m_MoreAppsShown keeps its value.
  /// </summary>
  private void SetMoreAppsButton(bool show, bool force = false)
  {
    // Marketing will be null if it's been destroyed while the user is still on this screen
    if (Marketing.Instance == null)
      return;

    // SHOW MORE APPS BUTTON

    if (show && !m_MoreAppsShown)
    {
      m_MoreAppsShown = true;
      Marketing.ShowMoreAppsButton("MainMenu", "Prefabs/MoreApps/MainMenu_MoreAppsAnchor");
    }

    // HIDE MORE APPS BUTTON

    else if (!show && m_MoreAppsShown)
    {
      m_MoreAppsShown = false;
      Marketing.HideMoreAppsButton(force);
    }
  }

  /// <summary>
  /// Shows only the new-grid button and hides the play, showcase, bomb and back panels; it leaves
  /// the settings and collection group to ShowPanels.
  /// </summary>
  private void ShowNewGridButton()
  {
    m_NewGridButtonController.Show();

    m_PlayButtonPanel.Hide();

    m_ShowcasePlayPanel.Hide(true, true);

    m_BombButtonPanel.Hide(true, true);

    if(m_BombDeletionBehaviour != null)
      m_BombDeletionBehaviour.ResetBombWick();

    m_BackPanel.Hide(true, true);
  }

  /// <summary>
  /// There are three sprite setups. A locked seasonal pack gets the buy-button sprites, the
  /// seasonal content and the free text; an unlocked item gets the lock-named button sprites with
  /// the play icon; any other locked item gets the lock icon and the lock button sprites.
  /// ShowPanels always passes isLocked true and no deletion button.
  /// </summary>
  private void ShowShowcaseButton(bool isLocked, bool showDeletionButton, string selectedItemId)
  {
    m_ShowcasePlayPanel.Show(true, true);

    m_NewGridButtonController.Hide();

    m_PlayButtonPanel.Hide();

    m_BackPanel.Hide(true, true);

    // The cast throws InvalidCastException unless the serialized button is an IconedActionButton.
    IconedActionButton uiButton = (IconedActionButton)m_ShowcasePlayButton;

    // The free text and the seasonal anchor are turned off first, so only the seasonal branch
    // turns them back on.
    m_TextFree.enabled = false;

    m_SeasonalContentAnchor.gameObject.SetActive(false);

    if (isLocked && GenericFunctions.IsSeasonalPack(selectedItemId))
    {
      uiButton.m_ButtonUpSpriteName = FREE_SPRITE_NAME;
      uiButton.m_ButtonDownSpriteName = FREE_PRESSED_SPRITE_NAME;
      uiButton.SwitchSprite(uiButton.m_ButtonUpSpriteName);

      //Set Seasonal content
      SetSeasonalContent();
      m_TextFree.enabled = true;
      
    }
    else if (!isLocked)
    {
      uiButton.m_ButtonUpSpriteName = LOCK_SPRITE_NAME;
      uiButton.m_ButtonDownSpriteName = LOCK_PRESSED_SPRITE_NAME;

      uiButton.m_IconUpSpriteName = PLAY_SPRITE_NAME;
      uiButton.m_IconDownSpriteName = PLAY_PRESSED_SPRITE_NAME;
      uiButton.SwitchIconSprite(uiButton.m_IconUpSpriteName);

      uiButton.SwitchSprite(uiButton.m_ButtonUpSpriteName);
    }
    else
    {
      uiButton.m_IconUpSpriteName = LOCK_SPRITE_NAME;
      uiButton.m_IconDownSpriteName = LOCK_PRESSED_SPRITE_NAME;
      uiButton.SwitchIconSprite(uiButton.m_IconUpSpriteName);

      uiButton.m_ButtonUpSpriteName = LOCK_BUTTON_SPRITE_NAME;
      uiButton.m_ButtonDownSpriteName = LOCK_BUTTON_PRESSED_SPRITE_NAME;
      uiButton.SwitchSprite(uiButton.m_ButtonUpSpriteName);
    }

    if (showDeletionButton)
    {
      m_BombButtonPanel.Show(true, true);
    }
  }

  private void ShowPlayButton(string builderModeId, float delay = 0f)
  {
    // Show gets 0.5f together with the delay, which lets the booklet path postpone the panel.
    m_PlayButtonPanel.Show(0.5f, delay);

    m_ShowcasePlayPanel.Hide(true, true);

    m_NewGridButtonController.Hide();

    m_BackPanel.Hide(true, true);

    // The bomb panel appears for any id that does not contain the blueprint base id. For a
    // blueprint id it appears only when GridLoader finds the id with the true flag and
    // ToolProvider returns a builder mode, so a blueprint id GridLoader does not find gets the
    // play button without the bomb.
    if ((builderModeId.Contains(Global.Blueprints.BlueprintBaseID) == false) ||
        (GridLoader.DoesBuilderModeIdExist(builderModeId, true) && ToolProvider.GetBuilderMode(builderModeId) != null))
    {
      m_BombButtonPanel.Show(true, true);

      if(m_BombDeletionBehaviour != null)
        m_BombDeletionBehaviour.AssignBuilderMode(builderModeId);
    }
  }

  /// <summary>
  /// Applies the iPhone scale and position before activating the anchor, then starts the handler's
  /// animation.
  /// </summary>
  private void SetSeasonalContent()
  {
    if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE) 
    {
      m_SeasonalContentAnchor.transform.localScale = new Vector3(SEASONAL_CONTENT_IPHONE_SCALE_MULTIPLIER, SEASONAL_CONTENT_IPHONE_SCALE_MULTIPLIER, SEASONAL_CONTENT_IPHONE_SCALE_MULTIPLIER);
      m_SeasonalContentAnchor.transform.localPosition = SEASONAL_CONTENT_IPHONE_POSITION;
    }

    m_SeasonalContentAnchor.gameObject.SetActive(true);

    TryAnimateSeasonalContent();
  }

  /// <summary>
  /// Skipped when no handler is assigned.
  /// </summary>
  private void TryAnimateSeasonalContent()
  {
    if (m_SeasonalContentHandler != null)
      m_SeasonalContentHandler.Play();
  }

  private void StopSeasonalContent()
  {
    if (m_SeasonalContentHandler != null)
      m_SeasonalContentHandler.Stop();
  }
  #endregion
}
