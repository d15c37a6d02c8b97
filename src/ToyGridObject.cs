/*
 * Grid object whose visuals come from child AutoLoaders. It observes each loader, collects the
 * loaded visuals and all renderers, and records each renderer's original shared material so ghost
 * materials can be swapped in and restored later. Ghost visuals are applied only after every
 * loader has reported. A click rotates the toy 45 degrees around Y, and in Update a non-kinematic
 * toy that is not over a snapped tile starts deletion.
 */
using System.Collections.Generic;
using System.Collections;
using TelraTia.Extensions;
using ResourceAssetLoader;
using UnityEngine;

public class ToyGridObject : GridObject
{
    private const float ROTATION_TIME = 0.25f;
    private bool m_IsRotating;
    private Renderer[] m_AllRenderers;
    [ReadOnly]
    [SerializeField]
    private AutoLoader[] m_VisualsLoaders;

    protected List<GameObject> m_LoadedVisuals = new List<GameObject>();
    /// <summary>
    /// Every renderer placed in m_AllRenderers has an entry here, since OnNotify fills both from
    /// the same search; SetGhostStateVisuals relies on this when restoring.
    /// </summary>
    protected Dictionary<Renderer, Material> m_BaseMaterials = new Dictionary<Renderer, Material>();

    /// <summary>
    /// One instance is reused on every iteration of the wait loop.
    /// </summary>
    private WaitIfPaused m_WaitIfPaused = new WaitIfPaused(true);

    public override void Awake()
    {
        base.Awake();

        if (m_VisualsLoaders == null)
        {
            // A loader array already serialized in the prefab is kept; otherwise every child
            // AutoLoader is found, including inactive ones.
            m_VisualsLoaders = GetComponentsInChildren<AutoLoader>(true);
        }
        m_VisualsLoaders.ForEach(autoLoader =>
        {
            // Registering makes each loader's AUTO_LOAD_COMPLETE reach OnNotify.
            autoLoader.RegisterObserver(this);
        });
    }

