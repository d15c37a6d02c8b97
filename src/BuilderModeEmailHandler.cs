/*
 * Sends the current builder mode's save data as an HTML email through the sharing manager. It also
 * has helpers that scale sizes from a 1024x768 reference to the real screen.
 */
using UnityEngine;
public class BuilderModeEmailHandler : MonoBehaviour 
{
	private const float DEFAULT_SCREEN_WIDTH = 1024;
	private const float DEFAULT_SCREEN_HEIGHT = 768;
	
	private bool m_StartSendingEmail = false;
	
	private void SendEmail(string builderModeId)
	{        
		EmailData mailData = new EmailData();
		mailData.Subject = string.Concat("Showcase Map: ", builderModeId, " in ", Global.Device.BuilderTrayLayoutMode.ToString());
		// The body comes from the current builder mode's own ID, not from the builderModeId
		// argument, which only feeds the subject.
		mailData.Body = ToolProvider.GetCurrentBuilderMode().GridLoader.GetBuilderModeSaveData(ToolProvider.GetCurrentBuilderMode().ID);
		mailData.Receivers = string.Empty;
		mailData.IsHtml = true;
		
		SharingManager.Instance.SendEmail(mailData);
	}
	
	private float AdjustedWidth(float originalWidth)
	{
		// For example, 512 on a 2048-pixel-wide screen gives 512 / 1024 * 2048 = 1024.
		return originalWidth / DEFAULT_SCREEN_WIDTH * Screen.width;
	}
	
	private float AdjustedHeight(float orignalHeight)
	{
		return orignalHeight / DEFAULT_SCREEN_HEIGHT * Screen.height;
	}
}
