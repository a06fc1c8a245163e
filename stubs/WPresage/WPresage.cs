// Stands in for the Presage (Ogury) SDK's WPresage: no ad network here; an ad is found or not as the test says, and every request is recorded.
using System.Collections.Generic;

public class WPresage
{
    public interface IADHandler
    {
        void OnAdFound();
        void OnAdNotFound();
        void OnAdDisplayed();
        void OnAdClosed();
        void OnAdError(int code);
    }

    // Control: whether an ad is found (none by default), and the record ("Initialize", "AdToServe interstitial").
    public static bool AdFound;
    public static readonly List<string> Calls = new List<string>();

    public static void Initialize()
    {
        Calls.Add("Initialize");
    }

    // A found ad is shown and closed by the player.
    public static void AdToServe(string type, IADHandler handler)
    {
        Calls.Add("AdToServe " + type);
        if (!AdFound)
        {
            handler.OnAdNotFound();
            return;
        }
        // All three run before AdToServe returns.
        handler.OnAdFound();
        handler.OnAdDisplayed();
        handler.OnAdClosed();
    }
}
