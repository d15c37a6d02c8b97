/*
 * Carries one touch's data as a mutable struct using Unity's Vector2 and TouchPhase.
 */
using UnityEngine;

public struct TouchEvent {
  public int fingerId;
  public Vector2 position;
  public Vector2 deltaPosition;
  public float deltaTime;
  public int tapCount;
  public TouchPhase phase;
}
