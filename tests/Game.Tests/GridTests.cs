/*
 * Builds small builder grids through the shared scene helpers and checks what placing pieces
 * produces. It covers linked track paths and bumpers, a loop found by PathFinding, a train that
 * drives, reverses at a bumper and drives back, and a grid saved and reloaded through GridLoader.
 * Every test calls NewBuilderMode first, so each works on its own grid. Frames only pass when
 * EngineLoop.Step is called, so each position or state assert depends on how many steps come
 * before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Builder jobs: placing track (J14), loops (J20), trains on the track (J20) and saving grids (J19).
/// </summary>
public class GridTests
{

    [Fact]
    public void TrackPiecesOnNeighbouringTilesAreStitched()
    {
        // Three tiles in one row, so the drops at 1 and 2 are neighbours and the drop at 3 sits
        // beside the right piece.
        BuilderMode builderMode = NewBuilderMode(3, 1);
        GridObject left = Drop(builderMode, "StraightHorizontal", TRACKS, 1);
        GridObject right = Drop(builderMode, "StraightHorizontal", TRACKS, 2);

        TrackPath leftPath = PathOf(left);
        TrackPath rightPath = PathOf(right);
        // List equality: each path must list exactly the other path once, so a missing or
        // duplicated link fails.
        Assert.Equal(new List<string> { rightPath.m_Id }, leftPath.m_ConnectingPaths);
        Assert.Equal(new List<string> { leftPath.m_Id }, rightPath.m_ConnectingPaths);
        // The joint has no bumper; each outer end keeps one.
        Assert.Single(left.GetGridComponent<TrackPieceComponent>().Bumpers);
        Assert.Single(right.GetGridComponent<TrackPieceComponent>().Bumpers);
        // Both pieces count as snapped objects on the grid.
        Assert.Equal(2, builderMode.SnapGridObjects.Count);

        // Dropping a piece that does not line up joins nothing.
        GridObject across = Drop(builderMode, "StraightVertical", TRACKS, 3);
        // A vertical piece beside a horizontal one gets no connection, and the right path keeps
        // its single link, so no one-sided link was added.
        Assert.Empty(PathOf(across).m_ConnectingPaths);
        Assert.Single(rightPath.m_ConnectingPaths);
    }

    [Fact]
    public void FourTurnsInASquareMakeALoop()
    {
        // Two by two grid; the four turns below fill tiles 1 to 4.
        BuilderMode builderMode = NewBuilderMode(2, 2);
        GridObject first = Drop(builderMode, "TopRightTurn", TRACKS, 1);
        Drop(builderMode, "TopLeftTurn", TRACKS, 2);
        Drop(builderMode, "BottomRightTurn", TRACKS, 3);
        TrackPiece firstPiece = first.GetGridComponent<TrackPieceComponent>().TrackPiece;
        // With three turns the chain is still open, so FindLoop returns null.
        Assert.Null(PathFinding.FindLoop(firstPiece));

        Drop(builderMode, "BottomLeftTurn", TRACKS, 4);
        List<string> loop = PathFinding.FindLoop(firstPiece);
        Assert.NotNull(loop);
        // The loop holds every track path id known to TrackController. Both sides are sorted
        // because the order FindLoop returns is not checked.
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
            // Keeps the piece dropped on tile 2, the one the train starts on.
            middle = i == 2 ? piece : middle;
        }
        BasicTrain train = SpawnTrain(builderMode, middle.transform.position, Vector3.right);
        train.AttachVehicleToTrack(middle.GetGridComponent<TrackPieceComponent>());
        builderMode.TrainController.AddTrain(train);
        builderMode.TrainController.AddTrainOnGrid(train);
        // The train is attached to the middle piece, registered both as a train and as on the
        // grid, and then given a target speed of 2.
        builderMode.TrainController.SetTargetSpeedNoUIUpdate(2f);

        float start = train.transform.position.x;
        EngineLoop.Step(5);
        // After five frames it must have moved more than 0.2 to the right.
        Assert.True(train.transform.position.x > start + 0.2f);

        // At the end of the line the train's collider enters the bumper's trigger.
        Bumper bumper = builderMode.Grid.GetTileFromIndex(3).SnappedObject.GetComponentInChildren<Bumper>();
        Assert.True(bumper.transform.position.x > 2f);
        // The trigger entry is sent directly rather than by driving the train up to the bumper.
        Enter(bumper.GetComponent<TrackEvent>(), train);
        Assert.True(train.transform.position.x > 2f);
        Assert.Equal(BasicTrain.eTrainState.TURN, train.CurrentState);
        // Allows up to 60 frames for the turn. The loop ends early once the state leaves TURN, and
        // the assert below catches a turn that never ends.
        for (int i = 0; i < 60 && train.CurrentState == BasicTrain.eTrainState.TURN; i++)
        {
            EngineLoop.Step();
        }
        Assert.Equal(BasicTrain.eTrainState.DRIVING, train.CurrentState);
        EngineLoop.Step(5);
        Assert.True(train.transform.position.x < 2f);
        // A dot product above 0.9 means forward lies within about 26 degrees of left.
        Assert.True(Vector3.Dot(train.transform.forward, Vector3.left) > 0.9f);
    }

    [Fact]
    public void GridLoaderSavesAndLoadsTrackToyAndTrain()
    {
        // Three by two grid, so six tiles, which the assert after loading checks.
        BuilderMode builderMode = NewBuilderMode(3, 2);
        Drop(builderMode, "StraightHorizontal", TRACKS, 1);
        GridObject turn = Drop(builderMode, "TopLeftTurn", TRACKS, 2);
        // The turn is rotated 90 degrees about y so that the rotation must survive the save.
        turn.transform.localEulerAngles = Vector3.up * 90f;
        GridObject toy = BuilderItemLoader.LoadGridObject("Cottage1", "Prefabs/GridObjects/Toys/");
        // The toy is placed off the centre of tile 5. Setting IsDragged and ending a touch
        // finishes the drop the way a player's drag would.
        toy.transform.position = builderMode.Grid.GetTileFromIndex(5).transform.position + new Vector3(0.2f, 0f, 0.1f);
        toy.IsDragged = true;
        toy.OnTouchEnded(new TouchEvent());
        BasicTrain train = SpawnTrain(builderMode, builderMode.Grid.GetTileFromIndex(1).transform.position, Vector3.right);
        train.GridObject.SnapToGrid();
        EngineLoop.Step(2);
        // Positions are taken after two frames, so they are the settled values the reload is
        // compared against.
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
        // Assert.Single also returns the one free object for the checks that follow.
        GridObject loadedToy = Assert.Single(builderMode.FreeGridObjects);
        Assert.Equal("Cottage1", loadedToy.ObjectID);
        Assert.Equal(toyPosition.x, loadedToy.transform.position.x, 3);
        BasicTrain loadedTrain = Assert.Single(builderMode.TrainController.TrainsOnGrid);
        // Loading creates a new train instead of reusing the one that was saved.
        Assert.NotSame(train, loadedTrain);
        Assert.Equal("LORVOLIA_CLASSIC", loadedTrain.TrainId);
        // Positions are compared to three decimal places.
        Assert.Equal(trainPosition.x, loadedTrain.transform.position.x, 3);
        Assert.NotNull(loadedTrain.CurrentTrackPath);
    }

}
