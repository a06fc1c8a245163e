/*
 * Removes the beta button on any press event. When pressed is false, it also opens a mail draft
 * prefilled with the device model and beta version.
 */
using UnityEngine;
using VelteVio.Fabric;

#pragma warning disable 0219

public class BetaButton : MonoBehaviour {

    public void OnPress(bool pressed)
    {
        // Destroy is deferred to the end of the frame, so the mail code below still runs.
        Destroy(gameObject);
        if(pressed == false)
        {
            //User clicked on label
            string EmailBody = "Vi contatto per " +
             "\n\n\n" +
             "Inviato da: " + SystemInfo.deviceModel +
             "\n" +
              "Versione Beta: " + AppVersion.GetCurrentVersion();

            EmailBody = WWW.EscapeURL(EmailBody);
            // EscapeURL encodes spaces as + and a literal + as %2B, so this replace turns only the
            // spaces into %20, which mail clients read as spaces.
            EmailBody = EmailBody.Replace("+", "%20");

            string subject = "Scopa%20Multiplayer%20Beta";
            Application.OpenURL("mailto:info@veltevio.com?subject=" + subject + "&body=" + EmailBody);
        }
    }

	

}
