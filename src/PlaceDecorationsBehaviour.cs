/*
 * Runs the decoration step. It first places ground pieces from this step's tile data one by one,
 * and only then runs the base setup and opens the toy tray. Toys may be dropped only on tiles that
 * already hold an object. Each new toy attached advances the progression, and the behaviour ends
 * once the index reaches 3.
 */
using TelraTia.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaceDecorationsBehaviour : BaseDragItemFtuxBehaviour
{
    public override void Initialize()
    {
        // Base Initialize is not called here. LateInitialize calls it after the ground has been
        // spawned.
        ToolProvider.GetGameUIController().TrayTabsController.CloseTabsPanel();
        // wait for ground to populate before enabling touch and proceeding
        this.StartStoppableCoroutine(GenerateGroundGridObjects(), true);
    }

    public override bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
    {
        Tile snappedTile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(droppedGridObject.transform.position);
        // Only toys are limited to occupied tiles. Other object types go straight to the base
        // check.
        if (droppedGridObject.GridObjectType == GameEnums.eGridObjectType.TOY)
        {
            if (snappedTile == null || snappedTile.SnappedObject == null)
            {
                // toys may not be dragged off the ground
                if (preValidate == false)
                {
                    // The failure handler runs only on a real drop, not on a pre-validation pass.
                    OnDroppedGridObjectValidationFailed(droppedGridObject);
                }
                return false;
            }
        }

        return base.ValidateDroppedGridObject(droppedGridObject, preValidate);
    }

    protected override void EndFtuxBehaviour()
    {
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttached;
        ToolProvider.GetGameUIController().TrayController.CloseTray();
        ToolProvider.GetGameUIController().TrayTabsController.CloseTabsPanel();

        base.EndFtuxBehaviour();
    }

    protected override void SetupFtuxBehaviour()
    {
        m_FtuxType = GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS;
        m_NextFtuxType = GameEnums.eBuilderModeFTUXType.TAP_TERRAIN_TRAY;
        m_InitialTrayType = GameEnums.eGridObjectType.TOY;
        m_OpenTrayOnStart = false;
    }

    protected override void OnDragHintTimerDone()
    {
        base.OnDragHintTimerDone();
        // The zero vector and index -1 give the hint no specific item or tile.
        m_FtuxController.BulderScrollItemController.PlayDragHint(default(Vector3), -1, ActivateTouch);
    }

    private IEnumerator GenerateGroundGridObjects()
    {
        // The dictionary indexer throws if this tutorial type has no tile data.
        List<Global.FTUXData.FtuxTileData> tileDatas = Global.FTUXData.GetFtuxTileDatasDictionary()[m_FtuxType];
        for (int i = 0; i < tileDatas.Count; i++)
        {
            // The prefab folder is looked up from the tray each item belongs to, so mixed object
            // types can be spawned.
            SpawnGridObject(tileDatas[i].m_GridObjectName
                , Global.TrayItemData.TRAY_ITEM_PATHS[CollectionData.GetTrayFromItem(tileDatas[i].m_GridObjectName)].PrefabFolderPath
                , ToolProvider.GetCurrentBuilderMode().GetTileByIndex(tileDatas[i].m_Index).transform.position);

            yield return new WaitForSeconds(0.15f);
        }

        LateInitialize();
    }
    
    private void LateInitialize()
    {
        base.Initialize();
        m_CurrentProgressionIndex = 0;

        // Subscribed only after the ground exists, so spawning the ground does not count as
        // progress. The handler is removed in EndFtuxBehaviour.
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnGridObjectAttached;

        // A false result leads to the explicit OpenTray call below.
        bool fromOpenTray = ToolProvider.GetGameUIController().TrayController.ChangeTray(GameEnums.eGridObjectType.TOY, false, false);
        ToolProvider.GetGameUIController().TrayTabsController.OpenTabsPanel();

        // workaround for when this tray is already opened
        if (fromOpenTray == false)
        {
            ToolProvider.GetGameUIController().TrayController.OpenTray();
        }
    }

    private void OnGridObjectAttached(GridObject attachedGridObject)
    {
        // Each attached object counts once, and only if it comes from the toy tray.
        if (m_AttachedGridObjects.Contains(attachedGridObject) == false)
        {
            if (CollectionData.GetTrayFromItem(attachedGridObject.ObjectID) == GameEnums.eGridObjectType.TOY)
            {
                m_AttachedGridObjects.Add(attachedGridObject);
                OnNewStepCompleted();
                m_ShouldPlayFirstHint = false;

                // Checked after OnNewStepCompleted, so the index it leaves decides when the
                // behaviour ends.
                if (m_CurrentProgressionIndex >= 3)
                {
                    EndFtuxBehaviour();
                }
            }
        }
    }
}
