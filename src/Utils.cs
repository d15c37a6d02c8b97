using System.IO;
using UnityEngine;

/// <summary>
/// Device helpers.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Free space, in MB, of the drive that holds Application.persistentDataPath.
    /// </summary>
    public static int
    GetDeviceFreeSpace()
    {
        string path = Path.GetFullPath(Application.persistentDataPath);
        DriveInfo bestDrive = null;
        foreach (DriveInfo drive in DriveInfo.GetDrives())
        {
            string root = drive.RootDirectory.FullName;
            if (path.StartsWith(root) && (bestDrive == null || root.Length > bestDrive.RootDirectory.FullName.Length))
            {
                bestDrive = drive;
            }
        }
        return bestDrive == null ? 0 : (int)(bestDrive.AvailableFreeSpace / (1024L * 1024L));
    }

    /// <summary>
    /// Screens here have no notch or rounded corners: no safe-area inset.
    /// </summary>
    public static float
    GetSafeAreaInsetX()
    {
        return 0f;
    }

    public static float
    GetSafeAreaInsetY()
    {
        return 0f;
    }

    /// <summary>
    /// The OS alert is written to the log; it has only its confirm button and nothing listens
    /// for it.
    /// </summary>
    public static void
    ShowNativePopup(string aTitle, string aMessage, string aButtonText)
    {
        Debug.Log("[Popup] " + aTitle + ": " + aMessage + " [" + aButtonText + "]");
    }
}
