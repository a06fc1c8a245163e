/*
 * Registers builders for the Settings, Info and Storie page scenes under both aspect-ratio names
 * and describes what each scene holds. Each builder calls Page, which builds a "UIs" root from
 * "{o}" paths so that it has one page per orientation. For each page, Page calls the builder's
 * wire callback, then renames the page and deactivates it. Settings then wires its toggles, radio
 * groups and deck and table pickers across both orientations at once. Radios gives each radio
 * group its preference name and its default choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Unity's part for the pages that AppLoader loads by name (Settings, Info, Storie): each scene's root "UIs" holds the
    /// page once per orientation, inactive, as the scene's inspector wires it (art blank); AppLoader moves them under the menu.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// pref is the radio group's object name and its preference key; SettingsPage copies def
        /// into RadioButton.def by matching the object name, so each name must appear here.
        /// </summary>
        static readonly (string pref, int def)[] Radios = { ("Orientation", 2), ("AnimationSpeed", 1), ("AILevel", 1) };

        /// <summary>
        /// Hands the stand-in a builder for each page scene, by the names AppLoader loads
        /// </summary>
        static void Pages()
        {
            // Both ratios get the same builder, so "Settings_16_9" and "Settings_4_3" build the
            // same scene.
            foreach (string ratio in new[] { "_16_9", "_4_3" })
            {
                Application.Levels["Settings" + ratio] = SettingsPage;
                Application.Levels["Info" + ratio] = InfoPage;
                Application.Levels["Storie" + ratio] = StoriePage;
            }
        }

        /// <summary>
        /// A page scene: "UIs" with the page under each orientation, named as the menu knows it; wire sets the inspector's values
        /// </summary>
        static GameObject Page(string name, IEnumerable<string> spec, Action<Transform> wire)
        {
            // All specs that reach Page start with "{o}", so uis gets two children, Portrait and
            // Landscape, each on its own layer.
            GameObject uis = Build("UIs", spec.ToArray());
            foreach (Transform page in uis.transform)
            {
                // wire runs before the rename because the rename gives both pages the same name,
                // after which a page can no longer be told apart by its orientation name.
                wire(page);
                page.name = name;
                // Each page stays inactive while the root itself is activated.
                page.gameObject.SetActive(false);
            }
            uis.SetActive(true);
            return uis;
        }

        // Settings: its buttons to the General, Game and Graphics cards; toggles, radio groups and the language on the first two,
        // the table and deck pickers on the third (in portrait inside a scroll view)
        static void SettingsPage()
        {
            // G and M keep "{o}", so each line below is built under both orientations.
            const string G = "{o}/General Card/", M = "{o}/Game Card/";
            List<string> spec = new List<string> { "{o}/Buttons/General:UIButton,BoxCollider", "{o}/Buttons/Game:UIButton,BoxCollider", "{o}/Buttons/Graphics:UIButton,BoxCollider" };
            foreach (string card in new[] { "General Card", "Game Card", "Graphics Card" })
                spec.Add("{o}/" + card + "/Back:UIButton,BoxCollider");
            // The four General card switches get ToggleButton; the Game card's next two get
            // ToggleButton as well, and the four after that get ToggleButtonFalse.
            spec.AddRange(new[] { "SoundEffects", "SoundMusic", "Notifications", "Chat" }.Select(t => G + t + ":UISprite,UIButton,BoxCollider,ToggleButton"));
            spec.AddRange(new[] { "ReorderHand", "RotateOnTable" }.Select(t => M + t + ":UISprite,UIButton,BoxCollider,ToggleButton"));
            spec.AddRange(new[] { "ShowPoints", "Napola", "ReBello", "AssoPigliatutto" }.Select(t => M + t + ":UISprite,UIButton,BoxCollider,ToggleButtonFalse"));
            // Each group is a RadioButton object with three button children named 0, 1 and 2.
            // AILevel goes on the Game card and the other two on the General card. For example,
            // ("Orientation", 2) gives "{o}/General Card/Orientation:RadioButton" plus
            // ".../Orientation/0" to ".../Orientation/2".
            foreach (var (pref, def) in Radios)
            {
                string r = (pref == "AILevel" ? M : G) + pref;
                spec.Add(r + ":RadioButton");
                spec.AddRange(Enumerable.Range(0, 3).Select(i => r + "/" + i + ":UISprite,UIButton,BoxCollider"));
            }
            spec.Add(G + "Keyboard");
            spec.Add(G + "Language:UIPopupList,LanguageSelection");
            // Orientations are spelled out because the paths differ: portrait nests the pickers in
            // an extra "Scroll View", and names take the first letter of the orientation, for
            // example "Table Main P" and "Table Main L".
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                string c = o + "/Graphics Card" + (o == UIElements.Portrait ? "/Scroll View" : "");
                spec.Add(c + "/Table:UIPanel,UIScrollView");
                spec.Add(c + "/Table/Table Main " + o[0] + ":UICenterOnChild,TableSelection");
                // Five table choices, 0 to 4, here; the deck has three, 0 to 2.
                spec.AddRange(Enumerable.Range(0, 5).Select(i => c + "/Table/Table Main " + o[0] + "/" + i + ":UIWidget"));
                spec.Add(c + "/Deck:UIPanel,UIScrollView");
                spec.Add(c + "/Deck/Download Button Panel/Button:UISprite,UIButton,BoxCollider");
                spec.Add(c + "/Deck/Deck Main " + o[0] + ":UICenterOnChild,DeckSelection");
                spec.AddRange(Enumerable.Range(0, 3).Select(i => c + "/Deck/Deck Main " + o[0] + "/" + i + ":UIWidget"));
            }
            // Looked up when the builder runs, so UIElements.UIRoot must already hold a "UI" child
            // with a ButtonsRelay by then.
            ButtonsRelay menu = UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>();
            GameObject uis = Page("Settings", spec, page =>
            {
                // The page itself fades in group 103 and out in group 203; each card below uses
                // its group and group + 100 in the same way.
                Tween<TweenAlpha>(page, 103);
                Tween<TweenAlpha>(page, 203);
                foreach (var (button, card, group) in new[] { ("General", "General Card", 104), ("Game", "Game Card", 114), ("Graphics", "Graphics Card", 105) })
                {
                    // Graphics is handled by "GraphicSettings", and the other two by their name
                    // plus "Settings", for example "General" gives "GeneralSettings".
                    Click(page.Find("Buttons/" + button), menu, button == "Graphics" ? "GraphicSettings" : button + "Settings");
                    Click(page.Find(card + "/Back"), menu, "BackSubPage");
                    Tween<TweenAlpha>(page.Find(card), group);
                    Tween<TweenAlpha>(page.Find(card), group + 100);
                }
            });
            // Runs after Page, over both orientations; true includes inactive objects, which every
            // page is. Pref comes from the object's name, for example "SoundEffects".
            foreach (ToggleButton t in uis.GetComponentsInChildren<ToggleButton>(true))
            {
                (t.Pref, t.button, t.circle, t.icon, t.iconOnSprite, t.iconOffSprite) = (t.name, t.GetComponent<UIButton>(), t.GetComponent<UISprite>(), t.GetComponent<UISprite>(), "on", "off");
            }
            foreach (ToggleButtonFalse t in uis.GetComponentsInChildren<ToggleButtonFalse>(true))
            {
                (t.Pref, t.button, t.circle, t.icon, t.iconOnSprite, t.iconOffSprite) = (t.name, t.GetComponent<UIButton>(), t.GetComponent<UISprite>(), t.GetComponent<UISprite>(), "on", "off");
            }
            // The RadioButton object has no UIButton or UISprite of its own, so buttons and
            // circles hold only its three children, in hierarchy order 0, 1, 2; a name missing
            // from Radios makes First throw.
            foreach (RadioButton r in uis.GetComponentsInChildren<RadioButton>(true))
            {
                r.Pref = r.name;
                r.def = Radios.First(x => x.pref == r.name).def;
                r.buttons = r.gameObject.GetComponentsInChildren<UIButton>(true);
                r.circles = r.gameObject.GetComponentsInChildren<UISprite>(true);
                foreach (UIButton b in r.buttons)
                {
                    // Every choice uses the sprite "radio" and reports its click to OnClickRadio
                    // on its own group.
                    b.normalSprite = "radio";
                    b.onClick.Add(new EventDelegate(r, "OnClickRadio"));
                }
            }
            // One DeckSelection per orientation; each one's centersOnChild lists the centers of
            // all the others. For decks [P, L], P gets [L] and L gets [P].
            DeckSelection[] decks = uis.GetComponentsInChildren<DeckSelection>(true);
            foreach (DeckSelection d in decks)
            {
                d.centerOnChild = d.GetComponent<UICenterOnChild>();
                d.centersOnChild = decks.Where(x => x != d).Select(x => x.GetComponent<UICenterOnChild>()).ToList();
                d.tag = "MainMenu";
                // The download button is a sibling of "Deck Main" under "Deck", so it is reached
                // through the parent.
                Click(d.transform.parent.Find("Download Button Panel/Button"), d, "DownloadDeck");
            }
            // The table pickers here get only their own center; unlike the decks, they are not
            // linked to each other.
            foreach (TableSelection t in uis.GetComponentsInChildren<TableSelection>(true))
            {
                t.centerOnChild = t.GetComponent<UICenterOnChild>();
                t.tag = "MainMenu";
            }
        }

        // Info: the info and instructions views side by side, each a scroll view
        static void InfoPage()
        {
            // A horizontal view that centres on its child, holding the info and instructions
            // scroll views.
            Page("Info", new[] { "{o}/Horizontal:UIPanel,UIScrollView,UICenterOnChild", "{o}/Horizontal/Info/Info/Scroll View:UIPanel,UIScrollView", "{o}/Horizontal/Instructions/Instructions/Scroll View:UIPanel,UIScrollView" }, page =>
            {
                Tween<TweenAlpha>(page, 109);
                Tween<TweenAlpha>(page, 209);
            });
        }

        // Storie: the Christmas challenges page (StorieNatale): its leaderboard button; for a player with the pack the 16 challenges,
        // the completion bar and the winner's card; for the others the VIP offer card with its buy button
        static void StoriePage()
        {
            List<string> spec = new List<string>
            {
                "{o}:StorieNatale", "{o}/Leaderboard:UISprite,UIButton,BoxCollider",
                "{o}/Container/N/Restore:UIButton,BoxCollider", "{o}/Container/N/Card/Button:UISprite,UIButton,BoxCollider", "{o}/Container/N/Card/Button/Spinner",
                "{o}/Container/N/Card/Button/Label:UILabel", "{o}/Container/N/Card/Extra:UILabel",
                "{o}/Container/Y/Retry:UIButton,BoxCollider", "{o}/Container/Y/Card/Completion/Bar:UIProgressBar", "{o}/Container/Y/Card/Completion/Bar/Thumb/Pointer/Pic:UITexture",
                "{o}/Container/Y/Card/Scroll View:UIPanel,UIScrollView", "{o}/Container/Y/Card/Complete/Winner/Pic/Image:UITexture", "{o}/Container/Y/Card/Complete/Winner/Time:UILabel",
                "{o}/Container/Y/Card/Complete/Share:UIButton,BoxCollider",
            };
            // Sixteen challenge slots named 0 to 15, each with six objects.
            for (int i = 0; i < 16; i++)
            {
                string c = "{o}/Container/Y/Card/Scroll View/" + i + "/";
                spec.AddRange(new[] { c + "Back:UIWidget", c + "Icon:UISprite", c + "Icon/Sprite:UISprite", c + "Progress/Back:UISprite", c + "Progress/Button:UIButton,BoxCollider", c + "Description:UILabel" });
            }
            Page("Storie", spec, page =>
            {
                StorieNatale story = page.GetComponent<StorieNatale>();
                Click(page.Find("Leaderboard"), story, "Leaderboard");
                Click(page.Find("Container/N/Restore"), story, "Restore");
                Click(page.Find("Container/N/Card/Button"), story, "Buy");
                Click(page.Find("Container/Y/Retry"), story, "Restart");
                Click(page.Find("Container/Y/Card/Complete/Share"), story, "Share");
                // The scroll view's only children are the slots, so each slot's button calls
                // "Play" plus the slot name, for example slot "3" calls Play3.
                foreach (Transform c in page.Find("Container/Y/Card/Scroll View"))
                    Click(c.Find("Progress/Button"), story, "Play" + c.name);
                // The page fades in group 712 and out in group 812.
                Tween<TweenAlpha>(page, 712);
                Tween<TweenAlpha>(page, 812);
            });
        }
    }
}
