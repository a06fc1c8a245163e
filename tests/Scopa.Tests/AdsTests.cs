using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Threading;
using Amazon.DynamoDBv2.DataModel;
using Daltebex.Dynamo;
using GoogleMobileAds.Api;
using Prime31;
using Scopa.Host;
using UnityEngine;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// Interstitials picked by CPM at match start, the ad-free check, and purchases through billing and receipt validation,
    /// on the scenes the host builds, with the user's purchases on DynamoDB (dynalite).
    /// </summary>
    public class AdsTests : DynamoTest
    {
        // The CPM configuration as the game caches it after a download: AdMob High and Medium at match start.
        const string Config = "{\"admobHighCPM\":4,\"admobMediumCPM\":3,\"admobLowCPM\":1,\"HoursBetweenOpenApps\":16,\"SecondsBetweenInterstitials\":180,\"HoursBetweenStartMatches\":192,\"StartMatch\":[\"AdmobMedium\",\"AdmobHigh\"]}";
        const string High = "InterstitialAd ca-app-pub-0000000000000000/HIGH_CPM_UNIT_ID ";

        public AdsTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            BetterPrefs.SetBool("Mtutorial", true);
            PlayerPrefs.SetInt("DisclaimerPopupPref", 1);
            BetterPrefs.SetString("l_c", Config);
            Ad.Calls.Clear();
            IAP.Calls.Clear();
            IAP.Products.Clear();
        }



        // The game starts: menu shown, the user's purchases loaded.
        static ButtonsRelay Start()
        {
            Scenes.BuildStart();
            Assert.True(Until(() => UIManager.menuReady && IAPDBManager.LoadedUser));
            return UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>();
        }

        [Fact]
        public void At_match_start_a_player_without_VIP_sees_the_ready_interstitial_with_the_best_CPM()
        {
            // an earlier start downloaded a cut configuration: the last whole one stays for this start
            CPMmanager.cpmURL = Serve(Config.Substring(0, 40));
            Start();
            Assert.True(Until(() => CPMmanager.StartMatchConfig.Count == 0));
            Restart();

            ButtonsRelay menu = Start();
            Ad.Calls.Clear();

            menu.SinglePlayer2();

            Assert.Equal(new[] { High + "Show", High + "LoadAd" }, Ad.Calls.FindAll(c => c.StartsWith("InterstitialAd") && !c.Contains("/INTERSTITIAL_UNIT_ID")));
        }

        [Fact]
        public void With_an_ad_free_record_no_interstitial_is_shown()
        {
            ButtonsRelay menu = Start();
            Assert.True(Await<bool>(cb => IAPDBManager.AddPurchase(StorieNatale.PACK_ID, 30, cb)));
            Ad.Calls.Clear();

            menu.SinglePlayer2();
            EngineLoop.Run(2);

            Assert.DoesNotContain(Ad.Calls, c => c.StartsWith("InterstitialAd"));
        }

        [Fact]
        public void A_purchase_after_the_ad_free_days_ran_out_counts_its_days_from_today()
        {
            Common.Init();
            var expired = new IAPEntry { deviceID = device, adsUntil = DateTime.Now.AddDays(-60).Ticks, packs = { StorieNatale.PACK_ID } };
            Assert.Null(Await<AmazonDynamoDBResult>(cb => Common.context.SaveAsync(expired, r => cb(r))).Exception);
            Start();
            Assert.True(IAPDBManager.IsPaidUser && !IAPDBManager.AdsDisabled);

            Assert.True(Await<bool>(cb => IAPDBManager.AddPurchase(StorieNatale.PACK_ID, 30, cb)));

            Assert.True(IAPDBManager.AdsDisabled);
        }

        // The player taps the menu's VIP (story) button: the page shows the offer card, with its price once the store's products are in;
        // returns its buy button
        static GameObject Shop()
        {
            IAP.Products.Add(new IAPProduct { productId = AppLoader.DefaultVIPsku, title = "VIP", price = "2,99 €", currencyCode = "EUR" });
            Start();
            UICamera.Notify(UIElements.MainMenu[0].Find("Footer/Main/Storie").gameObject, "OnClick", null);
            Assert.True(Until(() => AppLoader.Storie));
            Transform buy = UIElements.Storie[0].Find("Container/N/Card/Button");
            Assert.True(Until(() => buy.GetComponent<UIButton>().isEnabled));
            Assert.Equal(UIManager.SubPage.Storie, UIManager.CurrentSubPage);
            Assert.False(UIElements.Storie[0].Find("Container/Y").gameObject.activeSelf);
            Assert.EndsWith("2,99 €", buy.Find("Label").GetComponent<UILabel>().text);
            return buy.gameObject;
        }

        [Fact]
        public void A_purchase_on_the_unpaid_store_grants_nothing()
        {
            GameObject buy = Shop();

            UICamera.Notify(buy, "OnClick", null);

            Assert.True(Until(() => !UIManager.IsSpinnerOpen(14)));
            Assert.Contains("purchaseConsumableProduct " + AppLoader.DefaultVIPsku, IAP.Calls);
            Assert.False(IAPDBManager.IsPaidUser);
        }

        [Fact]
        public void A_purchase_the_store_grants_is_refused_by_receipt_validation_and_grants_nothing()
        {
            using var validator = new ReceiptServer();
            IAPHelper.ValidationURL = validator.Url;
            GameObject buy = Shop();
            IAP.TestPurchase(AppLoader.DefaultVIPsku, "{\"orderId\":\"GPA.1234\",\"productId\":\"" + AppLoader.DefaultVIPsku + "\"}", "signature");

            UICamera.Notify(buy, "OnClick", null);

            Assert.True(Until(() => !UIManager.IsSpinnerOpen(14)));
            Assert.Contains("\"orderId\":\"GPA.1234\"", Assert.Single(validator.Posted));
            Assert.False(IAPDBManager.IsPaidUser);
        }
    }
}
