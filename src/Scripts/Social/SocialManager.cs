/*
 * Manages social logins, friend lists, share text and scheduled local notifications for a Scopa
 * card game. Awake records the app opening for a per-weekday average time, reacts to the
 * notification that opened the app and downloads reminder texts. When the app quits or pauses,
 * that average time is used to schedule reminders, tournament alerts and holiday greetings. Login
 * handlers for Facebook, Twitter and Google Play Games store the profile, register it through
 * SyncManager and then call LoadBuddies. LoadBuddies fetches friend lists through asynchronous
 * callbacks that share the bds list, the socialNetworks counter and the wait flag. When the
 * counter reaches zero, RefreshBuddies pushes the collected profiles on.
 */
using UnityEngine;
using System;
using SimpleJSON;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Facebook.Unity;
using Prime31;
using UnityEngine.Analytics;

public partial class SocialManager : BetterMonoBehaviour<SocialManager>
{
    /// <summary>
    /// Static flag that LoadBuddies sets to false at its start and that becomes true once every
    /// pending friend fetch has reported back, whether it succeeded or failed.
    /// </summary>
    public static bool GotBuddies = false;

    private const int GPLUS_FRIENDS = 0;

    /// <summary>
    /// Reminder notifications use IDs from MIN_REMINDER_ID up to MAX_REMINDER_ID - 1, that is 1111
    /// to 1150 (40 IDs). OnApplicationQuit clears that whole range and wraps back to 1111 when it
    /// runs out.
    /// </summary>
    private const int MIN_REMINDER_ID = 1111;
    private const int MAX_REMINDER_ID = 1151;

    /// <summary>
    /// Per-network "friends already fetched" flags. Index 1 is Facebook, 2 is Twitter and 3 is
    /// Google Play Games. The other indices are reset but never set. A set flag makes LoadBuddies
    /// skip that network until a call with clear = true.
    /// </summary>
    [NonSerialized]
    public bool[] LoadedFriends = new bool[11];
    /// <summary>
    /// Profiles collected from every network during one LoadBuddies run. It is replaced with a new
    /// list at the start of each run and handed to RefreshBuddies when the last fetch finishes.
    /// </summary>
    private List<SocialProfile> bds = new List<SocialProfile>();
    /// <summary>
    /// Count of friend fetches still outstanding. LoadBuddies adds one per network it will query,
    /// and every success or failure path subtracts one. The path that brings it to zero finishes
    /// the load.
    /// </summary>
    private int socialNetworks = 0;
    /// <summary>
    /// Set while one of the _Got* coroutines is adding profiles. The others wait a frame at a time
    /// until it is cleared.
    /// </summary>
    private bool wait = false;
    /// <summary>
    /// Twitter users gathered across every page of the paged friends request. They are only
    /// converted to profiles after the last page arrives.
    /// </summary>
    private JSONArray twitterJSON;
    /// <summary>
    /// Optional callback from the latest LoadBuddies call. It is invoked once and then set to null,
    /// either immediately when nothing needs fetching or in RefreshBuddies.
    /// </summary>
    private System.Action gotBuddiesCallback = null;

    /// <summary>
    /// Short messages shown after a match. By the inline comments, indices 0-11 are for a win and
    /// 12-24 for a loss, and ShareFromTaunt uses the same index numbering.
    /// </summary>
    public static string[] Taunts =
    {
        // Me winning
        "SEI PIU' BRAVO DEL 70% DEI GIOCATORI!",
        "Complimenti! Il tuo punteggio e' strepitoso!",
        "Hai appena fatto un punteggio da record!",
        "Ora sai cosa vuol dire stracciare l'avversario!",
        "Se vinci anche la prossima sei un drago!",
        "Wow! Dovresti dare qualche lezione alla CPU!",
        "Sei il mago della Scopa!",
        "Complimenti, bella partita!",
        "Oggi e' il tuo giorno fortunato! Approfittane!",
        "Dove hai imparato a giocare cosi'?",
        "Sei tra i giocatori piu' bravi di Scopa!",
        "I tuoi amici sanno che sei cosi' bravo?",

        // me losing
        "La CPU chiede indietro la sua dignita'" ,
        "La CPU vuole la rivincita!",
        "Che sfortuna!",
        "Oggi non e' giornata, ma non ti arrendere!",
        "Non si puo' sempre vincere, dai!",
        "La sfortuna capita anche ai migliori!",
        "Non ti arrendere, provaci di nuovo!",
        "Puoi sicuramente fare di meglio, riprova!",
        "Alla prossima li stracci tutti!",
        "Solo sfortuna, dimostralo vincendo la prossima!",
        "C'eri quasi! Riprovaci, andra' meglio!",
        "Per un soffio... Chiedi la rivincita!",
        "La prossima andra' meglio!"
    };

    /// <summary>
    /// Startup order: SDK setup, then the opening-time statistics, then handling of any
    /// notification that launched the app, then the reminder text download.
    /// </summary>
    void Awake()
    {
        DebugEnabled = true;

        TwitterCombo.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");

        // The Facebook SDK is initialised with an empty completion callback, so nothing here waits
        // for initialisation to finish.
        FB.Init(
            () => {},
            null,
            null
        );

        GooglePlayGames.Init();

        // Clears flags 1 to 10. Index 0 keeps its default of false.
        for (int i = 1; i <= 10; i++)
        {
            LoadedFriends[i] = false;
        }

        OpeningStats();

        //-------------------------//
        // Notifiche di notifiche
        //-------------------------//
        NotificationData data = NotificationsManager.GetNotificationData(true);
        // Only two notification types get a reaction here: Analytics logs an opening event tagged
        // with data.data, and CustomSection navigates to the sub-menu named by data.data.
        if (data != null)
        {
            if (data.type == (int)NotificationsManager.Type.Analytics)
            {
                Anal.LogEvent("Notifica", "Apertura " + data.data, data.message, 1);
            }
            else if(data.type == (int)NotificationsManager.Type.CustomSection)
            {
                // The coroutine runs on the UIManager instance, so it belongs to that object
                // rather than to this one. Tournament "today" alerts scheduled in
                // OnApplicationQuit carry "SPT" or "MPT" here.
                BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(UIManager.GoToSubMenu(data.data));
            }
        }

        StartCoroutine(RemindersStrings());
    }

