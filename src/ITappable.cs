/// <summary>
/// One tap callback that takes the touch event and returns a bool.
/// </summary>
public interface ITappable {
    bool OnTapped(TouchEvent evt);
}
