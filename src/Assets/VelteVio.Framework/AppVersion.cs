/// <summary>
/// Holds the app's fixed version string, returned by GetCurrentVersion.
/// </summary>
public static class AppVersion
{
    const string Version = "5.2";

    public static string GetCurrentVersion()
    {
        return Version;
    }
}
