/*
 * Tests the app shell by running the engine host: Start builds the start scene and runs frames
 * until the menu is ready and loading is done, with a 30-second cap. Tests then tap settings,
 * footer and picker controls, run frames and read back preferences, UI state and fake platform
 * objects. Several tests call SendApplicationQuit, then Restart, then read the values again, so
 * they pass only if the values were stored. Fakes stand in for the platform:
 * AndroidJavaObject.Answers supplies the device language, AudioSource.Played records sounds and
 * AssetBundle wraps a downloaded deck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scopa.Host;
using UnityEngine;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// The app's start (AppLoader to the main menu), the settings screens, localisation, sound, orientation, and the
    /// choice of card deck and table.
    /// </summary>
    public class ShellTests : EngineTest
    {
        /// <summary>
        /// Toggles read as true when unset; the test flips each once and expects the opposite after
        /// a restart.
        /// </summary>
        static readonly string[] Toggles = { "SoundEffects", "SoundMusic", "Notifications", "ReorderHand", "RotateOnTable", "Chat" };
        /// <summary>
        /// Toggles read as false when unset.
        /// </summary>
        static readonly string[] TogglesFalse = { "ShowPoints", "Napola", "ReBello", "AssoPigliatutto" };
        /// <summary>
        /// The key under which the AndroidJavaObject fake answers the device's display language.
        /// </summary>
        const string DeviceLanguage = "java/util/Locale.getDefault.getDisplayLanguage";

        public ShellTests()
        {
            Debug.Quiet = true;
        }

        /// <summary>
        /// Unity's start: AppLoader on "UI Root" joins the scenes; runs frames until the main menu is up and loading done
        /// </summary>
        static Transform Start()
        {
            // RunUntil is capped at 30 seconds; if the menu is never ready, the assertion fails
            // the test.
            Transform root = Scenes.BuildStart();
            Assert.True(EngineLoop.RunUntil(() => UIManager.menuReady && AppLoader.LoadingDone, 30));
            return root;
        }

        static bool Shown(string popup) => UIElements.Popups.Find("Portrait/" + popup).gameObject.activeSelf;

        [Fact]
        public void The_start_joins_the_scenes_and_reaches_the_main_menu()
        {
            // Standard error is captured so exceptions logged during start can be checked. The
            // finally restores it even when Start's assertion throws.
            StringWriter log = new StringWriter();
            TextWriter err = Console.Error;
            Console.SetError(log);
            Transform root;
            try
            {
                root = Start();
            }
            finally
            {
                Console.SetError(err);
            }

            Assert.DoesNotContain("NotImplementedException", log.ToString());
            Assert.DoesNotContain("at AppLoader", log.ToString());
            Assert.DoesNotContain("at OrientationManager", log.ToString());
            // None of these names is found as an object once the start has joined the scenes.
            foreach (string scene in new[] { "Ts", "UIs", "Ms", "Splash" })
            {
                Assert.Null(GameObject.Find(scene));
            }
            // The four joined children hang directly under the returned root.
            Assert.All(new[] { "Table", "Moving", "UI", "Popups" }, n => Assert.Same(root, root.Find(n).parent));
            Assert.True(UIManager.Instance.isActiveAndEnabled && OrientationManager.FirstRotationDone);
            Assert.Equal(UIPage.MainMenu, UIManager.CurrentPage);
            Assert.True(UIElements.MainMenu[0].gameObject.activeInHierarchy);
            // a first start: the disclaimer, and the messages tutorial in the shipped strings
            Assert.True(Shown("Disclaimer"));
            Assert.Equal("Messages", UIElements.Popups.Find("Portrait/Messages/Title").GetComponent<UILabel>().text);
            Assert.True(BetterPrefs.GetBool("Mtutorial"));
        }

        [Fact]
        public void A_returning_player_is_asked_to_rate_three_days_after_the_first_check()
        {
            // With the disclaimer marked seen and five earlier opens, no first-start popup shows.
            PlayerPrefs.SetInt("DisclaimerPopupPref", 1);
            BetterPrefs.SetInt("TimesOpened", 5);
            Start();
            Assert.False(Shown("Disclaimer") || Shown("Vote"));
            // This start counts as open number 6, and the first check stores the rate time as now.
            Assert.Equal(6, BetterPrefs.GetInt("TimesOpened"));
            DateTime first = BetterPrefs.GetDateTime("LastRatePopup");
            Assert.InRange(first, DateTime.Now.AddMinutes(-5), DateTime.Now);

            // Moving the stored time three days back stands in for three days passing before the
            // next start.
            BetterPrefs.SetDateTime("LastRatePopup", first.AddDays(-3));   // three days on
            EngineLoop.SendApplicationQuit();
            Restart();
            Start();

            Assert.True(Shown("Vote"));
            // Showing the rate popup resets the open count to 0.
            Assert.Equal(0, BetterPrefs.GetInt("TimesOpened"));
        }

        /// <summary>
        /// The player taps the menu's Settings card: the page loads once (AppLoader.LoadSettings) and its pickers settle
        /// </summary>
        static void OpenSettings()
        {
            TapCard("Settings");
            // Waits up to 5 seconds for the page to load, then 2 more for the pickers to settle.
            Assert.True(EngineLoop.RunUntil(() => AppLoader.Settings, 5));
            EngineLoop.Run(2);
            Assert.Equal(UIManager.SubPage.Settings, UIManager.CurrentSubPage);
        }

        /// <summary>
        /// Each read does a new Find, so after a Restart these resolve the rebuilt objects.
        /// </summary>
        static Transform General => UIElements.MainMenu[0].Find("Settings/General Card");
        static Transform Game => UIElements.MainMenu[0].Find("Settings/Game Card");

        [Fact]
        public void Each_setting_is_stored_under_the_name_the_game_reads_and_survives_a_restart()
        {
            Start();
            OpenSettings();
            Assert.Null(GameObject.Find("UIs"));
            Assert.False(General.Find("Keyboard").gameObject.activeSelf);

            // a toggle flips what it shows (ReorderHand and RotateOnTable: off, as AppLoader sets them at each start)
            Dictionary<string, bool> shown = Toggles.ToDictionary(t => t, t => BetterPrefs.GetBool(t, true));
            // shown holds each value before its click, with the default each list stands for.
            foreach (string t in TogglesFalse) shown[t] = BetterPrefs.GetBool(t, false);
            foreach (Transform card in new[] { General, Game })
            {
                // The button is named by the card's first word, General or Game.
                Click(UIElements.MainMenu[0].Find("Settings/Buttons/" + card.name.Split(' ')[0]));
                Assert.Equal(card == General ? UIManager.SubPage.GeneralSettings : UIManager.SubPage.GameSettings, UIManager.CurrentSubPage);
                // Each toggle present on this card is clicked exactly once.
                foreach (string t in shown.Keys.Where(t => card.Find(t) != null)) Click(card.Find(t));
                // Radio child 0 of Orientation is stored as ScreenBehaviour.Portrait, as asserted
                // at 486.
                foreach (var (radio, value) in new[] { ("Orientation", 0), ("AILevel", 2), ("AnimationSpeed", 0) })
                    if (card.Find(radio) != null) Click(card.Find(radio + "/" + value));
                Click(card.Find("Back"));
                Assert.Equal(UIManager.SubPage.Settings, UIManager.CurrentSubPage);
            }
            UIElements.MatchLengthSliders[0].value = 1;
            UIPopupList language = General.Find("Language").GetComponent<UIPopupList>();
            Assert.Equal(new[] { "English", "Italian" }, language.items);
            language.value = "Italian";
            EngineLoop.SendApplicationQuit();
            Restart();

            // Every toggle must be stored as the opposite of its earlier value.
            Assert.All(shown, t => Assert.Equal(!t.Value, BetterPrefs.GetBool(t.Key)));
            // Each default passed to GetInt differs from the expected value, so a missing key
            // fails.
            Assert.Equal((int)ScreenBehaviour.Portrait, BetterPrefs.GetInt("Orientation", 2));
            Assert.Equal(2, BetterPrefs.GetInt("AILevel", 1));
            Assert.Equal(0, BetterPrefs.GetInt("AnimationSpeed", 1));
            Assert.Equal(1, BetterPrefs.GetInt("MatchLength", 0));
            Assert.Equal("Italian", Localization.language);
        }

        [Fact]
        public void The_info_page_opens_from_the_footer_and_Back_closes_it()
        {
            Start();
            Transform back = UIElements.BackButtons[0].transform;
            Click(UIElements.MainMenu[0].Find("Footer/Main/Info"));
            // Waits for the Info page to load and for the back button to scale up to full size.
            Assert.True(EngineLoop.RunUntil(() => AppLoader.Info && back.localScale == Vector3.one, 5));

            Assert.Equal(UIManager.SubPage.Info, UIManager.CurrentSubPage);
            Transform page = UIElements.MainMenu[0].Find("Info");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Equal("Info", page.Find("Horizontal").GetComponent<UICenterOnChild>().centeredObject.name);

            Click(back);
            EngineLoop.Run(1);
            Assert.Equal(UIManager.SubPage.None, UIManager.CurrentSubPage);
            // Closing scales the back button down to zero.
            Assert.Equal(Vector3.zero, back.localScale);
        }

        [Fact]
        public void The_christmas_story_is_offered_until_its_expiry_date()
        {
            // An expiry in the past shows the ordinary stories button and hides the Christmas one.
            AppLoader.NataleExpireDate = DateTime.Now.AddDays(-1);
            Start();
            Transform footer = UIElements.MainMenu[0].Find("Footer/Main");
            Assert.False(footer.Find("Storie Natale").gameObject.activeSelf);
            Assert.True(footer.Find("Storie").gameObject.activeSelf);

            // The footer is settled at start, so the new date needs a restart and a fresh Find.
            AppLoader.NataleExpireDate = DateTime.Now.AddDays(1);
            EngineLoop.SendApplicationQuit();
            Restart();
            Start();
            footer = UIElements.MainMenu[0].Find("Footer/Main");
            Assert.True(footer.Find("Storie Natale").gameObject.activeSelf);
            Assert.False(footer.Find("Storie").gameObject.activeSelf);
        }

        [Fact]
        public void The_device_language_chooses_the_strings_and_English_stands_in_for_the_rest()
        {
            Start();
            LocalizationManager strings = LocalizationManager.Instance;
            Assert.True(LocalizationManager.Ready);
            Assert.Equal("NEW MATCH", LocalizationManager.GetString("nuova"));

            // Re-running InitLocalization with the same XML makes the fake's answer choose the
            // strings.
            AndroidJavaObject.Answers[DeviceLanguage] = "Italian";
            strings.InitLocalization(strings.xml);
            Assert.Equal(SystemLanguage.Italian, LocalizationManager.GetSystemLanguage());
            Assert.Equal("NUOVA PARTITA", LocalizationManager.GetString("nuova"));
            Assert.Equal("Vinci una mano\nprendendo l'asso di denari", LocalizationManager.GetString("obj10"));

            // A language with no strings falls back to English.
            AndroidJavaObject.Answers[DeviceLanguage] = "German";
            strings.InitLocalization(strings.xml);
            Assert.Equal("NEW MATCH", LocalizationManager.GetString("nuova"));
            // A key with no string gives "ID NOT FOUND"; an empty key gives "VOID ID".
            Assert.Equal("ID NOT FOUND", LocalizationManager.GetString("sfidaU3"));
            Assert.Equal("VOID ID", LocalizationManager.GetString(""));
        }

        [Fact]
        public void SoundManager_is_silent_with_sound_off()
        {
            Start();
            OpenSettings();
            // With sound on, these calls record PlayCard and Background, in that order.
            SoundManager.Play();
            SoundManager.StartBackground();
            Assert.Equal(new[] { SoundManager.Instance.PlayCard, SoundManager.Instance.Background }, AudioSource.Played);

            // Turning music and effects off; none of the calls after the clear may add a sound.
            Click(General.Find("SoundMusic"));
            Click(General.Find("SoundEffects"));
            AudioSource.Played.Clear();
            SoundManager.Play();
            SoundManager.Take();
            SoundManager.Give();
            SoundManager.AchievementUnlocked();
            SoundManager.StartBackground();
            EngineLoop.Run(2);

            Assert.Empty(AudioSource.Played);
            Assert.DoesNotContain(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying);
        }

        [Fact]
        public void A_switch_to_landscape_shows_the_landscape_panels_and_hides_the_portrait_ones()
        {
            Start();
            OrientationManager om = OrientationManager.Instance;
            // A panel is seen when its layer's bit is set in the main camera's culling mask. Layer
            // 5, for example, is bit 32.
            bool Seen(UIPanel p) => (Camera.main.cullingMask & (1 << p.gameObject.layer)) != 0;
            Assert.True(om.Portraits.All(Seen) && !om.Landscapes.Any(Seen));
            ScreenHelper.ScreenOrientation told = ScreenHelper.ScreenOrientation.Unsupported;
            OrientationManager.OnOrientationChange += o => told = o;

            // Only the preference changes; the frames run afterwards must pick it up and raise
            // OnOrientationChange.
            BetterPrefs.SetInt("Orientation", (int)ScreenBehaviour.Landscape);
            EngineLoop.Run(2);

            Assert.Equal(ScreenHelper.ScreenOrientation.Landscape, told);
            Assert.True(om.Landscapes.All(Seen) && !om.Portraits.Any(Seen));
            // Landscape panels are rotated 90 degrees about z.
            Assert.All(om.Landscapes, p => Assert.Equal(90f, p.transform.localEulerAngles.z, 0.01f));
            Assert.True(om.LandscapeContainer.width > om.LandscapeContainer.height);

            BetterPrefs.SetInt("Orientation", (int)ScreenBehaviour.Portrait);
            EngineLoop.Run(2);
            Assert.Equal(ScreenHelper.ScreenOrientation.Portrait, told);
            Assert.True(om.Portraits.All(Seen) && !om.Landscapes.Any(Seen));
        }

        static Transform Picker(string page, string picker) => UIElements.MainMenu[0].Find("Settings/Graphics Card/Scroll View/" + page + "/" + picker);

        /// <summary>
        /// Centering a child is how a picker selects it.
        /// </summary>
        static void Center(Transform picker, string child) => picker.GetComponent<UICenterOnChild>().CenterOn(picker.Find(child), false);

        static void PlayMatch()
        {
            UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>().SinglePlayer2();
            // Waits up to 10 seconds until the match's deck holds cards.
            Assert.True(EngineLoop.RunUntil(() => MatchManager.CurrentMatch?.Deck?.Cards.Count > 0, 10));
        }

        [Fact]
        public void Picking_a_table_stores_it_and_the_table_backgrounds_show_it()
        {
            Start();
            OpenSettings();
            // Child 2 of the portrait table picker stores table_blue.
            Center(Picker("Table", "Table Main P"), "2");

            Assert.Equal("table_blue", BetterPrefs.GetString("Table"));
            Assert.All(UIElements.TableBackgrounds, b => Assert.Equal("table_blue", b.spriteName));
            // The landscape picker on the other main menu follows the choice.
            Assert.Equal("2", UIElements.MainMenu[1].Find("Settings/Graphics Card/Table/Table Main L").GetComponent<UICenterOnChild>().centeredObject.name);

            EngineLoop.SendApplicationQuit();
            Restart();
            Start();

            // in a match, the in-game settings' picker, before the Settings page has loaded
            PlayMatch();
            Assert.All(UIElements.TableBackgrounds, b => Assert.Equal("table_blue", b.spriteName));
            // The Settings page has not loaded after this restart, yet the in-game picker still
            // works.
            Assert.False(AppLoader.Settings);
            UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>().InGameSettings();
            EngineLoop.Run(1);
            Assert.True(UIElements.GameUI[0].Find("InGame Settings").gameObject.activeInHierarchy);
            // Child 4 of the in-game picker stores table_orange.
            Center(UIElements.GameUI[0].Find("InGame Settings/Card/Table/Table Game P"), "4");
            Assert.Equal("table_orange", BetterPrefs.GetString("Table"));
            Assert.All(UIElements.TableBackgrounds, b => Assert.Equal("table_orange", b.spriteName));
        }

        [Fact]
        public void With_show_points_on_a_match_shows_each_sides_points_and_with_it_off_hides_them()
        {
            Program.ReturningPlayer();
            Start();
            // ShowPoints is unset and reads false, so the first click turns it on and the second
            // turns it off.
            foreach (bool on in new[] { true, false })
            {
                OpenSettings();
                Click(UIElements.MainMenu[0].Find("Settings/Buttons/Game"));
                Click(Game.Find("ShowPoints"));
                Click(Game.Find("Back"));
                PlayMatch();
                Match m = MatchManager.CurrentMatch;
                // Taps for me each frame until the match ends, capped at 600 seconds.
                Assert.True(EngineLoop.RunUntil(() => { if (!m.MatchEnded) Program.Tap(m); return m.MatchEnded; }, 600));
                EngineLoop.Run(1);

                Transform points = UIElements.GameUI[0].Find("Points");
                // P2 stays hidden either way; P1 and P3 show with the setting on.
                Assert.Equal(new[] { on, false, on }, new[] { "P1", "P2", "P3" }.Select(p => points.Find(p).gameObject.activeSelf));
                if (on) Assert.Equal(m.Teams.Select(t => t.Points.ToString()), new[] { "P1", "P3" }.Select(p => points.Find(p + "/Label").GetComponent<UILabel>().text));
                Assert.True(m.Teams.Sum(t => t.Points) > 0);
                UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>().InGameHome();
                Assert.True(EngineLoop.RunUntil(() => UIManager.CurrentPage == UIPage.MainMenu, 10));
            }
        }

        [Fact]
        public void Picking_the_Napoletane_deck_stores_it_and_new_cards_use_its_atlas()
        {
            // A fake atlas wrapped as an already downloaded deck, so Francesi can be the stored
            // choice at start.
            GameObject francesi = new GameObject("Francesi");
            UIAtlas atlas = francesi.AddComponent<UIAtlas>();
            BetterPrefs.SetString("Deck", "Francesi");
            Start();
            DeckSelection.DownloadedDecks["Francesi"] = new AssetBundle(francesi);   // downloaded before, in the cache
            OpenSettings();
            Click(UIElements.MainMenu[0].Find("Settings/Buttons/Graphics"));
            Transform picker = Picker("Deck", "Deck Main P");
            // Child 1 of the picker is the one centered for Francesi.
            Assert.Equal("1", picker.GetComponent<UICenterOnChild>().centeredObject.name);
            Assert.Same(atlas, UIManager.GetAtlas(BetterPrefs.GetString("Deck")));

            // Child 0 stores Napoletane.
            Center(picker, "0");
            Assert.Equal("Napoletane", BetterPrefs.GetString("Deck"));
            PlayMatch();
            // Every card's front built for the new match uses the Napoletane atlas.
            Assert.All(MatchManager.CurrentMatch.Deck.Cards.SelectMany(c => c.manager), m => Assert.Same(UIManager.Instance.AtlasNapoletane, m.Front.atlas));

            EngineLoop.SendApplicationQuit();
            Restart();
            Assert.Equal("Napoletane", BetterPrefs.GetString("Deck"));
        }

        [Fact]
        public void A_failed_download_leaves_the_deck_unselected()
        {
            Start();
            OpenSettings();
            Click(UIElements.MainMenu[0].Find("Settings/Buttons/Graphics"));
            Transform picker = Picker("Deck", "Deck Main P");
            // Child 2 needs a download, so its download panel shows.
            Center(picker, "2");
            GameObject download = picker.parent.Find("Download Button Panel").gameObject;
            Assert.True(download.activeSelf);

            // The download fails in the host.
            Click(download.transform.Find("Button"));
            EngineLoop.Run(1);

            // The stored deck stays Napoletane and nothing is cached for Piacentine. The button is
            // enabled again and a failure toast shows.
            Assert.Equal("Napoletane", BetterPrefs.GetString("Deck"));
            Assert.False(DeckSelection.DownloadedDecks.ContainsKey("Piacentine"));
            Assert.True(download.activeSelf && download.transform.GetChild(0).GetComponent<UIButton>().isEnabled);
            Assert.Equal("Download failed", UIElements.Popups.Find("Portrait/Toast").GetComponent<UILabel>().text);
        }
    }
}
