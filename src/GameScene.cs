/*
 * Disables the MainCamera while this object lives and re-enables it on destroy if CameraManager
 * still exists.
 */
using UnityEngine;

public class GameScene : MonoBehaviour
{
    private void Awake()
    {
        CameraManager.Instance["MainCamera"].enabled = false;
    }

    private void Start () 
    {
    }

    private void OnDestroy()
    {
        if(!CameraManager.IsInstanceNull)
            CameraManager.Instance["MainCamera"].enabled = true;
    }
}
