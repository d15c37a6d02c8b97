using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Create a treasure anchor component that is similar to the grid anchor component in behaviour
/// </summary>
public class TreasureAnchorComponent : MonoBehaviour
{
    /*
     * PUBLIC MEMBERS
     */
    // Public properties
    public List<TreasureAnchor> TreasureAnchors
    {
        get { return m_TreasureAnchors; }
    }

    /*
     * Internal members
     */
    // The treasure anchor above which a treasure currently appeared
    protected TreasureAnchor m_TreasureAnchorContainingTreasure;

    // Serializable members
    [SerializeField]
    protected List<TreasureAnchor> m_TreasureAnchors = new List<TreasureAnchor>();

    /*
     * PUBLIC METHODS
     */
    #region Init

    public void Init()
    {
        // All blockers start disabled, so no spot blocks placement until a treasure is anchored.
        DisableBlockers();
    }

    // The treasure is anchored
    public void OnTreasureAnchored(TreasureAnchor treasureAnchor)
    {
        // Save the treasure anchor containing the treasure 
        m_TreasureAnchorContainingTreasure = treasureAnchor;

        // Enable the treasure blockers
        m_TreasureAnchorContainingTreasure.EnableBlockers();
    }

    // The treasure is unanchored because the grid is destroyed
    public void OnTreasureUnanchored()
    {
        if (m_TreasureAnchorContainingTreasure != null)
        {
            // Disable the treasure blockers that we previously enabled
            m_TreasureAnchorContainingTreasure.DisableBlockers();

            // Reset the treasure anchor containign treasure
            m_TreasureAnchorContainingTreasure = null;
        }
    }

    public void OnTreasureFound()
    {
        if (m_TreasureAnchorContainingTreasure != null)
        {
            // Disable the treasure blockers that we previously enabled
            m_TreasureAnchorContainingTreasure.DisableBlockers();

            // Reset the treasure anchor containign treasure
            m_TreasureAnchorContainingTreasure = null;
        }
    }

    /// <summary>
    /// Called when the grid object is being destroyed; the reference is dropped without toggling
    /// blockers since they go with the object.
    /// </summary>
    public void OnGridObjectDestroying()
    {
        // If the grid container a treasure an anchor
        if (m_TreasureAnchorContainingTreasure != null)
        {
            // Release the anchor
            m_TreasureAnchorContainingTreasure = null;

            // Only reported when a treasure was held, so the controller can relocate it.
            ARController.Instance.OnGridObjectContainingTreasureDestroyed(this);
        }
    }
    #endregion  // Init    

    /*
     * PROTECTED METHODS
     */
    #region Internals
    // Disable all blockers
    protected void DisableBlockers()
    {
        for (int i = 0; i < m_TreasureAnchors.Count; ++i)
        {
            m_TreasureAnchors[i].DisableBlockers();
        }
    }
    #endregion  // Internals

    /*
     * INNER CLASS
     */
    // A treasureAnchor define where the treasure can be placed and what alement block the treasure
    #region Inner Class
    [Serializable]
    public class TreasureAnchor
    {
        /*
         * PUBLIC MEMBERS
         */
        // Public properties
        public Transform Anchor
        {
            get { return m_Anchor; }
        }

        /*
         * Serializable members
         */
        [SerializeField]
        protected Transform m_Anchor;

        /// <summary>
        /// Colliders that block other placements while a treasure sits on this anchor.
        /// </summary>
        [SerializeField]
        protected List<Collider> m_TreasureBlockers = new List<Collider>();

        /*
         * PUBLIC METHODS
         */
        public void EnableBlockers()
        {
            for (int i = 0; i < m_TreasureBlockers.Count; ++i)
            {
                m_TreasureBlockers[i].enabled = true;
            }
        }

        public void DisableBlockers()
        {
            for (int i = 0; i < m_TreasureBlockers.Count; ++i)
            {
                m_TreasureBlockers[i].enabled = false;
            }
        }
    }
    #endregion // Innerclass
}
