/*
 * Shows a pair of left and right star particle effects after a delay, placed to fit the builder
 * tray layout. Init reads the device layout mode, places the emitters at the normal anchors, sets
 * the timer's done callback to start both emitters, and stops everything. Activate then starts the
 * timer with the booklet or normal delay and moves the emitters right away. Update drives the
 * timer each frame, and Stop cancels a pending countdown and wipes any visible particles. The
 * timer's done callback is assigned only in Init.
 */
using UnityEngine;

public class BuilderTrayHighlights : MonoBehaviour 
{
	//-------------------
	// private

	private const float BOOKLET_DELAY = 2.5f;
	private const float NORMAL_DELAY = 0.3f;

	//-------------------
	// private

	private bool m_IsIpad = false;
	private bool m_IsInitialized = false;

	/// <summary>
	/// Left and right anchors mirror each other on z; the booklet anchors pull both emitters
	/// inward, from 8.24 to 6.75 on iPad and to 6.0 on iPhone, while the normal anchors are the
	/// same on both layouts.
	/// </summary>
	private readonly Vector3 IPAD_LEFT_ANCHOR = new Vector3(0f, 4.0f, -8.24f);
	private readonly Vector3 IPAD_RIGHT_ANCHOR = new Vector3(0f, 4.0f, 8.24f);

	private readonly Vector3 IPAD_BOOKLET_LEFT_ANCHOR = new Vector3(0f, 4.0f, -6.75f);
	private readonly Vector3 IPAD_BOOKLET_RIGHT_ANCHOR = new Vector3(0f, 4.0f, 6.75f);

	private readonly Vector3 IPHONE_LEFT_ANCHOR = new Vector3(0f, 4.0f, -8.24f);
	private readonly Vector3 IPHONE_RIGHT_ANCHOR = new Vector3(0f, 4.0f, 8.24f);
	
	private readonly Vector3 IPHONE_BOOKLET_LEFT_ANCHOR = new Vector3(0f, 4.0f, -6.0f);
	private readonly Vector3 IPHONE_BOOKLET_RIGHT_ANCHOR = new Vector3(0f, 4.0f, 6.0f);

	/// <summary>
	/// Booklet scales narrow only the x axis, to 0.95 on iPad and 0.85 on iPhone.
	/// </summary>
	private readonly Vector3 IPAD_BOOKLET_SCALE = new Vector3(0.95f, 1.0f, 1.0f);
	private readonly Vector3 IPHONE_BOOKLET_SCALE = new Vector3(0.85f, 1.0f, 1.0f);

	private readonly Vector3 NORMAL_SCALE = new Vector3(1.0f, 1.0f, 1.0f);
	//-------------------
	// inspector

	[SerializeField] private ParticleSystem m_LeftStars;
	[SerializeField] private ParticleSystem m_RightStars;

	//-------------------
	// accessors

	public bool IsInitialized { get { return m_IsInitialized; } }

	//-------------------
	// members

	private Timer m_Timer = new Timer(0f);

 
	//===================
	// Unity Functions
	//===================

	protected void Update()
	{
		// The countdown advances only here, so the stars cannot start while this component gets no
		// Update calls.
		m_Timer.Update();
	}

	//--------

	private void OnDestroy()
	{
		// Stop uses m_Timer without a null check, so it has to run before the timer reference is
		// cleared below.
		Stop();

		if (m_Timer != null)
		{
			m_Timer = null;
		}

		m_LeftStars = null;
		m_RightStars = null;
	}

	//===================
	// PUBLIC FUNCTIONS
	//===================

	public void Init()
	{
		// The layout is read once, here; any mode other than IPAD_MODE uses the iPhone anchors.
		m_IsIpad = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE;
		SetAnchors(false);

		m_Timer.m_OnDone = OnTimerDone;
		m_Timer.IsHandlingPauseManager = true;
		// Leaves both emitters cleared and stopped, so nothing shows until Activate and its delay
		// have run.
		Stop();
		m_IsInitialized = true;
	}

	public void Activate(bool isBooklet = false)
	{
		if (m_Timer != null)
		{
			// The booklet case waits 2.5 against 0.3 for the normal case.
			m_Timer.Start(isBooklet ? BOOKLET_DELAY : NORMAL_DELAY);
			// The emitters move at once while playing waits for the timer, so they are already in
			// place when they start.
			SetAnchors(isBooklet);
		}
	}

	public void Stop()
	{
		m_Timer.Stop();
		if (m_LeftStars != null)
		{
			// Clear removes live particles at once; Stop alone would only halt new emission.
			m_LeftStars.Clear();
			m_LeftStars.Stop();
		}
		if (m_RightStars != null)
		{
			m_RightStars.Clear();
			m_RightStars.Stop();
		}
	}

	private void SetAnchors(bool isBooklet)
	{
		// Chooses one of four position and scale sets from the layout and the booklet flag.
		if(m_IsIpad)
		{
			if(isBooklet)
			{
				m_LeftStars.transform.localPosition = IPAD_BOOKLET_LEFT_ANCHOR;
				m_RightStars.transform.localPosition = IPAD_BOOKLET_RIGHT_ANCHOR;

				m_LeftStars.transform.localScale = IPAD_BOOKLET_SCALE;
				m_RightStars.transform.localScale = IPAD_BOOKLET_SCALE;
			}
			else
			{
				m_LeftStars.transform.localPosition = IPAD_LEFT_ANCHOR;
				m_RightStars.transform.localPosition = IPAD_RIGHT_ANCHOR;

				m_LeftStars.transform.localScale = NORMAL_SCALE;
				m_RightStars.transform.localScale = NORMAL_SCALE;
			}
		}
		else
		{
			if(isBooklet)
			{
				m_LeftStars.transform.localPosition = IPHONE_BOOKLET_LEFT_ANCHOR;
				m_RightStars.transform.localPosition = IPHONE_BOOKLET_RIGHT_ANCHOR;

				m_LeftStars.transform.localScale = IPHONE_BOOKLET_SCALE;
				m_RightStars.transform.localScale = IPHONE_BOOKLET_SCALE;
			}
			else
			{
				m_LeftStars.transform.localPosition = IPHONE_LEFT_ANCHOR;
				m_RightStars.transform.localPosition = IPHONE_RIGHT_ANCHOR;

				m_LeftStars.transform.localScale = NORMAL_SCALE;
				m_RightStars.transform.localScale = NORMAL_SCALE;
			}
		}
	}

	//===================
	// PRIVATE FUNCTIONS
	//===================

	private void Play()
	{
		if (m_LeftStars != null)
		{
			m_LeftStars.Play();
		}
		if (m_RightStars != null)
		{
			m_RightStars.Play();
		}
	}

	//===================
	// EVENTS
	//===================

	private void OnTimerDone()
	{
		// Runs when the timer started in Activate completes.
		Play();
	}
}
