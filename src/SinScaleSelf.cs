/*
 * Pulses the object's scale on each unpaused frame: the scale captured in Awake is multiplied by a
 * factor between m_MinScale and m_MaxScale, driven by the sine of an angle that advances with
 * m_Speed.
 */
using UnityEngine;

public class SinScaleSelf : MonoBehaviour
{
	public float m_Speed;
	public float m_MinScale;
	private float m_Angle = 0;

	public float m_MaxScale = 1.0f;
    public bool m_DoScale = true;

    private Vector3 m_InitialLocalScale = Vector3.one;

    private void Awake()
    {
        m_InitialLocalScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
	{
		if(!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}
        if (m_DoScale)
        {
            m_Angle += Time.deltaTime * m_Speed;

            if (m_Angle > 2 * Mathf.PI)
                m_Angle = m_Angle - (2 * Mathf.PI);

            // Lerp clamps its third argument to 0..1, so while the sine is negative the factor
            // stays at m_MinScale.
            transform.localScale = m_InitialLocalScale * Mathf.Lerp(m_MinScale, m_MaxScale, Mathf.Sin(m_Angle));
        }
    }
}
