/*
 * Searches the track graph for a closed loop that starts at a given piece, using a depth-first
 * walk over path ids. Shared static lists hold one PathFindingData per branch and the ids already
 * ruled out, so FindLoop clears both before every search. The result is the id list of the branch
 * that closed the loop, or null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathFinding
{
	/// <summary>
	/// One search branch: its index in m_PathFindingDatas and the ordered path ids walked so far.
	/// Passing a parent list copies its ids, so sibling branches grow independently.
	/// </summary>
	public class PathFindingData
	{
		public int m_Index;

		public List<string> m_TrackPathIds = new List<string>();

		public PathFindingData(int index, List<string> continuedList = null)
		{
			m_Index = index;
			if (continuedList != null)
			{
				m_TrackPathIds.AddRange(continuedList);
			}
		}
	}

	private const bool DEBUG = false;

	private static List<PathFindingData> m_PathFindingDatas = new List<PathFindingData>();

	private static List<string> m_RejectedPath = new List<string>();

	public static List<string> FindLoop(TrackPiece trackPiece)
	{
		m_RejectedPath.Clear();
		m_PathFindingDatas.Clear();
		int dataIndex = RecusiveFindLoop(trackPiece);
		if (dataIndex > -1)
		{
			return m_PathFindingDatas[dataIndex].m_TrackPathIds;
		}
		return null;
	}

	/// <summary>
	/// Returns the index of the branch data that closed a loop, or -1. Duplicate path ids on the
	/// piece are dropped before the scan.
	/// </summary>
	private static int RecusiveFindLoop(TrackPiece trackPiece, PathFindingData currentPathFindingData = null, string fromTrackPathId = null)
	{
		if (trackPiece == null)
		{
			return -1;
		}
		if (currentPathFindingData == null)
		{
			currentPathFindingData = new PathFindingData(m_PathFindingDatas.Count);
			m_PathFindingDatas.Add(currentPathFindingData);
		}
		int branchCount = 0;
		int result = -1;
		List<string> connectingPaths = new List<string>();
		List<string> pathIds = new List<string>();
		for (int i = 0; i < trackPiece.PathIDs.Count; i++)
		{
			if (!pathIds.Contains(trackPiece.PathIDs[i]))
			{
				pathIds.Add(trackPiece.PathIDs[i]);
			}
		}
		TrackPath currentPath = null;
		TrackPiece connectedPiece = null;
		TrackPath fromPath = null;
		TrackPiece fromPiece = null;
		for (int j = 0; j < pathIds.Count; j++)
		{
			connectingPaths.Clear();
			// Skips rejected paths, and paths already on this branch unless the branch's first id
			// equals the path it came from.
			if (m_RejectedPath.Contains(pathIds[j]) || (currentPathFindingData.m_TrackPathIds.Contains(pathIds[j]) && currentPathFindingData.m_TrackPathIds[0] != fromTrackPathId))
			{
				continue;
			}
			currentPath = TrackController.Instance.GetTrackPath(pathIds[j]);
			if (!string.IsNullOrEmpty(fromTrackPathId))
			{
				fromPath = TrackController.Instance.GetTrackPath(fromTrackPathId);
				fromPiece = TrackController.Instance.GetTrackPiece(fromTrackPathId);
			}
			// Onward links must be new, must differ from this path, must be reachable from the
			// previous path, must not lead back onto the previous piece, and must not be rejected.
			for (int k = 0; k < currentPath.m_ConnectingPaths.Count; k++)
			{
				bool notListed = !connectingPaths.Contains(currentPath.m_ConnectingPaths[k]);
				bool notSelf = currentPath.m_ConnectingPaths[k] != pathIds[j];
				bool connectedToFrom = fromPath == null || fromPath.m_ConnectingPaths.Contains(pathIds[j]);
				bool notOnFromPiece = fromPath == null || !fromPiece.PathIDs.Contains(currentPath.m_ConnectingPaths[k]);
				bool notRejected = !m_RejectedPath.Contains(currentPath.m_ConnectingPaths[k]);
				if (notListed && notSelf && connectedToFrom && notOnFromPiece && notRejected)
				{
					connectingPaths.Add(currentPath.m_ConnectingPaths[k]);
				}
			}
			// The starting piece needs at least two onward links reaching at least two distinct
			// pieces, while later pieces need one of each. Example: a start path linking to two
			// paths on the same piece has 2 links but 1 piece, so it is rejected.
			if (connectingPaths.Count <= (string.IsNullOrEmpty(fromTrackPathId) ? 1 : 0))
			{
				if (fromPath == null || fromPath.m_ConnectingPaths.Contains(pathIds[j]))
				{
					m_RejectedPath.Add(pathIds[j]);
					result = -1;
				}
				continue;
			}
			List<TrackPiece> connectedPieces = new List<TrackPiece>();
			for (int l = 0; l < connectingPaths.Count; l++)
			{
				connectedPiece = TrackController.Instance.GetTrackPiece(connectingPaths[l]);
				if (!connectedPieces.Contains(connectedPiece))
				{
					connectedPieces.Add(connectedPiece);
				}
			}
			if (connectedPieces.Count < (string.IsNullOrEmpty(fromTrackPathId) ? 2 : 1))
			{
				if (fromPath == null || fromPath.m_ConnectingPaths.Contains(pathIds[j]))
				{
					m_RejectedPath.Add(pathIds[j]);
					result = -1;
				}
				continue;
			}
			branchCount = 0;
			if (!currentPathFindingData.m_TrackPathIds.Contains(pathIds[j]))
			{
				currentPathFindingData.m_TrackPathIds.Add(pathIds[j]);
			}
			for (int m = 0; m < connectingPaths.Count; m++)
			{
				// A link back to the branch's first path closes the loop. The first path's other
				// links are then scanned: one already on the loop but on a different piece than
				// the current path accepts this branch. Otherwise the search recurses from the
				// piece of the last unvisited link, coming from the first path.
				if (currentPathFindingData.m_TrackPathIds.Contains(connectingPaths[m]))
				{
					if (currentPathFindingData.m_TrackPathIds[0] != connectingPaths[m])
					{
						continue;
					}
					TrackPath firstPath = TrackController.Instance.GetTrackPath(currentPathFindingData.m_TrackPathIds[0]);
					int nextIndex = 0;
					bool canContinue = true;
					for (int n = 0; n < firstPath.m_ConnectingPaths.Count; n++)
					{
						bool notInLoop = !currentPathFindingData.m_TrackPathIds.Contains(firstPath.m_ConnectingPaths[n]);
						bool notFirstPath = firstPath.m_ConnectingPaths[n] != firstPath.m_Id;
						bool notRejected = !m_RejectedPath.Contains(firstPath.m_ConnectingPaths[n]);
						if (notInLoop && notFirstPath && notRejected)
						{
							canContinue = true;
							nextIndex = n;
						}
						if (!notInLoop && notFirstPath && notRejected && TrackController.Instance.GetTrackPiece(firstPath.m_ConnectingPaths[n]) != TrackController.Instance.GetTrackPiece(pathIds[j]))
						{
							canContinue = false;
							break;
						}
					}
					if (canContinue)
					{
						result = RecusiveFindLoop(TrackController.Instance.GetTrackPiece(firstPath.m_ConnectingPaths[nextIndex]), currentPathFindingData, firstPath.m_Id);
						if (result > -1)
						{
							return result;
						}
						continue;
					}
					return currentPathFindingData.m_Index;
				}
				// The first fresh link extends the current branch; each further link gets a copied
				// branch. For links X, Y and Z, X continues this data while Y and Z each start a
				// new PathFindingData.
				branchCount++;
				if (branchCount <= 1)
				{
					result = RecusiveFindLoop(TrackController.Instance.GetTrackPiece(connectingPaths[m]), currentPathFindingData, pathIds[j]);
					if (result > -1)
					{
						return result;
					}
					continue;
				}
				PathFindingData branchData = new PathFindingData(m_PathFindingDatas.Count, currentPathFindingData.m_TrackPathIds);
				m_PathFindingDatas.Add(branchData);
				result = RecusiveFindLoop(TrackController.Instance.GetTrackPiece(connectingPaths[m]), branchData, pathIds[j]);
				if (result > -1)
				{
					return result;
				}
			}
			// A dead end rejects the path and removes it from the branch. When the branch empties,
			// the rejected list is reset so other start paths can use those ids again.
			if (result == -1)
			{
				m_RejectedPath.Add(pathIds[j]);
				currentPathFindingData.m_TrackPathIds.Remove(pathIds[j]);
				if (currentPathFindingData.m_TrackPathIds.Count == 0)
				{
					m_RejectedPath.Clear();
				}
			}
		}
		return -1;
	}
}
