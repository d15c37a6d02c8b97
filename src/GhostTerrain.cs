using UnityEngine;

public class GhostTerrain : GridObjectComponent
{
	/// <summary>
	/// Key must match the asset name in the bundle.
	/// </summary>
	private const string GHOST_TERRAIN_KEY = "Ghost"; //the name has to be sure with the name at the Bundle
	private const string GHOST_HIGHLIGHT_TERRRAIN_KEY = "GhostHighlight";

	[SerializeField]
	private ResourceAssetLoader.Loader m_Loader;

	[SerializeField]
	private Transform m_TerrainAnchor;

	private GameObject m_GhostVisual;
	private GameObject m_GhostHighlightVisual;

	#region Properties

	public Transform TerrainVisualAnchor { get { return m_TerrainAnchor; } }

	#endregion

	/// <summary>
	/// Initialize the terrain object when it's created
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		///This load the assets associated with every terrain.
		m_GhostVisual = m_Loader.LoadAndAssignAssetAsChildren(GHOST_TERRAIN_KEY, m_TerrainAnchor, true, true, true);
		m_GhostHighlightVisual = m_Loader.LoadAndAssignAssetAsChildren(GHOST_HIGHLIGHT_TERRRAIN_KEY, m_TerrainAnchor, true, true, true);

		// Starts with the plain ghost visual shown and the highlight hidden.
		SetGhostHighlight(false);
	}

	#region GridObjectComponent Abstract Methods 

	/// <summary>
	/// <para>This method highlights the object by switching between the ghost visuals</para>
	/// </summary>
	/// <param name="highlighted">
	/// <para>Indicates if the object need to be highlighted.</para>
	/// </param>
	public override void SetGhostHighlight(bool highlighted)
	{
		m_GhostVisual.SetActive(!highlighted);
		m_GhostHighlightVisual.SetActive(highlighted);
	}

	#endregion
}
