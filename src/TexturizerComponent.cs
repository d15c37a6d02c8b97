/*
 * Stamps a crash wall's texture onto the train's shared materials as a fully opaque decal, then
 * fades it out. This happens only when the train is the driver and a "CrashWallTrigger"
 * notification arrives. Start subscribes to the train's events, OnNotify applies the decal and
 * calls CleanTrain, and CleanTrain runs the delayed fade coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Responsible for controlling the train decal texture channel.
/// </summary>
public class TexturizerComponent : GridObjectComponent
{
	#region Fields
	private WaitIfPaused m_WaitIfPause = new WaitIfPaused(false);

	[SerializeField]
	protected BasicTrain m_Train;

	protected const float DEALY_BEFORE_CLEAN_UP = 5f;
	protected const float TIME_TO_CLEAN_UP = 0.5f;
	private Coroutine m_ResetCoroutine;
	#endregion

	#region methods
	protected override void Start()
	{
		base.Start();
		m_Train.TrainEventHandler.RegisterObserver(this);
	}

	/// <summary>
	/// Cleans up the decals applied to the material.
	/// </summary>
	/// <param name="delay">Delay to reset decals.</param>
	public void CleanTrain(float delay = DEALY_BEFORE_CLEAN_UP)
	{
		m_ResetCoroutine = StartCoroutine(cleanUp(TIME_TO_CLEAN_UP, delay));
	}


	/// <summary>
	/// COR: reset baby reset!
	/// </summary>
	private IEnumerator cleanUp(float timeToCleanUp, float waitBeboreClean = DEALY_BEFORE_CLEAN_UP)
	{
		float currentTime = 0f;
		yield return new WaitForSeconds(waitBeboreClean);

		List<MeshRenderer> renderers = m_Train.GridObject.TrainRenderer;

		while (currentTime <= timeToCleanUp)
		{
			yield return m_WaitIfPause;
			currentTime += Time.deltaTime;
			// Alpha falls from 1 to 0 as time passes: with 0.5 s and 0.1 s frames, the first pass
			// gives 0.8. The clamp pins the last pass to 0.
			float ratio = Mathf.Clamp01(1f - (currentTime / timeToCleanUp));
			for (int i = 0; i < renderers.Count; i++)
			{
				// Writing to sharedMaterial changes every renderer that uses that material, not
				// just this train.
				if (renderers[i].sharedMaterial != null)
					renderers[i].sharedMaterial.SetFloat("_AlphaDecal", ratio);
			}
		}
	}

	#endregion
	public override void OnNotify(ISubject subject, object args)
	{
		base.OnNotify(subject, args);
		sNotification notification = (sNotification)args;

		if (string.Equals(notification.Key, "CrashWallTrigger") && m_Train.IsDriver)
		{
			// This stops an earlier fade so it can't keep lowering the alpha that is reset to 1
			// below.
			if (m_ResetCoroutine != null)
				StopCoroutine(m_ResetCoroutine);
			CrashWall crashWall = notification.args[0] as CrashWall;
			List<MeshRenderer> renderers = m_Train.GridObject.TrainRenderer;

			for (int i = 0; i < renderers.Count; i++)
			{
				if (renderers[i].sharedMaterial != null)
				{
					renderers[i].sharedMaterial.SetTexture("_DecalTex", crashWall.TextureOnTrain);
					renderers[i].sharedMaterial.SetFloat("_AlphaDecal", 1f);
				}
			}
			CleanTrain();
		}
	}

}
