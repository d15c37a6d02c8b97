using UnityEngine;

/// <summary>
/// Activation calls kept from before Unity 4; SetActive now covers both (children follow their
/// parent's active state).
/// </summary>
public static class GameObjectPre4Support
{
    public static void
    SetActivePre4(GameObject aGameObject, bool aIsActive)
    {
        aGameObject.SetActive(aIsActive);
    }

    public static void
    SetActiveRecursivelyPre4(GameObject aGameObject, bool aIsActive)
    {
        aGameObject.SetActive(aIsActive);
    }
}
