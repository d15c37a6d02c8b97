using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The game scene as the start opens it on a map of the test's, and the player's touches on its
/// tray, board and driver controls, for the train jobs (J20-J24).
/// </summary>
public static partial class TestScene
{
    public const string TRAIN_MAP = "TrainMap";

    /// <summary>
    /// A map of the shipped 9 by 6 board holding the pieces (tile index, item), as the game saves
    /// a map; or of a width by depth board.
    /// </summary>
    public static string Map(params (int tile, string item)[] pieces)
    {
        return Map(9, 6, pieces);
    }

    public static string Map(int width, int depth, params (int tile, string item)[] pieces)
    {
        List<string> entries = new List<string> { "\"GridWidth\":" + width, "\"GridDepth\":" + depth, "\"RoamingIndexCount\":0", "\"TrainCount\":0", "\"GearSpawnedNumber\":0" };
        for (int i = 1; i <= width * depth; i++)
        {
            (int tile, string item) piece = Array.Find(pieces, p => p.tile == i);
            entries.Add("\"TileIndex" + i + "\":{\"SnapObject\":\"" + (piece.item ?? "None") + "\",\"SnapObjectOrientation\":0}");
        }
        return "{" + string.Join(",", entries) + "}";
    }

    /// <summary>
    /// A loop round the board's tiles 1-3 and 10-12, the piece on tile 2 and a straight on tile
    /// 11; or, vertical, round tiles 1-2, 10-11 and 19-20, the piece on tile 10 and a straight on
    /// tile 11.
    /// </summary>
    public static string LoopMap(string piece, bool vertical = false)
    {
        return vertical
            ? Map((1, "TopRightTurn"), (2, "TopLeftTurn"), (10, piece), (11, "StraightVertical"), (19, "BottomRightTurn"), (20, "BottomLeftTurn"))
            : Map((1, "TopRightTurn"), (2, piece), (3, "TopLeftTurn"), (10, "BottomRightTurn"), (11, "StraightHorizontal"), (12, "BottomLeftTurn"));
    }

    /// <summary>
    /// The player drags the classic engine from the trains' tray onto the tile's track: it runs.
    /// </summary>
    public static BasicTrain PlaceEngine(int tile)
    {
        DragFromTray(GameEnums.eGridObjectType.TRAIN, "LorvoliaClassic", tile);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        BasicTrain engine = builderMode.TrainController.TrainsOnGrid.Find(train => train is Engine);
        Assert.Same(builderMode.Grid.GetTileFromIndex(tile), builderMode.GridHandler.GetTileFromWorldPosition(engine.transform.position));
        return engine;
    }

    /// <summary>
    /// The start on a tablet without AR, the tutorial done, the map last played the test's; the
    /// flow opens the game scene on it, which is ready when its tray shows.
    /// </summary>
    public static BuilderMode OpenMap(string map)
    {
        EngineLoop.Reset();
        string save = Directory.CreateTempSubdirectory("trains").FullName;
        File.WriteAllText(Path.Combine(save, TRAIN_MAP + ".json"), map);
        File.WriteAllText(Path.Combine(save, "SaveData.json"), "{ \"FTUX_COMPLETED\": true, \"LastSavedBuilderId\": \"" + TRAIN_MAP + "\" }");
        Program.Setup(save);
        DeviceWithoutAR();
        // What a launch first plays is played afresh.
        Global.VOData.FIRST_LOOP_FOUND = false;
        FlowManager.Instance.TriggerAction("GO_TO_GAME_SCENE");
        EngineLoop.Step(60);
        for (int i = 0; i < 1200 && !Array.Exists(UnityEngine.Object.FindObjectsOfType<BuilderDraggableItemContainer>(), item => OnScreen(item).y > 0f); i++)
        {
            EngineLoop.Step();
        }
        Assert.IsType<BuilderView>(FlowManager.Instance.CurrentView);
        return ToolProvider.GetCurrentBuilderMode();
    }

    /// <summary>
    /// Where the tile is on the screen, as the builder camera sees it now.
    /// </summary>
    public static Vector2 TileOnScreen(int tile)
    {
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        return builderMode.BuilderCamera.Camera.WorldToScreenPoint(builderMode.Grid.GetTileFromIndex(tile).transform.position);
    }

    /// <summary>
    /// Where the tray's tab of the type is on the screen, if it shows.
    /// </summary>
    static Vector2? TabOnScreen(GameEnums.eGridObjectType tray)
    {
        foreach (CustomUIToggleButton tab in UnityEngine.Object.FindObjectsOfType<CustomUIToggleButton>())
        {
            if (tab.gameObject.activeInHierarchy && TrayTabsController.BUTTON_ID_TO_TRAY_ID.TryGetValue(tab.m_UIButtonID, out GameEnums.eGridObjectType type) && type == tray)
            {
                Vector2 place = OnScreen(tab);
                return place.y > 0f && place.y < Screen.height ? place : null;
            }
        }
        return null;
    }

