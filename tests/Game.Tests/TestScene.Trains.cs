using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The train, wagon and track-piece prefabs the train jobs (J20-J24) ride on.
/// </summary>
public static partial class TestScene
{
    public const string STUNTS = "Prefabs/GridObjects/Stunts/";
    public const string WAGON_PREFAB = "Prefabs/GridObjects/Wagons/BaseWagon";

    /// <summary>
    /// The BaseTrain (an Engine with its camera anchors and whistle) or BaseWagon prefab, put where
    /// the game loads it.
    /// </summary>
    public static GridObjectVehicle NewVehiclePrefab(bool wagon)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject root = Child(prefabs, wagon ? "BaseWagon" : "BaseTrain", true);
        root.layer = 17;
        root.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.6f);
        GridObjectVehicle vehicle = root.AddComponent<GridObjectVehicle>();
        BasicTrain train = wagon ? root.AddComponent<Wagon>() : root.AddComponent<Engine>();
        Set(vehicle, "m_GridObjectType", wagon ? GameEnums.eGridObjectType.WAGON : GameEnums.eGridObjectType.TRAIN);
        Set(vehicle, "m_Vehicle", train);
        foreach (string coupler in new[] { "Front", "Rear" })
        {
            TrainCoupler trainCoupler = Child(root, coupler, true).AddComponent<TrainCoupler>();
            trainCoupler.transform.localPosition = Vector3.forward * (coupler == "Front" ? 0.3f : -0.3f);
            Set(trainCoupler, "m_ParentTrain", train);
            Set(train, "m_" + coupler + "TrainCoupler", trainCoupler);
        }
        GameObject parts = Child(root, "Parts", false);
        Set(train, "m_TrainWheelsController", parts.AddComponent<TrainWheelsAnimationController>());
        Set(train, "m_TrainAnimationController", parts.AddComponent<TrainAnimationController>());
        Set(train, "m_TrainVFXController", parts.AddComponent<TrainVFXController>());
        GameObject body = Child(root, "Body", true);
        TrainBuilder builder = wagon ? body.AddComponent<WagonBuilder>() : body.AddComponent<TrainBuilder>();
        Set(builder, "m_BodyAnchor", body.transform);
        Set(builder, "m_BodyLoader", body.AddComponent<ResourceAssetLoader.Loader>());
        Set(vehicle, "m_TrainBuilder", builder);
        PhysicsComponent physicsComponent = Child(root, "Physics", true).AddComponent<PhysicsComponent>();
        Set(physicsComponent, "m_Rigidbody", root.AddComponent<Rigidbody>());
        physicsComponent.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
        Set(physicsComponent, "m_PhysicsPreset", PhysicsComponent.ePhysicsPreset.TRAIN);
        Set(train, "m_PhysicComponent", physicsComponent);
        if (wagon)
        {
            // A station's wagon is coupled on without being put on the track: it comes driving.
            Set(train, "m_CurrentTrainState", BasicTrain.eTrainState.DRIVING);
        }
        else
        {
            TrainCameraAnchors anchors = Child(root, "CameraAnchors", true).AddComponent<TrainCameraAnchors>();
            foreach (string anchor in new[] { "TrainCenter", "CameraPosition", "CameraLookAt", "FarCameraPosition", "FarCameraLookAt", "AnticipatedCameraLookAt", "BumpingCamera" })
            {
                Set(anchors, "m_" + anchor + "Anchor", Child(anchors.gameObject, anchor, true).transform);
            }
            Set(train, "m_TrainCameraAnchors", anchors);
            // The whistle of a Lorvolia engine: its notes play on every whistle.
            WhistleComponent whistle = Child(root, "Whistle", true).AddComponent<WhistleComponent>();
            WhistleComponent.EngineWhistleSmokeParticleSystemDictionary smoke = new WhistleComponent.EngineWhistleSmokeParticleSystemDictionary();
            smoke.Add(GameEnums.eEngineArcheType.LORVOLIA, new WhistleComponent.sWhistleParticleSystems { NotesParticleSystem = whistle.gameObject.AddComponent<ParticleSystem>() });
            Set(whistle, "m_ParentTrain", train);
            Set(whistle, "m_ParticleSystems", smoke);
        }
        Seed("Materials/Trains/LorvoliaClassic", typeof(UnityEngine.Object), new Material((Shader)null));
        Seed(wagon ? WAGON_PREFAB : TRAIN_PREFAB, typeof(GridObject), vehicle);
        Seed(wagon ? WAGON_PREFAB : TRAIN_PREFAB, typeof(GridObjectVehicle), vehicle);
        return vehicle;
    }

    /// <summary>
    /// A piece whose track is laid as Configs/GridObjects lays trackId's, of the given type, put
    /// where the game loads it; the test adds the part that makes it what it is.
    /// </summary>
    public static GridObject NewTrackPrefab(string id, string trackId, string folder, GameEnums.eGridObjectType type)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GridObject gridObject = Child(prefabs, trackId, true).AddComponent<GridObject>();
        typeof(GridObject).GetMethod("BuildFromData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gridObject, null);
        gridObject.name = id;
        Set(gridObject, "m_ObjectID", id);
        Set(gridObject, "m_GridObjectType", type);
        Seed(folder + id, typeof(GridObject), gridObject);
        return gridObject;
    }

    /// <summary>
    /// A trigger zone on the piece, as its stunt or station part holds it.
    /// </summary>
    public static TrackEvent NewTrackEvent(Component owner)
    {
        GameObject trigger = Child(owner.gameObject, "Trigger", true);
        BoxCollider collider = trigger.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.size = Vector3.one * 0.5f;
        return trigger.AddComponent<TrackEvent>();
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
    /// As Drop, but the drag from the tray lasts a frame, so the piece has started (and loaded its
    /// visuals) when it is dropped.
    /// </summary>
    public static GridObject Drag(BuilderMode builderMode, string itemId, string folder, int tileIndex)
    {
        GridObject gridObject = BuilderItemLoader.LoadGridObject(itemId, folder);
        gridObject.IsDragged = true;
        EngineLoop.Step();
        gridObject.transform.position = builderMode.Grid.GetTileFromIndex(tileIndex).transform.position;
        gridObject.OnTouchEnded(new TouchEvent());
        Assert.Same(gridObject, builderMode.Grid.GetTileFromIndex(tileIndex).SnappedObject);
        return gridObject;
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
        int special = vertical ? 3 : 2;
        for (int i = 1; i <= 6; i++)
        {
            if (i == special)
            {
                Drag(builderMode, id, folder, i);
                continue;
            }
            Drop(builderMode, pieces[i - 1], TRACKS, i);
        }
        BasicTrain train = SpawnTrain(builderMode, builderMode.Grid.GetTileFromIndex(vertical ? 4 : 5).transform.position, vertical ? Vector3.back : Vector3.left);
        Assert.True(train.GridObject.SnapToGrid());
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(2f);
        return train;
    }

    /// <summary>
    /// The night-time switch piece: a vertical track whose loaded visual is the lever.
    /// </summary>
    public static GridObject NewNightTimeSwitchPrefab()
    {
        GridObject piece = NewTrackPrefab("NightTimeSwitchVertical", "StraightVertical", STUNTS, GameEnums.eGridObjectType.STUNT);
        TrackPieceComponent track = piece.GetComponentInChildren<TrackPieceComponent>(true);
        ResourceAssetLoader.AutoLoader loader = Child(track.gameObject, "Visual", true).AddComponent<ResourceAssetLoader.AutoLoader>();
        Set(loader, "m_ResourceToLoad", STUNTS + "Visuals/NightTimeSwitch");
        Set(track, "m_AutoLoader", loader);
        NightTimeSwitchComponent component = Child(piece.gameObject, "Switch", true).AddComponent<NightTimeSwitchComponent>();
        Set(component, "m_Trigger", NewTrackEvent(component));
        Set(component, "m_TrackPieceComponent", track);

        NightTimeSwitch lever = Child(piece.transform.parent.gameObject, "NightTimeSwitch", true).AddComponent<NightTimeSwitch>();
        foreach (string part in new[] { "Screw", "Side", "Switch" })
        {
            Set(lever, "m_" + part, Child(lever.gameObject, part, true).transform);
        }
        Seed(STUNTS + "Visuals/NightTimeSwitch", typeof(GameObject), lever.gameObject);
        return piece;
    }

    /// <summary>
    /// The loop payoff prop the builder mode prefab's loader brings in, riding at 2 units a second.
    /// </summary>
    public static LoopPayoffProb NewLoopPayoffPrefab()
    {
        Set(Resources.Load<BuilderMode>(BUILDER_MODE_PREFAB).GetComponentInChildren<ResourceAssetLoader.AutoLoader>(true), "m_ResourceToLoad", "Prefabs/LoopPayoff/LoopPayoffProb");
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        LoopPayoffProb prop = Child(prefabs, "LoopPayoffProb", true).AddComponent<LoopPayoffProb>();
        Set(prop, "m_Velocity", 2f);
        Set(prop, "m_PayoffParticles", prop.gameObject.AddComponent<ParticleSystem>());
        Seed("Prefabs/LoopPayoff/LoopPayoffProb", typeof(GameObject), prop.gameObject);
        return prop;
    }

    /// <summary>
    /// The player's finger on the interface component (at a corner of the screen, its collider
    /// under it; the other buttons' art is elsewhere, the screen's touch area behind them all): down,
    /// the moves, up.
    /// </summary>
    public static void Finger(Component target, params Vector2[] moves)
    {
        foreach (ButtonComponent button in UnityEngine.Object.FindObjectsOfType<ButtonComponent>())
        {
            if (button.GetComponent<Collider>() == null)
            {
                button.gameObject.AddComponent<BoxCollider>();
            }
        }
        foreach (UITouchHandler screen in UnityEngine.Object.FindObjectsOfType<UITouchHandler>())
        {
            if (screen.GetComponent<Collider>() == null)
            {
                screen.transform.position = Vector3.forward * 400f;
                screen.gameObject.AddComponent<BoxCollider>().size = new Vector3(Screen.width, Screen.height, 1f);
            }
        }
        Vector2 finger = new Vector2(200f, 200f);
        target.transform.position = CameraManager.Instance.GUICamera.ScreenToWorldPoint(new Vector3(finger.x, finger.y, 50f));
        BoxCollider collider = target.GetComponent<BoxCollider>() ?? target.gameObject.AddComponent<BoxCollider>();
        collider.size = new Vector3(100f, 100f, 1f);
        Input.QueueTouch(0, finger, TouchPhase.Began);
        EngineLoop.Step();
        foreach (Vector2 move in moves)
        {
            finger += move;
            Input.QueueTouch(0, finger, TouchPhase.Moved);
            EngineLoop.Step();
        }
        Input.QueueTouch(0, finger, TouchPhase.Ended);
        EngineLoop.Step();
        target.transform.position = Vector3.zero;
    }

    /// <summary>
    /// A speed booster on a straight: one boost a train.
    /// </summary>
    public static GridObject NewSpeedBoosterPrefab()
    {
        GridObject piece = NewTrackPrefab("StandardBoostHorizontal", "StraightHorizontal", STUNTS, GameEnums.eGridObjectType.STUNT);
        SpeedBooster booster = Child(piece.gameObject, "Booster", true).AddComponent<SpeedBooster>();
        Set(booster, "m_TrackEvent", NewTrackEvent(booster));
        booster.m_TrainVFX = "BOOST";
        return piece;
    }

    /// <summary>
    /// A crash wall whose one brick flies off when it bursts.
    /// </summary>
    public static GridObject NewCrashWallPrefab()
    {
        GridObject piece = NewTrackPrefab("PaintWorkshopVertical", "StraightVertical", STUNTS, GameEnums.eGridObjectType.STUNT);
        CrashWall wall = Child(piece.gameObject, "Wall", true).AddComponent<CrashWall>();
        Set(wall, "m_TrackEvent", NewTrackEvent(wall));
        Set(wall, "m_Track", piece.GetComponentInChildren<TrackPath>(true));
        Set(wall, "m_CrashObjects", new List<CrashWallObject> { Child(wall.gameObject, "Brick", true).AddComponent<CrashWallObject>() });
        return piece;
    }

    /// <summary>
    /// A station whose every wagon carries gold ingots.
    /// </summary>
    public static GridObject NewStationPrefab()
    {
        GridObject piece = NewTrackPrefab("FoundryVertical", "StraightVertical", STUNTS, GameEnums.eGridObjectType.STUNT);
        BaseStation station = Child(piece.gameObject, "Station", true).AddComponent<BaseStation>();
        Set(station, "m_TrackEvent", NewTrackEvent(station));
        StationCraftLoader craft = Child(station.gameObject, "Craft", true).AddComponent<StationCraftLoader>();
        Set(craft, "m_Loader", craft.gameObject.AddComponent<ResourceAssetLoader.Loader>());
        Set(station, "m_StationCraftLoader", craft);
        DictionaryOfWagonsConfigs wagons = new DictionaryOfWagonsConfigs();
        wagons.Add(GameEnums.eWagonId.GOLD_INGOTS, 1f);
        Set(station, "m_Wagons", wagons);
        return piece;
    }
}
