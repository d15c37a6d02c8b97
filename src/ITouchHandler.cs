/*
 * Finger begin, move, end and cancel callbacks, plus an Owner GameObject property.
 */
using UnityEngine;

public interface ITouchHandler 
{
    bool FingerBegin(TouchEvent evt);
    void FingerMove(TouchEvent evt);
    void FingerEnd(TouchEvent evt);
    void FingerCancel(TouchEvent evt);
    GameObject Owner { get; }
}
