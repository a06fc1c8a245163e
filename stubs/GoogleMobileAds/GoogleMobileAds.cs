// Stands in for Google Mobile Ads (GoogleMobileAds.Api): no ad network here; loads fill unless the test says no fill, and every call is recorded.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Bottom }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize SmartBanner = new AdSize(-1, -2) { name = "smart" };

        internal string name;

        public AdSize(int width, int height)
        {
            name = width + "x" + height;
        }
    }

    public class AdRequest
    {
        internal readonly List<string> TestDevices = new List<string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId)
            {
                request.TestDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return request;
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    // What the three ad kinds share: loading and the record.
    public abstract class Ad
    {
        // Control: whether a load fills, and the record ("BannerView <unit> LoadAd", ...).
        public static bool Fill = true;
        public static readonly List<string> Calls = new List<string>();

        readonly string adUnitId;
        protected bool loaded;

        protected Ad(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        protected void Record(string what)
        {
            Calls.Add(GetType().Name + " " + adUnitId + " " + what);
        }

        /// <summary>
        /// Fill alone decides the outcome, and the load event is raised inside the call. The SDK
        /// requests an ad and raises the event later.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            Record(request.TestDevices.Count == 0 ? "LoadAd" : "LoadAd test devices " + string.Join(",", request.TestDevices));
            loaded = Fill;
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }
    }

    public abstract class AdView : Ad
    {
        protected AdView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId)
        {
            Record("new " + adSize.name + " " + position);
        }

        /// <summary>
        /// These only record the call; no view is drawn, hidden or freed.
        /// </summary>
        public void Show() { Record("Show"); }
        public void Hide() { Record("Hide"); }
        public void Destroy() { Record("Destroy"); }
    }

    public class BannerView : AdView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId, adSize, position) { }
    }

    public class NativeExpressAdView : AdView
    {
        public NativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId, adSize, position) { }
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }

        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public bool IsLoaded()
        {
            return loaded;
        }

        // A loaded interstitial opens and, as the player closes it, closes; it is used up.
        public void Show()
        {
            Record("Show");
            // Opening and closing both fire inside Show, and no ad is put on screen.
            if (!loaded) return;
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
