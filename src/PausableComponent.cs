/// <summary>
/// Registers its owner with the PauseManager for OnPause/OnResume until Unregister.
/// </summary>
public class PausableComponent
{
    protected IPausable m_Owner;

    public PausableComponent(IPausable aOwner)
    {
        m_Owner = aOwner;
        PauseManager.Instance.Register(m_Owner);
    }

    public void
    Unregister()
    {
        if (!PauseManager.IsInstanceNull)
        {
            PauseManager.Instance.Unregister(m_Owner);
        }
    }
}
