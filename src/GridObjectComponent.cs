/*
 * Manages how an object placed on the grid looks. It waits for an AutoLoader to finish building
 * the visuals, collects their renderers and records each one's starting material, then swaps
 * materials for highlight, red, ghost and base looks. Loading arrives through OnNotify, which runs
 * OnAutoLoaderCompletion and then tells this component's own observers with VISUAL_LOADED.
 * SetGhostMode may start a coroutine that waits for m_CanTurnGhost, which completion sets, before
 * it applies ghost materials. The saved materials in m_BaseMaterials and m_MaterialDatas serve
 * every restore path, and the track-event hooks are empty for subclasses to fill.
 */
using System.Collections;
using System.Collections.Generic;
using ResourceAssetLoader;
using UnityEngine;

public class GridObjectComponent : SubjectObserver
{
    /// <summary>
    /// Key that OnNotify matches against AutoLoader notifications; MultiTerrainComponent matches it
    /// too when counting child loads.
    /// </summary>
    protected const string      AUTO_LOAD_COMPLETED = "AUTO_LOAD_COMPLETE";
    /// <summary>
    /// Key sent to this component's observers once visuals are loaded, with the component itself as
    /// the only argument.
    /// </summary>
    public const string        VISUAL_LOADED       = "VISUAL_LOADED";
    
    /// <summary>
    /// Resolved through LayerMask.NameToLayer each time highlighting is switched on.
    /// </summary>
    private const   string      HIGHLIGHTED_LAYER = "HighLighted";
    [SerializeField]
    protected   AutoLoader                   m_AutoLoader               = null;
    [ReadOnlyAttribute]
    [SerializeField]
    private     GridObject                   m_AssociatedGridObject     = null;
    /// <summary>
    /// Stays null until the loader completes or GetAllChildRenderers runs; particle system
    /// renderers are never kept, and every material loop checks for null before iterating.
    /// </summary>
    protected   List<Renderer>               m_AllRenderers             = null;
    /// <summary>
    /// Material each renderer had when first seen; an entry is added only once, so later reloads
    /// never overwrite the starting look that SetToBaseMaterial and UpdateGhostVisuals restore.
    /// </summary>
    protected   Dictionary<Renderer, Material> m_BaseMaterials         = new Dictionary<Renderer, Material>();
    /// <summary>
    /// Per renderer: the original shared material, a private copy used for coloured highlights, and
    /// the starting layer name; renderers without an entry are skipped by the highlight methods.
    /// </summary>
    protected   Dictionary<Renderer, MaterialData> m_MaterialDatas     = new Dictionary<Renderer, MaterialData>();
    protected   bool                         m_IsGhostMode              = false;
    /// <summary>
    /// Set only in OnAutoLoaderCompletion; the ghost coroutine polls it to know loading is done.
    /// </summary>
    protected   bool                         m_CanTurnGhost             = false;
    /// <summary>
    /// Becomes true once the ghost coroutine has run, after which SetGhostMode applies materials at
    /// once instead of waiting.
    /// </summary>
    protected   bool                         m_WaitedForAutoLoader      = false;
    /// <summary>
    /// Root object the loader generated, taken from the notification or from the loader's first
    /// child; renderers are re-collected only when it is set.
    /// </summary>
    protected   GameObject                   m_AutoLoadedVisuals        = null;

    protected readonly Vector3 GHOST_OFFSET = new Vector3(0.0f, 0.025f, 0.0f);
    /// <summary>
    /// One instance reused as the yield value on every pass of the ghost coroutine's loop.
    /// </summary>
    protected   WaitIfPaused                 m_WaitIfPaused             = new WaitIfPaused(true);
    
    
    /// <summary>
    /// True whenever a loader is assigned, whether or not it has finished loading.
    /// </summary>
    public virtual  bool                     HasVisuals                 { get { return m_AutoLoader != null; } }
    public  AutoLoader                       AutoLoader                 { get { return m_AutoLoader; } }
    public  GridObject                       GridObject                 { get { return m_AssociatedGridObject; } set { m_AssociatedGridObject = value; } }
    public  List<Renderer>                   AllRenderers               { get { return m_AllRenderers; } }

