/*
 * Describes and wires the online objects of the UI scene. Online() yields
 * "path:Component,Component" lines with "{o}" in them, which Build expands once per orientation
 * and merges with Root's objects of the same path. After the tree exists, OnlineInspector finds
 * those objects by the same paths. It fills MultiplayerCardUI, ChatUI and ButtonsChecker, attaches
 * click and change handlers (mostly to the "UI" object's ButtonsRelay), hides the popups and
 * registers the friend row and chat line prefabs. The arrays it gives ChatUI and ButtonsChecker
 * hold one entry per orientation, Portrait first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Unity's part for online play in the UI scene (art blank): the multiplayer details card with its friends list
    /// (MultiplayerCardUI, rows from the prefabs Resources/Recents/{o}), the spinner's Cancel, the invite popup, the Game UI's
    /// chat panel (ChatUI, lines from the prefab Resources/Chat/Chat Line) and the in-game players' info popup.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Both prefixes keep "{o}": Online() passes them to Build as they are, and OnlineInspector
        /// replaces "{o}" with the orientation name before each Find.
        /// </summary>
        const string OnlineDetails = "UI/{o}/Main Menu/Multiplayer/Multiplayer", ChatFrame = "UI/{o}/Game/Chat/Frame";

        /// <summary>
        /// The paths and components of the online objects under "UI Root"
        /// </summary>
        static IEnumerable<string> Online()
        {
            // Root already puts OptimizedPlayTween and ButtonsRelay on "UI"; Build finds that same
            // object and adds these two components beside them.
            yield return "UI:ChatUI,ButtonsChecker";
            yield return "UI/{o}/Main Menu/Multiplayer:UIPanel";
            // An entry that starts with ":" puts components on the card itself, and one that
            // starts with "/" makes a child. For example, OnlineDetails + "/Slider:UISlider" gives
            // "UI/{o}/Main Menu/Multiplayer/Multiplayer/Slider" with a UISlider.
            foreach (string n in new[] { ":MultiplayerCardUI", "/Slider:UISlider", "/Slider/All:UILabel", "/Slider/Friends:UILabel", "/Friends/Recents Void", "/Friends/Friends Void", "/Friends/Spinner",
                "/Friends/Scroll View:UIPanel,UIScrollView", "/Friends/Scroll View/Grid", "/Friends/Scroll View/Share/Grid:UIGrid",
                "/Friends/Scroll View/Share/Grid/Facebook:UIButton,BoxCollider", "/Friends/Scroll View/Share/Grid/Twitter", "/Friends/Scroll View/Share/Grid/Gplus" })
                yield return OnlineDetails + n;
            foreach (string n in new[] { ":UIPanel", "/Overlay:UISprite,UIButton,BoxCollider", "/Background:UISprite", "/Background/Text Area/Label:UILabel,UIInput",
                "/Background/Send:UIButton,BoxCollider", "/Background/Scroll View:UIPanel,UIScrollView", "/Background/Scroll View/Lines:UITable" })
                yield return ChatFrame + n;
            yield return "UI/{o}/Game/Chat Button Container/Chat:UISprite,UIButton,BoxCollider";
            yield return "UI/{o}/Game/Chat Button Container/Chat/Counter/Label:UILabel";
            yield return "UI/{o}/Game/Players Button Container/Players:UISprite,UIButton,BoxCollider";
            yield return "Popups/{o}/Players Info/Close:UIButton,BoxCollider";
            // Five objects for each of the slots P2, P3 and P4, giving 15 lines; OnlineInspector
            // reaches the slots by iterating the popup's children.
            foreach (string p in new[] { "P2", "P3", "P4" })
                foreach (string n in new[] { "/Pic:UITexture", "/Name:UILabel", "/Add Button:UIButton,BoxCollider", "/Add Button/Sprite:UISprite", "/Report:UIButton,BoxCollider" })
                    yield return "Popups/{o}/Players Info/" + p + n;
            // Root already declares this object with a UIButton; this line adds the collider to
            // it.
            yield return "Popups/{o}/Spinner/Cancel:BoxCollider";
            // Root makes "Invite" only as the parent of its children; the ":UIPanel" entry gives
            // the popup itself the panel that Fade needs.
            foreach (string n in new[] { ":UIPanel", "/Yes:UIButton,BoxCollider", "/No:UIButton,BoxCollider" })
                yield return "Popups/{o}/Invite" + n;
        }

        /// <summary>
        /// The online objects as the UI scene's inspector wires them, and the prefabs they instantiate
        /// </summary>
        static void OnlineInspector(Transform root)
        {
            ButtonsRelay relay = root.Find("UI").GetComponent<ButtonsRelay>();
            // The order of os fixes the index order of every per-orientation array filled after
            // the loop: index 0 is Portrait.
            string[] os = { UIElements.Portrait, UIElements.Landscape };
            foreach (string o in os)
            {
                // A friend row template, built again for each orientation so that each copy can be
                // moved to that orientation's layer.
                GameObject row = Build("Recent", new[] { "ID/id", "Pic:UITexture", "Pic/Frame Online/Online:UISprite", "Pic/Fav:UISprite,UIButton,BoxCollider", "Name:UILabel",
                    "Button:UIButton,BoxCollider", "Button/Label:UILabel", "C:UIButton,BoxCollider", "A:UIButton,BoxCollider", "Closer:UIButton,BoxCollider", "Social:UISprite" });
                // NameToLayer finds the layer only because Project has already named the layers.
                NGUITools.SetLayer(row, LayerMask.NameToLayer(o));
                // Registered under "Recents/" plus the orientation name, then activated, because
                // Build leaves every root inactive.
                Resources.Register("Recents/" + o, row);
                row.SetActive(true);

                MultiplayerCardUI card = root.Find(OnlineDetails.Replace("{o}", o)).GetComponent<MultiplayerCardUI>();
                Transform friends = card.transform.Find("Friends"), share = friends.Find("Scroll View/Share");
                (card.listT, card.listScroll, card.recentsVoid, card.friendsVoid, card.spinner) = (friends.Find("Scroll View/Grid"), friends.Find("Scroll View").gameObject,
                    friends.Find("Recents Void").gameObject, friends.Find("Friends Void").gameObject, friends.Find("Spinner").gameObject);
                (card.mainShare, card.facebookShare, card.twitterShare, card.googleShare) = (share, share.Find("Grid/Facebook").gameObject, share.Find("Grid/Twitter").gameObject, share.Find("Grid/Gplus").gameObject);
                (card.cellHeight, card.slider) = (120, card.transform.Find("Slider").GetComponent<UISlider>());
                card.spinner.SetActive(false);
                Click(share.Find("Grid/Facebook"), relay, "FacebookShareForFriends");
                // The value is set before SliderSelected is attached, so this assignment does not
                // reach that handler.
                card.slider.value = 0;
                card.slider.onChange.Add(new EventDelegate(card, "SliderSelected"));

                Transform chat = root.Find(ChatFrame.Replace("{o}", o)), game = root.Find("UI/" + o + "/Game");
                // The chat frame starts hidden at alpha 0; tween group 900 fades it in and 950
                // fades it out.
                Fade(chat, 900, 950);
                chat.Find("Background/Text Area/Label").GetComponent<UIInput>().onChange.Add(new EventDelegate(relay, "ChatInputOnChange"));
                Click(chat.Find("Background/Send"), relay, "ChatSendButton");
                Click(chat.Find("Overlay"), relay, "ForceCloseChat");
                Click(game.Find("Chat Button Container/Chat"), relay, "ChatButton");
                Click(game.Find("Players Button Container/Players"), relay, "ShowPlayersInfo");

                Transform players = root.Find("Popups/" + o + "/Players Info");
                players.gameObject.SetActive(false);
                Click(players.Find("Close"), relay, "HidePlayersInfo");
                // Every child of the popup except Close is a player slot (P2 to P4) that has Add
                // Button and Report; Close has neither, so it is filtered out.
                foreach (Transform p in players.Cast<Transform>().Where(p => p.name != "Close"))
                {
                    Click(p.Find("Add Button"), relay, "AddToFavorites");
                    Click(p.Find("Report"), relay, "ReportPlayer");
                }

                Transform invite = root.Find("Popups/" + o + "/Invite");
                // The invite popup starts hidden; groups 9005 and 9105 show and hide it.
                Fade(invite, 9005, 9105);
                Click(invite.Find("Yes"), relay, "AcceptInvite");
                Click(invite.Find("No"), relay, "RefuseInvite");
            }
            ChatUI chatUI = root.Find("UI").GetComponent<ChatUI>();
            // Each array is built after the loop from os, so chat views, their tables and their
            // counters all share one index per orientation.
            chatUI.UIscrollview = os.Select(o => root.Find(ChatFrame.Replace("{o}", o) + "/Background/Scroll View").GetComponent<UIScrollView>()).ToArray();
            // Each table is looked up under its own scroll view, so UIgrid[i] belongs to
            // UIscrollview[i].
            chatUI.UIgrid = chatUI.UIscrollview.Select(s => s.transform.Find("Lines").GetComponent<UITable>()).ToArray();
            chatUI.Counter = os.Select(o => root.Find("UI/" + o + "/Game/Chat Button Container/Chat/Counter").gameObject).ToArray();
            // The unread counters start hidden.
            foreach (GameObject counter in chatUI.Counter) counter.SetActive(false);
            ButtonsChecker checker = root.Find("UI").GetComponent<ButtonsChecker>();
            checker.ChatButtons = os.Select(o => root.Find("UI/" + o + "/Game/Chat Button Container/Chat").gameObject).ToArray();
            checker.PlayersButtons = os.Select(o => root.Find("UI/" + o + "/Game/Players Button Container/Players").gameObject).ToArray();
            // An empty array is given, not null.
            checker.SettingsChat = new GameObject[0];
            // Built only once and never moved to an orientation layer, so the chat line template
            // stays on the Common layer that Build gives.
            GameObject line = Build("Chat Line", new[] { ":UISprite", "Text:UILabel", "Player Indicator:UISprite", "Emoticon:UISprite" });
            Resources.Register("Chat/Chat Line", line);
            line.SetActive(true);
        }
    }
}
