/*
 * Shows one entry of a scrolling tray: a builder-mode grid, a store box, a mini store box or a
 * booklet, each standing on a table prefab. One of the four Initialize methods picks the item
 * type, sets its colliders and item id, and builds the visual. The builder-mode path loads the
 * grid inside a coroutine. It then reparents the grid under the display container so that the grid
 * centre sits at the container's original local position. GenerateTable runs last in each path,
 * because it uses the item type those methods set to choose the table anchor and the carpet
 * texture. UnlockStoreBox later swaps a store box for its booklet with a scale animation.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

//-----------------------------------------------------------------------------
public class BuilderModeTrayDataItem : ScrollDataItem
{
    //-----------------------------------------------------------------------------
    private const float BUILDER_MODE_LOADING_POSITION_OFFSET = 100f;
    /// <summary>
    /// Set directly by InitializeWithBuilderMode or created by GenerateBuilderModeCoroutine.
    /// GenerateBuilderMode treats a non-null value as already loaded.
    /// </summary>
    private BuilderMode m_BuilderMode;
    /// <summary>
    /// The id the caller asked for. ItemId falls back to it while m_BuilderMode is still null, and
    /// the coroutine loads this id.
    /// </summary>
    private string m_AssignedBuilderModeId;
    /// <summary>
    /// Non-null while a grid load is running. It keeps GenerateBuilderMode from starting a second
    /// load, and DestroyBuilderMode stops it.
    /// </summary>
    private Coroutine m_BuilderModeLoadingCoroutine;

    //-----------------------------------------------------------------------------
    [Header("Components")]
    [SerializeField]
    private Transform m_BuilderModeContainer;
    [SerializeField]
    private Transform m_StoreBoxContainer;
    [SerializeField]
    private Transform m_StoreMiniBoxContainer;
    [SerializeField]
    private Transform m_BookletContainer;

    //-----------------------------------------------------------------------------
    [Header("Collider")]
    [SerializeField]
    private Collider m_BuilderModeCollider;
    [SerializeField]
    private Collider m_StoreBoxCollider;
    [SerializeField]
    private Collider m_StoreMiniBoxCollider;
    [SerializeField]
    private Collider m_BookletCollider;

    //-----------------------------------------------------------------------------
    [Header("Table Anchors")]
    [SerializeField]
    private Transform m_BuilderModeTableAnchor;
    [SerializeField]
    private Transform m_StoreBoxTableAnchor;
    [SerializeField]
    private Transform m_StoreMiniBoxTableAnchor;
    [SerializeField]
    private Transform m_BookletTableAnchor;

    //-----------------------------------------------------------------------------
    private ItemType m_ItemType;
    /// <summary>
    /// Instantiated store-box prefab. UnlockStoreBox destroys it directly for mini packs, or after
    /// the booklet finishes scaling in.
    /// </summary>
    private GameObject m_StoreBox = null;
    private Booklet m_Booklet = null;
    /// <summary>
    /// Carpet colour handler on the table. It either comes from the table prefab or is fetched from
    /// a table handed over by a builder mode.
    /// </summary>
    private ColorRampBlendHandler m_TableCarpetColorRampBlendHandler = null;
    /// <summary>
    /// Either handed over from a BuilderMode in InitializeWithBuilderMode, set through the
    /// property, or created on demand by GenerateTable.
    /// </summary>
    private Transform m_TableTransform = null;

    //-----------------------------------------------------------------------------
    public enum ItemType
    {
        NONE = 0,
        BUILDER_MODE = 1,
        STORE_BOX = 2,
        STORE_MINI_BOX = 3,
        BOOKLET = 4
    }

    //-----------------------------------------------------------------------------
    public BuilderModeTrayDataItem() : base() { }

    //-----------------------------------------------------------------------------
    public BuilderMode BuilderMode
    {
        get { return m_BuilderMode; }
        set { m_BuilderMode = value; }
    }

    //-----------------------------------------------------------------------------
    public override string ItemId
    {
        get
        {
            // For builder modes the id follows the live BuilderMode. Before it exists, the
            // requested id is returned instead.
            if (m_ItemType == ItemType.BUILDER_MODE)
            {
                if (m_BuilderMode != null)
                {
                    return m_BuilderMode.ID;
                }
                else
                {
                    return m_AssignedBuilderModeId;
                }
            }
            else
            {
                return m_ItemId;
            }
        }
        // Assignments are ignored; the value is always derived from the item type as above.
        set { }
    }

    //-----------------------------------------------------------------------------
    public ItemType DataItemType
    {
        get { return m_ItemType; }
    }

    //-----------------------------------------------------------------------------
    public Transform VisualContainerTransform
    {
        get { return m_ToBeDisplayed.transform; }
    }

    //-----------------------------------------------------------------------------
    public Booklet Booklet
    {
        get { return m_Booklet; }
    }

    //-----------------------------------------------------------------------------
    public Transform TableTransform
    {
        get { return m_TableTransform; }
        set { m_TableTransform = value; }
    }

    //-----------------------------------------------------------------------------
    public void Initialize(string builderModeId = "", bool loadVisualsImmediately = false)
    {
        // Only the builder-mode collider is left in its current state, so only that one can be
        // hit.
        m_BookletCollider.enabled = false;
        m_StoreBoxCollider.enabled = false;
        m_StoreMiniBoxCollider.enabled = false;

        m_ItemType = ItemType.BUILDER_MODE;
        m_ItemId = builderModeId;
        m_AssignedBuilderModeId = builderModeId;
        // StartCoroutine runs the coroutine synchronously up to its first yield, so m_BuilderMode
        // is already set by GetEmptyBuilderMode when GenerateTable reads it on the next line.
        GenerateBuilderMode();
        GenerateTable(m_BuilderMode);
    }

    //-----------------------------------------------------------------------------
    public void InitializeWithBuilderMode(BuilderMode builderMode)
    {
        m_BookletCollider.enabled = false;
        m_StoreBoxCollider.enabled = false;
        m_StoreMiniBoxCollider.enabled = false;

        m_ItemType = ItemType.BUILDER_MODE;
        m_ItemId = builderMode.ID;
        m_AssignedBuilderModeId = builderMode.ID;

        // The container's local transform is saved so it can be restored after the reparenting
        // below. The builder mode then ends up shifted into place.
        Vector3 originalContainerLocalPosition = m_BuilderModeContainer.transform.localPosition;
        Quaternion originalContainerRotation = m_BuilderModeContainer.transform.localRotation;
        Vector3 originalContainerScale = m_BuilderModeContainer.transform.localScale;

        m_BuilderMode = builderMode;

        // We put the container as child of the builderMode to compute its local position
        m_BuilderModeContainer.transform.SetParent(m_BuilderMode.transform, false);
        m_BuilderModeContainer.transform.localPosition = Vector3.zero;
        m_BuilderModeContainer.transform.localRotation = new Quaternion();
        m_BuilderModeContainer.transform.localScale = Vector3.one;
        // With the container at the grid's middle point in builder-mode space, the next two
        // reparentings keep world positions. Restoring the container's saved local position then
        // moves the grid so its centre lands there.
        m_BuilderModeContainer.transform.localPosition = m_BuilderMode.Grid.GridMiddlePoint;
        m_BuilderModeContainer.transform.SetParent(m_ToBeDisplayed.transform, true);
        m_BuilderMode.transform.SetParent(m_BuilderModeContainer, true);
        m_BuilderModeContainer.localPosition = originalContainerLocalPosition;
        m_BuilderModeContainer.localRotation = originalContainerRotation;

        // Takes over a table the builder mode already owns and clears its reference, so
        // GenerateTable reuses that table instead of instantiating a new one.
        if (builderMode.TableTransform != null)
        {
            m_TableTransform = builderMode.TableTransform;
            builderMode.TableTransform = null;
        }

        // The camera is parented to this item while the container scale is restored, so it keeps
        // its world transform through the rescale. It then goes back under BuilderCamera with its
        // original local position.
        Vector3 originalCameraLocalPos = m_BuilderMode.BuilderCamera.Camera.transform.localPosition;
        m_BuilderMode.BuilderCamera.Camera.transform.SetParent(transform, true);
        m_BuilderModeContainer.localScale = originalContainerScale;
        m_BuilderMode.BuilderCamera.Camera.transform.SetParent(m_BuilderMode.BuilderCamera.transform, true);
        m_BuilderMode.BuilderCamera.Camera.transform.localPosition = originalCameraLocalPos;

        GenerateTable(m_BuilderMode);
    }
    
    //-----------------------------------------------------------------------------
    public void InitializeWithStoreBox(string storePackName)
    {
        m_ItemType = ItemType.STORE_BOX;
        m_ItemId = storePackName;
        // When no folder path is found, no box is created, but the table is still generated at the
        // store-box anchor.
        string storeBoxPath = Global.MainMenuStoreInfo.GetStoreBoxFolderPath(storePackName);
        if (string.IsNullOrEmpty(storeBoxPath) == false)
        {
            m_StoreBox = Object.Instantiate(Resources.Load<GameObject>(storeBoxPath));
            
            // A pack name containing MINI_PACK switches the type to STORE_MINI_BOX. That selects
            // the mini container, the mini collider and, in GenerateTable, the mini table anchor.
            if (storePackName.Contains("MINI_PACK"))
            {
                m_ItemType = ItemType.STORE_MINI_BOX;
                m_BuilderModeCollider.enabled = false;
                m_BookletCollider.enabled = false;
                m_StoreBoxCollider.enabled = false;
                m_StoreBox.transform.SetParent(m_StoreMiniBoxContainer, false);
            }
            else
            {
                m_BuilderModeCollider.enabled = false;
                m_BookletCollider.enabled = false;
                m_StoreMiniBoxCollider.enabled = false;
                m_StoreBox.transform.SetParent(m_StoreBoxContainer, false);
            }
            m_StoreBox.transform.Reset();
        }

        GenerateTable();
    }

    //-----------------------------------------------------------------------------
    public void InitializeWithBooklet(string storePackName, int level)
    {
        m_BuilderModeCollider.enabled = false;
        m_StoreMiniBoxCollider.enabled = false;
        m_StoreBoxCollider.enabled = false;

        m_ItemType = ItemType.BOOKLET;
        // Combines pack name, blueprint base id and level into one id. GenerateTable also uses it
        // to look up the carpet texture.
        m_ItemId = storePackName + Global.Blueprints.BlueprintBaseID + level;

        // INITIALIZATION OF THE BOOKLET
        string path = "Prefabs/Booklet/Booklets/BaseBooklet";
        if (string.IsNullOrEmpty(path) == false)
        {
            m_Booklet = Object.Instantiate(Resources.Load<Booklet>(path));
            m_Booklet.transform.SetParent(m_BookletContainer, false);
            m_Booklet.transform.Reset();
            // The booklet content is built from the same pack name and level that make up
            // m_ItemId.
            m_Booklet.InitBooklet(storePackName, level);
        }

        GenerateTable();
    }

    //-----------------------------------------------------------------------------
    public void LoadVisuals()
    {
        // Requires m_BuilderMode to be set, either by a finished GenerateBuilderModeCoroutine or
        // by InitializeWithBuilderMode.
        m_BuilderMode.LoadGrid(false, true, true);
    }

    //-----------------------------------------------------------------------------
    public void ClearVisuals()
    {
        m_BuilderMode.ClearGrid(true);
    }

    //-----------------------------------------------------------------------------
    public void GenerateBuilderMode()
    {
        // Does nothing when a grid already exists or is loading. After DestroyBuilderMode clears
        // both, a new load can start.
        if (m_BuilderMode != null || m_BuilderModeLoadingCoroutine != null)
        {
            return;
        }
        m_BuilderModeLoadingCoroutine = StartCoroutine(GenerateBuilderModeCoroutine());
    }

    //-----------------------------------------------------------------------------
    public IEnumerator GenerateBuilderModeCoroutine()
    {
        Vector3 originalContainerLocalPosition = m_BuilderModeContainer.transform.localPosition;
        Quaternion originalContainerRotation = m_BuilderModeContainer.transform.localRotation;
        Vector3 originalContainerScale = m_BuilderModeContainer.transform.localScale;

        // Assigned before the first yield, so ItemId and GenerateTable see a non-null builder mode
        // as soon as the coroutine starts.
        m_BuilderMode = global::BuilderMode.GetEmptyBuilderMode();
        string builderModeIdToLoad = string.Empty;
        // When the assigned id is empty, the grid is loaded under the DefaultBuilder id.
        if (m_AssignedBuilderModeId != string.Empty)
        {
            builderModeIdToLoad = m_AssignedBuilderModeId;
        }
        else
        {
            builderModeIdToLoad = "DefaultBuilder";
        }
        // The builder mode is made current before Initialize and LoadGrid run.
        ToolProvider.SetCurrentBuilderMode(m_BuilderMode);
        m_BuilderMode.Initialize(builderModeIdToLoad, true, true);

        if (GridLoader.DoesBuilderModeIdExist(builderModeIdToLoad, false) == true)
        {
            // Each load is placed at its own diagonal offset. For example, with
            // LoadingPositionIndex 2 the grid loads at (200, 200, 0), and the index is then raised
            // to 3 for the next load.
            Vector3 loadingPosition = new Vector3(
                BUILDER_MODE_LOADING_POSITION_OFFSET * MainMenuView.LoadingPositionIndex,
                BUILDER_MODE_LOADING_POSITION_OFFSET * MainMenuView.LoadingPositionIndex,
                0f);
            m_BuilderMode.transform.position = loadingPosition;
            ++MainMenuView.LoadingPositionIndex;

            m_BuilderMode.LoadGrid(false, true, true);
            m_BuilderMode.GearSpawner.StopAllGearTimer();
            // Waits one end-of-frame per engine and wagon on the grid, plus one. For example, 2
            // engines and 3 wagons mean 6 frames before the builder mode returns to the origin.
            int waitCounter = m_BuilderMode.TrainController.NumbreEnginOnGrid + m_BuilderMode.TrainController.NumbreWagonOnGrid + 1;
            for (int i = 0; i < waitCounter; ++i)
            {
                yield return new WaitForEndOfFrame();
            }

            m_BuilderMode.transform.position = Vector3.zero;
        }
        else
        {
            m_BuilderMode.LoadEmptyGrid();
        }

        // Takes the id of the loaded builder mode, which GridLoader may have resolved differently
        // from the requested one.
        m_ItemId = m_BuilderMode.ID;

        // We put the container as child of the builderMode to compute its local position
        m_BuilderModeContainer.transform.SetParent(m_BuilderMode.transform, false);
        m_BuilderModeContainer.transform.localPosition = Vector3.zero;
        m_BuilderModeContainer.transform.localRotation = new Quaternion();
        m_BuilderModeContainer.transform.localScale = Vector3.one;
        m_BuilderModeContainer.transform.localPosition = m_BuilderMode.Grid.GridMiddlePoint;
        m_BuilderModeContainer.transform.SetParent(m_ToBeDisplayed.transform, true);
        m_BuilderMode.transform.SetParent(m_BuilderModeContainer, true);
        m_BuilderModeContainer.localPosition = originalContainerLocalPosition;
        m_BuilderModeContainer.localRotation = originalContainerRotation;
        // Unlike InitializeWithBuilderMode, the scale is restored here together with position and
        // rotation, with no camera handling.
        m_BuilderModeContainer.localScale = originalContainerScale;

        yield return new WaitForEndOfFrame();
        // The guard is cleared only after one more frame, so GenerateBuilderMode stays blocked
        // until the reparenting has settled.
        m_BuilderModeLoadingCoroutine = null;
        yield return null;
    }

    //-----------------------------------------------------------------------------
    public void DestroyBuilderMode()
    {
        if (m_BuilderMode != null)
        {
            // The grid is cleared before the GameObject is destroyed. Nulling the field lets
            // GenerateBuilderMode start a fresh load.
            m_BuilderMode.ClearGrid(true);
            Destroy(m_BuilderMode.gameObject);
            m_BuilderMode = null;
        }
        if (m_BuilderModeLoadingCoroutine != null)
        {
            StopCoroutine(m_BuilderModeLoadingCoroutine);
            m_BuilderModeLoadingCoroutine = null;
        }
    }

    //-----------------------------------------------------------------------------
    public void UnlockStoreBox(string storePackId)
    {
        // Mini packs have no booklet, so their box is simply removed.
        if (storePackId.Contains("MINI_PACK"))
        {
            if(m_StoreBox != null)
            {
                Destroy(m_StoreBox.gameObject);
            }
            return;
        }
        Vector3 initialBookletContainerScale = m_BookletContainer.localScale;
        
        // Instantiate the booklet.
        InitializeWithBooklet(storePackId, 1);
        // The booklet starts at zero scale and grows back to its saved scale over 0.5 s. The box
        // is destroyed only when the tween completes.
        m_BookletContainer.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence();
        seq.Append(m_BookletContainer.DOScale(initialBookletContainerScale, 0.5f));
        seq.OnComplete(
            () =>
            {
                if (m_StoreBox != null)
                {
                    Destroy(m_StoreBox.gameObject);
                }
                // Sets the exact saved scale once the tween ends.
                m_BookletContainer.transform.localScale = initialBookletContainerScale;
            });
    }

    //-----------------------------------------------------------------------------
    public void OnItemSnapped(bool instant = false)
    {
    }

    //-----------------------------------------------------------------------------
    private void GenerateTable(BuilderMode builderMode = null)
    {
        // A table is instantiated only when none was handed over. An existing table only needs its
        // colour handler looked up.
        if (m_TableTransform == null)
        {
            m_TableCarpetColorRampBlendHandler = Object.Instantiate(Resources.Load<ColorRampBlendHandler>("Prefabs/BuilderModeTray/Table"));
            m_TableTransform = m_TableCarpetColorRampBlendHandler.transform;
        }
        else if (m_TableCarpetColorRampBlendHandler == null)
        {
            m_TableCarpetColorRampBlendHandler = m_TableTransform.GetComponent<ColorRampBlendHandler>();
        }

        Transform anchorTransform = null;
        switch (m_ItemType)
        {
            case ItemType.BUILDER_MODE:
                {
                    anchorTransform = m_BuilderModeTableAnchor;
                    break;
                }
            case ItemType.BOOKLET:
                {
                    anchorTransform = m_BookletTableAnchor;
                    break;
                }
            case ItemType.STORE_BOX:
                {
                    anchorTransform = m_StoreBoxTableAnchor;
                    break;
                }
            case ItemType.STORE_MINI_BOX:
                {
                    anchorTransform = m_StoreMiniBoxTableAnchor;
                    break;
                }
        }
        // For ItemType.NONE no anchor is chosen, and the table is parented to null, which places
        // it at the scene root.
        m_TableTransform.SetParent(anchorTransform, false);
        m_TableTransform.Reset();

        // Builder modes pass the carpet handler to their ThemeHandler. Every other case sets the
        // carpet texture from the item id directly.
        if (m_ItemType == ItemType.BUILDER_MODE && builderMode != null)
        {
            builderMode.ThemeHandler.SetCarpetColorRampBlendHandler(m_TableCarpetColorRampBlendHandler);
        }
        else
        {
            m_TableCarpetColorRampBlendHandler.ChangeTexture(Global.ThemeHelper.GetCarpetTextureWithId(m_ItemId), true, true);
        }
    }
}
