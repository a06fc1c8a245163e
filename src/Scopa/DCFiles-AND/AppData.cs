/// <summary>
/// Cosa offre questa build (Android)
/// </summary>
public static class AppData
{
    /// <summary>
    /// Plain static fields rather than constants, so other code can switch a feature off at run
    /// time; every one starts true.
    /// </summary>
    public static class Capabilities
    {
        public static bool Bluetooth = true;
        public static bool GooglePlus = true;
        public static bool Twitter = true;
        public static bool Notifications = true;
        public static bool QuitButton = true;
        public static bool ShowRatePopup = true;
    }
}
