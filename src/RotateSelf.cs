using UnityEngine;

/// <summary>
/// Simply rotates this game object at designated speed
/// </summary>
public class RotateSelf : MonoBehaviour
{
	public float m_Speed;

	[Tooltip("Defaults to the currentObject")]
	public Transform m_CenterPoint;

	public Vector3 m_LocalRotationAxis = Vector3.back;

    public bool m_Rotate = true;

    // Use this for initialization
    void Start()
	{
		// Runs in Start, so a centre point assigned before then is kept.
		if (m_CenterPoint == null)
			m_CenterPoint = transform;
	}

	// Update is called once per frame
	void Update()
	{
		// Rotation stops only while a PauseManager exists and reports pause; with no instance, it
		// keeps turning.
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

        if (m_Rotate)
        {
            // m_Speed is in degrees per second around the local axis; for example, 90 gives one
            // turn every 4 seconds.
            transform.Rotate(m_LocalRotationAxis, m_Speed * Time.deltaTime);
        }
	}
}
