/*
 * On each enable, shows the saved Table preference as this sprite, defaulting to table_green.
 */
using UnityEngine;

public class TableChecker : MonoBehaviour
{
    UISprite s;

    void OnEnable()
    {
        if (s == null)
        {
            s = GetComponent<UISprite>();
        }

        s.spriteName = BetterPrefs.GetString("Table", "table_green");
    }
}
