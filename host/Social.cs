using System.Collections.Generic;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Unity's part for the social jobs: the UI scene's link, error, share and push invite popups and the end screen's
    /// share button, as the scene's inspector wires them (art blank)
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The popups under Popups/{o}; the share popup's text, its Facebook/Twitter/Google buttons with their on/off
        /// indicators, Send and Close
        /// </summary>
        static IEnumerable<string> SocialPopups()
        {
            const string B = ":UIButton,BoxCollider", S = "Share/Frame/";
            foreach (string network in new[] { "Facebook", "Twitter", "Gplus" })
            {
                yield return "Popups/{o}/" + S + "SubTitle/" + network + B;
                yield return "Popups/{o}/" + S + "SubTitle/" + network + "/Sprite:UISprite";
            }
            foreach (string p in new[] { "Link/Text:UILabel", "Link/OK" + B, "Link/Close" + B, "Error/Text:UILabel", "Error/OK" + B, "Share:UIWidget",
                S + "Text Area:UIInput,UIButton,BoxCollider", S + "Send" + B, S + "Close" + B, "PushInvite:UIWidget", "PushInvite/Title:UILabel", "PushInvite/Yes" + B, "PushInvite/No" + B })
                yield return "Popups/{o}/" + p;
            yield return "UI/{o}/Game/Match End/Share/Button Container/Button" + B;
        }

        /// <summary>
        /// The popups' buttons to their handlers; the share and push invite popups hidden, shown and hidden again by the
        /// popups' tween groups (9002/9102, 9006/9106)
        /// </summary>
        static void SocialInspector(Transform root)
        {
            ButtonsRelay relay = root.Find("UI").GetComponent<ButtonsRelay>();
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                Transform popups = root.Find("Popups/" + o), share = popups.Find("Share/Frame"), invite = popups.Find("PushInvite");
                popups.Find("Link").gameObject.SetActive(false);
                popups.Find("Error").gameObject.SetActive(false);
                Click(popups.Find("Link/OK"), relay, "LinkOK");
                Click(popups.Find("Link/Close"), relay, "LinkClose");
                Click(popups.Find("Error/OK"), relay, "HideError");
                Click(root.Find("UI/" + o + "/Game/Match End/Share/Button Container/Button"), relay, "OpenShareWindow");
                UIInput text = share.Find("Text Area").GetComponent<UIInput>();
                text.onChange.Add(new EventDelegate(relay, "OnShareChanged"));
                share.Find("Text Area").GetComponent<UIButton>().onClick.Add(new EventDelegate(() => relay.SelectShare(text)));
                foreach (var (network, method) in new[] { ("Facebook", "ShareActivateFB"), ("Twitter", "ShareActivateTwitter"), ("Gplus", "ShareActivateGplus") })
                    Click(share.Find("SubTitle/" + network), relay, method);
                Click(share.Find("Send"), relay, "OnShareSubmit");
                Click(share.Find("Close"), relay, "CloseShareWindow");
                Click(invite.Find("Yes"), relay, "AcceptPushInvite");
                Click(invite.Find("No"), relay, "RefusePushInvite");
                Fade(share.parent, 9002, 9102);
                Fade(invite, 9006, 9106);
            }
        }
    }
}
