/*
 * Owns a fixed pool of GridObjectHighlight instances created from a Resources prefab and hands
 * them out to grid objects. Awake registers the manager in ToolProvider, where highlights read
 * their colors and their idle parent, then creates and initializes the pool. Update polls every
 * highlight's color unless the game is paused. StartHighlight takes the first idle highlight and
 * StopHighlight releases the one tied to a given grid object.
 */
using System.Collections.Generic;
using UnityEngine;


public class GridObjectHighlightManager : MonoBehaviour
{
	#region CONSTANTS
    protected const string HIGHLIGHT_PREFAB_PATH = "Prefabs/GridObjectHighlight/GridObjectHighlight";
	/// <summary>
	/// Pool size; with all 10 in use, StartHighlight returns null.
	/// </summary>
	protected const int HIGHLIGHT_COUNT = 10;
	#endregion

	
    #region EXPOSED_VARIABLES
    [Header("Coloration")]
    [SerializeField] protected Color m_CorrectColor;
    [SerializeField] protected Color m_WrongColor;
    [SerializeField] protected Material m_RedMaterial;
    [SerializeField] protected Material m_TerrainRedMaterial;
	#endregion

	#region HIDDEN_VARIABLES
 protected List<GridObjectHighlight> m_GridObjectsHighLight;
    #endregion

    #region PROPERTIES

    public Color CorrectColor { get { return m_CorrectColor; } }
    public Color WrongColor { get { return m_WrongColor; } }
    public Material RedMaterial { get { return m_RedMaterial; } }
    public Material TerrainRedMaterial { get { return m_TerrainRedMaterial; } }
    #endregion


    #region UNITY_CALLS
    /// <summary>
    /// Registration comes first because Initialize and later highlight calls reach the manager
    /// through ToolProvider.
    /// </summary>
    protected void Awake()
    {
        ToolProvider.GridObjectHighLightManager = this;

        m_GridObjectsHighLight = new List<GridObjectHighlight>();
        for(int i = 0 ; i < HIGHLIGHT_COUNT; i++)
        {
            GridObjectHighlight highLight = (GridObjectHighlight)Instantiate(Resources.Load<GridObjectHighlight>(HIGHLIGHT_PREFAB_PATH));
            highLight.Initialize();
            highLight.transform.parent = gameObject.transform;
            m_GridObjectsHighLight.Add(highLight);
        }
    }

    protected void Update()
    {
        // With no PauseManager instance, polling continues.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        // The loop uses the constant count, so it expects the list to be fully filled by Awake.
        for (int i = 0; i < HIGHLIGHT_COUNT; i++)
        {
            m_GridObjectsHighLight[i].UpdateHighlightColor();
        }
    }

    protected void OnDestroy() {
        if (m_GridObjectsHighLight != null) {
            m_GridObjectsHighLight.Clear();
            m_GridObjectsHighLight = null;
        }
    }

    #endregion
    #region PRIVATE_METHODS
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Returns null when every highlight is busy, so callers must handle a null result.
    /// </summary>
    public GridObjectHighlight StartHighlight(GridObject gridObject)
    {
        GridObjectHighlight highlightToStart =null;

        for (int i = 0; i < HIGHLIGHT_COUNT; i++)
        {
            if (m_GridObjectsHighLight[i] != null && !m_GridObjectsHighLight[i].IsBeingUsed)
            {
                highlightToStart = m_GridObjectsHighLight[i];
                break;
            }
        }

        if(highlightToStart!=null)
        {
            highlightToStart.StartHighlight(gridObject);
        }

        return highlightToStart;
    }

    /// <summary>
    /// Matches by reference to the highlight's current object and releases only the first match; an
    /// unmatched object changes nothing.
    /// </summary>
    public void StopHighlight(GridObject gridObject)
    {
        for (int i = 0; i < HIGHLIGHT_COUNT; i++)
        {

            if (m_GridObjectsHighLight[i].AssociatedGridObject == gridObject)
            {
                m_GridObjectsHighLight[i].StopHighlight();
                break;
            }
        }
    }


	#endregion
}
