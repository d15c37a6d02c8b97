/*
 * Bobs an object on local Y in an endless two-second yoyo up to 99, and on Stop eases it back over
 * one second to the height recorded in Awake.
 */
using UnityEngine;
using DG.Tweening;

public class FloatItemComponent : MonoBehaviour
{
	private const float END_POS_Y = 99;
	private Tweener m_Tweener = null;
	private float m_StartingY = 0;
    // Use this for initialization
    protected void Awake()
    {
		m_StartingY = this.transform.localPosition.y;
	}
	protected void OnDestroy()
	{
		if (m_Tweener != null)
		{
			m_Tweener.Kill();
			m_Tweener = null;
		}
	}
	public void StartFloating()
    {
		if (m_Tweener != null)
		{
			m_Tweener.Kill();
		}
		m_Tweener = transform.DOLocalMoveY(END_POS_Y, 2.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutExpo);
    }

	public void Stop()
    {
		if (m_Tweener != null)
		{
			m_Tweener.Kill();
		}
		m_Tweener = transform.DOLocalMoveY(m_StartingY, 1f).SetEase(Ease.InOutExpo);
	}

}