    /// <summary>
    /// Where the tray shows the item, if it does, well inside the screen.
    /// </summary>
    static Vector2? ItemOnScreen(string itemId)
    {
        foreach (BuilderDraggableItemContainer container in UnityEngine.Object.FindObjectsOfType<BuilderDraggableItemContainer>())
        {
            Vector2 place = OnScreen(container);
            if (container.m_ItemId == itemId && place.x > 150f && place.x < Screen.width - 150f && place.y > 0f)
            {
                return place;
            }
        }
        return null;
    }

    /// <summary>
    /// The player opens the item's tray at its tab (unless it is open) and lets it settle, scrolls
    /// the tray along until it shows the item, and drags the item up onto the tile; the game takes
    /// a frame to put it down.
    /// </summary>
    public static void DragFromTray(GameEnums.eGridObjectType tray, string itemId, int tile)
    {
        EngineLoop.Step(30);
        if (ToolProvider.GetGameUIController().CurrentTrayID != tray)
        {
            Touch(TabOnScreen(tray).Value);
            EngineLoop.Step(60);
            StepUntil(() => !ToolProvider.GetGameUIController().TrayController.ScrollItemController.IsScrolling, 5f);
        }
        for (int i = 0; i < 12 && !ItemOnScreen(itemId).HasValue; i++)
        {
            // A finger on the tray's last shown item swipes it left (then, past the end, right).
            List<Vector2> shown = new List<Vector2>();
            foreach (BuilderDraggableItemContainer container in UnityEngine.Object.FindObjectsOfType<BuilderDraggableItemContainer>())
            {
                Vector2 place = OnScreen(container);
                if (place.x > 150f && place.x < Screen.width - 150f && place.y > 0f)
                {
                    shown.Add(place);
                }
            }
            shown.Sort((a, b) => a.x.CompareTo(b.x));
            Vector2 last = i < 6 ? shown[shown.Count - 1] : shown[0];
            Vector2 way = new Vector2(i < 6 ? -1f : 1f, 0f);
            Touch(last, last + way * 100f, last + way * 700f);
            EngineLoop.Step(20);
        }
        Vector2 item = ItemOnScreen(itemId).Value;
        Drag(item, item + new Vector2(0f, 300f));
        // The board's camera settles before the finger heads for the tile.
        Vector2 target = TileOnScreen(tile);
        for (int i = 0; i < 120 && (i < 2 || Vector2.Distance(target, TileOnScreen(tile)) > 0.5f); i++)
        {
            target = TileOnScreen(tile);
            Input.QueueTouch(0, item + new Vector2(0f, 300f), TouchPhase.Stationary);
            EngineLoop.Step();
        }
        Vector2 from = item + new Vector2(0f, 300f), to = TileOnScreen(tile);
        int steps = (int)Math.Ceiling(Vector2.Distance(from, to) / 20f);
        for (int i = 1; i <= steps; i++)
        {
            Input.QueueTouch(0, from + (to - from) * ((float)i / steps), TouchPhase.Moved);
            EngineLoop.Step();
        }
        Input.QueueTouch(0, to, TouchPhase.Ended);
        EngineLoop.Step(2);
    }

    /// <summary>
    /// The placed piece's part of the type.
    /// </summary>
    public static T PartOf<T>(BuilderMode builderMode, int tile) where T : Component
    {
        return builderMode.Grid.GetTileFromIndex(tile).SnappedObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// Steps frames (at most 10 s) until the one in which the train's collider starts to overlap
    /// the trigger, where the train moved to last frame, and the engine sends the trigger's enter.
    /// </summary>
    public static void Enter(TrackEvent trackEvent, BasicTrain train)
    {
        Collider trigger = trackEvent.GetComponent<Collider>(), collider = train.GetComponent<Collider>();
        bool was = trigger.bounds.Intersects(collider.bounds);
        for (int i = 0; i < 300; i++)
        {
            bool now = trigger.gameObject.activeInHierarchy && trigger.bounds.Intersects(collider.bounds);
            EngineLoop.Step();
            if (now && !was)
            {
                return;
            }
            was = now;
        }
        Assert.Fail("the train never entered " + trackEvent.name);
    }

    /// <summary>
    /// A loop round a 3 by 2 grid (2 by 3 if vertical): turns in the corners, the piece on the
    /// first straight (tile 2, or 3), a straight on the second (tile 5, or 4) with an engine dropped
    /// on it, running.
    /// </summary>
    public static BasicTrain NewLoopWithTrain(BuilderMode builderMode, string id, string folder, bool vertical = false)
    {
        string straight = vertical ? "StraightVertical" : "StraightHorizontal";
        string[] pieces = vertical ? new[] { "TopRightTurn", "TopLeftTurn", id, straight, "BottomRightTurn", "BottomLeftTurn" }
            : new[] { "TopRightTurn", id, "TopLeftTurn", "BottomRightTurn", straight, "BottomLeftTurn" };
        for (int i = 1; i <= 6; i++)
        {
            Drop(builderMode, pieces[i - 1], i == (vertical ? 3 : 2) ? folder : TRACKS, i);
        }
        BasicTrain train = SpawnTrain(builderMode, builderMode.Grid.GetTileFromIndex(vertical ? 4 : 5).transform.position, vertical ? Vector3.back : Vector3.left);
        Assert.True(train.GridObject.SnapToGrid());
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(2f);
        return train;
    }
}
