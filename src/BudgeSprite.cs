using UnityEngine;

/// <summary>
/// A sprite drawn on this object's mesh (MeshRenderer): one of its atlas's sprites, tinted by a
/// colour (vertex colours, so the material is shared).
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class BudgeSprite : MonoBehaviour
{
    [SerializeField]
    protected BudgeSpriteAtlasData m_AtlasData;
    [SerializeField]
    protected string m_SpriteName = string.Empty;
    [SerializeField]
    protected Color m_Color = Color.white;

    public BudgeSpriteAtlasData AtlasData { get { return m_AtlasData; } set { m_AtlasData = value; } }

    /// <summary>
    /// Name of the sprite shown ("" if none).
    /// </summary>
    public string CurrentSprite { get { return m_SpriteName; } }

    /// <summary>
    /// Index of the sprite shown in the atlas (-1 if the atlas lacks it).
    /// </summary>
    public int SpriteId
    {
        get { return GetSpriteIdFromName(m_SpriteName); }
        set { m_SpriteName = m_AtlasData != null && value >= 0 && value < m_AtlasData.Sprites.Count ? m_AtlasData.Sprites[value] : string.Empty; }
    }

    public MeshRenderer MeshRenderer { get { return GetComponent<MeshRenderer>(); } }

    public Color color { get { return m_Color; } set { m_Color = value; } }

    public float Alpha
    {
        get { return m_Color.a; }
        set { m_Color.a = value; }
    }

    public int
    GetSpriteIdFromName(string spriteName)
    {
        return m_AtlasData != null ? m_AtlasData.Sprites.IndexOf(spriteName) : -1;
    }

    public void
    SwitchSprite(string spriteName)
    {
        m_SpriteName = spriteName ?? string.Empty;
    }

    public void
    SwitchCollectionAndSprite(BudgeSpriteAtlasData atlasData, string spriteName)
    {
        m_AtlasData = atlasData;
        SwitchSprite(spriteName);
    }
}
