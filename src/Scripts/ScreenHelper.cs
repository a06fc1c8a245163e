/*
 * Converts between pixels, dp and UI units; the UI is always 1280 units tall, and its width
 * follows AspectRatio, which this class never sets. Banner height depends on orientation and
 * screen size, and is zero when ads are disabled.
 */
using Daltebex.Dynamo;
using UnityEngine;

/// <summary>
/// Dimensioni dello schermo in unita' UI (altezza fissa della UI Root), orientamento del device e banner
/// </summary>
public static class ScreenHelper
{
    public enum ScreenOrientation
    {
        Portrait,
        Landscape,
        Unsupported,
        /// <summary>
        /// These aliases share values with Portrait and Landscape, so either name compares equal.
        /// </summary>
        vertical = Portrait,
        horizontal = Landscape
    }

    const float UI_HEIGHT = 1280f;

    public static float AspectRatio { get; set; }

    public static float ScreenHeight { get { return UI_HEIGHT; } }

    public static float ScreenWidth { get { return UI_HEIGHT * AspectRatio; } }

    public static ScreenOrientation CurrentOrientation
    {
        get
        {
            switch (Input.deviceOrientation)
            {
                case DeviceOrientation.Portrait:
                    return ScreenOrientation.Portrait;
                case DeviceOrientation.LandscapeLeft:
                case DeviceOrientation.LandscapeRight:
                    return ScreenOrientation.Landscape;
                default:
                    // Upside-down, face-up, face-down and unknown orientations all land here.
                    return ScreenOrientation.Unsupported;
            }
        }
    }

    /// <summary>
    /// Altezza del banner (Banner 50dp in verticale, SmartBanner in orizzontale), in pixel o in unita' UI
    /// </summary>
    public static float GetBannerHeight(ScreenOrientation orientation, bool inPixels = true)
    {
        if (IAPDBManager.AdsDisabled) return 0;
        float dp = 50;
        if (orientation == ScreenOrientation.Landscape)
        {
            float shortSide = Mathf.Min(Screen.width, Screen.height) * 160f / Dpi;
            // Example: a 1080-pixel short side at 480 dpi is 360 dp, so the banner is 32 dp.
            dp = shortSide <= 400 ? 32 : (shortSide <= 720 ? 50 : 90);
        }
        float pixels = DpToPixel(dp);
        // UI units scale pixels against the long side: 150 px on a 1920-px screen gives 100 units.
        return inPixels ? pixels : pixels / Mathf.Max(Screen.width, Screen.height) * UI_HEIGHT;
    }

    public static int DpToPixel(float dp)
    {
        return Mathf.RoundToInt(dp * Dpi / 160f);
    }

    /// <summary>
    /// Screen.dpi is 0 when unknown; 160 then makes one dp one pixel.
    /// </summary>
    static float Dpi { get { return Screen.dpi > 0 ? Screen.dpi : 160f; } }
}
