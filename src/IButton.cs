/// <summary>
/// Four button event callbacks; only the press callback returns a value.
/// </summary>
public interface IButton 
{
    bool OnButtonDown();
    void OnButtonUp();
    void OnButtonFire();
    void OnButtonCancel();
}
