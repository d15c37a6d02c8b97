using UnityEngine;

/// <summary>
/// NONE is the first member, so it is the default value of the enum, 0.
/// </summary>
public enum VehicleTurnState { NONE, LEFT, RIGHT }//the possible turn states for engines
