using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ResourceAssetLoader;

/// <summary>
/// Need an extra mesh handler beause of how we're updating terrain meshes.
/// </summary>
public class TerrainMeshHandler : GridObjectComponent
{
	/// <summary>
	/// Object representing a terrain string name combined with a mesh loader key.
	/// </summary>
	[System.Serializable]
	protected class TerrainToLoaderKey
	{
		public string m_TerrainKey;
		public string m_LoaderKey;
	}


	#region Fields

	/// <summary>
	/// Loader to use for updating
	/// </summary>
	[SerializeField]
	protected Loader m_MeshLoader;
		
	/// <summary>
	/// The mesh swaps we can do.
	/// </summary>
	[SerializeField]
	protected List<TerrainToLoaderKey> m_MeshSwaps = new List<TerrainToLoaderKey>();
	#endregion

	#region Public Methods
	/// <summary>
	/// Updates the terrain mesh.
	/// </summary>
	/// <param name="terrainName">Terrain name.</param>
	public void UpdateTerrainMesh(string terrainName)
	{
		// Entries are matched in list order, so only the first one with a duplicate terrain key is
		// used. With no match or an empty loader key, the current mesh is left alone.
		string loaderKey = string.Empty;
		for(int i = 0; i < m_MeshSwaps.Count; i++)
		{
			if(m_MeshSwaps[i].m_TerrainKey == terrainName)
			{
				loaderKey = m_MeshSwaps[i].m_LoaderKey;
				break;
			}
		}

		if(!string.IsNullOrEmpty(loaderKey))
		{
			//Destroy the current visual
			if(m_MeshLoader.transform.childCount > 0)
			{
				// Only the first child is removed, which assumes the loader holds a single visual.
				// Destroy happens at the end of the frame, so the old child is still present while
				// the new one loads.
				Destroy(m_MeshLoader.transform.GetChild(0).gameObject);
			}

			//Load the new Visual
			m_MeshLoader.LoadAndAssignAssetAsChildren(loaderKey, m_MeshLoader.transform, true, true, false);
        }
    }
	#endregion

    public override void ScalePunchGhostVisuals()
    {
        // The scale is read before zeroing, so calling again mid-tween takes the partly grown
        // scale as its target.
        Vector3 originalScale = m_AutoLoadedVisuals.transform.localScale;
        m_AutoLoadedVisuals.transform.localScale = Vector3.zero;
        // The tile grows from zero back to its own scale in 0.3 s, overshooting a little because
        // of OutBack.
        m_AutoLoadedVisuals.transform.DOScale(originalScale, .3f).SetEase(Ease.OutBack);
    }

}
