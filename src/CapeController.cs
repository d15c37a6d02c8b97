/*
 * Pushes the linked train's current speed, times seven, into the "_Speed" float of the cape
 * renderer's material every frame, and freezes the value while the game is paused.
 */
using UnityEngine;

public class CapeController : SubjectObserver
{

   #region constants

	protected const float SPEED_AMPLIFICATION = 7;
	
	#endregion

   #region member variables
   [SerializeField]
	protected Renderer m_CapRenderer; 
	[SerializeField]
   private BasicTrain m_Train;
	#endregion

   #region member functions
	protected void Update()
	{
      if(!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
      {
         return;
      }
      
	   if(m_CapRenderer != null && m_CapRenderer.gameObject.activeSelf)
	   {
	      // A train speed of 2 gives _Speed 14. Nothing is written while the renderer's object is
	      // inactive.
	      m_CapRenderer.material.SetFloat("_Speed",m_Train.CurrentSpeed *SPEED_AMPLIFICATION);
	   }
   }
   #endregion
}