    /// <summary>
    /// Downloads the remote reminder texts and caches them under "RemindersStrings".
    /// </summary>
    IEnumerator RemindersStrings()
    {
        WWW www = new WWW("https://config.example/Parametrization/reminders_NEW.json");
        yield return www;
        // The cache is written only when the request had no error and a non-empty body. A failed
        // download leaves the previous cache in place, and GetReminders falls back to
        // RemindersDefault when nothing usable is stored.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            BetterPrefs.SetString("RemindersStrings", www.text, true);
        }
    }

    /// <summary>
    /// Keeps a per-weekday open counter and a running average opening time in "HH:mm" form.
    /// GetAverageOpeningTime uses this average to time notifications.
    /// </summary>
    void OpeningStats()
    {
        // The key prefix is the first two letters of the English weekday name, for example "Mo"
        // for Monday, giving keys "MoCc" and "MoTt". All seven weekdays produce distinct prefixes.
        string day = DateTime.Now.DayOfWeek.ToString().Substring(0, 2);
        int count = BetterPrefs.GetInt(day + "Cc");
        string storedTime = BetterPrefs.GetString(day + "Tt", "12:00");
        // On the first opening for this weekday, the stored average is replaced by the current
        // time. The averaging below then leaves it unchanged.
        if (count == 0)
        {
            storedTime = GetVoidOpened();
        }
        
        string[] avgTimeData = storedTime.Split(':');
        // The counter is incremented and saved before parsing, so it grows even when the stored
        // time cannot be parsed.
        int avgHour = 12,
        avgMin = 0;
        
        // Aggiorna contatore
        BetterPrefs.SetInt(day + "Cc", ++count);

        // If the stored text is not exactly two integer parts separated by ':', the average is not
        // updated.
        if (avgTimeData.Length == 2 && int.TryParse(avgTimeData[0], out avgHour) && int.TryParse(avgTimeData[1], out avgMin))
        {
            DateTime avgTime = new DateTime(1, 1, 1, avgHour, avgMin, 0);
            // The new average is the midpoint of the old average and now, both placed on day 1 of
            // year 1. Example: old 10:00 and now 14:00 give 12:00. Each opening counts for half,
            // so recent openings weigh more than older ones. The counter does not enter the
            // formula.
            long averageTicks = (avgTime.Ticks + new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0).Ticks) / 2;
            try {
                DateTime newAverage = new DateTime(averageTicks);
                BetterPrefs.SetString(day + "Tt", newAverage.Hour.ToString("00") + ":" + newAverage.Minute.ToString("00"));
            } catch {
                // If building the averaged DateTime throws, the current time is stored instead.
                BetterPrefs.SetString(day + "Tt", DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00"));
            }
        }
    }

    string GetVoidOpened()
    {
        return DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00");
    }

    /// <summary>
    /// Returns the given date at the stored average opening time for its weekday, or at 12:00 when
    /// nothing parseable is stored. Example: stored "ThTt" of 20:15 and a Thursday date give 20:15
    /// on that Thursday.
    /// </summary>
    public static DateTime GetAverageOpeningTime(DateTime day)
    {
        string day_key = day.DayOfWeek.ToString().Substring(0, 2);
        string storedTime = BetterPrefs.GetString(day_key + "Tt", "12:00");
        string[] avgTimeData = storedTime.Split(':');
        int avgHour = 12, avgMin = 0;
        if (avgTimeData.Length == 2 && int.TryParse(avgTimeData[0], out avgHour) && int.TryParse(avgTimeData[1], out avgMin))
        {
            return new DateTime(day.Year, day.Month, day.Day, avgHour, avgMin, 0);
        }
        return new DateTime(day.Year, day.Month, day.Day, 12, 0, 0);
    }

    /// <summary>
    /// Builds the built-in reminder JSON. "d" lists the day offsets as strings, and each offset key
    /// ("1", "3", "5", "7", "10") maps to an array of {it, en} message pairs. Each message begins
    /// with {0}, which SetReminderNotification fills with the player's first name.
    /// </summary>
    private string RemindersDefault()
    {
        JSONClass remdefault = new JSONClass();

        JSONArray __days = new JSONArray();
        // In SimpleJSON, assigning to index -1 appends to the array.
        __days[-1] = "1";
        __days[-1] = "3";
        __days[-1] = "5";
        __days[-1] = "7";
        __days[-1] = "10";

        remdefault["d"] = __days;

        JSONArray __1d = new JSONArray();
        __1d[-1] = FillCouple("{0}Sei tra i nostri migliori giocatori, continua così!", "{0}You are among our best players, keep it up!");
        __1d[-1] = FillCouple("{0}Ancora qualche partita e sei più bravo del 70% degli altri giocatori!", "{0}Just a few matches and you'll be better than 70% of players!");
        __1d[-1] = FillCouple("{0}Sei a poche partite dal traguardo. Gioca ora!", "{0}Just a few matches to your goal. Play now!");
        __1d[-1] = FillCouple("{0}Una partita al giorno toglie la noia di torno!", "{0}A match every day keeps the boredom away!");
        __1d[-1] = FillCouple("{0}Continua a giocare per diventare un campione!", "{0}Keep playing to become a champion!");
        __1d[-1] = FillCouple("{0}Continua a giocare per diventare imbattibile!", "{0}Keep playing to become invincible!");

        remdefault["1"] = __1d;

        JSONArray __3d = new JSONArray();
        __3d[-1] = FillCouple("{0}Sei tra i nostri migliori giocatori, continua così!", "{0}You are among our best players, keep it up!");
        __3d[-1] = FillCouple("{0}Ancora qualche partita e sei più bravo del 70% degli altri giocatori!", "{0}Just a few matches and you'll be better than 70% of players!");
        __3d[-1] = FillCouple("{0}Sei a poche partite dal traguardo. Gioca ora!", "{0}Just a few matches to your goal. Play now!");
        __3d[-1] = FillCouple("{0}Partitina a Scopa? Tocca per giocare!", "{0}Quick Scopa match? Touch to play!");
        __3d[-1] = FillCouple("{0}Gioca ora per salire in classifica!", "{0}Play to climb the leaderboards!");
        __3d[-1] = FillCouple("{0}Continua a giocare per diventare un campione!", "{0}Keep playing to become a champion!");
        __3d[-1] = FillCouple("{0}Continua a giocare per diventare imbattibile!", "{0}Keep playing to become invincible!");
        __3d[-1] = FillCouple("{0}Allenati a Scopa per la tua prossima sfida!", "{0}Train in Scopa for your next challenge!");

        remdefault["3"] = __3d;

        JSONArray __5d = new JSONArray();
        __5d[-1] = FillCouple("{0}Sei tra i nostri migliori giocatori, continua così!", "{0}You are among our best players, keep it up!");
        __5d[-1] = FillCouple("{0}Ancora qualche partita e sei più bravo del 70% degli altri giocatori!", "{0}Just a few matches and you'll be better than 70% of players!");
        __5d[-1] = FillCouple("{0}Sei a poche partite dal traguardo. Gioca ora!", "{0}Just a few matches to your goal. Play now!");
        __5d[-1] = FillCouple("{0}Partitina a Scopa? Tocca per giocare!", "{0}Quick Scopa match? Touch to play!");
        __5d[-1] = FillCouple("{0}Gioca ora per salire in classifica!", "{0}Play to climb the leaderboards!");
        __5d[-1] = FillCouple("{0}Continua a giocare per diventare un campione!", "{0}Keep playing to become a champion!");
        __5d[-1] = FillCouple("{0}Continua a giocare per diventare imbattibile!", "{0}Keep playing to become invincible!");
        __5d[-1] = FillCouple("{0}Allenati a Scopa per la tua prossima sfida!", "{0}Train in Scopa for your next challenge!");

        remdefault["5"] = __5d;

        JSONArray __7d = new JSONArray();
        __7d[-1] = FillCouple("{0}Sei tra i nostri migliori giocatori, continua così!", "{0}You are among our best players, keep it up!");
        __7d[-1] = FillCouple("{0}Ancora qualche partita e sei più bravo del 70% degli altri giocatori!", "{0}Just a few matches and you'll be better than 70% of players!");
        __7d[-1] = FillCouple("{0}Sei a poche partite dal traguardo. Gioca ora!", "{0}Just a few matches to your goal. Play now!");
        __7d[-1] = FillCouple("{0}Partitina a Scopa? Tocca per giocare!", "{0}Quick Scopa match? Touch to play!");
        __7d[-1] = FillCouple("{0}Gioca ora per salire in classifica!", "{0}Play to climb the leaderboards!");
        __7d[-1] = FillCouple("{0}Allenati a Scopa per la tua prossima sfida!", "{0}Train in Scopa for your next challenge!");
        __7d[-1] = FillCouple("{0}Sei fuori allenamento! Gioca ora per rimediare!", "{0}You're out of shape! Play now to put it right!");

        remdefault["7"] = __7d;

        JSONArray __10d = new JSONArray();
        __10d[-1] = FillCouple("{0}Sei tra i nostri migliori giocatori, continua così!", "{0}You are among our best players, keep it up!");
        __10d[-1] = FillCouple("{0}Ancora qualche partita e sei più bravo del 70% degli altri giocatori!", "{0}Just a few matches and you'll be better than 70% of players!");
        __10d[-1] = FillCouple("{0}Sei a poche partite dal traguardo. Gioca ora!", "{0}Just a few matches to your goal. Play now!");
        __10d[-1] = FillCouple("{0}Partitina a Scopa? Tocca per giocare!", "{0}Quick Scopa match? Touch to play!");
        __10d[-1] = FillCouple("{0}Gioca ora per salire in classifica!", "{0}Play to climb the leaderboards!");
        __10d[-1] = FillCouple("{0}Allenati a Scopa per la tua prossima sfida!", "{0}Train in Scopa for your next challenge!");
        __10d[-1] = FillCouple("{0}Sei fuori allenamento! Gioca ora per rimediare!", "{0}You're out of shape! Play now to put it right!");

        remdefault["10"] = __10d;

        return remdefault.ToString();
    }

    /// <summary>
    /// Wraps an Italian and an English text as one JSON object with keys "it" and "en".
    /// </summary>
    private JSONClass FillCouple(string it, string en)
    {
        JSONClass p = new JSONClass();
        p["it"] = it;
        p["en"] = en;
        return p;
    }

    /// <summary>
    /// Returns the texts for one day offset in the device language, using Italian when the system
    /// language is Italian and English otherwise. Entries without that language are skipped. An
    /// offset with no entry yields an empty list.
    /// </summary>
    private List<string> GetReminders(int days)
    {
        string DEFAULT = RemindersDefault();
        List<string> __reminders = new List<string>();

        JSONNode __json_strings = null;
        // Reads the cached download, or the built-in default when nothing is cached. If that text
        // does not parse, the built-in JSON is used.
        if (!VelteVio.Utils.TryParseJSON(BetterPrefs.GetString("RemindersStrings", DEFAULT), out __json_strings))
        {
            BetterPrefs.SetString("ReminderStrings", DEFAULT, true);
            __json_strings = JSON.Parse(DEFAULT);
        }

        if (__json_strings == null)
        {
            return __reminders;
        }

        string lang = Application.systemLanguage == SystemLanguage.Italian ? "it" : "en";

        if (__json_strings[days.ToString()] != null)
        {
            foreach (JSONNode n in __json_strings[days.ToString()].AsArray)
            {
                if (n[lang] != null)
                {
                    __reminders.Add(n[lang].Value);
                }
            }
        }

        return __reminders;
    }

    /// <summary>
    /// Schedules one reminder daysFromNow days ahead under the given ID. It does nothing when no
    /// text exists for that offset.
    /// </summary>
    private void SetReminderNotification(int daysFromNow, int notificationID)
    {
        List<string> rems = GetReminders(daysFromNow);
        if (rems.Count > 0)
        {   
            // Random.Range with int arguments excludes its upper bound, so the index is always
            // within 0..Count-1.
            string __red = rems[UnityEngine.Random.Range(0, rems.Count)];
            string _out = string.Empty;
            if (__red.Contains("{0}"))
            {
                try
                {
                    string _name = string.Empty;
                    // The name comes from the preferred social profile, or from the nickname when
                    // there is no profile.
                    SocialProfile profile = Daltebex.Dynamo.UsersManager.PreferredLocalSocialData();

                    if (profile == null)
                    {
                        _name = SyncManager.DisplayNickname;
                    }
                    else
                    {
                        _name = profile.name;
                    }

					if (_name.Split(' ').Length > 0)
                    {
                        // Only the first space-separated word is kept. For example, a two-word
                        // name keeps its first word.
                        _name = _name.Split(' ')[0];
                    }
                        
                    // Empty names and names starting with "Player" become an empty string, so the
                    // text then begins directly with the message. Any other name gets "! "
                    // appended, giving "Name! message".
                    if (!string.IsNullOrEmpty(_name) && !_name.StartsWith("Player"))
                    {
                        _name += "! ";
                    }
                    else
                    {
                        _name = string.Empty;
                    }

                    _out = string.Format(__red, _name);
                }
                catch
                {
                    // Any exception while getting the name or formatting leaves the raw template,
                    // with its placeholder, as the text.
                    _out = __red;
                }

            }
            else
            {
                _out = __red;
            }

            NotificationData notifyData = new NotificationData("Scopa", _out, daysFromNow.ToString(), 3);
            // The notification fires 30 minutes before the average opening time of the target
            // day's weekday. Example: an offset of 3 days and an average of 20:15 for that weekday
            // give 19:45 on that day.
            NotificationsManager.ScheduleNotification(notifyData.ToJSON().ToString(), GetAverageOpeningTime(DateTime.Now.AddDays(daysFromNow)).AddMinutes(-30), notificationID, false);
        }
    }

    /// <summary>
    /// Rebuilds all scheduled notifications. OnApplicationPause(true) also calls it, so it runs
    /// every time the app goes to the background. Clearing first means repeated runs replace
    /// earlier notifications under the same IDs instead of stacking them.
    /// </summary>
    void OnApplicationQuit()
    {
        // IDs 0-3 plus the full reminder range 1111-1150 are cleared. Tournament alerts below
        // reuse ID 0.
        List<int> notificationIDs = new List<int>{ 0, 1, 2, 3 };
        // Reminders
        for (int i = MIN_REMINDER_ID; i < MAX_REMINDER_ID; i++)
        {
            notificationIDs.Add(i);
        }
        NotificationsManager.ClearAll(notificationIDs.ToArray());

        // Any exception while reading or scheduling reminders stops the remaining reminders
        // silently. Tournament and holiday notifications still run.
        try
        {
            string DEFAULT = RemindersDefault();
            JSONNode __json_strings = JSON.Parse(BetterPrefs.GetString("RemindersStrings", DEFAULT));
            // IDs are assigned in "d" order starting at 1111. With the default five offsets they
            // are 1111 to 1115. After 1150 the next ID wraps to 1111 and overwrites earlier ones.
            int notificationID = MIN_REMINDER_ID;
            if (__json_strings["d"] != null)
            {
                foreach (JSONNode num in __json_strings["d"].AsArray)
                {
                    int days = 0;
                    // Offsets that are not integers are skipped and do not use up an ID.
                    if (int.TryParse(num.Value, out days))
                    {
                        SetReminderNotification(days, notificationID);
                        if (notificationID < MAX_REMINDER_ID - 1)
                        {
                            notificationID++;
                        }
                        else
                        {
                            notificationID = MIN_REMINDER_ID;
                        }
                    }
                }
            }
        }
        catch {}
        
        //-------------------------//
        // Tournament
        //-------------------------//
        if (TournamentsManager.GotTournamentData)
        {
            // Tournament alerts are considered only once tournament data has been loaded. A
            // tournament whose start lies more than one day in the past is dropped.
            Tournament t_sp = TournamentsManager.GetNextTournament(TournamentType.SinglePlayer);
            Tournament t_mp = TournamentsManager.GetNextTournament(TournamentType.Multiplayer);
            Tournament chosenTournament = null;
            if (t_sp != null)
            {
                if (t_sp.start < DateTime.Now.AddDays(-1))
                {
                    t_sp = null;
                }
            }

            if (t_mp != null)
            {
                if (t_mp.start < DateTime.Now.AddDays(-1))
                {
                    t_mp = null;
                }
            }

            // When both kinds remain, the one starting earlier is chosen, and the single-player
            // one wins a tie.
            if (t_mp == null && t_sp != null)
            {
                chosenTournament = t_sp;
            }
            else if (t_sp == null && t_mp != null)
            {
                chosenTournament = t_mp;
            }
            else if (t_sp != null && t_mp != null)
            {
                if (t_sp.start <= t_mp.start)
                {
                    chosenTournament = t_sp;
                }
                else
                {
                    chosenTournament = t_mp;
                }
            }

            if (chosenTournament != null)
            {
                // The "tomorrow" alert is set 30 minutes before the average opening time on the
                // day before the start.
                DateTime howMuchBefore = GetAverageOpeningTime(chosenTournament.start.AddDays(-1)).AddMinutes(-30);

                // Both tournament alerts are scheduled only while that "tomorrow" moment is still
                // ahead. Once it has passed, the "today" alert is skipped as well.
                if (DateTime.Now < howMuchBefore)
                {
                    NotificationData tomorrowNotify = new NotificationData(LocalizationManager.GetString("nextTitle"), chosenTournament.title + " " + LocalizationManager.GetString("nextTomorrow"), "-", (int)NotificationsManager.Type.Generic);
                    NotificationsManager.ScheduleNotification(tomorrowNotify.ToJSON().ToString(), howMuchBefore, 0, false);

                    string data = chosenTournament.type == TournamentType.SinglePlayer ? "SPT" : "MPT";

                    // This alert has type CustomSection with data "SPT" or "MPT". If it opens the
                    // app, Awake routes to that sub-menu.
                    NotificationData todayNotify = new NotificationData(LocalizationManager.GetString("nextTitle"), chosenTournament.title + " " + LocalizationManager.GetString("nextToday"), data, (int)NotificationsManager.Type.CustomSection);
                    NotificationsManager.ScheduleNotification(todayNotify.ToJSON().ToString(), GetAverageOpeningTime(chosenTournament.start).AddMinutes(-30), 0, false);
                }
            }
        }

        //-------------------------//
        // Wishes
        //-------------------------//

        DateTime now = DateTime.Now;

        // Natale
        if (now.Month == 12)
        {
            // In December, a Christmas greeting is set for the 25th at 12:00 if that moment has
            // not passed. A New Year greeting is always set for noon on 1 January of the next
            // year.
            DateTime natale = new DateTime(now.Year, 12, 25, 12, 0, 0);
            if (now < natale)
            {
                NotificationData merryNotify = new NotificationData(LocalizationManager.GetString("wishesTitle"), LocalizationManager.GetString("wishesNatale"), "-", (int)NotificationsManager.Type.Generic);
                NotificationsManager.ScheduleNotification(merryNotify.ToJSON().ToString(), natale, (int)NotificationsManager.NotificationID.Merry, false);
            }

            // Capodanno
            DateTime capodanno = new DateTime(now.Year + 1, 1, 1, 12, 0, 0);
            if (now < capodanno)
            {
                NotificationData happyNewYearNotify = new NotificationData(LocalizationManager.GetString("wishesTitle"), LocalizationManager.GetString("wishesCapodanno"), "-", (int)NotificationsManager.Type.Generic);
                NotificationsManager.ScheduleNotification(happyNewYearNotify.ToJSON().ToString(), capodanno, (int)NotificationsManager.NotificationID.HappyNewYear, false);
            }
        }
        else if (DateTime.Now.Month == 1)
        {
            // Capodanno
            DateTime capodanno = new DateTime(now.Year, 1, 1, 12, 0, 0);
            // In January, the New Year greeting is set only if noon on the 1st is still ahead. The
            // 6 January greeting uses the HappyNewYear ID plus one.
            if (now < capodanno)
            {
                NotificationData happyNewYearNotify = new NotificationData(LocalizationManager.GetString("wishesTitle"), LocalizationManager.GetString("wishesCapodanno"), "-", (int)NotificationsManager.Type.Generic);
                NotificationsManager.ScheduleNotification(happyNewYearNotify.ToJSON().ToString(), capodanno, (int)NotificationsManager.NotificationID.HappyNewYear, false);
            }

            // Befana
            DateTime befana = new DateTime(now.Year, 1, 6, 12, 0, 0);
            if (now < befana)
            {
                NotificationData befanaNotify = new NotificationData(LocalizationManager.GetString("wishesTitle"), LocalizationManager.GetString("wishesBefana"), "-", (int)NotificationsManager.Type.Generic);
                NotificationsManager.ScheduleNotification(befanaNotify.ToJSON().ToString(), befana, (int)NotificationsManager.NotificationID.HappyNewYear + 1, false);
            }
        }
    }

    /// <summary>
    /// Pausing reschedules notifications exactly as quitting does. Resuming does nothing here.
    /// </summary>
    void OnApplicationPause(bool p)
    {
        if (p)
        {
            OnApplicationQuit();
        }
    }

    /// <summary>
    /// The stored Facebook values are returned only while the SDK reports a login. Otherwise the
    /// getter returns the literal string "null", which is also the default when nothing is stored.
    /// Setters always write.
    /// </summary>
    public static string FacebookID
    {
        get
        {
            if (FB.IsLoggedIn)
                return BetterPrefs.GetString("FacebookID", "null");
            return "null";
        }
        set { BetterPrefs.SetString("FacebookID", value); }
    }
    public static string FacebookName
    {
        get
        {
            if (FB.IsLoggedIn)
                return BetterPrefs.GetString("FacebookName", "null");
            return "null";
        }
        set { BetterPrefs.SetString("FacebookName", value); }
    }
    public static string FacebookPic
    {
        get
        {
            if (FB.IsLoggedIn)
                return BetterPrefs.GetString("FacebookPic", "null");
            return "null";
        }
        set { BetterPrefs.SetString("FacebookPic", value); }
    }
    
    /// <summary>
    /// Same pattern as the Facebook properties, gated on the Twitter login state.
    /// </summary>
    public static string TwitterID
    {
        get
        {
            if (TwitterCombo.isLoggedIn())
                return BetterPrefs.GetString("TwitterID", "null");
            return "null";
        }
        set { BetterPrefs.SetString("TwitterID", value); }
    }
    public static string TwitterName
    {
        get
        {
            if (TwitterCombo.isLoggedIn())
                return BetterPrefs.GetString("TwitterName", "null");
            return "null";
        }
        set { BetterPrefs.SetString("TwitterName", value); }
    }
    public static string TwitterPic
    {
        get
        {
            if (TwitterCombo.isLoggedIn())
                return BetterPrefs.GetString("TwitterPic", "null");
            return "null";
        }
        set { BetterPrefs.SetString("TwitterPic", value); }
    }

    /// <summary>
    /// Same pattern, gated on the Google Play Games login state.
    /// </summary>
    public static string GoogleID
    {
        get
        {
            if (GooglePlayGames.IsLoggedIn)
                return BetterPrefs.GetString("GoogleID", "null");
            return "null";
        }
        set { BetterPrefs.SetString("GoogleID", value); }
    }
    public static string GoogleName
    {
        get
        {
            if (GooglePlayGames.IsLoggedIn)
                return BetterPrefs.GetString("GoogleName", "null");
            return "null";
        }
        set { BetterPrefs.SetString("GoogleName", value); }
    }
    public static string GooglePic
    {
        get
        {
            if (GooglePlayGames.IsLoggedIn)
                return BetterPrefs.GetString("GooglePic", "null");
            return "null";
        }
        set { BetterPrefs.SetString("GooglePic", value); }
    }

    /// <summary>
    /// Maps a gender string, compared in lower case, to Gender: "male" or "m" gives Male, "female"
    /// or "f" gives Female, and anything else, including "-", gives Unknown.
    /// </summary>
    private Gender GetSex(string sex)
    {
        if (sex.ToLower().Equals("male") || sex.ToLower().Equals("m"))
        {
            return Gender.Male;
        }
        else if (sex.ToLower().Equals("female") || sex.ToLower().Equals("f"))
        {
            return Gender.Female;
        }

        return Gender.Unknown;
    }

    /// <summary>
    /// Requires a current Facebook access token. It stores the user ID at once, then asks the Graph
    /// API for name, picture and gender. On success it stores them and continues into FBLoginDone.
    /// On error it closes both login spinners and logs the error.
    /// </summary>
    public void GetAndStoreFacebookData()
    {
        FacebookID = AccessToken.CurrentAccessToken.UserId;
        FB.API("/me?fields=name,picture,gender", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary as Dictionary<string, object> != null)
            {
                Dictionary<string, object> resultDict = (Dictionary<string, object>)result.ResultDictionary;

                string sex = "-";
                if (resultDict.ContainsKey("gender"))
                {
                    sex = (string)resultDict["gender"];
                }

                // Setting the analytics gender is wrapped so that any exception there does not
                // stop the login flow.
                try
                {
                    Analytics.SetUserGender(GetSex(sex));
                }
                catch
                {

                }

                Anal.LogEvent("UserInfo", "Gender", sex);


                // Missing fields fall back to "-", and that value is stored and passed on as if it
                // were real data.
                string name = resultDict.ContainsKey("name") ? (string)resultDict["name"] : "-";
                FacebookName = name;

                string pic = "-";
                // The picture URL is read from the nested picture.data.url dictionaries. Each
                // level is checked for presence and type before use.
                if (resultDict.ContainsKey("picture") && resultDict["picture"] is Dictionary<string, object> && (resultDict["picture"] as Dictionary<string, object>).ContainsKey("data") && (resultDict["picture"] as Dictionary<string, object>)["data"] is Dictionary<string, object>
                && ((resultDict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>).ContainsKey("url"))
                {
                    pic = (string)((resultDict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"];
                }
                FacebookPic = pic;

                FBLoginDone(AccessToken.CurrentAccessToken.UserId, name, pic);
            }
            else
            {
                UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
                UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);

                Instance.LogError(result.Error);
            }

        });
    }

    IEnumerator BetaMigrate()
    {
        yield return 0;
    }

    void FBLoginDone(string id, string name, string pic)
    {
        Log("FB login done " + id + " " + name + " " + pic);
        // SyncManager reports a code r. Values of 0 or more mean the network was linked and are
        // passed to PostLoginRefresh. Negative values are error codes, mapped to a message by
        // ErrorString.
        SyncManager.AddSocialNetwork(SocialNetwork.Facebook, id, name, pic, r =>
        {
            if (r >= 0)
            {
                UIManager.PostLoginRefresh(r);
                SyncManager.RefreshConnectionsOnChangeUsername();
                BetterPrefs.SetBool("ShownNickPopup", true);
                Anal.LogEvent("Social Connected", "Facebook", r.ToString(), r);
                Anal.LogSocial("Facebook", "Login " + r, "none");
                // After a successful link, friend lists are reloaded so the new network's friends
                // are fetched.
                LoadBuddies();
            }
            else
            {
                // On failure the stored Facebook profile is cleared and the SDK logged out, so the
                // account is not left half-linked.
                if (FB.IsLoggedIn)
                {
                    FacebookName = string.Empty;
                    FacebookID = string.Empty;
                    FacebookPic = string.Empty;
                    FB.LogOut();
                }

                UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
                UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);

                UIManager.ShowError(ErrorString(r));
            }
        });
    }

    /// <summary>
    /// Builds the localized error text: a shared prefix plus a specific message for codes -1, -2,
    /// -3, -15 and -16, or a generic one for any other code.
    /// </summary>
    string ErrorString(int error)
    {
        string error_base = LocalizationManager.GetString("snerror_base");

        switch (error)
        {
            case -15: return error_base + LocalizationManager.GetString("snerror_15");
            case -1: return error_base + LocalizationManager.GetString("snerror_1");
            case -2: return error_base + LocalizationManager.GetString("snerror_2");
            case -3: return error_base + LocalizationManager.GetString("snerror_3");
            case -16: return error_base + LocalizationManager.GetString("snerror_16");
            default: return error_base + LocalizationManager.GetString("snerror_other");
        }
    }

    /// <summary>
    /// Starts a Twitter credentials request. The finish event is shared with the friend-list
    /// requests, so GotMyTwitterData removes itself on its first call. Failure closes only the
    /// login spinner.
    /// </summary>
    public void GetAndStoreTwitterData(string username)
    {
        TwitterManager.requestDidFinishEvent += GotMyTwitterData;
        TwitterManager.requestDidFailEvent += (string obj) => 
        {
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            BetterMonoBehaviour<SocialManager>.Instance.Log("failed twitter login " + obj);
        };
        TwitterCombo.performRequest("GET", "/1.1/account/verify_credentials.json");
    }

    void GotMyTwitterData(object obj)
    {
        TwitterManager.requestDidFinishEvent -= GotMyTwitterData;

        // A null response is ignored, so the login flow stops here without closing spinners.
        if (obj != null)
        {
            // id_str, name and profile_image_url are read from the account JSON, stored, and
            // passed to the SyncManager link step.
            JSONNode twitterJSON = JSON.Parse(obj.ToString());
            string twitter_id = twitterJSON["id_str"].Value;
            string name = twitterJSON["name"].Value;
            string pic = twitterJSON["profile_image_url"].Value;
            TwitterID= twitter_id;
            TwitterName = name;
            TwitterPic = pic;

            BetterMonoBehaviour<SocialManager>.Instance.Log("Got my twitter data");
            TwitterLoginDone(twitter_id, name, pic);
        }
    }

    void TwitterLoginDone(string id, string name, string pic)
    {
        // Same success and failure handling as FBLoginDone, but for Twitter.
        SyncManager.AddSocialNetwork(SocialNetwork.Twitter, id, name, pic, r =>
        {
            if (r >= 0)
            {
                UIManager.PostLoginRefresh(r);
                SyncManager.RefreshConnectionsOnChangeUsername();
                BetterPrefs.SetBool("ShownNickPopup", true);
                Anal.LogEvent("Social Connected", "Twitter", r.ToString(), r);
                Anal.LogSocial("Twitter", "Login " + r, "none");
                LoadBuddies();
            }
            else
            {
                if (TwitterCombo.isLoggedIn())
                {
                    TwitterCombo.logout();
                    TwitterID = string.Empty;
                    TwitterName = string.Empty;
                    TwitterPic = string.Empty;
                }
                
                UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
                UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
                UIManager.ShowError(ErrorString(r));
            }
        });
    }

    /// <summary>
    /// Called with the Google profile fields. Only when all three are non-null is the account
    /// stored and linked.
    /// </summary>
    public void GotMyGoogleData(string id, string name, string pic)
    {
        if (id != null && name != null && pic != null)
        {
            BetterMonoBehaviour<SocialManager>.Instance.Log("Got my google data");
            GoogleID = id;
            GoogleName = name;
            GooglePic = pic;
            GoogleLoginDone(id, name, pic);
        }
        else
        {
            // If any field is null, the spinners are closed, the nickname popup is marked as
            // shown, and friends are still reloaded for the networks already linked.
            BetterMonoBehaviour<SocialManager>.Instance.Log("Google Login error");
            BetterPrefs.SetBool("ShownNickPopup", true);
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            LoadBuddies();
        }
    }

    void GoogleLoginDone(string id, string name, string pic)
    {
        // Same flow as the other networks, plus linking achievements to Google Play Games after a
        // successful link.
        SyncManager.AddSocialNetwork(SocialNetwork.GooglePlus, id, name, pic, r =>
        {
            if (r >= 0)
            {
                UIManager.PostLoginRefresh(r);
                SyncManager.RefreshConnectionsOnChangeUsername();
                AchievementsManager.LinkToGPG();
                BetterPrefs.SetBool("ShownNickPopup", true);
                Anal.LogEvent("Social Connected", "GooglePlus", r.ToString(), r);
                Anal.LogSocial("GooglePlus", "Login " + r, "none");
                LoadBuddies();
            }
            else
            {
                if (GooglePlayGames.IsLoggedIn)
                {
                    GooglePlayGames.Logout();
                    GoogleID = string.Empty;
                    GoogleName = string.Empty;
                    GooglePic = string.Empty;
                }

                // The error is shown before the spinners are closed, which is the reverse of the
                // other two networks.
                UIManager.ShowError(ErrorString(r));
                UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
                UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            }
        });
    }

    /// <summary>
    /// Turns a Taunts index into first-person share text. Indices 12 and 13 and anything outside
    /// 0-24, including -1, give an empty string, so the share text then carries no taunt phrase.
    /// </summary>
    public static string ShareFromTaunt(int taunt)
    {
        switch (taunt)
        {
            case 0:
            return "Sono piu' bravo del 70% dei giocatori!";
            case 1:
            return "Il mio punteggio e' stato strepitoso!";
            case 2:
            return "Ho appena fatto un punteggio da record!";
            case 3:
            return "Ho stracciato l'avversario!";
            case 4:
            return "Se vinco ancora sono un drago!";
            case 5:
            return "Dovrei dare lezioni!";
            case 6:
            return "Sono il mago della Scopa!";
            case 7:
            return "E' stata una bella partita!";
            case 8:
            return "Oggi e' il mio giorno fortunato!";
            case 9:
            return "Ma dove ho imparato a giocare cosi'?";
            case 10:
            return "Sono tra i giocatori piu' bravi!";
            case 11:
            return "Lo sapevate che sono cosi' bravo?";

            // losing
            case 12: return string.Empty;
            case 13: return string.Empty;
            case 14:
            return "Che sfortuna!";
            case 15:
            return "Oggi non e' giornata!";
            case 16:
            return "Non posso vincere sempre!";
            case 17:
            return "Capita anche ai migliori!";
            case 18:
            return "Non mi arrendo!";
            case 19:
            return "Posso fare di meglio!";
            case 20:
            return "La prossima la vinco!";
            case 21:
            return "Solo sfortuna!";
            case 22:
            return "C'ero quasi!";
            case 23:
            return "Per un soffio!";
            case 24:
            return "La prossima andra' meglio!";


            case -1:
            default:
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the share text for a finished match. Any exception, and a null match, give the plain
    /// "#Scopa" text.
    /// </summary>
    public static string GenerateShareText(Match match, int taunt)
    {
        try
        {
            if (match == null)
            {
                return "Ho appena giocato a #Scopa!";
            }

            // The hashtag depends only on match.Scopone.
            string hashString = match.Scopone ? "#Scopone" : "#Scopa";


            // Singlepalyer
            if (match.Type == MatchManager.Type.SinglePlayer)
            {
                // Single-player text gives the player's team points, the taunt phrase and a
                // closing hashtag. Example: 11 points and taunt 6 give "Ho fatto 11 punti a
                // #Scopa! Sono il mago della Scopa! #VelteVio".
                return "Ho fatto " + match.Me.GetTeam().Points + " punti a " + hashString + "! "
                + ShareFromTaunt(taunt) + " #VelteVio";
            }
            // Multiplayer con sconosciuto
            else if (match.Type == MatchManager.Type.MultiPlayer || match.Type == MatchManager.Type.Bluetooth)
            {
				// For online and Bluetooth matches, a friend's name is preferred over an unknown
				// human's name. Only the first word is used, cut to at most 10 characters. For
				// example, "Christopher" becomes "Christophe".
				if (match.MatchFriend != null)
                {
                    string[] playerNames = match.MatchFriend.Split(' ');
                    // Co-op matches say "with". Otherwise the text says "beat" when the player's
                    // team equals Winners and "against" when it does not.
                    if (match.coop)
                    {
                        if (playerNames.Length > 0)
                        {
                            return "Ho appena giocato con " + playerNames[0].Substring(0, Math.Min(10, playerNames[0].Length)) + " a " + hashString + "!";
                        }
                    }
                    else
                    {
                        if (playerNames.Length > 0)
                        {
                            if (match.Me.GetTeam() == match.Winners)
                            {
                                return "Ho appena battuto " + playerNames[0].Substring(0, Math.Min(10, playerNames[0].Length)) + " a " + hashString + "!";
                            }
                            else
                            {
                                return "Ho appena giocato contro " + playerNames[0].Substring(0, Math.Min(10, playerNames[0].Length)) + " a " + hashString + "!";
                            }
                        }
                    }
                    return "Ho appena giocato a " + hashString + "!";
                }
                else if (match.MatchFriend == null && match.MatchHuman != null)
                {
                    // Reached only without a friend but with a named human opponent. That case
                    // always uses the "with" wording.
                    string[] playerNames = match.MatchHuman.Split(' ');
                    if (playerNames.Length > 0)
                    {
                        return "Ho appena giocato con " + playerNames[0].Substring(0, Math.Min(10, playerNames[0].Length)) + " a " + hashString + "!";
                    }
                    return "Ho appena giocato a " + hashString + "!";
                }
            }

            // Default
            return "Ho appena giocato con gli amici a " + hashString + "!";
        }
        catch
        {
            // Other match types, and online matches with neither name, fall through to the "with
            // friends" default above.
            return "Ho appena giocato a #Scopa!";
        }
    }

    /// <summary>
    /// Starts one friend-list load across every linked network not yet fetched. It returns before
    /// results arrive: completion happens when socialNetworks drops to zero, either at the end of
    /// this method or in the last callback. A new call replaces any pending callback, and the
    /// silent argument is not read.
    /// </summary>
    public void LoadBuddies(bool silent = false, bool clear = false, System.Action callback = null)
    {
        GotBuddies = false;
        gotBuddiesCallback = callback;
        foreach (MultiplayerCardUI mpUI in MultiplayerCardUI.Instances)
        {
            if (mpUI != null)
            {
                mpUI.ShowSpinner();
            }
        }
        
        // With clear set, all fetched-flags are reset and buddies with a score above 0 are
        // dropped, so every linked network is fetched again. Removal runs backwards so that
        // indices stay valid.
        if (clear)
        {
            for (int i = 0; i < Instance.LoadedFriends.Length; i++)
            {
                Instance.LoadedFriends[i] = false;
            }

            for (int i = SyncManager.Buddies.Count - 1; i >= 0; i--)
            {
                if (SyncManager.Buddies[i].score > 0)
                {
                    SyncManager.Buddies.RemoveAt(i);
                }
            }
        }

        Instance.Log("Loading buddies");
        // All pending networks are counted before any request starts. This way, a callback that
        // completes early cannot bring the counter to zero while other fetches are still
        // outstanding. The counter is added to, not reset.
        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook) && !Instance.LoadedFriends[1])
        {
            Instance.Log("Will search FB buddies");
            socialNetworks++;
        }
        
        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter) && !Instance.LoadedFriends[2])
        {
            Instance.Log("Will search Twitter buddies");
            socialNetworks++;
        }
        
        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus) && !Instance.LoadedFriends[3])
        {
            Instance.Log("Will search G+ buddies");
            socialNetworks++;
        }

        // A fresh list is used for this run. The callbacks add into whatever list bds refers to
        // when they run.
        bds = new List<SocialProfile>();

        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook) && !Instance.LoadedFriends[1])
        {
            Instance.Log("IsFacebookLoggedIn: " + SocialCommon.IsFacebookLoggedIn);
            if (SocialCommon.IsFacebookLoggedIn)
            {
                FB.API("/me/friends?fields=picture,id,name", HttpMethod.GET, GotFBString);
            }
            else
            {
                // If the SDK session is not logged in, a login is attempted first and the friend
                // request is sent from its callback. Only that success callback is passed here.
                SocialCommon.FacebookLogin(() => 
                {
                    Instance.Log("Logged in, asking for friends");
                    FB.API("/me/friends?fields=picture,id,name", HttpMethod.GET, GotFBString);
                }, true);
            }
        }
        
        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter) && !Instance.LoadedFriends[2])
        {
            if (SocialCommon.IsTwitterLoggedIn)
            {
                // The friend list is requested in pages of 200 users. The accumulator is reset
                // first, and both handlers are attached before the request so that the response is
                // not missed.
                Dictionary<string,string> par = new Dictionary<string,string>();
                par.Add("user_id", TwitterID);
                par.Add("include_user_entities", "false");
                par.Add("skip_status", "true");
                par.Add("count", "200");
                twitterJSON = new JSONArray();

                TwitterManager.requestDidFinishEvent += GotTwitterString;
                TwitterManager.requestDidFailEvent += TwitterStringFail;
                TwitterCombo.performRequest("GET", "/1.1/friends/list.json", par);
            }
            else
            {
                SocialCommon.TwitterLogin((s) => 
                {
                    Dictionary<string,string> par = new Dictionary<string,string>();
                    par.Add("user_id", TwitterID);
                    par.Add("include_user_entities", "false");
                    par.Add("skip_status", "true");
                    par.Add("count", "200");
                    twitterJSON = new JSONArray();

                    TwitterManager.requestDidFailEvent += TwitterStringFail;
                    TwitterManager.requestDidFinishEvent += GotTwitterString;
                    TwitterCombo.performRequest("GET", "/1.1/friends/list.json", par);
                }, true);
            }
        }
        
        if (SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus) && !Instance.LoadedFriends[3])
        {
            if (SocialCommon.IsGooglePlusLoggedIn)
            {
                GooglePlayGames.GetFriends(GPLUS_FRIENDS, GotGplusString);
            }
            else
            {
                // When the Google login returns no ID, this network counts as finished with no
                // friends.
                SocialCommon.GplusLogin((id, name, pic) =>
                {
                    if (id != null)
                    {
                        GooglePlayGames.GetFriends(GPLUS_FRIENDS, GotGplusString);
                    }
                    else if (--socialNetworks == 0)
                    {
                        GotBuddies = true;
                        RefreshBuddies(bds);
                    }
                }, true);
            }
        }

        // If nothing needed fetching, the load completes at once: the flag is set, the callback
        // runs once, spinners close and the multiplayer cards refresh. No call to SyncManager is
        // made.
        if (socialNetworks == 0) // All loggedin records are in BD and nothing to do
        {
            GotBuddies = true;
            if (gotBuddiesCallback != null)
            {
                gotBuddiesCallback();
            }
            gotBuddiesCallback = null;
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            foreach (MultiplayerCardUI mpUI in MultiplayerCardUI.Instances)
            {
                if (mpUI != null)
                {
                    mpUI.HideSpinner();
                    mpUI.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Facebook friend-list callback. An empty error or the text "null" in any case counts as
    /// success. On failure the network counts as finished without setting its flag, so a later
    /// LoadBuddies retries it.
    /// </summary>
    void GotFBString(IGraphResult result)
    {
        Instance.Log("Got FB string. noError: " + (string.IsNullOrEmpty(result.Error) || result.Error.ToLowerInvariant().Equals("null")));
        if (string.IsNullOrEmpty(result.Error) || result.Error.ToLowerInvariant().Equals("null"))
        {
            JSONNode obj = JSON.Parse(result.RawResult);
            StartCoroutine(_GotFBString(obj));
        }
        else
        {
            if (--socialNetworks == 0)
            {
                GotBuddies = true;
                RefreshBuddies(bds);
            }
        }
    }

    /// <summary>
    /// Adds each Facebook friend with ID, name and picture.data.url, marks Facebook as fetched, and
    /// finishes the load if this was the last pending network.
    /// </summary>
    IEnumerator _GotFBString(JSONNode json)
    {
        while (wait)
        {
            yield return 0;
        }
        wait = true;

        Instance.LoadedFriends[1] = true;
        JSONArray friends = json["data"].AsArray;
        foreach (JSONNode f in friends)
        {
            bds.Add(new SocialProfile(SocialNetwork.Facebook, f["id"].Value, f["name"].Value, f["picture"]["data"]["url"].Value));
        }
        if (--socialNetworks == 0)
        {
            GotBuddies = true;
            RefreshBuddies(bds);
        }

        wait = false;
    }

    /// <summary>
    /// Each page response is parsed and processed in a coroutine. A null response is ignored and
    /// does not reduce the counter.
    /// </summary>
    void GotTwitterString(object obj)
    {
        if (obj != null)
        {
            JSONNode json = JSON.Parse(obj.ToString());
            StartCoroutine(_GotTwitterString(json));
        }
    }

    /// <summary>
    /// A failed Twitter request detaches both handlers and counts the network as finished, keeping
    /// whatever users earlier pages added to twitterJSON.
    /// </summary>
    void TwitterStringFail(string obj)
    {
        TwitterManager.requestDidFinishEvent -= GotTwitterString;
        TwitterManager.requestDidFailEvent -= TwitterStringFail;
        if (--socialNetworks == 0)
        {
            GotBuddies = true;
            RefreshBuddies(bds);
        }
    }

    /// <summary>
    /// Handles one page of Twitter friends and either requests the next page or finishes the
    /// network.
    /// </summary>
    IEnumerator _GotTwitterString(JSONNode json)
    {
        while (wait)
        {
            yield return 0;
        }
        wait = true;
        JSONArray users = json["users"].AsArray;
        foreach (JSONNode n in users)
        {
            twitterJSON.Add(n);
        }

        // A non-zero next_cursor means more pages follow. The flag is released before the request
        // so that the next page's coroutine can run, and the handlers stay attached.
        if (json["next_cursor"].AsInt != 0)
        {
            Dictionary<string, string> par = new Dictionary<string, string>();
            par.Add("user_id", TwitterID);
            par.Add("cursor", json["next_cursor"].AsInt.ToString());
            par.Add("include_user_entities", "false");
            par.Add("count", "200");
            par.Add("skip_status", "true");
            wait = false;
            TwitterCombo.performRequest("GET", "/1.1/friends/list.json", par);
        }
        else
        {
            // On the last page the handlers are detached so that later Twitter requests are not
            // routed here. All pages are then converted to profiles at once.
            TwitterManager.requestDidFinishEvent -= GotTwitterString;
            TwitterManager.requestDidFailEvent -= TwitterStringFail;
            Instance.LoadedFriends[2] = true;
            foreach (JSONNode n in twitterJSON)
            {
                bds.Add(new SocialProfile(SocialNetwork.Twitter, n["id_str"].Value, n["name"].Value, n["profile_image_url"].Value));
            }
            if (--socialNetworks == 0)
            {
                GotBuddies = true;
                RefreshBuddies(bds);
            }

            wait = false;
        }
    }

    /// <summary>
    /// An empty Google friend list counts as finished without setting its fetched flag, so the next
    /// LoadBuddies queries it again.
    /// </summary>
    void GotGplusString(List<GooglePlusFriend> friends)
    {
        if (friends.Count > 0)
        {
            StartCoroutine(_GotGplusString(friends));
        }
        else
        {
            if (--socialNetworks == 0)
            {
                GotBuddies = true;
                RefreshBuddies(bds);
            }
        }
    }

    /// <summary>
    /// Adds each Google friend to bds, marks index 3 as fetched, and finishes the load if this was
    /// the last pending network.
    /// </summary>
    IEnumerator _GotGplusString(List<GooglePlusFriend> friends)
    {
        while (wait)
        {
            yield return 0;
        }
        wait = true;

        Instance.LoadedFriends[3] = true;
        foreach (GooglePlusFriend f in friends)
        {
            bds.Add(new SocialProfile(SocialNetwork.GooglePlus, f.id, f.name, f.pic));
        }

        if (--socialNetworks == 0)
        {
            GotBuddies = true;
            RefreshBuddies(bds);
        }

        wait = false;
    }

    /// <summary>
    /// Final step of every load that had something to fetch, including loads where every fetch
    /// failed. Spinners close, the stored callback runs once and is cleared, and the multiplayer
    /// cards refresh only after SyncManager reports that the buddies were added.
    /// </summary>
    void RefreshBuddies(List<SocialProfile> buddies)
    {
        Log("Refresh Buddies");

        SyncManager.AddSocialNetworkBuddies(buddies, () => 
        {
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            Log("added buddies");
            if (gotBuddiesCallback != null)
            {
                gotBuddiesCallback();
            }
            gotBuddiesCallback = null;
            Log("Refresh List");
            foreach (MultiplayerCardUI mpUI in MultiplayerCardUI.Instances)
            {
                if (mpUI != null)
                {
                    mpUI.Refresh();
                    mpUI.HideSpinner();
                }
            }
        });
    }
}
