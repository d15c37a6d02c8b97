/*
 * Holds plain rigidbody values whose defaults equal a new Unity Rigidbody's; the empty constructor
 * keeps them, while the full one sets every field at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rigidbody settings a physics behaviour asks for; PhysicsComponent copies them onto its
/// rigidbody.
/// </summary>
public class PhysicsProperties
{
    public float m_Mass = 1f;
    public float m_Drag;
    public float m_AngularDrag = 0.05f;
    public bool m_IsKinematic;
    public bool m_UseGravity = true;
    public CollisionDetectionMode m_collisionDetectionMode = CollisionDetectionMode.Discrete;
    /// <summary>
    /// A single None entry means a default instance asks for no constraints.
    /// </summary>
    public List<RigidbodyConstraints> m_RigidBodyConstraints = new List<RigidbodyConstraints> { RigidbodyConstraints.None };

    public PhysicsProperties()
    {
    }

    public PhysicsProperties(float d_DrivingForce, float d_Drag, float c_AngularDrag, bool c_SetKinematics, bool c_UseGravity,
        CollisionDetectionMode c_CollisionDetectionMode, List<RigidbodyConstraints> c_Contraints)
    {
        // The first argument becomes the mass.
        m_Mass = d_DrivingForce;
        m_Drag = d_Drag;
        m_AngularDrag = c_AngularDrag;
        m_IsKinematic = c_SetKinematics;
        m_UseGravity = c_UseGravity;
        m_collisionDetectionMode = c_CollisionDetectionMode;
        // The caller's list is stored itself, so later changes to it show here.
        m_RigidBodyConstraints = c_Contraints;
    }
}
