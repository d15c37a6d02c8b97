/*
 * Combines several child TerrainComponents into one grid piece and forwards placement, removal,
 * highlight, red or base material and ghost calls to each child. It observes every child's
 * AutoLoader and counts completion notices. When the count reaches the number of children, it runs
 * its own completion and sends VISUAL_LOADED. Children can be replaced by matching world position
 * or by list index, and Start keeps an inactive clone of the first child so ResetTerrains can
 * restore that look. HideGhost and ShowGhost scale each child's visual anchor with DOTween.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class MultiTerrainComponent : TerrainComponent
{
    [SerializeField]
    protected List<TerrainComponent>    m_TerrainComponents = new List<TerrainComponent>();
    public List<TerrainComponent>       Terrains { get { return m_TerrainComponents; } }

    /// <summary>
    /// Completion notices received from child loaders; nothing here lowers it.
    /// </summary>
    protected int                       m_CurrentTerrainLoadedCount = 0;
    /// <summary>
    /// Inactive copy of the first child made in Start and parented here; ResetTerrains instantiates
    /// from it.
    /// </summary>
    private TerrainComponent            m_OriginalTerrainComponent = null;

    public override void SetParentGridObject(GridObject gridObject)
    {
        base.SetParentGridObject(gridObject);

        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            // Each child is pointed at the same grid object as this component.
            m_TerrainComponents[i].SetParentGridObject(this.GridObject);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i].AutoLoader != null)
            {
                // Child loaders notify this component, which is how OnNotify counts completions.
                m_TerrainComponents[i].AutoLoader.RegisterObserver(this);
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        // Entry 0 serves as the reset template; it is cloned after base.Start and deactivated so
        // the copy does not render.
        if(m_TerrainComponents.Count > 0)
        {
            m_OriginalTerrainComponent = Instantiate<TerrainComponent>(m_TerrainComponents[0]);
            m_OriginalTerrainComponent.transform.SetParent(transform);
            m_OriginalTerrainComponent.gameObject.SetActive(false);
        }

        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].SetParentGridObject(this.GridObject);
        }
    }

    public void     PreviewTerrains(TerrainComponent newTerrain)
    {
        if(m_TerrainType == newTerrain.TerrainType)
        {
            // Before spawning a new object, make sure we're not already hovering over the same type
            return;
        }
        UpdateTerrains(newTerrain, false);
    }

    public void  ResetTerrains()
    {
        if(m_OriginalTerrainComponent != null)
        {
            // A fresh clone each time leaves the template untouched; it is activated because the
            // template is inactive.
            TerrainComponent restoredTerrain = Instantiate<TerrainComponent>(m_OriginalTerrainComponent);
            restoredTerrain.gameObject.SetActive(true);
            UpdateTerrains(restoredTerrain, false);
        }
    }

    /// <summary>
    /// Replaces the child standing at newTerrain's position. The first child within the 0.1f
    /// tolerance passed to AreVectorSimilar is removed from the grid handler, destroyed and swapped
    /// out in the same slot, and the newcomer takes its parent and is placed. With no match or no
    /// GridObject, nothing changes; unlike UpdateTerrain, loader observation is not moved.
    /// </summary>
    public void     UpdateTerrains(TerrainComponent newTerrain, bool updateOriginalTerrainComponent = true)
    {
        if(newTerrain == null)
        {
            return;
        }
        Vector3 worldPosition = newTerrain.transform.position;

        TerrainComponent    oldTerrain = null;
        int index = -1;
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(GenericFunctions.AreVectorSimilar(worldPosition, m_TerrainComponents[i].transform.position, false, 0.1f))
            {
                oldTerrain = m_TerrainComponents[i];
                index = i;
                break;
            }
        }

        if(oldTerrain != null && GridObject != null)
        {
            newTerrain.transform.parent = oldTerrain.transform.parent;
            // The old child runs its removal hook before it is destroyed.
            oldTerrain.OnGridObjectRemoved(GridObject.BuilderMode.GridHandler);
            UnityEngine.Object.Destroy(oldTerrain.gameObject);
            m_TerrainComponents[index] = newTerrain;

            newTerrain.OnGridObjectPlaced(GridObject.BuilderMode.GridHandler);
        }
    }

    /// <summary>
    /// Replaces the child at terrainIndex and moves loader observation to the new child so OnNotify
    /// keeps counting its completion; the new child takes the old one's position and parent. An
    /// index at or past Count is ignored, while a negative index makes the list lookup throw.
    /// </summary>
    public void     UpdateTerrain(TerrainComponent newTerrain, int terrainIndex)
    {
        if(terrainIndex < m_TerrainComponents.Count)
        {
            TerrainComponent    oldTerrain = m_TerrainComponents[terrainIndex];

            if(oldTerrain.AutoLoader != null)
            {
                oldTerrain.AutoLoader.UnregisterObserver(this);
            }

            if(newTerrain.AutoLoader != null)
            {
                newTerrain.AutoLoader.RegisterObserver(this);
            }

            newTerrain.transform.position = oldTerrain.transform.position;
            newTerrain.transform.parent = oldTerrain.transform.parent;
            Destroy(oldTerrain.gameObject);

            m_TerrainComponents[terrainIndex] = newTerrain;
        }
    }

    public  override    void    OnGridObjectPlaced(GridHandler gridHandler)
    {
        base.OnGridObjectPlaced(gridHandler);
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].OnGridObjectPlaced(gridHandler);
        }
    }

    public  override    void    OnGridObjectRemoved(GridHandler gridHandler)
    {
        base.OnGridObjectRemoved(gridHandler);
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].OnGridObjectRemoved(gridHandler);
        }
    }

    /// <summary>
    /// Children are switched one by one; this component's own renderers are not touched because the
    /// base method is not called.
    /// </summary>
    public override void SetHighLightLayerStatus(bool setToHighLightLayer)
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].SetHighLightLayerStatus(setToHighLightLayer);
        }
    }

    public override void AddHighlight(Color color, bool updateColor = true)
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].AddHighlight(color, updateColor);
        }
    }
    public override void RemoveHighlight()
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].RemoveHighlight();
        }
    }

    /// <summary>
    /// Finds the first child within 0.001f of position and, by default, takes it out of the list,
    /// leaving the caller responsible for it; returns null when none is that close.
    /// </summary>
    public TerrainComponent GetTerrainFromWorldPosition(Vector3 position, bool removeFromList = true)
    {
        TerrainComponent    terrainRef = null;
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i] != null && GenericFunctions.AreVectorSimilar(m_TerrainComponents[i].transform.position, position, false, 0.001f))
            {
                terrainRef = m_TerrainComponents[i];
                break;
            }
        }

        if(terrainRef != null && removeFromList)
        {
            m_TerrainComponents.Remove(terrainRef);
        }
        return terrainRef;
    }

    public TerrainComponent GetTerrainFromTileIndex(int tileIndex)
    {
        if( ToolProvider.GetCurrentBuilderMode() != null)
        {
            for (int i = 0; i < m_TerrainComponents.Count; ++i)
            {
                // Matches by grid tile index rather than position; returns null when no builder
                // mode is active or no child sits on tileIndex.
                int     terrainTile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileIndexFromWorldPosition(m_TerrainComponents[i].transform.position);
                if(tileIndex == terrainTile)
                {
                    return m_TerrainComponents[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Shrinks each child's visual anchor to zero over 0.5 seconds after delay; anchors whose x
    /// scale is already 0 get no tween, so the callback is attached only to tweens actually
    /// started.
    /// </summary>
    public virtual List<Tweener>    HideGhost(float delay = 0.0f, TweenCallback callback = null)
    {
        List<Tweener>   tweens = new List<Tweener>();
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i].TerrainVisualAnchor.transform.localScale.x != 0)
            {
                tweens.Add(m_TerrainComponents[i].TerrainVisualAnchor.transform.DOScale(Vector3.zero, 0.5f).SetDelay(delay).OnComplete(callback));
            }
        }
        return tweens;
    }

    public virtual List<Tweener>    ShowGhost(float delay = 0.0f, TweenCallback callback = null)
    {
        List<Tweener>   tweens = new List<Tweener>();
        // With no children the callback still fires once, so callers waiting on it are released.
        if(m_TerrainComponents.Count == 0 && callback != null)
        {
            callback();
        }
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(ToolProvider.GetGameUIController ().TrayController.CurrentTrayID != GameEnums.eGridObjectType.TERRAIN ||
                ToolProvider.GetGameUIController ().TrayController.CurrentTrayID == GameEnums.eGridObjectType.TERRAIN)
            {
                // Anchors not at full size tween to one and call back on completion or kill;
                // anchors already at size call back immediately.
                if(m_TerrainComponents[i].TerrainVisualAnchor.transform.localScale.x != 1)
                {
                    tweens.Add(m_TerrainComponents[i].TerrainVisualAnchor.transform.DOScale(Vector3.one, 0.5f).SetDelay(delay).OnComplete(callback).OnKill(callback));
                    continue;
                }
            }
            if(callback != null)
            {
                callback();
            }
        }
        return tweens;
    }

    public  override    void    ScalePunchGhostVisuals()
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i] != null)
            {
                m_TerrainComponents[i].ScalePunchGhostVisuals();
            }
        }
    } 

    public  override    void  SetToRedMaterial()
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].SetToRedMaterial();
        }
    }

    public  override    void    SetToBaseMaterial()
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            m_TerrainComponents[i].SetToBaseMaterial();
        }
    }


    /// <summary>
    /// Ghost mode goes to each active child instead of this object's renderers; inactive children
    /// are skipped.
    /// </summary>
    protected override  void                UpdateGhostVisuals()
    {
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i] != null && m_TerrainComponents[i].gameObject.activeInHierarchy)
            {
                m_TerrainComponents[i].SetGhostMode(m_IsGhostMode);
            }
        }
    }

    /// <summary>
    /// Counts completion notices from child loaders and, on any notification, pushes the current
    /// ghost mode to every active child. With three terrains, the third notice makes the count 3,
    /// which reaches Count, so OnAutoLoaderCompletion runs and VISUAL_LOADED is sent; as the count
    /// is never lowered, every later notification repeats that step. The base handler is not
    /// called, so m_AutoLoadedVisuals is not set from these notices.
    /// </summary>
    public override void OnNotify(ISubject subject, object args)
    {
        if(subject.GetType() == typeof(ResourceAssetLoader.AutoLoader))
        {
            sNotification   notif = (sNotification)args;
            if(string.Equals(notif.Key, AUTO_LOAD_COMPLETED))
            {
                m_CurrentTerrainLoadedCount ++;
            }
        }

        int     activeTerrainCount = 0;
        for(int i = 0; i < m_TerrainComponents.Count; ++i)
        {
            if(m_TerrainComponents[i].gameObject.activeSelf)
            {
                m_TerrainComponents[i].SetGhostMode(m_IsGhostMode);
                ++activeTerrainCount;
            }
        }

        if(m_CurrentTerrainLoadedCount >= m_TerrainComponents.Count)
        {
            OnAutoLoaderCompletion();
            NotifyObservers(new sNotification(VISUAL_LOADED, new object[]{this}));
        }
    }
}
