/* Enumeration for the different device variants that can be used to run a game */
public enum DeviceType
{
    /// <summary>
    /// Android is one value for every Android device, while Apple devices are split by model.
    /// </summary>
    Android,
    iPhone,
    iPhone3G,
    iPodTouch1Gen,
    iPodTouch2Gen,
    iPhone3GS,
    iPodTouch3Gen,
    iPodTouch4Gen,
    iPad1Gen,
    iPodTouch5Gen,
    iPodTouchUnknown,
    iPhone4,
    iPhone4S,
    iPad2Gen,
    iPadMini1Gen,
    iPadMini2Gen,
    iPad3Gen,
    iPad4Gen,
    iPad5Gen,
    iPadUnknown,
    iPhone5,
    iPhone5s,
    iPhone5c,
    iPhone6,
    iPhone6Plus,
    iPhoneUnknown,
    AppleTV,
    iOSUnknown,
    Other
}
