/*
 * Destroys its own game object as soon as the component wakes.
 */
using UnityEngine;

public class SelfDestroyOnAwake : MonoBehaviour
{
    #region Core
    void Awake()
    {
        Destroy(gameObject);
    }
    #endregion
}
