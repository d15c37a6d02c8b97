using UnityEngine;

/// <summary>
/// The animated table hint shown on ARCore devices while the player looks for a surface; it is
/// shown only while it animates.
/// </summary>
public class ARCoreTableUI : MonoBehaviour
{
    public void
    StartAnimation()
    {
        gameObject.SetActive(true);
    }

    public void
    StopAnimation()
    {
        gameObject.SetActive(false);
    }
}
