/*
 * On Start, places the button using the main menu's "Back Container": in portrait at its negated
 * local x, in landscape yDelta below its local y.
 */
using Daltebex;
using UnityEngine;

public class VipLeaderboardButton : MonoBehaviour
{
    public float yDelta;

    void Start()
    {
        if (gameObject.layer == OrientationManager.PortraitLayer)
            transform.SetLocalPositionX(-UIElements.MainMenu[0].Find("Back Container").localPosition.x);
        else
            transform.SetLocalPositionY(UIElements.MainMenu[1].Find("Back Container").localPosition.y - yDelta);
    }
}
