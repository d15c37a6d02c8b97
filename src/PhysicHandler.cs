/*
 * Holds the collision layer enum and the layer names that the physics code shares; it has no
 * behaviour of its own.
 */
using UnityEngine;

public class PhysicHandler : MonoBehaviour
{
    public enum eCollisionLayers
    {
        Train = 0,
        Wagon = 1,
        Terrain = 2,
        GridObject = 3,
    }

    #region Public Const
    public const string TRAIN_LAYER_NAME = "Train";
    public const string GRID_OBJECT_LAYER_NAME = "GridObject";
    public const string TERRAIN_LAYER_NAME = "Terrain";
    #endregion
}
