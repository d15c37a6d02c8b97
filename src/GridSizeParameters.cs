using System;

/// <summary>
/// Width (tiles along x) and depth (tiles along z) of a grid.
/// </summary>
[Serializable]
public class GridSizeParameters
{
    public int GridWidth = 9;
    public int GridDepth = 6;
}
