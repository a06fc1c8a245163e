/*
 * Decides from a JSON config string whether the ad SDK is enabled, counting calls as app opens in
 * PlayerPrefs. The SDK is enabled and initialized only when "on" is true, both counts are non-zero
 * and the stored open count has reached "times". Every other outcome leaves it disabled.
 * MatchEndTimes changes only when the config passes those checks and otherwise keeps int.MaxValue.
 */
using UnityEngine;
using SimpleJSON;

public static class PresageConfig
{
    const string PREF_TIMES_OPENED = "timesOpenedPresage";

    public const string CONFIG_URL = "https://config.example/presage.json";

    const string JSON_ON = "on";
    const string JSON_TIMES_OPENED = "times";
    const string JSON_TIMES_END_MATCH = "timesEnd";

    public static bool PresageEnabled                    = false;
    public static int MatchEndTimes						= int.MaxValue;


    public static void ParsePresageData(string data)
    {
        JSONNode j = null;
        // The counter is incremented and saved before parsing, so each call counts as an open even
        // if the data is invalid.
        int timesOpened = PlayerPrefs.GetInt(PREF_TIMES_OPENED, 0) + 1;
        PlayerPrefs.SetInt(PREF_TIMES_OPENED, timesOpened);


        if (VelteVio.Utils.TryParseJSON(data, out j))
        {
            if (j != null)
            {
                if (j[JSON_ON] != null && j[JSON_ON].AsBool && j[JSON_TIMES_OPENED] != null && j[JSON_TIMES_OPENED].AsInt != 0
                    && j[JSON_TIMES_END_MATCH] != null && j[JSON_TIMES_END_MATCH].AsInt != 0)
                {
                    MatchEndTimes = j[JSON_TIMES_END_MATCH].AsInt;

                    // Example: with "times" set to 3, the first two calls stay disabled and the
                    // third enables and initializes.
                    if (timesOpened >= j[JSON_TIMES_OPENED].AsInt)
                    {
                        PresageEnabled = true;
                        WPresage.Initialize();
                    }
                    else
                    {
                        PresageEnabled = false;
                    }
                }
                else
                {
                    PresageEnabled = false;
                }
                
            }
            else
            {
                PresageEnabled = false;
            }

        }
        else
        {
            PresageEnabled = false;
        }


    }

}
