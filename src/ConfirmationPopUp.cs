using UnityEngine;

/// <summary>
/// The popup that asks to keep or drop the picture just taken.
/// </summary>
public class ConfirmationPopUp : MonoBehaviour
{
    public void
    ShowConfirmationPopUp(bool state)
    {
        gameObject.SetActive(state);
    }
}