    protected virtual void Awake()
    {
        // Without this registration this component's OnNotify never hears the completion, so
        // m_CanTurnGhost stays false and the ghost coroutine keeps waiting.
        if(m_AutoLoader != null)
            m_AutoLoader.RegisterObserver(this);
    }

    protected override void OnDestroy()
    {
        // With m_AllRenderers null every renderer loop below skips, so calls arriving after
        // destruction touch no material records.
        m_AllRenderers = null;
        if(m_MaterialDatas != null)
        {
            m_MaterialDatas.Clear();
            m_MaterialDatas = null;
        }

        base.OnDestroy();
    }
    
    public virtual void OnGridObjectPlaced(GridHandler gridHandler)
    {
        // Placement turns track events on; removal and the start of a drag turn them off.
        EnableTrackEvents();
    }

    public virtual void OnGridObjectRemoved(GridHandler gridHandler)
    {
        DisableTrackEvents();
    }
    public virtual void OnClicked()
    {

    }
    public virtual  void SetInDraggingMode(bool isDragged, bool isSpawnedFromTray = false)
    {
        // Only the start of a drag disables events; dropping the object does not re-enable them
        // here, that happens when OnGridObjectPlaced runs.
        if(isDragged)
        {
            DisableTrackEvents();
        }
    }
    public virtual void SetParentGridObject(GridObject gridObject)
    {
        m_AssociatedGridObject = gridObject;
    }

