/*
 * Keeps a shadow text copy in step with the main text on every update.
 */
using UnityEngine;

public class StoreTextWithShadow : BoundedText
{
	[SerializeField] protected BoundedText m_Shadow;


	public override void UpdateText(string text)
	{
		base.UpdateText(text);
		m_Shadow.UpdateText(text);
	}
}
