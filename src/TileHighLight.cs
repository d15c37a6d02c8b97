/*
 * Shows a placement highlight at a given position whose height pulses in an endless one-second
 * yoyo between 0.1 and 1.5 scale. All instances share one static material, copied once from the
 * first highlight renderer's material. For multi-tile objects, a clone of the highlight renderer
 * is placed over each tile anchor and parented to this transform, so it pulses along with it.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class TileHighlight : MonoBehaviour
{
	protected readonly Vector3 INITIAL_SCALE = new Vector3(1, 0.1f, 1);

	protected readonly Vector3 FINAL_SCALE = new Vector3(1, 1.5f, 1);

	protected static Material m_HighlightHintMaterial;

	[SerializeField]
	protected Renderer m_HighlightRenderer;

	protected List<Renderer> m_TileAnchorsRenderer = new List<Renderer>();

	protected Tweener m_AnimationTween;

	protected void OnDestroy()
	{
		if (m_TileAnchorsRenderer != null)
		{
			m_TileAnchorsRenderer.Clear();
			m_TileAnchorsRenderer = null;
		}

		if (m_AnimationTween != null)
		{
			m_AnimationTween.Kill(false);
			m_AnimationTween = null;
		}
	}

	/// <summary>
	/// The highlight will be scaling until it StopHighlight is call.
	/// Initiliaze the higlight position and configuration.
	/// </summary>
	public void InitiliazeHighlight(GridObject gridObject, Vector3 position)
	{
		InitializeMaterial();

		transform.position = position;		
		m_HighlightRenderer.sharedMaterial = m_HighlightHintMaterial;
	
		if (gridObject is MultiGridObject)
		{
			MultiGridObject multiGridObject = (MultiGridObject)gridObject;
			for (int i = 0; i < multiGridObject.TileAnchors.Count; i++)
			{
				Renderer tileAnchorRenderer = Instantiate(m_HighlightRenderer);
				m_TileAnchorsRenderer.Add(tileAnchorRenderer);
				// Each clone sits at the given position plus its anchor's local offset and 0.075
				// up. For position (5, 0, 5) and an anchor at (1, 0, 0), the clone lands at (6,
				// 0.075, 5), and parenting it afterwards keeps that world position.
				tileAnchorRenderer.transform.position = position + multiGridObject.TileAnchors[i].transform.localPosition + new Vector3(0, 0.075f, 0);
				tileAnchorRenderer.sharedMaterial = m_HighlightHintMaterial;
				tileAnchorRenderer.transform.parent = transform;
			}
		}

		transform.localScale = INITIAL_SCALE;
		m_AnimationTween = transform.DOScale(FINAL_SCALE, 1.0f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
	}

	/// <summary>
	/// <para>Stops the scaling animation of the highlight.</para>
	/// </summary>
	public void StopHighlight()
	{
		if (m_AnimationTween != null)
		{
			// Killed without completing, so the highlight keeps whatever scale it had when
			// stopped.
			m_AnimationTween.Kill(false);
		}

	}

	#region Private methods

	protected void InitializeMaterial()
	{
		if (m_HighlightHintMaterial == null)
		{
			m_HighlightHintMaterial = new Material(m_HighlightRenderer.material);
		}
	}

	#endregion
}
