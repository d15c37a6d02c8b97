/// <summary>
/// Interface to implement to receive click notification from a native popup
/// </summary>
public interface INativePopupListener
{
	/// <summary>
	/// On cancel button clicked
	/// </summary>
	/// <param name="buttonIndex">Button index</param>
    void OnNativePopupCancel(string buttonIndex);
	
	/// <summary>
	/// On not cancel button clicked
	/// </summary>
	/// <param name="buttonIndex">Button index</param>
	void OnNativePopupOtherButton(string buttonIndex);
}
