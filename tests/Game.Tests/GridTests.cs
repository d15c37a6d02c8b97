using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Builder jobs: placing track (J14), loops (J20), trains on the track (J20) and saving grids (J19).
/// </summary>
public class GridTests
{
    const string TRACKS = "Prefabs/GridObjects/Tracks/";
    const string TRAIN_PREFAB = "Prefabs/GridObjects/Trains/BaseTrain";

    [Fact]
    public void TrackPiecesOnNeighbouringTilesAreStitched()
    {
        BuilderMode builderMode = NewBuilderMode(3, 1);
        GridObject left = Drop(builderMode, "StraightHorizontal", TRACKS, 1);
        GridObject right = Drop(builderMode, "StraightHorizontal", TRACKS, 2);

        TrackPath leftPath = PathOf(left);
        TrackPath rightPath = PathOf(right);
        Assert.Equal(new List<string> { rightPath.m_Id }, leftPath.m_ConnectingPaths);
        Assert.Equal(new List<string> { leftPath.m_Id }, rightPath.m_ConnectingPaths);
        // The joint has no bumper; each outer end keeps one.
        Assert.Single(left.GetGridComponent<TrackPieceComponent>().Bumpers);
        Assert.Single(right.GetGridComponent<TrackPieceComponent>().Bumpers);
        Assert.Equal(2, builderMode.SnapGridObjects.Count);

        // Dropping a piece that does not line up joins nothing.
        GridObject across = Drop(builderMode, "StraightVertical", TRACKS, 3);
        Assert.Empty(PathOf(across).m_ConnectingPaths);
        Assert.Single(rightPath.m_ConnectingPaths);
    }

    [Fact]
    public void FourTurnsInASquareMakeALoop()
    {
        BuilderMode builderMode = NewBuilderMode(2, 2);
        GridObject first = Drop(builderMode, "TopRightTurn", TRACKS, 1);
        Drop(builderMode, "TopLeftTurn", TRACKS, 2);
        Drop(builderMode, "BottomRightTurn", TRACKS, 3);
        TrackPiece firstPiece = first.GetGridComponent<TrackPieceComponent>().TrackPiece;
        Assert.Null(PathFinding.FindLoop(firstPiece));

        Drop(builderMode, "BottomLeftTurn", TRACKS, 4);
        List<string> loop = PathFinding.FindLoop(firstPiece);
        Assert.NotNull(loop);
        Assert.Equal(TrackController.Instance.TrackPaths.Select(path => path.m_Id).OrderBy(id => id), loop.OrderBy(id => id));
    }

    [Fact]
    public void TrainRunsAlongTheTrackAndTurnsRoundAtTheBumper()
    {
        BuilderMode builderMode = NewBuilderMode(3, 1);
        GridObject middle = null;
        for (int i = 1; i <= 3; i++)
        {
            GridObject piece = Drop(builderMode, "StraightHorizontal", TRACKS, i);
            middle = i == 2 ? piece : middle;
        }
        BasicTrain train = SpawnTrain(builderMode, middle.transform.position, Vector3.right);
        train.AttachVehicleToTrack(middle.GetGridComponent<TrackPieceComponent>());
        builderMode.TrainController.AddTrain(train);
        builderMode.TrainController.AddTrainOnGrid(train);
        builderMode.TrainController.SetTargetSpeedNoUIUpdate(2f);

        float start = train.transform.position.x;
        EngineLoop.Step(5);
        Assert.True(train.transform.position.x > start + 0.2f);
        EngineLoop.Step(30);
        // Stopped at the end of the line, beside the bumper.
        Assert.Equal(2.5f, train.transform.position.x, 2);

        // The physics engine's part: the train's collider (on the TrainCollider layer) enters the
        // bumper's trigger.
        Bumper bumper = builderMode.Grid.GetTileFromIndex(3).SnappedObject.GetComponentInChildren<Bumper>();
        Assert.True(bumper.transform.position.x > 2f);
        train.gameObject.layer = 17;
        typeof(TrackEvent).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(bumper.GetComponent<TrackEvent>(), new object[] { train.GetComponent<BoxCollider>() });
        Assert.Equal(BasicTrain.eTrainState.TURN, train.CurrentState);
        EngineLoop.Step(60);
        Assert.Equal(BasicTrain.eTrainState.DRIVING, train.CurrentState);
        Assert.True(train.transform.position.x < 2f);
        Assert.True(Vector3.Dot(train.transform.forward, Vector3.left) > 0.9f);
    }

