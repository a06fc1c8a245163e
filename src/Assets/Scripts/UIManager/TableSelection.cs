/*
 * Lets the player choose a table background from a centered list whose children are named 0–4.
 * Start waits about 0.1 s, applies the saved choice to every table background and centers on it,
 * and attaches Selected only once that centering reports onFinished. Selected applies the pick,
 * mirrors it to the lists in centersOnChild, saves it and logs it. The static methods convert
 * between child names and table sprite names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TableSelection : MonoBehaviour
{
    public UICenterOnChild centerOnChild;

    public List<UICenterOnChild> centersOnChild;

    Transform myT;

    ScreenHelper.ScreenOrientation myOrientation;

    UIPage myPage;

    void Awake()
    {
        myT = transform;
        // The portrait layer maps to vertical and any other layer to horizontal; the MainMenu tag
        // sets the page that Selected compares.
        myOrientation = OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Portrait) ? ScreenHelper.ScreenOrientation.vertical : ScreenHelper.ScreenOrientation.horizontal;
        myPage = gameObject.tag.Equals("MainMenu") ? UIPage.MainMenu : UIPage.SubMenu;
    }

    IEnumerator Start()
    {
        // Detaches any earlier subscription so the delayed attach below leaves a single one.
        centerOnChild.onCenter -= Selected;

        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 0.1f)
        {
            yield return new WaitForEndOfFrame();
        }
        centerOnChild.onFinished += () =>
        {
            // Clears every onFinished listener, including this one, so Selected is attached once.
            centerOnChild.onFinished = null;
            centerOnChild.onCenter += Selected;
        };

        for (int i = 0; i < UIElements.TableBackgrounds.Length; i++)
        {
            UIElements.TableBackgrounds[i].spriteName = BetterPrefs.GetString("Table", "table_green");
        }

        centerOnChild.CenterOn(myT.Find(TransformNameFromTable(BetterPrefs.GetString("Table", "table_green"))), false);
    }

    void Selected(GameObject obj)
    {
        // Ignores centering events unless this list's orientation and page are the ones on screen.
        if (OrientationManager.CurrentOrientation == myOrientation && UIManager.CurrentPage == myPage)
        {
            int index = -1;
            int.TryParse(obj.name, out index);
            if (index >= 0)
            {
                for (int i = 0; i < UIElements.TableBackgrounds.Length; i++)
                {
                    UIElements.TableBackgrounds[i].spriteName = TableFromTransformName(obj.name);
                }

                foreach (UICenterOnChild t in centersOnChild)
                {
                    if (t != null)
                    {
                        t.CenterOn(t.transform.Find(obj.name), true);
                    }
                }

                BetterPrefs.SetString("Table", TableFromTransformName(obj.name), false);
                Anal.LogEvent("Settings", "Table", TableFromTransformName(obj.name));
            }
        }
    }


    /// <summary>
    /// Unknown names fall back to 0 and table_green, so the two maps invert each other only for the
    /// five listed tables.
    /// </summary>
    public static string TransformNameFromTable(string table)
    {
        switch (table)
        {
            case "table_green":
                return "0";
            case "table_cloth":
                return "1";
            case "table_blue":
                return "2";
            case "table_grey":
                return "3";
            case "table_orange":
                return "4";
            default:
                return "0";
        }
    }

    public static string TableFromTransformName(string transformName)
    {
        switch (transformName)
        {
            case "0":
                return "table_green";
            case "1":
                return "table_cloth";
            case "2":
                return "table_blue";
            case "3":
                return "table_grey";
            case "4":
                return "table_orange";
            default:
                return "table_green";
        }
    }
}
