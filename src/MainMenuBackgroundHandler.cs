/*
 * Recolours the main menu each time its scroller snaps to an item. The background ramp gets a
 * background texture and every UI ramp gets a grid texture, both picked from the snapped item's
 * theme. Initialize subscribes to the view's snap event once and starts the background ramp, and
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuBackgroundHandler : MonoBehaviour
{
    // INSPECTOR SERIALIZED FIELDS
    [Header("Color Ramp Blend Handlers")]
    [SerializeField]
    private ColorRampBlendHandler m_BackgroundColorRampBlendHandler;
    [SerializeField]
    private List<ColorRampBlendHandler> m_UIColorRampHandlers;

    // PROPERTIES
    public ColorRampBlendHandler BackgroundColorRampHandler { get { return m_BackgroundColorRampBlendHandler; } }

    // MEMBER FIELDS
    private MainMenuView m_MainMenuView;
    private bool m_HasInit = false;



    // FUNCTIONS
    // ---------------------------------------------------------------------------




    //Unity functions
    //---------------------------------
    void OnDestroy()
    {
        // m_MainMenuView is set only by Initialize, so this skips unsubscribing when Initialize
        // never ran.
        if (m_MainMenuView != null)
        {
            m_MainMenuView.m_OnScrollerSnapped -= UpdateTextures;
        }
    }

    // General functions
    //---------------------------------

    public void Initialize(MainMenuView mainMenuView)
    {
        // Repeat calls are ignored, so the event has one subscription and the first view passed in
        // stays in use.
        if (m_HasInit) return;

        m_HasInit = true;
        m_MainMenuView = mainMenuView;
        m_MainMenuView.m_OnScrollerSnapped += UpdateTextures;
        
        m_BackgroundColorRampBlendHandler.Initialize();
    }

    private void UpdateTextures(string itemId)
    {
        SetBackgroundTexture(itemId);
        SetUIElementsTexture(itemId);
    }

    private void SetBackgroundTexture(string itemId)
    {
        Texture verticalColourChart = null;
        // A builder mode that is not a blueprint is themed by its majority item pack, falling back
        // to "COUNTRYSIDE" when that is null or empty; blueprints and items without a builder mode
        // use their own id as the theme id.
        if (ToolProvider.GetBuilderMode(itemId) != null && !ToolProvider.GetBuilderMode(itemId).IsBlueprint)
        {
            string packId = ToolProvider.GetBuilderMode(itemId).MajorityItemPack;
            if (string.IsNullOrEmpty(packId))
                packId = "COUNTRYSIDE";
            verticalColourChart = Global.ThemeHelper.GetBackgroundTextureWithId(packId);
        }
        else
        {
            verticalColourChart = Global.ThemeHelper.GetBackgroundTextureWithId(itemId);
        }

        m_BackgroundColorRampBlendHandler.ChangeTexture(verticalColourChart, false, false);
        m_BackgroundColorRampBlendHandler.StartLerping(false);
    }

    private void SetUIElementsTexture(string itemId)
    {
        Texture horizontalColourChart = null;
        // Same theme choice as SetBackgroundTexture, but resolved to the grid texture for that id.
        if (ToolProvider.GetBuilderMode(itemId) != null && !ToolProvider.GetBuilderMode(itemId).IsBlueprint)
        {
            string packId = ToolProvider.GetBuilderMode(itemId).MajorityItemPack;
            if (string.IsNullOrEmpty(packId))
                packId = "COUNTRYSIDE";
            horizontalColourChart = Global.ThemeHelper.GetGridTextureWithId(packId);
        }
        else
        {
            horizontalColourChart = Global.ThemeHelper.GetGridTextureWithId(itemId);
        }

        // Every UI ramp handler receives the same texture and starts lerping at once, so they
        // blend in step.
        for (int i = 0; i < m_UIColorRampHandlers.Count; i++)
        {
            m_UIColorRampHandlers[i].ChangeTexture(horizontalColourChart, false, false);
            m_UIColorRampHandlers[i].StartLerping(false);
        }
    }

}
