// Stands in for the game's iOS bridge: there is no iOS device here, so there is nothing to ask.
public static class IOSGetDeviceGeneration
{
    public static void GetDeviceGeneration() { }
}
