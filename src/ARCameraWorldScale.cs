using UnityEngine;

using DG.Tweening;

/// <summary>
/// AR camera world scale.
/// This script handles changing the size of grid
/// when zoomin in and out AR.
/// </summary>
public class ARCameraWorldScale : MonoBehaviour 
{
    /// <summary>
    /// The start zoom value.
    /// </summary>
    protected const float START_ZOOM_VALUE = 0.04f; 
    
    /// <summary>
    /// The zoom speed.
    /// </summary>
    protected const float ZOOM_SPEED = 0.3f;

    /// <summary>
    /// The minimum camera distance.
    /// </summary>
    protected const float MIN_CAMERA_DISTANCE = 0.32f;
    
    /// <summary>
    /// The max camera distance.
    /// </summary>
    protected const float MAX_CAMERA_DISTANCE = 13.0f;

    /// <summary>
    /// The action called when zoom is minimum.
    /// </summary>
    public System.Action m_OnMinZoomReached;
    
    /// <summary>
    /// The action called when zoom is maximum.
    /// </summary>
    public System.Action m_OnMaxZoomReached;
    
    /// <summary>
    /// The action called when zoom is somewhere between min and max.
    /// </summary>
    public System.Action m_OnOtherZoomReached;

    /// <summary>
    /// The AR camera.
    /// </summary>
    [SerializeField]
    protected Camera m_Camera;

    /// <summary>
    /// The world scale scale origin.
    /// </summary>
    protected Transform m_WorldScaleOrigin;

    /// <summary>
    /// The transform.
    /// </summary>
    protected Transform m_Transform;

    /// <summary>
    /// The matrix position.
    /// </summary>
    protected Vector3 m_MatrixPosition;

    /// <summary>
    /// The is init.
    /// </summary>
    protected bool m_IsInit = false;

    /// <summary>
    /// The zoom tween.
    /// </summary>
    protected Tweener m_ZoomTween;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is scaling automatically.
    /// </summary>
    protected bool m_IsScalingAutomatically = false;
    /// <summary>
    /// AR world scale value.
    /// </summary>
    protected float m_WorldScale = MIN_ZOOM;

    /// <summary>
    /// The maximum world scale
    /// </summary>
    public static float MAX_ZOOM = 0.9f;

    /// <summary>
    /// The minimum world scale
    /// </summary>
    public static float MIN_ZOOM = 0.03f;
    /// <summary>
    /// Gets a value indicating whether this instance is scaling automatically.
    /// </summary>
    public bool IsScalingAutomatically
    {
        get { return m_IsScalingAutomatically; }
        set
        {
            m_IsScalingAutomatically = value;
            if (m_IsScalingAutomatically)
                SetToMinZoom();
        }
    }

    /// <summary>
    /// Gets or sets the world scale.
    /// </summary>
    /// <value>The world scale.</value>
    public float WorldScale
    {
        get { return m_WorldScale; }
        set { m_WorldScale = value; }
    }

    /// <summary>
    /// Gets the ratio.
    /// </summary>
    /// <value>The ratio.</value>
    public float Ratio
    {
        // Maps the world scale into 0 to 1 over the zoom range; for example a scale of 0.465 gives
        // (0.465 - 0.03) / 0.87 = 0.5.
        get { return (m_WorldScale-MIN_ZOOM) / (MAX_ZOOM - MIN_ZOOM); }
    }

    /// <summary>
    /// Gets the matrix position.
    /// </summary>
    /// <value>The matrix position.</value>
    public Vector3 MatrixPosition
    {
        get { return m_MatrixPosition; } 
    }

    // MonoBehaviour Functions
    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected void OnDestroy()
    {
        // Killing the tween stops its setter from writing m_WorldScale after this object is gone.
        if (m_ZoomTween != null)
        {
            m_ZoomTween.Kill(false);
            m_ZoomTween = null;
        }

        m_WorldScaleOrigin = null;
        m_Camera = null;
        m_Transform = null;

        m_OnMinZoomReached = null;
        m_OnMaxZoomReached = null;
        m_OnOtherZoomReached = null;
    }

