/*
 * Connects track pieces on the builder grid and manages the bumpers placed at open track ends.
 * When a piece is placed, each connecting anchor looks up the tile under its grid connector. If a
 * track piece there has an anchor within snap distance, the paths of both anchors record each
 * other's ids in m_ConnectingPaths and their bumpers are removed; otherwise a bumper is added.
 * Removal runs the reverse: trains on the piece or about to reach it are made to fall, path links
 * are undone, and neighbours get bumpers back on ends facing the freed tiles. GetBestOrientedPath
 * picks a path for a train's heading, and the nested TrackConnection helpers map anchor facings to
 * grid directions.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TrackPieceComponent : GridObjectComponent {
    /// <summary>
    /// Static helpers that turn an anchor's facing into one of four grid directions and match
    /// anchors that face each other.
    /// </summary>
    public static class TrackConnection {
        public enum TrackConnectionDirection {
            UP,
            DOWN,
            LEFT,
            RIGHT,
            UNKNOWN
        }

        /// <summary>
        /// Maps each direction to the one it can meet: UP pairs with DOWN and LEFT with RIGHT.
        /// UNKNOWN has no entry, so it is never compatible with anything.
        /// </summary>
        public static readonly Dictionary<TrackConnectionDirection, TrackConnectionDirection> m_Compatibility;

        static TrackConnection() {
            Dictionary<TrackConnectionDirection, TrackConnectionDirection> dictCompatibility = new Dictionary<TrackConnectionDirection, TrackConnectionDirection>();
            dictCompatibility.Add(TrackConnectionDirection.UP, TrackConnectionDirection.DOWN);
            dictCompatibility.Add(TrackConnectionDirection.DOWN, TrackConnectionDirection.UP);
            dictCompatibility.Add(TrackConnectionDirection.LEFT, TrackConnectionDirection.RIGHT);
            dictCompatibility.Add(TrackConnectionDirection.RIGHT, TrackConnectionDirection.LEFT);
            m_Compatibility = dictCompatibility;
        }

        /// <summary>
        /// True only when B is the opposite of A. For example, (LEFT, RIGHT) is true, while (LEFT,
        /// LEFT) and (UNKNOWN, anything) are false.
        /// </summary>
        public static bool AreDirectionCompatible(TrackConnectionDirection A, TrackConnectionDirection B) {
            if ( m_Compatibility.ContainsKey(A) && m_Compatibility[A] == B)
                return true;
            return false;
        }

        /// <summary>
        /// The vector is normalized first so its length does not matter: (0,0,2) becomes (0,0,1),
        /// which equals -Vector3.back and yields UP. Unity's Vector3 equality only tolerates tiny
        /// differences, so a vector off the four world axes, such as a diagonal or a tilted anchor,
        /// returns UNKNOWN.
        /// </summary>
        public static TrackConnectionDirection GetDirection(Vector3 direction) {
            direction = direction.normalized;

            if (-Vector3.back == direction) {
                return TrackConnectionDirection.UP;
            } else if (Vector3.back == direction) {
                return TrackConnectionDirection.DOWN;
            } else if (Vector3.right == direction) {
                return TrackConnectionDirection.RIGHT;
            } else if ( -Vector3.right == direction) {
                return TrackConnectionDirection.LEFT;
            }

            return TrackConnectionDirection.UNKNOWN;
        }

        /// <summary>
        /// Returns one direction per connecting anchor, in ConnectingAnchorList order, taken from
        /// each track anchor's forward vector.
        /// </summary>
        public static List<TrackConnectionDirection> GetAllTrackConnectionDirections(TrackPieceComponent trackPieceComponent) {
            List<TrackConnectionDirection> vListDirections = new List<TrackConnectionDirection>();

            for (int i = 0; i < trackPieceComponent.ConnectingAnchorList.Count; i++) {
                vListDirections.Add(GetDirection(trackPieceComponent.ConnectingAnchorList[i].m_TrackAnchor.transform.forward));
            }

            return vListDirections;
        }

        /// <summary>
        /// Returns the first anchor facing opposite to the given direction, which is the one that
        /// could join a neighbour facing that way. For RIGHT it returns an anchor whose forward is
        /// -X. Returns null when nothing matches or the list is empty.
        /// </summary>
        public static ConnectingAnchors GetConnectingAnchorForDirection(TrackConnectionDirection direction, List<ConnectingAnchors> anchors) {
            for ( int i = 0; i < anchors.Count; i++) {
                if (AreDirectionCompatible(GetDirection(anchors[i].m_TrackAnchor.transform.forward), direction)) {
                    return anchors[i];
                }
            }

            return null;
        }
    }

    [System.Serializable]
    public class ConnectingAnchors {
        public Transform m_GridConnector;
        public TrackAnchor m_TrackAnchor;

        /// <summary>
        /// Looks at the tile under the grid connector in the current builder mode. Returns true
        /// only if a track piece snapped there has an anchor whose position equals this anchor's.
        /// Returns false when there is no builder mode, the point is out of bounds, the tile is
        /// missing or empty, or the object there has no track component. It also returns false when
        /// that object is the passed exception, which lets callers treat that object as absent.
        /// </summary>
        public bool IsAnchorConnectedToAnotherTrack(GridObject exception = null) {
            BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
            if (builderMode != null && builderMode.GridHandler.IsPointWithinGridBound(m_GridConnector.position, false)) {
                Tile tile = builderMode.GridHandler.GetTileFromWorldPosition(m_GridConnector.position);
                if ( tile == null) {
                    return false;
                }
                GridObject gridObject = tile.SnappedObject;
                if (gridObject != null) {
                    if (gridObject == exception) {
                        return false;
                    }

                    TrackPieceComponent trackmgr = gridObject.GetGridComponent(typeof(TrackPieceComponent)) as TrackPieceComponent;

                    if(trackmgr != null) {
                        List<ConnectingAnchors> connectingAnchors = trackmgr.ConnectingAnchorList;

                        for (int i = 0; i < connectingAnchors.Count; i++) {
                            if (connectingAnchors[i].m_TrackAnchor.m_AnchorPosition.position == m_TrackAnchor.m_AnchorPosition.position) {
                                return true;
                            }
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Maximum distance between two anchors for StitchTrackPieces to treat them as joined.
    /// </summary>
    protected const float ANCHOR_SNAP_DISTANCE = 0.1f;

    /// <summary>
    /// Distance from a train's predicted next-frame position to an anchor within which removing
    /// this piece makes the train fall.
    /// </summary>
    protected const float TRACK_REMOVAL_TRAIN_FALL_THRESHOLD = 0.1f;

    protected const string PATH_ID_PREFAB_PATH = "Prefabs/EditorOnly/PathNames";

    protected const string BUMPER_PREFAB_PATH = "Prefabs/GridObjects/Terrain/Bumper";

    [SerializeField]
    protected TrackPiece m_TrackPiece;

    [SerializeField]
    protected List<ConnectingAnchors> m_Anchors = new List<ConnectingAnchors>();
    public List<ConnectingAnchors> ConnectingAnchorList { get { return m_Anchors; } }

    /// <summary>
    /// Holds one bumper per track anchor; the key checks in AddBumper and RemoveBumper keep it free
    /// of duplicates. Other pieces add and remove entries through Bumpers.
    /// </summary>
    protected Dictionary<TrackAnchor, Bumper> m_Bumpers = new Dictionary<TrackAnchor, Bumper>();
    public Dictionary<TrackAnchor, Bumper> Bumpers { get { return m_Bumpers; } }

    public TrackPiece TrackPiece { get { return m_TrackPiece; } }

    // Used to identify track paths.
    protected PathIdDebugger m_PathDebugger;

    protected Tweener m_HighlightTweener;

    protected override void Start() {
        base.Start();
    }

    /// <summary>
    /// Gives each path on this piece's anchors a back reference to this component when it has none.
    /// DetachTrackPiece uses that reference to find the neighbour piece that owns a linked path.
    /// Each path is cast to CustomTrackPath, so any other path type throws an InvalidCastException
    /// here.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (m_TrackPiece != null)
        {
            for (int i = 0; i < m_TrackPiece.m_AnchorPoints.Count; i++)
            {
                for (int j = 0; j < m_TrackPiece.m_AnchorPoints[i].m_Paths.Count; j++)
                {
                    if (m_TrackPiece.m_AnchorPoints[i].m_Paths != null)
                    {
                        var customTrackPath = (CustomTrackPath)m_TrackPiece.m_AnchorPoints[i].m_Paths[j];
                        if (customTrackPath.TrackPieceComponent == null)
                        {
                            customTrackPath.TrackPieceComponent = this;
                        }
                    }
                }
            }
        }
    }

    protected override void OnDestroy() {
        if (m_Bumpers != null) {
            m_Bumpers.Clear();
            m_Bumpers = null;
        }

        // Killing the highlight tween stops it from calling HighlightColor on this destroyed
        // component.
        if (m_HighlightTweener != null) {
            m_HighlightTweener.Kill();
            m_HighlightTweener = null;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Picks the path a train should take on this piece. It first looks for an anchor facing
    /// against reference.forward (dot &lt;= -0.85, within about 32 degrees) and, failing that, one
    /// facing along it, recording which case applied. With referencePositionTransform set, an
    /// anchor more than maxDistance away (0.9 by default) gives null. An anchor with a single path
    /// returns that path. Returns null when no anchor qualifies.
    /// </summary>
    public TrackPath GetBestOrientedPath(Transform reference, Transform referencePositionTransform = null, float maxDistance = 0.9f) {
        TrackPath bestPath = null;
        List<TrackAnchor> anchors = m_TrackPiece.m_AnchorPoints;
        TrackAnchor bestAnchor = null;
        bool trainIsPointingInForwardDirection = true;

        bestAnchor = TryFindAnchorInTrainDirection(reference, anchors);

        if (bestAnchor == null) {
            bestAnchor = TryFindAnchorInOppositeTrainDirection(reference, anchors);
            trainIsPointingInForwardDirection = false;
        }

        if ( bestAnchor != null) {
            if (referencePositionTransform != null && Vector3.Distance(bestAnchor.m_AnchorPosition.position, referencePositionTransform.position) > maxDistance) {
                return null;
            }

            if (bestAnchor.m_Paths.Count == 1) {
                bestPath = bestAnchor.m_Paths[0];
            } else {
                List<TrackPath> paths = bestAnchor.m_Paths;
                List<TrackAnchor> connectedAnchors;
                TrackAnchor connectedAnchor;
                for (int i = 0; i < paths.Count; i++) {
                    connectedAnchors = paths[i].Anchors;
                    for (int j = 0; j < connectedAnchors.Count; j++) {
                        connectedAnchor = connectedAnchors[j];
                        if (connectedAnchor != bestAnchor) {
                            // In the first case the exit anchor must face along the train (dot >=
                            // 0.85); in the second it must face against it (dot <= -0.85). Because
                            // && binds tighter than ||, each side of the || is one whole case.
                            if (trainIsPointingInForwardDirection && Vector3.Dot(reference.forward, connectedAnchor.transform.forward) >= 0.85f || !trainIsPointingInForwardDirection && Vector3.Dot(reference.forward, connectedAnchor.transform.forward) <= -0.85f) {
                                return paths[i];
                            }
                        }
                    }
                }

                // Fallback when no exit is aligned: take the first path that leads to any anchor
                // other than the entry one.
                if (bestPath == null) {
                    for (int i = 0; i < paths.Count; i++) {
                        connectedAnchors = paths[i].Anchors;
                        for (int j = 0; j < connectedAnchors.Count; j++) {
                            connectedAnchor = connectedAnchors[j];
                            if (connectedAnchor != bestAnchor) {
                                return paths[i];
                            }
                        }
                    }
                }
            }
        }    

        return bestPath;
    }

    /// <summary>
    /// Returns the anchor most opposed to reference.forward among those with dot &lt;= -0.85.
    /// Starting bestDot at 0 lets the first qualifying anchor win until a lower dot appears.
    /// Returns null if none qualifies.
    /// </summary>
    protected TrackAnchor TryFindAnchorInTrainDirection(Transform reference, List<TrackAnchor> anchors) {
        float bestDot = 0f;
        TrackAnchor bestAnchor = null;

        for (int i = 0; i < anchors.Count; i++) {
            float dot = Vector3.Dot(reference.forward, anchors[i].transform.forward);
            if (dot <= -0.85f && dot < bestDot) {
                bestDot = dot;
                bestAnchor = anchors[i];
            }
        }

        return bestAnchor;
    }

    /// <summary>
    /// Mirror of the search above: returns the anchor most aligned with reference.forward among
    /// those with dot &gt;= 0.85, or null.
    /// </summary>
    protected TrackAnchor TryFindAnchorInOppositeTrainDirection(Transform reference, List<TrackAnchor> anchors) {
        float bestDot = 0f;
        TrackAnchor bestAnchor = null;

        for (int i = 0; i < anchors.Count; i++) {
            float dot = Vector3.Dot(reference.forward, anchors[i].transform.forward);
            if (dot >= 0.85f && dot > bestDot) {
                bestDot = dot;
                bestAnchor = anchors[i];
            }
        }

        return bestAnchor;
    }

    /// <summary>
    /// Stitches each connecting anchor to its neighbour tile or gives it a bumper, then checks for
    /// a newly closed loop in a coroutine.
    /// </summary>
    public override void OnGridObjectPlaced(GridHandler gridHandler) {
        base.OnGridObjectPlaced(gridHandler);

        for (int i = 0; i < m_Anchors.Count; i++) {
            TryTrackStitching(gridHandler, m_Anchors[i]);
        }
        StartCoroutine(FindLoop());
    }

    /// <summary>
    /// After one WaitIfPaused yield, runs loop detection only in the view named "GameScene" with a
    /// loaded builder visual. A found loop starts the builder's loop payoff and sets the first-loop
    /// flag.
    /// </summary>
    System.Collections.IEnumerator FindLoop() {
        yield return new WaitIfPaused(true);
        if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView != null && FlowManager.Instance.CurrentView.name == "GameScene" && GridObject != null && GridObject.BuilderMode != null && GridObject.BuilderMode.IsVisualLoaded)
        {
            // Attempt to find loops.
            var pathList = PathFinding.FindLoop(m_TrackPiece);
            if (pathList != null && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().LoopPayoff != null)
            {
                ToolProvider.GetCurrentBuilderMode().LoopPayoff.StartPayoff(pathList);
                Global.VOData.FIRST_LOOP_FOUND = true;
            }
        }
        
    }

    /// <summary>
    /// Fades the highlight in over duration and then out over duration, then removes it, so the
    /// effect takes about twice duration.
    /// </summary>
    IEnumerator HighlightTrack(TrackPieceComponent trackToHighlight, float duration) {
        yield return new WaitIfPaused(false);
        trackToHighlight.HighlightTrack(true, duration);
        yield return new WaitForSeconds(duration);
        trackToHighlight.HighlightTrack(false, duration);
        yield return new WaitForSeconds(duration);
        trackToHighlight.RemoveHighlight();
    }

    /// <summary>
    /// Tween callback: ratio 0 gives white and 1 gives mid grey (0.5, 0.5, 0.5), so 0.5 yields
    /// (0.75, 0.75, 0.75).
    /// </summary>
    public void HighlightColor(float ratio) {
        AddHighlight(Color.Lerp(Color.white, new Color(0.5f, 0.5f, 0.5f), ratio), true);
    }

    /// <summary>
    /// Killing any running tween first keeps two tweens from writing the highlight at once. With
    /// star true the ratio rises from 0 to 1; with false it falls back to 0.
    /// </summary>
    public void HighlightTrack(bool star, float duration) {
        if (m_HighlightTweener != null)
            m_HighlightTweener.Kill();

        if (star)
            m_HighlightTweener = DOTween.To(HighlightColor, 0f, 1f, duration);
        else
            m_HighlightTweener = DOTween.To(HighlightColor, 1f, 0f, duration);
    }

    /// <summary>
    /// Trains on one of this piece's paths, or about to reach one of its anchors, are detached and
    /// sent into the fall behaviour before links and bumpers are torn down. When there is no
    /// builder mode or train controller, nothing happens at all, not even the base removal.
    /// </summary>
    public override void OnGridObjectRemoved(GridHandler gridHandler) {
        if (ToolProvider.GetCurrentBuilderMode() == null || ToolProvider.GetCurrentBuilderMode().TrainController == null) {
            return;
        }

        List<BasicTrain> trainsOnGrid = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnGrid;
        BasicTrain currentTrain = null;
        for ( int i = 0; i < trainsOnGrid.Count; i++) {
            for ( int j = 0; j < m_TrackPiece.PathIDs.Count; j++) {
                currentTrain = trainsOnGrid[i];
                //check if train is actually in track
                if (currentTrain.CurrentTrackPath != null && currentTrain.CurrentTrackPath.m_Id == m_TrackPiece.PathIDs[j] || TrainWillReachTrackIfTrackIsRemoved(currentTrain)) {
                    currentTrain.DetachFromTrain();
                    currentTrain.DetachFromTrackPath();
                    currentTrain.DeactivateAllVFX();
                    currentTrain.PhysicComponent.TriggerSpecialPhysicsBehaviour("FallTrigger");
                    // Leaves the path-id loop after the first match, so each train is dropped at
                    // most once.
                    break;
                }
            }
        }

        base.OnGridObjectRemoved(gridHandler);
        // Unlinks paths while GridObject and the builder are still reachable, then removes this
        // piece's own bumpers.
        DetachTrackPiece();
        if ( m_TrackPiece != null)
        {
            for (int i = 0; i < m_TrackPiece.m_AnchorPoints.Count; i++)
            {
                RemoveBumper(m_TrackPiece.m_AnchorPoints[i], m_Bumpers);
            }
        }
    }

    /// <summary>
    /// For each connecting anchor over an occupied in-bound tile, removes the neighbour piece's
    /// bumper on any anchor within 0.05 of this anchor, because that end is now joined. This
    /// piece's own bumpers are left alone.
    /// </summary>
    public virtual void RefreshConnectingBumpers() {
        if (this.GridObject == null || this.GridObject.BuilderMode == null || this.GridObject.BuilderMode.GridHandler == null) {
            return;
        }

        for( int i = 0; i < ConnectingAnchorList.Count; i++) {
            GridHandler gridHandler = this.GridObject.BuilderMode.GridHandler;

            if (gridHandler.IsPointWithinGridBound(ConnectingAnchorList[i].m_GridConnector.position, true)) {
                Tile tile = gridHandler.GetTileFromWorldPosition(ConnectingAnchorList[i].m_GridConnector.position);

                Vector3 anchorPosition = ConnectingAnchorList[i].m_TrackAnchor.m_AnchorPosition.position;

                if(tile != null && tile.SnappedObject != null) {
                    TrackPieceComponent trackPieceComponent = (TrackPieceComponent )tile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

                    if (trackPieceComponent != null) {
                        for (int j = 0; j < trackPieceComponent.ConnectingAnchorList.Count; j++) {
                            Vector3 anchorPosition2 = trackPieceComponent.ConnectingAnchorList[j].m_TrackAnchor.m_AnchorPosition.position;

                            if ( Vector3.Distance(anchorPosition, anchorPosition2) <= 0.05f ) {
                                trackPieceComponent.RemoveBumper(trackPieceComponent.ConnectingAnchorList[j].m_TrackAnchor);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts on this piece's own dictionary; RefreshConnectingBumpers calls it on a neighbour to
    /// clear a bumper at a joined end.
    /// </summary>
    public void RemoveBumper(TrackAnchor anchor) {
        if (m_Bumpers.ContainsKey(anchor)) {
            Destroy(m_Bumpers[anchor].gameObject);
            m_Bumpers.Remove(anchor);
        }
    }

    /// <summary>
    /// Collects the anchors that have no facing track anchor at the same position. Passing
    /// exception treats that object's tile as holding no track.
    /// </summary>
    public List<ConnectingAnchors> GetAllUnconnectedAnchors(GridObject exception = null) {
        List<ConnectingAnchors> specialAnchors = new List<ConnectingAnchors>();
        for ( int i = 0; i < m_Anchors.Count; i++ ) { 
            if ( !m_Anchors[i].IsAnchorConnectedToAnotherTrack(exception) ) {
                specialAnchors.Add(m_Anchors[i]);
            }
        }

        return specialAnchors;
    }

    /// <summary>
    /// A bumper goes on the anchor when its connector is outside the grid, the tile is empty, or
    /// the object there has no track component. A point inside bounds that returns no tile adds
    /// nothing. When a track component is found, StitchTrackPieces makes the decision.
    /// </summary>
    protected void TryTrackStitching(GridHandler gridHandler, ConnectingAnchors anchor) {
        bool bumperCreated = false;

        if (gridHandler.IsPointWithinGridBound(anchor.m_GridConnector.position, false)) {
            Tile tile = gridHandler.GetTileFromWorldPosition(anchor.m_GridConnector.position);

            if (tile != null) {
                if (tile.SnappedObject != null) {
                    List<GridObjectComponent> gridObjectComponents = tile.SnappedObject.GridObjectComponents;

                    bumperCreated = false;
                    for (int i = 0; i < gridObjectComponents.Count; i++) {
                        if (gridObjectComponents[i] is TrackPieceComponent) {
                            StitchTrackPieces(anchor, gridObjectComponents[i] as TrackPieceComponent);
                            bumperCreated = true;
                        }
                    }

                    if ( !bumperCreated ) {
                        AddBumper(anchor.m_TrackAnchor, m_Bumpers, this);
                    }
                } else {
                    AddBumper(anchor.m_TrackAnchor, m_Bumpers, this);
                }
            }
        } else {
            AddBumper(anchor.m_TrackAnchor, m_Bumpers, this);
        }
    }

    /// <summary>
    /// Links the anchor with every anchor of the other piece within ANCHOR_SNAP_DISTANCE. If none
    /// is that close, the anchor gets a bumper. For example, anchors 0.05 apart stitch, while
    /// anchors 0.2 apart do not.
    /// </summary>
    protected void StitchTrackPieces(ConnectingAnchors anchor, TrackPieceComponent trackPieceComponent) {
        bool bumperCreated = false;
        TrackPiece trackPiece = trackPieceComponent.m_TrackPiece;
        for ( int i = 0; i < trackPiece.m_AnchorPoints.Count; i++) {
            float dist = Vector3.Distance(anchor.m_TrackAnchor.transform.position, trackPiece.m_AnchorPoints[i].transform.position);
            if ( dist <= ANCHOR_SNAP_DISTANCE ) {
                bumperCreated = true;
                StitchTrackPaths(anchor, trackPieceComponent, trackPiece.m_AnchorPoints[i]);
            }
        }

        if ( !bumperCreated ) {
            AddBumper(anchor.m_TrackAnchor, m_Bumpers, this);
        }
    }

    /// <summary>
    /// Makes links two-way: each path through this anchor records every path through the other
    /// anchor, and the other way round. A bumper is removed only when a new id is added, so
    /// re-stitching pieces that are already linked leaves bumpers unchanged.
    /// </summary>
    protected void StitchTrackPaths(ConnectingAnchors anchor, TrackPieceComponent trackPieceComponent, TrackAnchor otherAnchor) {
        List<TrackPath> paths = anchor.m_TrackAnchor.m_Paths;
        List<TrackPath> otherPaths = otherAnchor.m_Paths;

        for ( int i = 0; i < paths.Count; i++) {
            for ( int j = 0; j < otherPaths.Count; j++) {
                if ( !paths[i].m_ConnectingPaths.Contains( otherPaths[j].m_Id ) ) {
                    paths[i].m_ConnectingPaths.Add(otherPaths[j].m_Id);
                    RemoveBumper(anchor.m_TrackAnchor, m_Bumpers);
                }

                if (!otherPaths[j].m_ConnectingPaths.Contains(paths[i].m_Id)) {
                    otherPaths[j].m_ConnectingPaths.Add(paths[i].m_Id);
                    RemoveBumper(otherAnchor, trackPieceComponent.Bumpers);
                }
            }
        }
    }

    /// <summary>
    /// Collects the tile indices this object covers: its own position plus, for a MultiGridObject,
    /// each associated tile. Then, for every path link, it drops the id on both sides, finding the
    /// other path through TrackController. The neighbour owning that path gets bumpers back on
    /// anchors whose grid connector lies on one of those tiles, since those ends now face empty
    /// ground.
    /// </summary>
    protected void DetachTrackPiece() {
        if (this.GridObject == null || this.GridObject.BuilderMode == null || this.GridObject.BuilderMode.GridHandler == null) {
            return;
        }

        List<int> tilesIndexes = new List<int>();

        int tileIndex = this.GridObject.BuilderMode.GridHandler.GetTileIndexFromWorldPosition(transform.position);
        tilesIndexes.Add(tileIndex);

        if (this.GridObject is MultiGridObject) {
            MultiGridObject mgo = this.GridObject as MultiGridObject;
            List<Tile> associatedTiles = mgo.AssociatedTiles;
            for (int i = 0; i < associatedTiles.Count; i++) {
                tilesIndexes.Add(associatedTiles[i].TileIndex);
            }
        }

        // Detach track pieces, by going through other pieces that were connected to it.
        // and for each piece, removing the connects from this piece.
        List<TrackAnchor> anchors = m_TrackPiece.m_AnchorPoints;
        for (int i = anchors.Count - 1; i >= 0; i--) {
            List<TrackPath> trackPaths = anchors[i].m_Paths;
            for (int j = trackPaths.Count - 1; j >= 0; j--) {
                List<string> connectingTrackIds = trackPaths[j].m_ConnectingPaths;
                // Counting down lets the removal below shrink connectingTrackIds, which is the
                // same list as m_ConnectingPaths, without skipping an entry.
                for (int k = connectingTrackIds.Count - 1; k >= 0; k--) {
                    TrackPath trackPathWithId = TrackController.Instance.GetTrackPath(connectingTrackIds[k]);
                    if (trackPathWithId != null) {
                        if (trackPathWithId.m_ConnectingPaths.Contains(trackPaths[j].m_Id)) {
                            trackPathWithId.m_ConnectingPaths.Remove(trackPaths[j].m_Id);

                            TrackPieceComponent trackPieceComponent = (trackPathWithId as CustomTrackPath).TrackPieceComponent;

                            // Readding bumpers
                            if (trackPieceComponent != null) {
                                List<ConnectingAnchors> connectingAnchors = trackPieceComponent.ConnectingAnchorList;
                                for (int l = 0; l < connectingAnchors.Count; l++) {
                                    TrackAnchor trackAnchor = connectingAnchors[l].m_TrackAnchor;
                                    int index = this.GridObject.BuilderMode.GridHandler.GetTileIndexFromWorldPosition(connectingAnchors[l].m_GridConnector.position);
                                    for (int m = 0; m < tilesIndexes.Count; m++) {
                                        if (tilesIndexes[m] == index) {
                                            AddBumper(trackAnchor, trackPieceComponent.Bumpers, trackPieceComponent);
                                        }
                                    }
                                }
                            }
                        }
                        // The link on this side is dropped even when the other path no longer
                        // listed it.
                        trackPaths[j].m_ConnectingPaths.Remove(trackPathWithId.m_Id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collapses the auto-loaded visuals to zero scale and tweens them back to their saved scale
    /// over 0.3 s; OutBack overshoots slightly before settling.
    /// </summary>
    public override void ScalePunchGhostVisuals() {
        if (m_AutoLoadedVisuals == null) {
            return;
        }
        Vector3 scale = m_AutoLoadedVisuals.transform.localScale;

        m_AutoLoadedVisuals.transform.localScale = Vector3.zero;
        m_AutoLoadedVisuals.transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Does nothing in the StoreLorvoliaView view and keeps at most one bumper per anchor. The
    /// prefab is instantiated under the anchor so it takes the anchor's placement, then it is
    /// reparented to the owning piece's transform.
    /// </summary>
    private void AddBumper(TrackAnchor anchor, Dictionary<TrackAnchor, Bumper> bumpers, TrackPieceComponent trackPiece) {
        if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView as StoreLorvoliaView != null) {
            return;
        }
        if (!bumpers.ContainsKey(anchor)) {
            GameObject bumperSource = (GameObject)Instantiate(Resources.Load(BUMPER_PREFAB_PATH), anchor.transform);
            bumperSource.transform.parent = trackPiece.transform;
            Bumper bumper = bumperSource.gameObject.GetComponent<Bumper>();
            bumpers.Add(anchor, bumper);
        }
    }

    /// <summary>
    /// Destroys the bumper's GameObject and drops its entry; an anchor without a bumper is ignored.
    /// </summary>
    private void RemoveBumper(TrackAnchor anchor, Dictionary<TrackAnchor, Bumper> bumpers) {
        if (bumpers.ContainsKey(anchor)) {
            Destroy(bumpers[anchor].gameObject);
            bumpers.Remove(anchor);
        }
    }

    /// <summary>
    /// Predicts the next-frame position from speed and Time.deltaTime and returns true if it lands
    /// within TRACK_REMOVAL_TRAIN_FALL_THRESHOLD of any anchor. For example, speed 3 at deltaTime
    /// 0.02 looks 0.06 ahead, so a train 0.12 before an anchor along its heading ends 0.06 away and
    /// counts.
    /// </summary>
    private bool TrainWillReachTrackIfTrackIsRemoved(BasicTrain train) {
        for ( int i = 0; i < m_TrackPiece.m_AnchorPoints.Count; i++) {
            TrackAnchor trackAnchor = m_TrackPiece.m_AnchorPoints[i];
            if ( (Vector3.Distance((train.transform.position + ( train.transform.forward * train.CurrentSpeed * Time.deltaTime )), trackAnchor.transform.position ) <= TRACK_REMOVAL_TRAIN_FALL_THRESHOLD )) {
                return true;
            }
        }
        return false;
    }
}
