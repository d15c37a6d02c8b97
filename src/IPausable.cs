public interface IPausable
{
    /// <summary>
    /// Behaviour
    /// </summary>
    void OnPause();

    /// <summary>
    /// Behaviour
    /// </summary>
    void OnResume();
}