    [Fact]
    public void GridLoaderSavesAndLoadsTrackToyAndTrain()
    {
        BuilderMode builderMode = NewBuilderMode(3, 2);
        Drop(builderMode, "StraightHorizontal", TRACKS, 1);
        GridObject turn = Drop(builderMode, "TopLeftTurn", TRACKS, 2);
        turn.transform.localEulerAngles = Vector3.up * 90f;
        GridObject toy = BuilderItemLoader.LoadGridObject("Cottage1", "Prefabs/GridObjects/Toys/");
        toy.transform.position = builderMode.Grid.GetTileFromIndex(5).transform.position + new Vector3(0.2f, 0f, 0.1f);
        toy.IsDragged = true;
        toy.OnTouchEnded(new TouchEvent());
        BasicTrain train = SpawnTrain(builderMode, builderMode.Grid.GetTileFromIndex(1).transform.position, Vector3.right);
        train.GridObject.SnapToGrid();
        EngineLoop.Step(2);
        Vector3 trainPosition = train.transform.position;
        Vector3 toyPosition = toy.transform.position;

        builderMode.GridLoader.SaveGrid(false);
        builderMode.GridLoader.LoadGrid(true);
        EngineLoop.Step(2);

        Assert.True(builderMode.IsVisualLoaded);
        Grid grid = builderMode.GridHandler.Grid;
        Assert.Equal(6, grid.TileList.Count);
        Assert.Equal("StraightHorizontal", grid.GetTileFromIndex(1).SnappedObject.ObjectID);
        GridObject loadedTurn = grid.GetTileFromIndex(2).SnappedObject;
        Assert.Equal("TopLeftTurn", loadedTurn.ObjectID);
        Assert.Equal(90f, loadedTurn.transform.localEulerAngles.y, 1);
        Assert.Equal(GameEnums.eTerrainType.SHORT_GREEN_GRASS, loadedTurn.TerrainComponent.TerrainType);
        Assert.Null(grid.GetTileFromIndex(3).SnappedObject);
        GridObject loadedToy = Assert.Single(builderMode.FreeGridObjects);
        Assert.Equal("Cottage1", loadedToy.ObjectID);
        Assert.Equal(toyPosition.x, loadedToy.transform.position.x, 3);
        BasicTrain loadedTrain = Assert.Single(builderMode.TrainController.TrainsOnGrid);
        Assert.NotSame(train, loadedTrain);
        Assert.Equal("LORVOLIA_CLASSIC", loadedTrain.TrainId);
        Assert.Equal(trainPosition.x, loadedTrain.transform.position.x, 3);
        Assert.NotNull(loadedTrain.CurrentTrackPath);
    }

