/*
 * Contract for interstitial ad providers; one show overload takes another provider as fallback.
 */
using System;

public interface InterstitialInterface
{
    bool isReady();
    bool isInited();
    void ShowInterstitial(Action Callback = null);
    void ShowInterstitialWithFallback(InterstitialInterface iInterface, Action Callback = null);
    void LoadInterstitial();
    string GetTag();
}
