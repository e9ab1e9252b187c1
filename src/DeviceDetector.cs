using System;
using UnityEngine;
using Assets.Code;

/// <summary>
/// A utility class to reliably detect if the application is running on a mobile device.
/// </summary>
public static class DeviceDetector
{
    /// <summary>
    /// Checks if the current device is running on a mobile platform (iOS or Android).
    /// </summary>
    public static bool IsMobile() 
    {
        return Application.isMobilePlatform;
    }

    /// <summary>
    /// Gets a descriptive string about the current device for error reporting.
    /// </summary>
    public static string GetDeviceInfo()
    {
        // SystemInfo is read inside a try so a failure returns a fallback string instead of
        // breaking the error report that needs it.
        try
        {
            return "Device: " + SystemInfo.deviceModel + " | OS: " + SystemInfo.operatingSystem;
        }
        catch (Exception e)
        {
            JLogger.Instance.JDebug_Error($"Error getting device info: {e}", null, JLogger.WarningLevel.L3_Important);
            return "Unknown Device";
        }
    }
}
