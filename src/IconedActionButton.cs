/// <summary>
/// Action button that swaps its icon sprite after the base handling runs: the down sprite on press,
/// the up sprite on release or fire.
/// </summary>
public class IconedActionButton : ActionUIButton
{
	public string m_IconUpSpriteName	= string.Empty;
	public string m_IconDownSpriteName	= string.Empty;

	override public void OnButtonUp()
	{
		base.OnButtonUp();

		SwitchIconSprite(m_IconUpSpriteName);
	}

	override public void OnButtonFire()
	{
		base.OnButtonFire();

		SwitchIconSprite(m_IconUpSpriteName);
	}

	override public bool OnButtonDown()
	{
		bool result = base.OnButtonDown();

		SwitchIconSprite(m_IconDownSpriteName);

		return result;
	}
}
