// Stand-in for the OS share/e-mail plug-in: the photo library (a Gallery folder) and the mail composer (the log).
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Acts as a device whose user has already let the app use the photo library, so no authorization is asked
/// (m_OnPhotosAuthorization is not raised) and each save reports its outcome through m_SharingResult.
/// </summary>
public class SharingManager : MonoBehaviour
{
    public enum AuthorizationStatus
    {
        Authorized,
        Denied
    }

    public enum ResultTypes
    {
        OK,
        FAILED
    }

    public struct sSharingDelegate
    {
        public ResultTypes result;
    }

    private static SharingManager s_Instance;

    public event Action<sSharingDelegate> m_SharingResult;
    public event Action<AuthorizationStatus> m_OnPhotosAuthorization;

    public static SharingManager Instance
    {
        get
        {
            if (s_Instance == null) s_Instance = new GameObject("SharingManager").AddComponent<SharingManager>();
            return s_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return s_Instance == null; }
    }

    /// <summary>Writes the texture as a PNG into persistentDataPath/Gallery, then reports the outcome.</summary>
    public void
    SaveImageToLibrary(Texture2D texture, string fileName)
    {
        sSharingDelegate outcome = new sSharingDelegate { result = ResultTypes.OK };
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "Gallery");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), texture.EncodeToPNG());
        }
        catch (Exception e)
        {
            Debug.LogError("SharingManager: saving " + fileName + " failed: " + e.Message);
            outcome.result = ResultTypes.FAILED;
        }
        if (m_SharingResult != null) m_SharingResult(outcome);
    }

    /// <summary>The mail composer: the e-mail is written to the log and reported as sent.</summary>
    public void
    SendEmail(EmailData email)
    {
        Debug.Log("SharingManager: e-mail to '" + email.Receivers + "' (" + (email.IsHtml ? "HTML" : "text") + "): "
            + email.Subject + "\n" + email.Body);
        if (m_SharingResult != null) m_SharingResult(new sSharingDelegate { result = ResultTypes.OK });
    }
}
