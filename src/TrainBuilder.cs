/*
 * Builds the visual body of a train: Initialize lets a subclass choose an archetype, loads the
 * matching body under the body anchor, gathers the renderers beneath it and gives them one copy of
 * the skin material. The gathered renderer list is the state that the show, hide, skin and
 * highlight methods share. Highlighting swaps each renderer's layer and relies on
 * SaveInitialRendererLayers having first recorded the original layer names, index by index.
 */
using System.Collections.Generic;
using UnityEngine;
using ResourceAssetLoader;
using TelraTia.Extensions;


public class TrainBuilder : Observer
{
    private const string HIGHLIGHTED_LAYER = "HighLighted";

    [Header("Components")]
    [SerializeField]
    protected Transform m_BodyAnchor;

    [SerializeField]
    protected Loader m_BodyLoader;

    [SerializeField]
    protected List<AutoLoader> m_AutoLoaders = new List<AutoLoader>();

    /// <summary>
    /// Initialize appends to this list, so each call adds the new body's renderers after any
    /// already listed.
    /// </summary>
    protected List<Renderer> m_Renderers = new List<Renderer>();
    /// <summary>
    /// Runs parallel to m_Renderers: entry i holds the layer name renderer i had when
    /// SaveInitialRendererLayers ran.
    /// </summary>
    protected List<string> m_RendererInitialLayers = new List<string>();
    protected Material m_SkinMaterial;
    protected bool m_RendererSetToHighLightedLayer;

    protected virtual void Awake()
    {
        m_Renderers.Clear();

        for (int i = 0; i < m_AutoLoaders.Count; i++)
        {
            m_AutoLoaders[i].RegisterObserver(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_SkinMaterial != null)
        {
            m_SkinMaterial = null;
        }

        if (m_AutoLoaders != null)
        {
            m_AutoLoaders.Clear();
            m_AutoLoaders = null;
        }

        if (m_Renderers != null && m_Renderers.Count > 0)
        {
            m_Renderers.Clear();
            m_Renderers = null;
        }
    }

    public virtual void Initialize(string trainId)
    {
        SetArchtype(trainId);
        // The loader key comes from the archetype that SetArchtype has just set, so this call must
        // follow it; the base class returns an empty key.
        m_BodyLoader.LoadAndAssignAssetAsChildren(GetArchtypeToLoaderKey(), m_BodyAnchor, true, true, true);
        // Passing true also collects renderers on inactive children.
        m_Renderers.AddRange(this.m_BodyAnchor.GetComponentsInChildren<Renderer>(true));

        if (FlowManager.Instance.CurrentView is StoreLorvoliaView)
        {
            m_SkinMaterial = Resources.Load("Materials/Trains/" + trainId.EnumToAssetName() + "Diffuse") as Material;
        }
        else
        {
            m_SkinMaterial = Resources.Load("Materials/Trains/" + trainId.EnumToAssetName()) as Material;
        }

        // Copying the loaded asset gives this builder its own material, so changes made through
        // m_SkinMaterial reach only this train's renderers and not the asset.
        m_SkinMaterial = new Material(m_SkinMaterial);
        UpdateSkin();
    }

    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);
    }

    public void SetHighLightLayerStatus(bool setToHighLightLayer)
    {
        m_RendererSetToHighLightedLayer = setToHighLightLayer;

        if (m_Renderers != null)
        {
            for (int i = 0; i < m_Renderers.Count; i++)
            {
                // A renderer with no saved layer at the same index is left untouched, so nothing
                // changes until SaveInitialRendererLayers has run.
                if (m_Renderers[i] != null && m_RendererInitialLayers.Count > i && m_RendererInitialLayers[i] != null)
                {
                    m_Renderers[i].gameObject.layer = setToHighLightLayer ? LayerMask.NameToLayer(HIGHLIGHTED_LAYER) : LayerMask.NameToLayer(m_RendererInitialLayers[i]);
                }
            }
        }
    }

    public virtual void ShowRenderers()
    {
        for (int i = 0; i < m_Renderers.Count; i++)
        {
            m_Renderers[i].enabled = true;
        }
    }

    public virtual void HideRenderers()
    {
        for (int i = 0; i < m_Renderers.Count; i++)
        {
            m_Renderers[i].enabled = false;
        }
    }

    protected virtual void SetArchtype(string trainId)
    {

    }

    protected virtual string GetArchtypeToLoaderKey()
    {
        return string.Empty;
    }

    protected virtual void UpdateSkin()
    {
        for (int i = 0; i < m_Renderers.Count; i++)
        {
            // Assigning sharedMaterial makes every renderer use this one instance, with no
            // per-renderer copy.
            if (m_Renderers[i].sharedMaterial != m_SkinMaterial)
            {
                m_Renderers[i].sharedMaterial = m_SkinMaterial;
            }
        }
    }

    protected virtual void SaveInitialRendererLayers()
    {
        m_RendererInitialLayers.Clear();
        for (int i = 0; i < m_Renderers.Count; i++)
        {
            m_RendererInitialLayers.Add(LayerMask.LayerToName(m_Renderers[i].gameObject.layer));
        }
    }
}
