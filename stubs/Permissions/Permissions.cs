// Stand-in for the OS permissions plug-in: a device whose user has granted the camera (the one permission the game asks).
public static class Permissions
{
    public enum eMediaType
    {
        CAMERA
    }

    public enum eStatusType
    {
        NOT_DETERMINED,
        GRANTED,
        UNRESTRICTED
    }

    public static eStatusType
    GetDeviceStatus(eMediaType mediaType)
    {
        return eStatusType.GRANTED;
    }
}