    #region Scene
    /// <summary>
    /// A builder mode as its prefab holds it (grid, handler, loader, train, gear and physics
    /// controllers, an idle camera), with a width by depth grid, made current.
    /// </summary>
    static BuilderMode NewBuilderMode(int width, int depth)
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("grid").FullName;
        GameObject root = new GameObject("BuilderMode");
        root.SetActive(false);
        BuilderMode builderMode = root.AddComponent<BuilderMode>();
        TrainController trainController = root.AddComponent<TrainController>();
        Set(trainController, "m_SpeedController", root.AddComponent<SpeedController>());
        GameObject camera = Child(root, "BuilderCamera", false);
        BuilderCamera builderCamera = camera.AddComponent<BuilderCamera>();
        Set(builderCamera, "m_DragArea", camera.AddComponent<BuilderCameraDragArea>());
        Set(builderMode, "m_BuilderCamera", builderCamera);
        Set(builderMode, "m_ID", "TestGrid");
        Set(builderMode, "m_Grid", root.AddComponent<Grid>());
        Set(builderMode, "m_GridHandler", root.AddComponent<GridHandler>());
        Set(builderMode, "m_TrainController", trainController);
        Set(builderMode, "m_GearController", root.AddComponent<GearController>());
        Set(builderMode, "m_GearSpawner", root.AddComponent<GearSpawner>());
        Set(builderMode, "m_PhysicsController", root.AddComponent<PhysicsController>());
        GridLoader gridLoader = root.AddComponent<GridLoader>();
        Set(gridLoader, "m_BuilderMode", builderMode);
        Set(builderMode, "m_GridLoader", gridLoader);
        root.SetActive(true);
        builderMode.Grid.GridSizeParameters.GridWidth = width;
        builderMode.Grid.GridSizeParameters.GridDepth = depth;
        builderMode.Grid.GenerateGrid();
        builderMode.LoadEmptyGrid();
        ToolProvider.SetCurrentBuilderMode(builderMode);
        Seed(TRAIN_PREFAB, typeof(GridObject), NewTrainPrefab());
        return builderMode;
    }

    /// <summary>
    /// Takes an item from its prefab and drops it, as a drag from the tray ends, on the tile.
    /// </summary>
    static GridObject Drop(BuilderMode builderMode, string itemId, string folder, int tileIndex)
    {
        GridObject gridObject = BuilderItemLoader.LoadGridObject(itemId, folder);
        gridObject.transform.position = builderMode.Grid.GetTileFromIndex(tileIndex).transform.position;
        gridObject.IsDragged = true;
        gridObject.OnTouchEnded(new TouchEvent());
        Assert.Same(gridObject, builderMode.Grid.GetTileFromIndex(tileIndex).SnappedObject);
        return gridObject;
    }

    static TrackPath PathOf(GridObject gridObject)
    {
        return TrackController.Instance.GetTrackPath(Assert.Single(gridObject.GetGridComponent<TrackPieceComponent>().TrackPiece.PathIDs));
    }

    static BasicTrain SpawnTrain(BuilderMode builderMode, Vector3 position, Vector3 forward)
    {
        GridObjectVehicle vehicle = (GridObjectVehicle)BuilderItemLoader.LoadGridObject("LorvoliaClassic", "Prefabs/GridObjects/Trains/");
        vehicle.BuilderMode = builderMode;
        vehicle.InitializeTrain("LORVOLIA_CLASSIC");
        vehicle.transform.position = position + Vector3.up * 0.5f;
        vehicle.transform.forward = forward;
        return vehicle.Train;
    }

    /// <summary>
    /// The BaseTrain prefab: a car that drives itself, with its couplers, wheels, animation, body
    /// loader and train physics.
    /// </summary>
    static GridObject NewTrainPrefab()
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject root = Child(prefabs, "BaseTrain", true);
        root.layer = 17;
        root.AddComponent<BoxCollider>();
        GridObjectVehicle vehicle = root.AddComponent<GridObjectVehicle>();
        BasicTrain train = root.AddComponent<BasicTrain>();
        Set(vehicle, "m_GridObjectType", GameEnums.eGridObjectType.TRAIN);
        Set(vehicle, "m_Vehicle", train);
        Set(train, "m_IsDriver", true);
        foreach (string coupler in new[] { "Front", "Rear" })
        {
            GameObject couplerObject = Child(root, coupler, true);
            couplerObject.transform.localPosition = Vector3.forward * (coupler == "Front" ? 0.3f : -0.3f);
            TrainCoupler trainCoupler = couplerObject.AddComponent<TrainCoupler>();
            Set(trainCoupler, "m_ParentTrain", train);
            Set(train, "m_" + coupler + "TrainCoupler", trainCoupler);
        }
        GameObject parts = Child(root, "Parts", false);
        Set(train, "m_TrainWheelsController", parts.AddComponent<TrainWheelsAnimationController>());
        Set(train, "m_TrainAnimationController", parts.AddComponent<TrainAnimationController>());
        TrainBuilder builder = Child(root, "Body", true).AddComponent<TrainBuilder>();
        Set(builder, "m_BodyAnchor", builder.transform);
        Set(builder, "m_BodyLoader", builder.gameObject.AddComponent<ResourceAssetLoader.Loader>());
        Set(vehicle, "m_TrainBuilder", builder);
        GameObject physics = Child(root, "Physics", true);
        physics.AddComponent<Rigidbody>();
        PhysicsComponent physicsComponent = physics.AddComponent<PhysicsComponent>();
        Set(physicsComponent, "m_PhysicsPreset", PhysicsComponent.ePhysicsPreset.TRAIN);
        Set(train, "m_PhysicComponent", physicsComponent);
        Seed("Materials/Trains/LorvoliaClassic", typeof(UnityEngine.Object), new Material((Shader)null));
        return vehicle;
    }

    static GameObject Child(GameObject parent, string name, bool active)
    {
        GameObject child = new GameObject(name);
        child.SetActive(active);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Sets a field as the prefab would hold it.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>
    /// Puts an asset where Resources.Load finds it, as an asset of the project would be.
    /// </summary>
    static void Seed(string path, Type type, UnityEngine.Object asset)
    {
        var loaded = (Dictionary<(string, Type), UnityEngine.Object>)typeof(Resources).GetField("s_Loaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        loaded[(path, type)] = asset;
    }
    #endregion
}
