/*
 * Keeps the color ramps of the grid, camera background, carpet and themed UI elements in step with
 * a builder mode's theme. Blueprint builder modes get fixed grid and carpet textures looked up by
 * the builder mode's ID. Other builder modes pick textures from their majority item pack and
 * recompute them whenever a grid object is attached or removed or store data changes. Initialize
 * must run before InitializeForGameScene, which reuses its builder mode. UI targets arrive later,
 * when the game UI controller reports that its initialization is done.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuilderModeThemeHandler : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Only the grid handler is assigned in the Inspector; the other handlers and the UI list are
    /// filled at runtime.
    /// </summary>
    [Header("Components")]
    [SerializeField]
    private ColorRampBlendHandler m_GridColorBlendHandler;
    /// <summary>
    /// Set only by InitializeForGameScene for non-blueprint builder modes, so elsewhere it stays
    /// null and OnBuilderModeUpdated skips it.
    /// </summary>
    private ColorRampBlendHandler m_BackgroundColorBlendHandler;
    private ColorRampBlendHandler m_CarpetColorRampBlendHandler;

    /// <summary>
    /// Rebuilt from scratch by UpdateUIColorRampHandlers, so repeated initialization events do not
    /// duplicate entries.
    /// </summary>
    private List<ColorRampBlendHandler> m_UIColorBlendHandlers = new List<ColorRampBlendHandler>();
    private BuilderMode m_BuilderMode;
    private GameUIController m_GameUIController;

    /// <summary>
    /// Makes later Initialize calls no-ops, keeping the first builder mode and its event
    /// subscriptions.
    /// </summary>
    private bool m_HasInit;

    #endregion // Fields

#region Monobehaviour Functions

    /// <summary>
    /// Both references are null-checked because either initializer may never have run before
    /// destruction.
    /// </summary>
    private void OnDestroy()
    {
        if (m_BuilderMode != null)
        {
            m_BuilderMode.m_OnGridObjectAttached -= OnBuilderModeUpdated;
            m_BuilderMode.m_OnGridObjectRemoved -= OnBuilderModeUpdated;
            m_BuilderMode.m_OnStoreDataUpdated -= OnBuilderModeStoreDataUpdated;
        }
        if (m_GameUIController != null)
        {
            m_GameUIController.m_OnInitializationDone -= UpdateUIColorRampHandlers;
        }
    }

    #endregion // Monobehaviour Functions

    #region Public Methods
    
    /// <summary>
    /// A blueprint gets its grid texture once and subscribes to nothing, since its theme depends
    /// only on its ID.
    /// </summary>
    public void Initialize(BuilderMode builderMode)
    {
        if (!m_HasInit)
        {
            m_HasInit = true;

            m_BuilderMode = builderMode;

            if (m_BuilderMode.IsBlueprint)
            {
                m_GridColorBlendHandler.ChangeTexture(Global.ThemeHelper.GetGridTextureWithId(m_BuilderMode.ID), true, true);
            }

            else
            {
                m_BuilderMode.m_OnGridObjectAttached += OnBuilderModeUpdated;
                m_BuilderMode.m_OnGridObjectRemoved += OnBuilderModeUpdated;
                m_BuilderMode.m_OnStoreDataUpdated += OnBuilderModeStoreDataUpdated;
            }
        }
    }

    /// <summary>
    /// Dereferences m_BuilderMode without a check, so Initialize must have been called. Removing
    /// the handlers before adding them leaves each one subscribed exactly once, even after
    /// Initialize or a repeated call.
    /// </summary>
    public void InitializeForGameScene(GameUIController gameUIController)
    {
        m_BuilderMode.m_OnGridObjectAttached -= OnBuilderModeUpdated;
        m_BuilderMode.m_OnGridObjectRemoved -= OnBuilderModeUpdated;
        m_BuilderMode.m_OnStoreDataUpdated -= OnBuilderModeStoreDataUpdated;
        if (!m_BuilderMode.IsBlueprint)
        {
            m_BuilderMode.m_OnGridObjectAttached += OnBuilderModeUpdated;
            m_BuilderMode.m_OnGridObjectRemoved += OnBuilderModeUpdated;
            m_BuilderMode.m_OnStoreDataUpdated += OnBuilderModeStoreDataUpdated;
            m_BackgroundColorBlendHandler = m_BuilderMode.BuilderCamera.ColorRampBlendHandler;
        }
        else
        {
            m_GridColorBlendHandler.ChangeTexture(Global.ThemeHelper.GetGridTextureWithId(m_BuilderMode.ID), true, true);
        }

        // With a null argument, any previously stored controller and its subscription are kept.
        if(gameUIController != null)
        {
            m_GameUIController = gameUIController;

            // Same remove-then-add pattern, so UpdateUIColorRampHandlers runs only once per
            // initialization event.
            m_GameUIController.m_OnInitializationDone -= UpdateUIColorRampHandlers;
            m_GameUIController.m_OnInitializationDone += UpdateUIColorRampHandlers;
        }
    }

    public void SetCarpetColorRampBlendHandler(ColorRampBlendHandler newColorRampBlendHandler)
    {
        m_CarpetColorRampBlendHandler = newColorRampBlendHandler;

        // Make sure that the new target gets the updated coloration
        ForceRefreshColorThemedAssets();
    }

    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// Runs when the game UI controller finishes initializing. Its elements are only collected at
    /// that point.
    /// </summary>
    private void UpdateUIColorRampHandlers()
    {
        m_UIColorBlendHandlers.Clear();
        if(m_GameUIController != null)
        {
            m_UIColorBlendHandlers.AddRange(m_GameUIController.ColorThemedUIElements);
            // AR UI handlers are added only when an AR controller instance exists and reports
            // support.
            if (!ARController.IsInstanceNull && ARController.Instance.IsSupported)
            {
                m_UIColorBlendHandlers.AddRange(ARController.Instance.ARUIController.UIColorRampHandlers);
            }
            ForceRefreshColorThemedAssets();
        }
    }

    /// <summary>
    /// Reapplies the current theme after a target changes. For blueprints, this path never touches
    /// the background handler.
    /// </summary>
    private void ForceRefreshColorThemedAssets()
    {
        if (m_BuilderMode != null)
        {
            if (m_BuilderMode.IsBlueprint)
            {
                m_GridColorBlendHandler.ChangeTexture(Global.ThemeHelper.GetGridTextureWithId(m_BuilderMode.ID), true, true);
                for (int i = 0; i < m_UIColorBlendHandlers.Count; i++)
                {
                    Texture gridColorTexture = Global.ThemeHelper.GetGridTextureWithId(m_BuilderMode.ID);
                    m_UIColorBlendHandlers[i].ChangeTexture(gridColorTexture, true, true);
                }
                if (m_CarpetColorRampBlendHandler != null)
                {
                    Texture carpetColorTexture = Global.ThemeHelper.GetCarpetTextureWithId(m_BuilderMode.ID);
                    m_CarpetColorRampBlendHandler.ChangeTexture(carpetColorTexture, true, true);
                }
            }
            else
            {
                // The argument is ignored by OnBuilderModeUpdated, so null is enough.
                OnBuilderModeUpdated(null);
            }
        }
    }

    private void OnBuilderModeStoreDataUpdated()
    {
        OnBuilderModeUpdated(null);
    }
    /// <summary>
    /// Every call recolors all non-null targets from the majority item pack. Each handler receives
    /// its new texture and then StartLerping(false). For example, an empty builder mode with no
    /// majority pack falls back to the COUNTRYSIDE grid, background and carpet textures.
    /// </summary>
    private void OnBuilderModeUpdated(GridObject gridObject)
    {
        if (m_BuilderMode != null)
        {
            string majorityItemPack = m_BuilderMode.MajorityItemPack;
            if(string.IsNullOrEmpty(majorityItemPack))
            {
                majorityItemPack = "COUNTRYSIDE";
            }
            
            if (m_GridColorBlendHandler != null)
            {
                Texture gridColorTexture = Global.ThemeHelper.GetGridTextureWithId(majorityItemPack);
                m_GridColorBlendHandler.ChangeTexture(gridColorTexture, false, false);
                m_GridColorBlendHandler.StartLerping(false);
            }

            if (m_BackgroundColorBlendHandler != null)
            {
                Texture backgroundColorTexture = Global.ThemeHelper.GetBackgroundTextureWithId(majorityItemPack);
                m_BackgroundColorBlendHandler.ChangeTexture(backgroundColorTexture, false, false);
                m_BackgroundColorBlendHandler.StartLerping(false);
            }

            // UI elements share the grid texture rather than having their own lookup.
            for (int i = 0; i < m_UIColorBlendHandlers.Count; i++)
            {
                Texture gridColorTexture = Global.ThemeHelper.GetGridTextureWithId(majorityItemPack);
                m_UIColorBlendHandlers[i].ChangeTexture(gridColorTexture, false, false);
                m_UIColorBlendHandlers[i].StartLerping(false);
            }

            if (m_CarpetColorRampBlendHandler != null)
            {
                Texture carpetColorTexture = Global.ThemeHelper.GetCarpetTextureWithId(majorityItemPack);
                m_CarpetColorRampBlendHandler.ChangeTexture(carpetColorTexture, false, false);
                m_CarpetColorRampBlendHandler.StartLerping(false);
            }
        }
    }
    #endregion // Private Methods
}
