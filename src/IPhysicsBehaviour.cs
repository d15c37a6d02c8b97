/*
 * Pluggable physics logic: Initialize takes a rigidbody and component and returns properties,
 * followed by trigger, special, reset, exclusion-list and teardown callbacks.
 */
using System;
using UnityEngine;

public interface IPhysicsBehaviour
{
    PhysicsProperties Initialize(Rigidbody rigidBody, PhysicsComponent physicsComponent);
    void OnTriggerEnter(Collider collider);
    void OnTriggerExit(Collider collider);
    void Reset();
    void Destroy();
    void TriggerSpecial(String key);
    void ClearExclusionList();
    void AddToExclusionList(Collider collider);
}
