using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sprite atlas: the names of its sprites, a sprite's id being its index.
/// </summary>
public class BudgeSpriteAtlasData : ScriptableObject
{
    public List<string> Sprites = new List<string>();
}