    /// <summary>
    /// Raises the late update event.
    /// </summary>
    protected void LateUpdate()
    {
	    if (m_IsInit)
	    {
			// A zero or negative scale would make the inverse below infinite or flip the view, so
			// the frame is skipped.
			if(m_WorldScale <= 0)
			{
				return;
			}

			// Resetting makes the camera matrix follow its transform again before it is captured
			// for this frame.
			m_Camera.ResetWorldToCameraMatrix();
			float inverseScale = 1 / m_WorldScale;
			Vector3 delta = m_Transform.position - m_WorldScaleOrigin.position;
			// The offset from the origin is stretched by 1 / scale; for example at scale 0.5 a 2
			// unit offset becomes 4, so the camera moves 2 units further out and the build looks
			// half size.
			delta = delta * inverseScale - delta;

			//  Store the position, move, grab the matrix, and then put the position back.
			Vector3 storedPosition = m_Transform.position;
			// The camera is moved only long enough to capture the scaled view matrix; its
			// transform is put back afterwards.
			m_Transform.position += delta;
			m_MatrixPosition = m_Transform.position;
			
			// This the actual matrix that we need to send
			Matrix4x4 invScaleMat = m_Camera.worldToCameraMatrix;
			
			// If we export worldToCameraMatrix that is what we will be sending to xcode, even though we do not want it for that part
			m_Transform.position = storedPosition;
			
			// Reset the matrix that we need to send to xcode
			m_Camera.worldToCameraMatrix = invScaleMat;
	    }
    }

    // Public Functions
    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init(Transform worldScaleOrigin)
	{
	    // Only the first call sets up the origin; later calls do nothing, and Activate must be
	    // used to change the origin.
	    if (!m_IsInit)
	    {
	        m_IsInit = true;

            Activate(worldScaleOrigin);
	    }
	}

    /// <summary>
    /// Activate this instance.
    /// </summary>
    /// <param name="worldScaleOrigin">World scale origin.</param>
    public void Activate(Transform worldScaleOrigin)
    {
        m_WorldScaleOrigin = worldScaleOrigin;
        m_Transform = transform;
        
        Activate();
    }

    /// <summary>
    /// Activate this instance.
    /// </summary>
    public void Activate()
    {
        // Setting this property, not the field, also snaps the zoom to the minimum preset.
        IsScalingAutomatically = true;
    }
    
    /// <summary>
    /// Sets the zoom to given ratio.
    /// </summary>
    /// <param name="ratio">Ratio.</param>
    public void SetZoomToRatio(float ratio)
    {
        // Ratios at or outside the ends are clamped and fire the matching min or max callback;
        // anything between fires the other callback, once per call.
        if(ratio <= 0)
        {
            ratio = 0;
            
            if (m_OnMinZoomReached != null)
            {
                m_OnMinZoomReached();
            }
        }
        else if(ratio >= 1)
        {
            ratio = 1;
            
            if(m_OnMaxZoomReached != null)
            {
                m_OnMaxZoomReached();
            }
        }
        else
        {
            if(m_OnOtherZoomReached != null)
            {
                m_OnOtherZoomReached();
            }
        }
        
        ZoomTo(Mathf.Lerp(MIN_ZOOM, MAX_ZOOM, ratio));
    }
    
    /// <summary>
    /// Sets to minimum zoom.
    /// </summary>
    protected void SetToMinZoom()
    {
        // The ratio comes from the scroller's button table at key 2, so changing that table
        // changes where automatic scaling starts.
        SetZoomToRatio(UIARZoomScroller.ZOOM_BUTTONS_TO_RATIOS_DICTIONARY[2]);
    }
    
    /// <summary>
    /// Zooms automatically.
    /// </summary>
    protected void UpdateScaleAutomatically()
    {
        // Camera distance is clamped to 0.32 to 13 and mapped to a ratio; for example a distance
        // of 6.66 gives about 0.5 and a world scale of about 0.465.
        float distance = Mathf.Clamp(Vector3.Distance(m_Camera.transform.position, m_WorldScaleOrigin.position), MIN_CAMERA_DISTANCE, MAX_CAMERA_DISTANCE);
        float ratio = (distance - MIN_CAMERA_DISTANCE) / (MAX_CAMERA_DISTANCE-MIN_CAMERA_DISTANCE);
        
        ZoomTo(Mathf.Lerp(MIN_ZOOM, MAX_ZOOM, ratio));
    }
    
    /// <summary>
    /// Zooms to given value.
    /// </summary>
    /// <param name="zoomValue">Zoom value.</param>
    protected void ZoomTo(float zoomValue = -1)
    {
        // The value -1 is the marker for no target; any other value, even one out of range, is
        // written straight in with no tween.
        if(zoomValue == -1)
        {
            zoomValue = Mathf.Lerp(MIN_ZOOM, MAX_ZOOM, Ratio);
            
            if(m_ZoomTween != null)
            {
                m_ZoomTween.Kill(false);
            }

            // The tween is speed based, so the 0.3 is units per second rather than a duration.
            m_ZoomTween = DOTween.To(() => m_WorldScale, x => m_WorldScale = x, zoomValue, ZOOM_SPEED).SetSpeedBased().SetEase(Ease.Linear);
        }
        else
        {
            m_WorldScale = zoomValue;
        }
    }
}
