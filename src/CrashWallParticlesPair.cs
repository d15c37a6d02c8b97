using UnityEngine;
using Utilities; // For the Serializable Key Value Pair

/// <summary>
/// A Serializable class that stores the pair of a CrashWallType Enum and a ParticleSystem.
/// </summary>
[System.Serializable]
public class CrashWallParticlesPair : SerializableKeyValuePair<GameEnums.eCrashWallType, ParticleSystem>
{

}
