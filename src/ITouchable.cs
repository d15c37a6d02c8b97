/// <summary>
/// Touch callbacks for began, moved and ended; only began returns a value.
/// </summary>
public interface ITouchable {
    bool OnTouchBegan(TouchEvent evt);
    void OnTouchMoved(TouchEvent evt);
    void OnTouchEnded(TouchEvent evt);
}
