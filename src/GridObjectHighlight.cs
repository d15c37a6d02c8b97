/*
 * Draws a highlight around one GridObject in one of three modes, checked in the order particles,
 * trail renderers, material coloring. Initialize must run first: it builds the particle list the
 * other methods use and calls Reset to put the highlight in its idle layout for a single cell.
 * StartHighlight reparents the highlight under a grid object, fits it to the object's bounds and
 * starts the chosen mode. UpdateHighlightColor is then polled to switch between the manager's
 * correct and wrong colors, and StopHighlight undoes the mode, reparents the highlight under the
 * manager and resets it.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GridObjectHighlight : MonoBehaviour
{
	#region CONSTANTS

    /// <summary>
    /// Particles burst per unit of half-size; a half-size of 0.5 gives a burst of 5.
    /// </summary>
    protected const float PARTICLE_COUNT = 10f;

	#endregion

	#region EXPOSED_VARIABLES
    [SerializeField] protected bool m_UseColoring = true;
    [SerializeField] protected bool m_UseParticlesSystem;
    [SerializeField] protected bool m_UseTrailRenderers;

    [Header("Particles")]
    [SerializeField] protected ParticleSystem m_LeftHighLight;
    [SerializeField] protected ParticleSystem m_RightHighLight;
    [SerializeField] protected ParticleSystem m_TopHighLight;
    [SerializeField] protected ParticleSystem m_BottomHighLight;

    [Header("Line Renderers")]
    [SerializeField] protected TrailRenderer m_TopTrail;
    [SerializeField] protected TrailRenderer m_BottomTrail;

    [Header("Corners")]
    [SerializeField] protected Transform m_BottomRight;
    [SerializeField] protected Transform m_BottomLeft;
    [SerializeField] protected Transform m_TopRight;
    [SerializeField] protected Transform m_TopLeft;

	#endregion

	#region HIDDEN_VARIABLES
    /// <summary>
    /// Last color applied; Reset sets it to black, so the next poll sees a change unless the
    /// manager's color is itself black.
    /// </summary>
    protected Color m_CurrentColor;
    protected List<ParticleSystem> m_HighlightParticles;
    /// <summary>
    /// The manager reads this through IsBeingUsed to find free highlights in its pool.
    /// </summary>
    protected bool m_IsBeingUsed;
    protected GridObject m_GridObject;

    /// <summary>
    /// Closed corner loops in the highlight's local space, rebuilt by SetPaths and followed by the
    /// two trail tweens.
    /// </summary>
    protected List<Vector3> m_TopPath = new List<Vector3>();
    protected List<Vector3> m_BottomPath = new List<Vector3>();
    protected Tweener m_TopTrailAnim;
    protected Tweener m_BottomTrailAnim;
    #endregion

    #region PROPERTIES
    public bool IsBeingUsed { get { return m_IsBeingUsed; } }
    public GridObject AssociatedGridObject { get { return m_GridObject; } }
    #endregion

    #region PRIVATE_METHODS

    protected void OnDestroy() {
        if (m_HighlightParticles != null) {
            m_HighlightParticles.Clear();
            m_HighlightParticles = null;
        }
    }
        

    /// <summary>
    /// The list order is Left, Right, Top, Bottom. Every system is stopped and cleared and both
    /// trails are hidden, so nothing shows until StartHighlight.
    /// </summary>
    public void Initialize() {

        m_HighlightParticles = new List<ParticleSystem>();
        m_HighlightParticles.Add(m_LeftHighLight);
        m_HighlightParticles.Add(m_RightHighLight);
        m_HighlightParticles.Add(m_TopHighLight);
        m_HighlightParticles.Add(m_BottomHighLight);

        for (int i = 0; i < m_HighlightParticles.Count; i++) {
            m_HighlightParticles[i].Stop();
            m_HighlightParticles[i].Clear();
        }

        m_TopTrail.gameObject.SetActive(false);
        m_BottomTrail.gameObject.SetActive(false);

        Reset();
    }

    public void UpdateHighlightColor()
    {
        // The manager calls this every frame for every pooled highlight, so idle ones return here.
        if(!m_IsBeingUsed || m_GridObject == null)
        {
            return;
        }
        
        // Valid placement needs the object inside the grid and acceptance by the controller from
        // ToolProvider.GetBuilderModeFtuxController.
        bool isWithinBounds = m_GridObject.IsWithinGridBounds &&
                              ToolProvider.GetBuilderModeFtuxController().ValidateDroppedGridObject(m_GridObject, true);

        Color newColor = isWithinBounds
                             ? ToolProvider.GridObjectHighLightManager.CorrectColor
                             : ToolProvider.GridObjectHighLightManager.WrongColor;
        
        // Unlike isWithinBounds this ignores the controller check. A rejected object still inside
        // the grid gets spinning particles; one outside the grid gets none.
        bool isSmoothMovementEnabled = m_GridObject.IsWithinGridBounds;

        // Work is done only on a color change, so particles are not restarted every frame.
        if (newColor != m_CurrentColor) {
            if (m_UseParticlesSystem) {
                for (int i = 0; i < m_HighlightParticles.Count; i++) {
                    m_HighlightParticles[i].Stop();
                    m_HighlightParticles[i].Clear();


                    // Particles are replayed only for the wrong color. A switch to the correct
                    // color leaves all four stopped and cleared.
                    if (!isWithinBounds) {  //We then createa shockwave of wrong colored particles
                        var myColor = m_HighlightParticles[i].main;
                        myColor.startColor = newColor;
                        m_HighlightParticles[i].Play();
                        var rotation = m_HighlightParticles[i].rotationOverLifetime;
                        if (isSmoothMovementEnabled) {
                            // A multiplier of 2π radians spins each particle one full turn per
                            // second.
                            rotation.xMultiplier = Mathf.PI * 2f;
                            rotation.yMultiplier = Mathf.PI * 2f;
                            rotation.zMultiplier = Mathf.PI * 2f;
                        } else {
                            rotation.xMultiplier = 0f;
                            rotation.yMultiplier = 0f;
                            rotation.zMultiplier = 0f;
                        }
                    }
                }
            } else if (m_UseTrailRenderers) {
                // Start and end colors are both set, so each trail is one flat color.
                m_BottomTrail.startColor = newColor;
                m_BottomTrail.endColor = newColor;
                m_TopTrail.startColor = newColor;
                m_TopTrail.endColor = newColor;
            } else if (m_UseColoring) {
                // Coloring mode swaps materials on the grid object instead of tinting an effect.
                if (isWithinBounds)
                    m_GridObject.SetToBaseMaterial();
                else
                    m_GridObject.SetToRedMaterial();
            }


            m_CurrentColor = newColor;
        }
    }

    /// <summary>
    /// Parenting to the grid object makes the highlight follow it while it is moved.
    /// </summary>
    public void StartHighlight(GridObject gridObject) {
        m_GridObject = gridObject;
        m_IsBeingUsed = true;

        transform.parent = gridObject.transform;

        // Multi-cell objects center the highlight between min and max bounds. With min (0,0,0) and
        // max (2,0,1): center (1,0,0.5), half-width 1, half-height 0.5, so the top edge sits at z
        // 0.6 and the left edge at x -1.1.
        if (m_GridObject is MultiGridObject) {
            MultiGridObject.GridObjectBounds bounds = (m_GridObject as MultiGridObject).GetGridObjectBounds();
            Vector3 position = (bounds.m_MinBounds + bounds.m_MaxBounds) / 2;
            transform.localPosition = position;

            float width = bounds.m_MaxBounds.x - bounds.m_MinBounds.x;
            float height = bounds.m_MaxBounds.z - bounds.m_MinBounds.z;

            float halfOfHeight = height*0.5f;
            float halfOfWidth = width*0.5f;



            if (m_UseParticlesSystem) {
                // Each edge sits 0.1 outside the bounds; top and bottom span the width, and left
                // and right span the height.
                m_TopHighLight.transform.localPosition = new Vector3(0, 0, halfOfHeight + 0.1f);
                UpdateParticleShape(m_TopHighLight, halfOfWidth);

                m_BottomHighLight.transform.localPosition = new Vector3(0, 0, -halfOfHeight - 0.1f);
                UpdateParticleShape(m_BottomHighLight, halfOfWidth);

                m_RightHighLight.transform.localPosition = new Vector3(halfOfWidth + 0.1f, 0, 0);
                UpdateParticleShape(m_RightHighLight, halfOfHeight);

                m_LeftHighLight.transform.localPosition = new Vector3(-halfOfWidth - 0.1f, 0, 0);
                UpdateParticleShape(m_LeftHighLight, halfOfHeight);
            } else {
                // This branch also runs in coloring mode; the corners only matter for the trail
                // paths.
                m_TopLeft.localPosition = new Vector3(-halfOfWidth-0.1f, 0f, halfOfHeight + 0.1f);
                m_TopRight.localPosition = new Vector3(halfOfWidth+0.1f, 0f, halfOfHeight + 0.1f);
                m_BottomLeft.localPosition = new Vector3(-halfOfWidth-0.1f, 0f, -halfOfHeight - 0.1f);
                m_BottomRight.localPosition = new Vector3(halfOfWidth+0.1f, 0f, -halfOfHeight - 0.1f);
            }
        } else {
            // Single-cell objects keep Reset's layout, a 0.5 half-size plus the 0.1 margin.
            transform.localPosition = Vector3.zero;
        }

        // Clearing scale and rotation keeps the highlight's axes matching the parent's local axes.
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;

       if (m_UseParticlesSystem) {
            for (int i = 0; i < m_HighlightParticles.Count; i++) {
                m_HighlightParticles[i].Play();
            }
        } else if (m_UseTrailRenderers) {
            // SetPaths must follow the corner placement above so the loops use the new corners.
            SetPaths();
            PlayHighlightAnim();
        }  else if (m_UseColoring) {
            m_GridObject.SetToRedMaterial();
        }
    }

    /// <summary>
    /// The null check covers a call before Initialize. Coloring mode needs m_GridObject, which
    /// Reset clears afterwards.
    /// </summary>
    public void StopHighlight() {
        if (m_UseParticlesSystem) {
            if (m_HighlightParticles != null) {
                for (int i = 0; i < m_HighlightParticles.Count; i++) {
                    m_HighlightParticles[i].Stop();
                    m_HighlightParticles[i].Clear();
                }
            }
        } else if (m_UseTrailRenderers) {
            StopHighlightAnim();
        } else if (m_UseColoring) {
            m_GridObject.SetToBaseMaterial();
        }

        // Moving the highlight back under the manager stops it from following the released object.
        transform.parent = ToolProvider.GridObjectHighLightManager.transform;
        
        Reset();
    }

    /// <summary>
    /// Restores the single-cell layout: a half-size of 0.5 with the 0.1 margin gives 0.6. Unity's
    /// editor also calls a MonoBehaviour method named Reset when the component is added or reset.
    /// </summary>
    protected void Reset() {
        m_GridObject = null;
        m_IsBeingUsed = false;
        m_CurrentColor = Color.black;

        if (m_UseParticlesSystem) {
            m_TopHighLight.transform.localPosition = new Vector3(0, 0, 0.6f);
            UpdateParticleShape(m_TopHighLight, 0.5f);

            m_BottomHighLight.transform.localPosition = new Vector3(0, 0, -0.6f);
            UpdateParticleShape(m_BottomHighLight, 0.5f);

            m_LeftHighLight.transform.localPosition = new Vector3(-0.6f, 0, 0);
            UpdateParticleShape(m_LeftHighLight, 0.5f);

            m_RightHighLight.transform.localPosition = new Vector3(0.6f, 0, 0);
            UpdateParticleShape(m_RightHighLight, 0.5f);
        } else if (m_UseTrailRenderers) {
            m_BottomLeft.localPosition = new Vector3(-0.6f, 0f, -0.6f);
            m_BottomRight.localPosition = new Vector3(0.6f, 0f, -0.6f);
            m_TopLeft.localPosition = new Vector3(-0.6f, 0f, 0.6f);
            m_TopRight.localPosition = new Vector3(0.6f, 0f, 0.6f);
        }
    }

    /// <summary>
    /// The radius is size plus 0.1, and the burst at time 0 holds size times PARTICLE_COUNT
    /// particles, truncated by the short cast: size 1.5 gives radius 1.6 and 15 particles, size
    /// 0.55 gives 5.
    /// </summary>
    protected void UpdateParticleShape(ParticleSystem particleSystem, float size) {
        var shapeModule = particleSystem.shape;
        shapeModule.radius = size + 0.1f;
        var emitsion = particleSystem.emission;
        ParticleSystem.Burst burst = new ParticleSystem.Burst(0, (short)(size * PARTICLE_COUNT));
        emitsion.SetBursts(new ParticleSystem.Burst[] { burst });
    }

    /// <summary>
    /// Any earlier tween is killed first so two loops never drive the same trail. Each trail then
    /// traces its path once per second forever at constant ease.
    /// </summary>
    protected void PlayHighlightAnim() {
        if (m_TopTrailAnim != null) {
            m_TopTrailAnim.Kill();
        }


        m_TopTrail.gameObject.SetActive(true);
        m_TopTrailAnim = m_TopTrail.transform.DOLocalPath(m_TopPath.ToArray(), 1.0f)
            .SetLoops(-1).SetEase(Ease.Linear);

        if (m_BottomTrailAnim != null) {
            m_BottomTrailAnim.Kill();
        }

        m_BottomTrail.gameObject.SetActive(true);
        m_BottomTrailAnim = m_BottomTrail.transform.DOLocalPath(m_BottomPath.ToArray(), 1.0f)
            .SetLoops(-1).SetEase(Ease.Linear);
    }

    protected void StopHighlightAnim() {
        if (m_TopTrailAnim != null) {
            m_TopTrailAnim.Kill();
        }


        m_TopTrail.gameObject.SetActive(false);

        if (m_BottomTrailAnim != null) {
            m_BottomTrailAnim.Kill();
        }

        m_BottomTrail.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both loops visit the corners in the same cyclic order and close on their start. The bottom
    /// trail begins at the opposite corner, so the trails stay two corners (half the rectangle's
    /// perimeter) apart.
    /// </summary>
    protected void SetPaths() {
        m_TopPath.Clear();
        m_BottomPath.Clear();

        m_TopPath.Add(m_TopLeft.localPosition);
        m_TopPath.Add(m_TopRight.localPosition);
        m_TopPath.Add(m_BottomRight.localPosition);
        m_TopPath.Add(m_BottomLeft.localPosition);
        m_TopPath.Add(m_TopLeft.localPosition);


        m_BottomPath.Add(m_BottomRight.localPosition);
        m_BottomPath.Add(m_BottomLeft.localPosition);
        m_BottomPath.Add(m_TopLeft.localPosition);
        m_BottomPath.Add(m_TopRight.localPosition);
        m_BottomPath.Add(m_BottomRight.localPosition);
    }
        

    #endregion
}
