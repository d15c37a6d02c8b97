using UnityEngine;

/// <summary>
/// Use this script for debuging
/// </summary>
public class LODManagerDebuger : MonoBehaviour
{
}