    /// <summary>
    /// Puts each captured renderer on its private material copy and sets the colour only when
    /// updateColor is true; renderers not yet in m_MaterialDatas are left alone.
    /// </summary>
    public virtual void AddHighlight(Color color, bool updateColor = true)
    {
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                Renderer    renderer = m_AllRenderers[i];
                if(renderer != null && m_MaterialDatas.ContainsKey(renderer))
                {
                    renderer.material = m_MaterialDatas[renderer].m_NewMaterial;
                    if(updateColor)
                    {
                        renderer.material.color = color;
                    }
                }
            }
        }
    }
    public virtual void RemoveHighlight()
    {
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                Renderer    renderer = m_AllRenderers[i];

                if(renderer != null && m_MaterialDatas.ContainsKey(renderer))
                {
                    // Writing sharedMaterial puts the renderer back on the material it had before
                    // AddHighlight.
                    renderer.sharedMaterial = m_MaterialDatas[renderer].m_OriginalMaterial;
                }
            }
        }
    }
    public virtual void SetHighLightLayerStatus(bool setToHighLightLayer)
    {
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                if(m_AllRenderers[i] != null)
                {
                    Renderer    renderer = m_AllRenderers[i];
                    if(m_MaterialDatas.ContainsKey(renderer))
                    {
                        // Switching highlight off takes the parent's layer, not the saved
                        // m_OriginalLayer; with no parent the renderer keeps the layer it already
                        // has.
                        renderer.gameObject.layer = setToHighLightLayer ? LayerMask.NameToLayer(HIGHLIGHTED_LAYER) : (transform.parent != null ? transform.parent.gameObject.layer : renderer.gameObject.layer);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Records the request, then defers or applies it. The first call on an active object hands off
    /// to WaitForAutoLoadersAndSetGhostVisuals, since Unity starts coroutines only on active
    /// objects; an inactive object, or one whose wait already ran, gets UpdateGhostVisuals straight
    /// away.
    /// </summary>
    public virtual void SetGhostMode(bool ghostMode = true)
    {
        m_IsGhostMode = ghostMode;
        if(!m_WaitedForAutoLoader && gameObject.activeInHierarchy)
        {
            if(m_AutoLoader != null)
                m_AutoLoader.DeactivateGeneratedObjectOnLoad = true;
            StartCoroutine(WaitForAutoLoadersAndSetGhostVisuals());
        }
        else
        {
            UpdateGhostVisuals();
        }
    }

    public virtual void SetGhostHighlight(bool highlighted)
    {
        // With no renderers this defers to UpdateGhostVisuals, which in MultiTerrainComponent
        // forwards ghost mode to each child terrain; the loop below then does nothing.
        if(m_AllRenderers == null || m_AllRenderers.Count == 0)
            UpdateGhostVisuals();
        
        for(int i = 0; m_AllRenderers != null && i < m_AllRenderers.Count; ++i)
        {
            if(highlighted)
            {

                // IsAssignableFrom(typeof(TerrainComponent)) is true only when the runtime type is
                // TerrainComponent itself or one of its base types, so a subclass such as
                // MultiTerrainComponent takes this first branch.
                if (!GetType().IsAssignableFrom(typeof(TerrainComponent)))
                {
                    m_AllRenderers[i].material = BlueprintController.Instance.m_WorldA_Ghost_Highlight;
                }
                else
                {
                    var terrainComponent = this as TerrainComponent;
                    if(terrainComponent != null)
                    {
                        // Liquid terrains get a material keyed by the TerrainType name, and
                        // continue skips the generic fallback; other terrains fall back to
                        // m_WorldB_Ghost_Highlight.
                        if(BlueprintController.Instance.m_LiquidGhostHighlight.ContainsKey(terrainComponent.TerrainType.ToString()))
                        {
                            m_AllRenderers[i].material = BlueprintController.Instance.m_LiquidGhostHighlight[terrainComponent.TerrainType.ToString()];
                            continue;
                        }
                    }
                    m_AllRenderers[i].material = BlueprintController.Instance.m_WorldB_Ghost_Highlight;
                }
            }
            else
            {
                if (!GetType().IsAssignableFrom(typeof(TerrainComponent)))
                {
                    m_AllRenderers[i].material = BlueprintController.Instance.m_WorldA_Ghost;
                }
                else
                {

                    // Same keyed lookup as the highlighted branch, using the plain ghost set.
                    if(BlueprintController.Instance.m_LiquidGhost.ContainsKey((this as TerrainComponent).TerrainType.ToString()))
                    {
                        m_AllRenderers[i].material = BlueprintController.Instance.m_LiquidGhost[(this as TerrainComponent).TerrainType.ToString()];
                    }
                    else
                    {
                        m_AllRenderers[i].material = BlueprintController.Instance.m_WorldB_Ghost;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Empty hook that runs last in the ghost coroutine; MultiTerrainComponent overrides it to
    /// forward the call to its children.
    /// </summary>
    public virtual void ScalePunchGhostVisuals()
    {
        
    }
    public void     GetAllChildRenderers()
    {
        // Passing true includes inactive children; m_AutoLoader must be assigned.
        m_AllRenderers = new List<Renderer>(m_AutoLoader.GetComponentsInChildren<Renderer>(true));

        // Walking backwards lets RemoveAt drop particle renderers without shifting the items still
        // to be checked.
        for(int i = m_AllRenderers.Count - 1; i >= 0; --i)
        {
            if(m_AllRenderers[i] as ParticleSystemRenderer != null)
            {
                m_AllRenderers.RemoveAt(i);
            }
        }

        // SaveComponentMaterials may rebuild m_AllRenderers again from the same loader once it
        // finds a visuals root.
        SaveComponentMaterials();
    }

    public virtual void     SetToRedMaterial()
    {
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                if(m_AllRenderers[i] != null)
                {
                    // Terrain components get the dedicated terrain red; assigning sharedMaterial
                    // points the renderer at the manager's material rather than a per-renderer
                    // instance.
                    if(this is TerrainComponent)
                    {
                        m_AllRenderers[i].sharedMaterial = ToolProvider.GridObjectHighLightManager.TerrainRedMaterial;
                    }
                    else
                    {
                        m_AllRenderers[i].sharedMaterial = ToolProvider.GridObjectHighLightManager.RedMaterial;
                    }
                }
            }
        }
    }

    public virtual void     SetToBaseMaterial()
    {
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                // Renderers with no base entry keep their current material.
                if(m_AllRenderers[i] != null && m_BaseMaterials.ContainsKey(m_AllRenderers[i]))
                {
                    m_AllRenderers[i].sharedMaterial = m_BaseMaterials[m_AllRenderers[i]];
                }
            }
        }
    }

    protected void  LogMissingReference<T>()
    {
        // Needs a GridObject on this object or an ancestor, since its name is read through
        // GetComponentInParent.
        Debug.LogWarning(string.Format("Missing reference for {0} on {1} for component {2}:{3}.", typeof(T).ToString(), GetComponentInParent<GridObject>().name, this.name, this.GetType().ToString()));
    }

    /// <summary>
    /// Runs when loading reports done: stops the loader, releases the ghost coroutine, collects
    /// renderers and records materials for each new one, then re-applies red or highlight-layer
    /// state held on the grid object.
    /// </summary>
    protected virtual void  OnAutoLoaderCompletion()
    {
        if(m_AutoLoader != null)
            m_AutoLoader.enabled = false;
        m_CanTurnGhost = true;

        // The list is rebuilt only when a visuals root is known; otherwise any list
        // GetAllChildRenderers left is reused.
        if(m_AutoLoadedVisuals != null && m_AutoLoader != null)
        {
            m_AllRenderers = new List<Renderer>(m_AutoLoader.GetComponentsInChildren<Renderer>(true));

            for(int i = m_AllRenderers.Count - 1; i >= 0; --i)
            {
                if(m_AllRenderers[i] as ParticleSystemRenderer != null)
                {
                    m_AllRenderers.RemoveAt(i);
                }
            }
        }
        
        if(m_AllRenderers != null)
        {
            for(int i = 0; i < m_AllRenderers.Count; ++i)
            {
                Renderer    renderer = m_AllRenderers[i];
                if(renderer != null)
                {
                    // Example: renderer R first seen with shared material M gets
                    // m_BaseMaterials[R] = M and a MaterialData holding M, a new copy of M and R's
                    // layer name; a second completion finds both keys and changes nothing.
                    if(m_BaseMaterials.ContainsKey(renderer) == false)
                    {
                        m_BaseMaterials.Add(renderer, renderer.sharedMaterial);
                    }

                    if(m_MaterialDatas.ContainsKey(renderer) == false)
                    {
                        MaterialData    matData = new MaterialData();

                        matData.m_OriginalMaterial = renderer.sharedMaterial;
                        Material    newMaterial = new Material(renderer.sharedMaterial);
                        matData.m_NewMaterial = newMaterial;
                        matData.m_OriginalLayer = LayerMask.LayerToName(renderer.gameObject.layer);

                        m_MaterialDatas.Add(renderer, matData);
                    }
                }
            }
        }

        // Red and highlight-layer state lives on the grid object, so it is re-applied to the newly
        // collected renderers.
        if(m_AssociatedGridObject != null)
        {
            if(m_AssociatedGridObject.IsInRedMaterial)
            {
                SetToRedMaterial();
            }
            if(m_AssociatedGridObject.IsOnHighlightLayer)
            {
                SetHighLightLayerStatus(true);
            }
        }
    }

    /// <summary>
    /// Same capture as OnAutoLoaderCompletion, but first looks for a visuals root the notification
    /// did not supply, and neither disables the loader nor re-applies grid object state.
    /// </summary>
    protected virtual void  SaveComponentMaterials()
    {
        CheckForMissingLoadedVisuals();
        if(m_AutoLoadedVisuals != null && m_AutoLoader != null)
        {
            m_AllRenderers = new List<Renderer>(m_AutoLoader.GetComponentsInChildren<Renderer>(true));

            for(int i = m_AllRenderers.Count - 1; i >= 0; --i)
            {
                if(m_AllRenderers[i] as ParticleSystemRenderer != null)
                {
                    m_AllRenderers.RemoveAt(i);
                }
            }
        }
        
        // With neither a loader-built list nor an earlier one there is nothing to record.
        if(m_AllRenderers == null)
        {
            return;
        }

        for(int i = 0; i < m_AllRenderers.Count; ++i)
        {
            Renderer    renderer = m_AllRenderers[i];
            if(m_BaseMaterials.ContainsKey(renderer) == false)
            {
                m_BaseMaterials.Add(renderer, renderer.sharedMaterial);
            }

            if(m_MaterialDatas.ContainsKey(renderer) == false)
            {
                MaterialData    matData = new MaterialData();

                matData.m_OriginalMaterial = renderer.sharedMaterial;
                Material    newMaterial = new Material(renderer.sharedMaterial);
                matData.m_NewMaterial = newMaterial;
                matData.m_OriginalLayer = LayerMask.LayerToName(m_AllRenderers[i].gameObject.layer);
                m_MaterialDatas.Add(renderer, matData);
            }
        }
    }

    protected IEnumerator   WaitForAutoLoadersAndSetGhostVisuals()
    {
        // Polls through m_WaitIfPaused until completion sets m_CanTurnGhost; a null loader ends
        // the wait at once.
        while(!m_CanTurnGhost && m_AutoLoader != null)
        {

            yield return m_WaitIfPaused;
        }

        m_WaitedForAutoLoader = true;
        if(m_AutoLoader != null)
            m_AutoLoader.GeneratedGameObject.SetActive(true);
        UpdateGhostVisuals();
        ScalePunchGhostVisuals();
    }

    protected void  CheckForMissingLoadedVisuals()
    {
        // Used when no notification supplied the root: the loader's first child is taken as the
        // generated visuals.
        if(m_AutoLoadedVisuals == null && m_AutoLoader != null && m_AutoLoader.transform.childCount > 0 && m_AutoLoader.transform.GetChild(0) != null)
        {
            m_AutoLoadedVisuals = m_AutoLoader.transform.GetChild(0).gameObject;
        }
    }

    /// <summary>
    /// Ghost mode puts every renderer on the ghost material for its type; leaving ghost mode
    /// restores the captured base material. Leaving ghost mode needs m_AssociatedGridObject set and
    /// a base entry for every listed renderer, or the dictionary lookup throws.
    /// </summary>
    protected virtual void  UpdateGhostVisuals()
    {
        for(int i = 0; m_AllRenderers != null && i < m_AllRenderers.Count; ++i)
        {
            if(m_IsGhostMode)
            {
                if (!GetType().IsAssignableFrom(typeof(TerrainComponent)))
                {
                    m_AllRenderers[i].material = BlueprintController.Instance.m_WorldA_Ghost;
                }
                else
                {
                    TerrainComponent terrainComponent = this as TerrainComponent;
                    if(terrainComponent != null)
                    {
                        if(BlueprintController.Instance.m_LiquidGhost.ContainsKey(terrainComponent.TerrainType.ToString()))
                        {
                            m_AllRenderers[i].material = BlueprintController.Instance.m_LiquidGhost[terrainComponent.TerrainType.ToString()];
                            continue;
                        }
                    }
                    m_AllRenderers[i].material = BlueprintController.Instance.m_WorldB_Ghost;
                }
            }
            else
            {
                // While the grid object is red, the renderer keeps its current material instead of
                // being reset to base.
                if(!m_AssociatedGridObject.IsInRedMaterial)
                {
                    m_AllRenderers[i].material = m_BaseMaterials[m_AllRenderers[i]];
                }
            }
        }
    }

    protected virtual   void    EnableTrackEvents()
    {

    }

    protected virtual void      DisableTrackEvents()
    {

    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // Only subjects of exactly type AutoLoader are handled; args must then be an sNotification
        // whose first argument is the generated GameObject.
        if(subject.GetType() == typeof(AutoLoader))
        {
            sNotification   notif = (sNotification)args;
            if(string.Equals(notif.Key, AUTO_LOAD_COMPLETED))
            {
                m_AutoLoadedVisuals = (GameObject)notif.args[0];
                // The root is stored first because completion rebuilds renderers only when it is
                // set; observers hear VISUAL_LOADED only after materials are captured.
                OnAutoLoaderCompletion();
                NotifyObservers(new sNotification(VISUAL_LOADED, new object[]{this}));
            }
        }
    }

    /// <summary>
    /// Per-renderer record stored in m_MaterialDatas.
    /// </summary>
    protected class MaterialData
    {
        public Material m_OriginalMaterial = null;
        public Material m_NewMaterial = null;
        public string   m_OriginalLayer = null;
    }
}
