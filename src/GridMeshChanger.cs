/*
 * Toggles a mesh between its first and second UV channels, both captured once by Initialized,
 * which must run before SetShowWhiteLines.
 */
using UnityEngine;

public class GridMeshChanger : MonoBehaviour
{
    #region PUBLIC_METHODS

    public void Initialized(Renderer renderer)
    {
        if (!m_HasInit)
        {
            m_MeshFilter = renderer.GetComponent<MeshFilter>();
            // MeshFilter.mesh gives this filter its own mesh instance, so swapping UVs leaves the
            // shared asset untouched.
            m_Mesh = m_MeshFilter.mesh;
            m_UvSet1 = m_Mesh.uv;
            m_UvSet2 = m_Mesh.uv2;
            m_HasInit = true;
        }
    }

    public void SetShowWhiteLines(bool showWhiteDottedLines)
    {
        if (showWhiteDottedLines)
        {
            m_Mesh.uv = m_UvSet1;
        }
        else
        {
            m_Mesh.uv = m_UvSet2;
        }
    }

    #endregion // PUBLIC_METHODS

    #region PRIVATE_MEMBER_VARIABLES

    MeshFilter m_MeshFilter;
    Mesh m_Mesh;
    Vector2[] m_UvSet1;
    Vector2[] m_UvSet2;

    bool m_HasInit = false;

    #endregion // PRIVATE_MEMBER_VARIABLES
}