    protected override void OnDestroy()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            ToolProvider.GetCurrentBuilderMode().RemoveFreeGridObjectFromList(this);
        }
        base.OnDestroy();

        m_LoadedVisuals.Clear();
        m_LoadedVisuals = null;
    }

    protected override void Update()
    {
        base.Update();
        PhysicsComponent physics = GetGridComponent<PhysicsComponent>();
        //If we are in intro== see the physics componente can be null
        if (physics != null && !physics.Rigidbody.isKinematic && !IsToyOnTile())
        {
            StartDeletionProcess();
        }
    }

    public override void SetToGhostState()
    {
        base.SetToGhostState();
        // Until every loader has delivered its visual, the renderer list is incomplete, so the
        // ghost look is applied once all have arrived.
        if (m_LoadedVisuals == null || m_LoadedVisuals.Count != m_VisualsLoaders.Length)
        {
            StartCoroutine(WaitForVisualsAndSetToGhostMode());
        }
        else
        {
            SetGhostStateVisuals();
        }
    }

    public override void RemoveGhostState()
    {
        base.RemoveGhostState();
        if (m_LoadedVisuals == null)
        {
            return;
        }
        SetGhostStateVisuals();
    }

    public override void SetGhostHighlight(bool highlighted)
    {
        if (m_AllRenderers == null || m_AllRenderers.Length == 0)
        {
            SetGhostStateVisuals();
        }

        // Terrain-compatible types get the WorldB ghost materials and all others WorldA, each in
        // highlighted or plain form.
        if (m_InGhostState)
        {
            for (int i = 0; m_AllRenderers != null && i < m_AllRenderers.Length; ++i)
            {
                if (m_AllRenderers[i] != null)
                {
                    if (highlighted)
                    {
                        if (!GetType().IsAssignableFrom(typeof(TerrainComponent)))
                        {
                            m_AllRenderers[i].material = BlueprintController.Instance.m_WorldA_Ghost_Highlight;
                        }
                        else
                        {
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
                            m_AllRenderers[i].material = BlueprintController.Instance.m_WorldB_Ghost;
                        }

                    }
                }
            }
        }
    }

    protected override void OnGridObjectClicked()
    {
        // Clicks are ignored while a rotation runs or in ghost state, and the base click handling
        // runs only when a rotation starts.
        if (!m_IsRotating && !m_InGhostState)
        {
            StartCoroutine(Rotate());
            base.OnGridObjectClicked();
        }
    }

    protected bool IsToyOnTile()
    {
        // When this object has been destroyed the check fails and the method reports true, so
        // Update starts no deletion.
        if (this != null)
        {
            Tile tile = BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);
            if (tile == null || tile.SnappedObject == null)
            {
                return false;
            }
        }
        return true;
    }

    private IEnumerator WaitForVisualsAndSetToGhostMode()
    {
        // Polls once per wait until the loaded visuals match the loader count.
        while (m_LoadedVisuals == null || m_LoadedVisuals.Count != m_VisualsLoaders.Length)
        {
            yield return m_WaitIfPaused;
        }
        SetGhostStateVisuals();
    }

    private IEnumerator Rotate()
    {
        m_IsRotating = true;
        float timer = 0;
        float rotationTime = ROTATION_TIME;
        Vector3 initialRotation = transform.eulerAngles;
        Vector3 rotationToReach = initialRotation + Vector3.up * 45;

        while (timer < rotationTime)
        {
            transform.eulerAngles = Vector3.Lerp(initialRotation, rotationToReach, Mathf.Clamp01(timer / rotationTime));
            // While paused, the duration grows with elapsed time, so the turn ends later; a 0.1
            // second pause makes it last about 0.35 seconds.
            if (PauseManager.IsInstanceNull == false && PauseManager.Instance.IsPaused)
            {
                rotationTime += Time.deltaTime;
            }
            timer += Time.deltaTime;

            yield return null;
        }
        // Snapping to the exact target removes any shortfall from the last frame's lerp.
        transform.eulerAngles = rotationToReach;
        m_IsRotating = false;
    }

    private void SetGhostStateVisuals()
    {
        for (int i = 0; m_AllRenderers != null && i < m_AllRenderers.Length; ++i)
        {
            if (m_AllRenderers[i] != null)
            {
                if (m_InGhostState)
                {
                    if (!GetType().IsAssignableFrom(typeof(TerrainComponent)))
                    {
                        m_AllRenderers[i].material = BlueprintController.Instance.m_WorldA_Ghost;
                    }
                    else
                    {
                        m_AllRenderers[i].material = BlueprintController.Instance.m_WorldB_Ghost;
                    }
                }
                else
                {
                    // Leaving ghost state restores the shared material captured when the renderer
                    // was first seen.
                    m_AllRenderers[i].material = m_BaseMaterials[m_AllRenderers[i]];
                }
            }
        }
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is AutoLoader)
        {
            sNotification notification = (sNotification)args;
            if (notification.Key == "AUTO_LOAD_COMPLETE")
            {
                // The GameObject from the notification's first argument joins the loaded visuals
                // through AddIfNewAndValid.
                m_LoadedVisuals.AddIfNewAndValid((GameObject)notification.args[0]);

                // Renderers are collected on every completed load; each renderer's shared material
                // is captured the first time it is seen.
                m_AllRenderers = GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < m_AllRenderers.Length; ++i)
                {
                    if (!m_BaseMaterials.ContainsKey(m_AllRenderers[i]))
                    {
                        m_BaseMaterials[m_AllRenderers[i]] = m_AllRenderers[i].sharedMaterial;
                    }
                }
            }
        }
    }

    [ContextMenu("FindAndAssignAutoLoader")]
    protected virtual void FindAndAssignAutoLoader()
    {
        // Run from the context menu to refresh the serialized loader array from all children.
        m_VisualsLoaders = GetComponentsInChildren<AutoLoader>(true);
    }
}
