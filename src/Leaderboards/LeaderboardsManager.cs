/*
 * Stores the local player's leaderboard scores and reads other players' scores from a DynamoDB
 * table, which it reaches either directly through the AWS SDK or through HTTP form posts to a
 * backend that mirrors the same operations. Each network operation (increment, set, query, batch
 * lookup by ids, delete) calls Common.Init, and most fetch the current time through Common.GetNow,
 * before checking the shared Common.usePHP flag to pick a path. A direct failure sets that flag
 * and re-invokes the same operation, so from then on every network call here takes the form path.
 * Successful writes and deletes for the local player also update MyScores or
 * TournamentsManager.myTournamentsData. MyScores is saved to device prefs as JSON, which lets
 * GetMyPosition show a score when the player is missing from a fetched list.
 */
using VelteVio;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daltebex.Dynamo;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using Threading = System.Threading;
using UnityEngine;

namespace Daltebex.Dynamo
{
    /// <summary>
    /// All members are static, so the score caches and the transport choice held in Common are
    /// shared by every caller in the process.
    /// </summary>
    public class LeaderboardsManager
    {
        // Amazon Dynamo Strings
        public const string TABLE_NAME = "Scopa_Leaderboard";
        /// <summary>
        /// Only this index name is ever returned by SelectIndex, so queries of every
        /// LeaderboardType run against it.
        /// </summary>
        public const string DYNAMO_GSI_INDEX_FULL_LEADERBOARD = "full";
        public const string DYNAMO_GSI_INDEX_DAILY_LEADERBOARD = "daily";
        public const string DYNAMO_GSI_INDEX_WEEKLY_LEADERBOARD = "weekly";

        /// <summary>
        /// Local player's own scores keyed by leaderboard name; filled from device prefs and
        /// refreshed after each successful non-tournament increment or set.
        /// </summary>
        public static Dictionary<string, DynamoScoreData> MyScores = new Dictionary<string, DynamoScoreData>();
        public static Dictionary<string, LeaderboardEntry> onlineData = new Dictionary<string, LeaderboardEntry>();
        /// <summary>
        /// Keyed by CacheKey; a hit is used only when the stored list holds exactly the requested
        /// max entries.
        /// </summary>
        public static Dictionary<string, List<LeaderboardEntry>> cachedResults = new Dictionary<string, List<LeaderboardEntry>>();
        
        /// <summary>
        /// Loads MyScores from the "DscoresNew" pref, or migrates from the older per-leaderboard
        /// integer prefs when that pref is empty. Existing MyScores keys are overwritten, not
        /// cleared first.
        /// </summary>
        public static void LoadScoresDataFromDevice()
        {
            string pref = BetterPrefs.GetString("DscoresNew", string.Empty);

            if (!pref.Equals(string.Empty))
            {
                // Expected layout is {"s":[...]}, matching what SaveScoresDataOnDevice writes.
                JSONArray scores = JSON.Parse(pref)["s"].AsArray;

                foreach (JSONNode obj in scores)
                {
                    // An entry missing any one of the five fields is skipped rather than stored
                    // with defaults.
                    if (obj == null || obj["lea"] == null || obj["all"] == null ||
                        obj["day"] == null || obj["wee"] == null || obj["dat"] == null)
                    {
                        continue;
                    }
                    else
                    {
                        MyScores[obj["lea"].Value] = new DynamoScoreData(obj);
                    }
                }
            }
            else
            {
                // Migration path: each old leaderboard with a positive "Leaderboard<key>Score"
                // pref becomes an all-time score only.
                foreach (KeyValuePair<string, LeaderboardType> leaderboards in SyncManager.Instance.OldLeaderboards)
                {
                    if (BetterPrefs.GetInt("Leaderboard" + leaderboards.Key + "Score", 0) > 0)
                    {
                        // Day and week scores start at 0 and lastSent is set one month back, so
                        // the migrated value can count only for the Normal window in
                        // GetMyPosition, never for daily or weekly.
                        MyScores[leaderboards.Key] = new DynamoScoreData(BetterPrefs.GetInt("Leaderboard" + leaderboards.Key + "Score", 0), 0, 0, DateTime.Now.AddMonths(-1));
                    }
                }

                // Saving right away writes the "DscoresNew" pref, so the next load takes the JSON
                // branch instead of migrating again (provided at least one score was positive).
                SaveScoresDataOnDevice();
            }

            foreach (KeyValuePair<string, DynamoScoreData> kv in MyScores)
            {
                SyncManager.Instance.Log("Score on device " + kv.Key + ": " + kv.Value.scoreAll + " " + kv.Value.scoreDay + " " + kv.Value.scoreWeek + " " + kv.Value.lastSent.ToString("dd/MM/yyyy"));
            }
        }

        /// <summary>
        /// Serializes MyScores into {"s":[...]} under the "DscoresNew" pref; each element is
        /// DynamoScoreData.ToJSON plus a "lea" field holding the leaderboard key.
        /// </summary>
        public static void SaveScoresDataOnDevice()
        {
            JSONArray scores = new JSONArray();

            foreach (KeyValuePair<string, DynamoScoreData> p in MyScores)
            {
                // Entries whose all-time score is 0 or negative are dropped, so they vanish from
                // the saved data.
                if (p.Value.scoreAll > 0)
                {
                    JSONClass obj = p.Value.ToJSON();
                    obj["lea"] = p.Key;
                    // In SimpleJSON, assigning to index -1 appends to the array.
                    scores[-1] = obj;
                }
            }

            JSONClass res = new JSONClass();
            res["s"] = scores;

            BetterPrefs.SetString("DscoresNew", res.ToString(), true);
        }

        /// <summary>
        /// Returns the Monday of the week containing from, keeping its time of day. DayOfWeek
        /// counts Sunday as 0, so Sunday gives (0+6)%7 = 6 and steps back six days, while Wednesday
        /// (3) gives 2.
        /// </summary>
        private static DateTime GetFirstDayOfWeek(DateTime from)
        {
            int daysSinceMonday = ((int)from.DayOfWeek + 6) % 7;
            return from.AddDays(-daysSinceMonday);
        }

        /// <summary>
        /// Compares calendar dates only, so any two times on the same day match.
        /// </summary>
        public static bool IsInToday(DateTime date, DateTime now)
        {
            return date.Date == now.Date;
        }

        /// <summary>
        /// True when date's calendar day falls in the Monday-to-Sunday week that contains now.
        /// </summary>
        public static bool IsInWeek(DateTime date, DateTime now)
        {
#pragma warning disable
            // Half-open range [Monday, next Monday). For a Wednesday the 10th this is [Monday 8th,
            // Monday 15th), so Sunday the 14th is inside and Monday the 15th is not.
            DateTime[] week = new DateTime[] { GetFirstDayOfWeek(now).Date, GetFirstDayOfWeek(now).AddDays(7).Date };
#pragma warning restore
            return date.Date >= week[0] && date.Date < week[1];
        }

        /// <summary>
        /// Returns timestamps for today's midnight and the next midnight. Both query paths use them
        /// with an inclusive BETWEEN, so an item stamped exactly at the next midnight still
        /// matches.
        /// </summary>
        private static long[] GetDayLimits(DateTime now)
        {
            return new long[] { Utils.ToTimeStamp(now.Date), Utils.ToTimeStamp(now.AddDays(1).Date) };
        }

        /// <summary>
        /// Week counterpart of GetDayLimits: Monday midnight of the current week and Monday
        /// midnight seven days later, as timestamps.
        /// </summary>
        private static long[] GetWeekLimits(DateTime now)
        {
            long[] ret = new long[2];
            ret[0] = Utils.ToTimeStamp(GetFirstDayOfWeek(now).Date);
            ret[1] = Utils.ToTimeStamp(GetFirstDayOfWeek(now).AddDays(7).Date);
            return ret;
        }

        /// <summary>
        /// With a signed-in user, returns the first non-null profile when walking
        /// StorageUser.SN_ORDER in order; without one, falls back to the preferred local social
        /// data. The result can still be null.
        /// </summary>
        private static SocialProfile GetMyProfile()
        {
            SocialProfile sp = null;

            if (UsersManager.Me != null)
            {
                for (int i = 0; i < StorageUser.SN_ORDER.Length; i++)
                {
                    sp = UsersManager.Me.ToSocialProfile(StorageUser.SN_ORDER[i]);
                    if (sp != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                sp = UsersManager.PreferredLocalSocialData();
            }

            return sp;
        }

        /// <summary>
        /// Name written as "nam" on every score write; falls back to SyncManager.DisplayNickname
        /// when no profile exists.
        /// </summary>
        private static string GetMyName()
        {
            SocialProfile sp = GetMyProfile();

            if (sp != null)
            {
                return sp.name;
            }

            return SyncManager.DisplayNickname;
        }

        /// <summary>
        /// Picture written as "pic" on every score write; "-" stands in when no profile exists.
        /// </summary>
        private static string GetMyPic()
        {
            SocialProfile sp = GetMyProfile();

            if (sp != null)
            {
                return sp.pic;
            }

            return "-";
        }

        /// <summary>
        /// Adds increment to the player's stored total for a leaderboard and reports success
        /// through callback. It also refreshes the local score cache from the total the server
        /// returns.
        /// </summary>
        public static void IncrementScore(string leaderboard, long increment, Action<bool> callback)
        {
            Common.Log("Called Increment Score for leaderboard " + leaderboard);
            Common.Init();

            // Fails fast, without a network call, when the client is not initialised or no
            // leaderboard is given.
            if (!Common.IsInited || leaderboard == null)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // The server-side time source stamps "dat", so it drives the day and week windows used
            // by the queries.
            Common.GetNow((now) =>
            {
                if (!Common.usePHP)
                {
                    // Direct path: one UpdateItem request on the (id, le) key.
                    UpdateItemRequest updateRequest = new UpdateItemRequest();
                    updateRequest.TableName = TABLE_NAME;
                    var key = updateRequest.Key;

                    key["id"] = new AttributeValue
                    {
                        S = SyncManager.MyUsername
                    };

                    key["le"] = new AttributeValue
                    {
                        S = leaderboard
                    };

                    // "dat", "nam" and "pic" are overwritten, while "sco" uses ADD. A DynamoDB ADD
                    // on a missing number attribute starts from 0, so the first increment creates
                    // the score.
                    Dictionary<string, AttributeValueUpdate> attributes = new Dictionary<string, AttributeValueUpdate>
                    {
                        {
                            "dat", 
                                new AttributeValueUpdate { 
                                Action = AttributeAction.PUT, 
                                Value = new AttributeValue {
                                N = Utils.ToTimeStamp(now).ToString()
                                } }
                        },
                        {
                            "nam",
                                new AttributeValueUpdate {
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue {
                                S = GetMyName()
                                } }
                        },
                        {
                            "pic",
                                new AttributeValueUpdate {
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue {
                                S = GetMyPic()
                                } }
                        },
                        {
                            "sco",
                                new AttributeValueUpdate {
                                Value = new AttributeValue {
                                N = increment.ToString()
                                },
                                Action = AttributeAction.ADD }
                        }
                    };

                    updateRequest.AttributeUpdates = attributes;
                    // ALL_NEW returns the item as it is after the update, so "sco" in the response
                    // is the new total, not the increment.
                    updateRequest.ReturnValues = ReturnValue.ALL_NEW;

                    Common.client.UpdateItemAsync(updateRequest, (AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result) =>
                    {
                        // The rest runs on the UI thread because it touches the shared caches and
                        // calls the caller's callback.
                        Threader.RunOnUIThread(() =>
                        {
                            if (result.Exception == null)
                            {
                                if (result.Response.Attributes.ContainsKey("sco") && result.Response.Attributes["sco"].IsSetN())
                                {
                                    long newScore = long.Parse(result.Response.Attributes["sco"].N);

                                    Common.Log("Increment Score for leaderboard " + leaderboard + " completed correctly: " + newScore);

                                    if (!IsTournament(leaderboard))
                                    {
                                        // Replacing the entry resets the cached day and week
                                        // scores to 0 and lastSent to now. Only the all-time score
                                        // is tracked after an increment.
                                        MyScores[leaderboard] = new DynamoScoreData(newScore, 0, 0, now);
                                    }
                                    else
                                    {
                                        // Tournament totals go to the tournaments cache; the cast
                                        // keeps only the low 32 bits of the total.
                                        TournamentsManager.myTournamentsData[leaderboard] = new MyTournamentData(0, (int)newScore, "t");
                                    }

                                    if (callback != null)
                                    {
                                        callback(true);
                                    }
                                }
                                else
                                {
                                    if (callback != null)
                                    {
                                        callback(false);
                                    }
                                }
                            }
                            else
                            {
                                Common.LogError("Increment Score for leaderboard " + leaderboard + " exception:\n" + result.Exception.Message);
                                // Sets the shared flag, so this re-invocation and every later
                                // network call in this class go through the form backend.
                                Common.usePHP = true;
                                IncrementScore(leaderboard, increment, callback);
                            }
                        });
                    }, null);
                }
                else
                {
                    Common.mono.StartCoroutine(_IncrementScore(leaderboard, increment, now, callback));
                }
            });
        }

        /// <summary>
        /// Form-path version of the same update: field groups indexed 0 to 3 pair each attribute
        /// with its action, type and value, and the key fields name id and le.
        /// </summary>
        private static IEnumerator _IncrementScore(string leaderboard, long increment, DateTime now, Action<bool> callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            form.AddField("keys[0]", "id");
            form.AddField("kTypes[0]", "S");
            form.AddField("kValues[0]", SyncManager.MyUsername);

            form.AddField("keys[1]", "le");
            form.AddField("kTypes[1]", "S");
            form.AddField("kValues[1]", leaderboard);

            form.AddField("attributes[0]", "dat");
            form.AddField("actions[0]", "PUT");
            form.AddField("types[0]", "N");
            form.AddField("values[0]", Utils.ToTimeStamp(now).ToString());

            form.AddField("attributes[1]", "nam");
            form.AddField("actions[1]", "PUT");
            form.AddField("types[1]", "S");
            form.AddField("values[1]", GetMyName());

            form.AddField("attributes[2]", "pic");
            form.AddField("actions[2]", "PUT");
            form.AddField("types[2]", "S");
            form.AddField("values[2]", GetMyPic());

            form.AddField("attributes[3]", "sco");
            form.AddField("actions[3]", "ADD");
            form.AddField("types[3]", "N");
            form.AddField("values[3]", increment.ToString());

            form.AddField("returnValues", "ALL_NEW");

            // The "secret" field is produced from the player's username and Common.KEY; the same
            // pattern appears on the set and delete forms.
            form.AddField("secret", Common.EncryptString(
                    SyncManager.MyUsername,
                    Common.KEY
                ));

            WWW updateRequest = new WWW("https://leaderboard-backend.example/UpdateItemReturn.php", form);
            yield return updateRequest;

            // A transport error or a body of exactly "ERROR" counts as failure; any other body is
            // parsed.
            if (string.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR")
            {
                JSONNode responseData = null;
                // -1 marks "no total parsed". It stays -1 unless the first element of "data"
                // carries a parsable "sco", and in that case the callback reports false.
                long newScore = -1;
                if (Utils.TryParseJSON(updateRequest.text, out responseData) &&
                    responseData["data"] != null && responseData["data"].AsArray != null && responseData["data"].AsArray.Count > 0)
                {
                    JSONNode score = responseData["data"].AsArray[0];

                    if (score["sco"] != null && long.TryParse(score["sco"], out newScore))
                    {
                        // Same cache update rule as the direct path: non-tournament totals replace
                        // MyScores with day and week reset, tournament totals go to the
                        // tournaments cache.
                        if (!IsTournament(leaderboard))
                        {
                            MyScores[leaderboard] = new DynamoScoreData(newScore, 0, 0, now);
                        }
                        else
                        {
                            TournamentsManager.myTournamentsData[leaderboard] = new MyTournamentData(0, (int)newScore, "t");
                        }
                    }
                }


                Common.Log("Increment Score for leaderboard " + leaderboard + " completed correctly: " + newScore);

                if (callback != null)
                {
                    callback(newScore != -1);
                }
            }
            else
            {
                Common.Log("Increment Score for leaderboard " + leaderboard + " failed.\n" + updateRequest.error + "\n" + updateRequest.text);
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Writes all three score values for a leaderboard at once. When forceDate is given it is
        /// used as the write time and Common.GetNow is skipped.
        /// </summary>
        public static void SetScore(string leaderboard, long scoreAll, long scoreDay, long scoreWeek, Action<bool> callback, DateTime? forceDate = null)
        {
            if (forceDate == null)
            {
                Common.GetNow((now) =>
                {
                    ProceedSetScore(leaderboard, scoreAll, scoreDay, scoreWeek, callback, now);
                });
            }
            else
            {
                ProceedSetScore(leaderboard, scoreAll, scoreDay, scoreWeek, callback, forceDate.Value);
            }
        }

        /// <summary>
        /// Builds the full entry, updates the local caches, then saves the entry directly or
        /// through the form path.
        /// </summary>
        private static void ProceedSetScore(string leaderboard, long scoreAll, long scoreDay, long scoreWeek, Action<bool> callback, DateTime now)
        {
            Common.Init();

            if (!Common.IsInited || leaderboard == null)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            Common.Log("Called Set Score for leaderboard " + leaderboard);

            LeaderboardEntry entry = new LeaderboardEntry();
            entry.le = leaderboard;
            entry.day = scoreDay;
            entry.wek = scoreWeek;
            entry.sco = scoreAll;
            entry.dat = Utils.ToTimeStamp(now);
            entry.id = SyncManager.MyUsername;
            entry.Name = GetMyName();
            entry.Pic = GetMyPic();
            // The local cache is updated before the remote save and whether or not it later
            // succeeds. The empty catch swallows any exception from that update, so the save still
            // goes ahead.
            try
            {
                if (entry.id == SyncManager.MyUsername)
                {
                    if (!IsTournament(leaderboard))
                    {
                        // Converting the timestamp back to a DateTime gives the lastSent that
                        // GetMyPosition later compares with the current day or week window.
                        MyScores[leaderboard] = new DynamoScoreData(entry.sco, entry.day, entry.wek, Utils.FromTimeStamp(entry.dat));
                    }
                    else
                    {
                        TournamentsManager.myTournamentsData[leaderboard] = new MyTournamentData(0, (int)entry.sco, "t");
                    }
                }
            }
            catch { }

            if (!Common.usePHP)
            {
                // SaveAsync writes the whole entry, replacing any previous item with the same (id,
                // le), unlike the ADD used by IncrementScore.
                Common.context.SaveAsync<LeaderboardEntry>(entry, (AmazonDynamoDBResult result) =>
                {
                    if (result.Exception == null)
                    {
                        Common.Log("Set Score for leaderboard " + leaderboard + " completed correctly.");
                        if (callback != null)
                        {
                            callback(true);
                        }
                    }
                    else
                    {
                        Common.LogError("Set Score for leaderboard " + leaderboard + " exception:\n" + result.Exception.Message);
                        Common.usePHP = true;
                        // Retries with the same now, so the form write carries the same "dat" as
                        // the failed direct write.
                        ProceedSetScore(leaderboard, scoreAll, scoreDay, scoreWeek, callback, now);
                    }
                }, null);
            }
            else
            {
                Common.mono.StartCoroutine(_SetScore(leaderboard, entry, callback));
            }
        }

        /// <summary>
        /// Posts the entry's own form fields plus the secret; success requires a body of exactly
        /// "OK".
        /// </summary>
        private static IEnumerator _SetScore(string leaderboard, LeaderboardEntry entry, Action<bool> callback)
        {
            WWWForm form = entry.ToWWW();
            form.AddField("secret", Common.EncryptString(
                    SyncManager.MyUsername,
                    Common.KEY
                ));

            WWW saveRequest = new WWW("https://leaderboard-backend.example/SaveItem.php", form);
            yield return saveRequest;

            if (string.IsNullOrEmpty(saveRequest.error) && saveRequest.text == "OK")
            {
                Common.Log("Set Score PHP for leaderboard " + leaderboard + " completed correctly.");
                if (callback != null)
                {
                    callback(true);
                }
            }
            else
            {
                Common.Log("Set Score PHP for leaderboard " + leaderboard + " failed.");
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Any name other than the five fixed leaderboard names counts as a tournament. For example
        /// "n15" is a normal leaderboard, while any other name routes writes into
        /// TournamentsManager.myTournamentsData.
        /// </summary>
        private static bool IsTournament(string leaderboard)
        {
            return leaderboard != "Single Player Production" && 
                leaderboard != "Multiplayer Production" && 
                leaderboard != "Abbandoni Production" && 
                leaderboard != "n15" && 
                leaderboard != "Fortunato Production";
        }

        /// <summary>
        /// Key for cachedResults, for example "Multiplayer Production-ResetDaily-False" for a top
        /// list and the same with "True" for a list fetched by ids.
        /// </summary>
        private static string CacheKey(string leaderboard, LeaderboardType limits, bool friends)
        {
            return leaderboard + "-" + limits.ToString() + "-" + friends.ToString();
        }

        /// <summary>
        /// Projection for direct queries: id, nam, pic and sco are requested whatever the
        /// LeaderboardType, so day and week scores are not read back.
        /// </summary>
        private static List<string> CreateAttributesToGet(LeaderboardType limits)
        {
            List<string> r = new List<string>()
            {
                "id",
                "nam",
                "pic"
            };

            r.Add("sco");

            return r;
        }

        /// <summary>
        /// Adds a "dat" BETWEEN condition from GetLimits. If GetLimits returns null (any
        /// LeaderboardType outside the three handled), the filter has no date condition.
        /// </summary>
        private static QueryFilter CreateQueryFilter(LeaderboardType limits, DateTime now)
        {
            QueryFilter r = new QueryFilter();

            long[] limitsValues = GetLimits(limits, now);

            if (limitsValues != null && limitsValues.Length == 2)
            {
                r.AddCondition("dat", QueryOperator.Between, new List<AttributeValue>()
                {
                    new AttributeValue()
                    {
                        N = limitsValues[0].ToString()
                    },
                    new AttributeValue()
                    { 
                        N = limitsValues[1].ToString()
                    }
                });
            }

            return r;
        }

        /// <summary>
        /// Maps a LeaderboardType to an inclusive [start, end] timestamp pair, or null for
        /// unhandled types.
        /// </summary>
        private static long[] GetLimits(LeaderboardType limits, DateTime now)
        {
            long[] llimits = null;

            switch (limits)
            {
                case LeaderboardType.ResetDaily:
                    llimits = GetDayLimits(now);
                    break;
                case LeaderboardType.ResetWeekly:
                    llimits = GetWeekLimits(now);
                    break;
                case LeaderboardType.Normal:
                    // All-time window: from timestamp 1 up to a full day after now, so every
                    // positive stamp up to then is included. GetMyPosition passes now.Date here,
                    // which puts the end at tomorrow's midnight.
                    llimits = new long[] { 1, Utils.ToTimeStamp(now.AddDays(1)) };
                    break;
                default:
                    break;
            }

            return llimits;
        }

        private static string SelectIndex(LeaderboardType limits)
        {
            return DYNAMO_GSI_INDEX_FULL_LEADERBOARD;
        }

        /// <summary>
        /// Fetches the top max entries of a leaderboard, optionally limited to the current day or
        /// week by "dat". internalLimit sets the page size of the direct query and is used only by
        /// the retries below.
        /// </summary>
        public static void GetScores(string leaderboard, int max, LeaderboardType limits, Action<List<LeaderboardEntry>> callback, bool ignoreCache = false, int internalLimit = -1)
        {
            Common.Init();

            Common.Log("Called Get Scores top " + max + " for leaderboard " + leaderboard + " " + limits.ToString() + " friends false");

            List<LeaderboardEntry> ret = new List<LeaderboardEntry>();

            // A cached list is returned only when its size equals max exactly; ignoreCache skips
            // the cache entirely.
            if (cachedResults.ContainsKey(CacheKey(leaderboard, limits, false)) && cachedResults[CacheKey(leaderboard, limits, false)].Count == max && !ignoreCache)
            {
                Common.Log("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends false returned from cache.");
                if (callback != null)
                {
                    callback(cachedResults[CacheKey(leaderboard, limits, false)]);
                }
                return;
            }

            Common.GetNow((now) =>
            {
                // With no client or no leaderboard name, the callback gets an empty list rather
                // than a failure signal.
                if (!Common.IsInited || leaderboard == null)
                {
                    if (callback != null)
                    {
                        callback(ret);
                    }
                }
                else if (!Common.usePHP)
                {
                    // The direct query runs on a thread-pool thread because the loop below blocks
                    // while it waits for each page.
                    Threading.ThreadPool.QueueUserWorkItem((t) =>
                    {
                        bool catched = false;
                        int retryWithLimit = -1;

                        try
                        {
                            QueryFilter filter = CreateQueryFilter(limits, now);
                            // The "le" equality is added as a filter condition alongside the "dat"
                            // range.
                            filter.AddCondition("le", QueryOperator.Equal, new DynamoDBEntry[] { leaderboard });

                            List<string> attrs = CreateAttributesToGet(limits);

                            string index = SelectIndex(limits);

                            QueryOperationConfig config = new QueryOperationConfig()
                            {
                                IndexName = index,
                                AttributesToGet = attrs,
                                Select = SelectValues.SpecificAttributes,
                                BackwardSearch = true,
                                Limit = max,
                                Filter = filter
                            };

                            // Each retry asks for smaller pages, which can let a failing read go
                            // through.
                            if (internalLimit != -1)
                            {
                                config.Limit = internalLimit;
                            }

                            AsyncSearch<LeaderboardEntry> result = Common.context.FromQueryAsync<LeaderboardEntry>(config);

                            bool go = true;

                            // Pulls one page at a time until max entries are gathered, the search
                            // is exhausted or an error occurs. Filters apply after a page is read,
                            // so a page can bring fewer matches than its limit and the loop keeps
                            // going.
                            while (ret.Count < max && !result.IsDone && !catched)
                            {
                                go = false;
                                result.GetNextSetAsync((AmazonDynamoDBResult<List<LeaderboardEntry>> resultSet) =>
                                {
                                    if (resultSet.Exception == null)
                                    {
                                        Common.Log("Got result");
                                        if (resultSet.Result != null)
                                        {
                                            Common.Log("Got set " + resultSet.Result.Count);
                                            foreach (LeaderboardEntry entry in resultSet.Result)
                                            {
                                                ret.Add(entry);
                                                if (ret.Count >= max)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Only an unmarshalling error steps down the page-size
                                        // ladder: unlimited becomes 10, 10 becomes 3, and 3 leaves
                                        // -1. Any other error, or any other internalLimit, also
                                        // leaves -1, which leads to the form fallback below.
                                        if (resultSet.Exception.GetType() == typeof(AmazonUnmarshallingException))
                                        {
                                            if (internalLimit == -1)
                                            {
                                                retryWithLimit = 10;
                                            }
                                            else if (internalLimit == 10)
                                            {
                                                retryWithLimit = 3;
                                            }
                                            else if (internalLimit == 3)
                                            {
                                                retryWithLimit = -1;
                                            }
                                        }

                                        catched = true;

                                        Common.LogError("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends false exception:\n" + resultSet.Exception.Message);
                                    }

                                    go = true;
                                }, null);

                                // Blocks this worker until the page callback sets go. ret and
                                // catched are only changed inside that callback, so the loop never
                                // reads them while they are being written.
                                while (!go)
                                {
                                    Threading.Thread.Sleep(20);
                                }
                            }
                        }
                        catch
                        {
                            Common.LogError("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends false exception");
                            // A synchronous exception leaves retryWithLimit at -1, so it falls
                            // back to the form path like a failed page.
                            catched = true;
                        }

                        if (retryWithLimit == -1)
                        {
                            Threader.RunOnUIThread(() =>
                            {
                                if (!catched)
                                {
                                    Common.Log("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends false completed correctly.");
                                    if (callback != null)
                                    {
                                        callback(ret);
                                    }
                                }
                                else
                                {
                                    // The fallback call passes no internalLimit, so the form query
                                    // uses max as its limit.
                                    Common.usePHP = true;
                                    GetScores(leaderboard, max, limits, callback, ignoreCache);
                                }
                            });
                        }
                        else
                        { 
                            // The value is at least 1 before it is used as a page limit; the
                            // ladder only yields 10 or 3 here.
                            if (retryWithLimit < 1)
                            {
                                retryWithLimit = 1;
                            }

                            Common.Log("Get Scores From leaderboard retry with limit " + retryWithLimit);
                            // The retry starts over with a new empty list and its own
                            // Common.GetNow call, and is made from the worker thread, not the UI
                            // thread.
                            GetScores(leaderboard, max, limits, callback, ignoreCache, retryWithLimit);
                        }
                    });
                }
                else
                {
                    // The callback of _GetScores runs even when the request fails, with an empty
                    // list.
                    Common.mono.StartCoroutine(_GetScores(leaderboard, now, max, limits, callback, ignoreCache));
                }
            });
        }

        /// <summary>
        /// Looks up the given user ids in one leaderboard and returns their entries with a positive
        /// score, highest first. No date window is applied and max only enters the cache check.
        /// </summary>
        public static void GetScores(string leaderboard, int max, LeaderboardType limits, List<string> ids, Action<List<LeaderboardEntry>> callback, bool ignoreCache = false, int internalLimit = -1)
        {
            Common.Init();

            Common.Log("Called Get Scores top " + max + " for leaderboard " + leaderboard + " " + limits.ToString() + " friends true");

            List<LeaderboardEntry> ret = new List<LeaderboardEntry>();

            // A null or empty id list completes at once with an empty result, before the cache
            // check or any time lookup.
            if (ids == null || ids.Count == 0)
            {
                if (callback != null)
                {
                    callback(ret);
                }
                return;
            }

            // ids is known to be non-null here, so this always uses the "True" cache key.
            if (cachedResults.ContainsKey(CacheKey(leaderboard, limits, ids != null)) && cachedResults[CacheKey(leaderboard, limits, ids != null)].Count == max && !ignoreCache)
            {
                Common.Log("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends " + (ids != null) + " returned from cache.");
                if (callback != null)
                {
                    callback(cachedResults[CacheKey(leaderboard, limits, ids != null)]);
                }
                return;
            }

            Common.GetNow((now) =>
            {
                if (!Common.IsInited || leaderboard == null)
                {
                    if (callback != null)
                    {
                        callback(ret);
                    }
                }
                else if (!Common.usePHP)
                {
                    Threading.ThreadPool.QueueUserWorkItem((t) =>
                    {
                        List<string> list = new List<string>();
                        // Ids are copied into a working list through AddOnce, and batches consume
                        // this copy, not the caller's list.
                        foreach (string id in ids)
                        {
                            list.AddOnce(id);
                        }

                        bool go = false;

                        bool catched = false;

                        while (list.Count > 0 && !catched)
                        {
                            try
                            {
                                go = false;
                                BatchGet<LeaderboardEntry> get = Common.context.CreateBatchGet<LeaderboardEntry>();

                                // Takes keys from the end of the list and removes them, stopping
                                // at 100 keys, the most DynamoDB accepts in one batch get. For
                                // example 250 ids run as batches of 100, 100 and 50.
                                for (int i = list.Count - 1; i >= 0; i--)
                                {
                                    // Hash key is the user id and range key the leaderboard name,
                                    // matching the table's (id, le) key.
                                    get.AddKey(list[i], leaderboard);
                                    list.RemoveAt(i);
                                    if (get.Keys.Count == 100)
                                    {
                                        break;
                                    }
                                }

                                get.ExecuteAsync((AmazonDynamoDBResult results) =>
                                {
                                    if (results.Exception != null)
                                    {
                                        Common.LogError("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends true exception:\n" + results.Exception.Message);
                                        catched = true;
                                    }
                                    else
                                    {
                                        Common.Log("Get Scores From leaderboard " + leaderboard + " " + limits.ToString() + " friends true completed correctly.");

                                        if (get.Results != null)
                                        {
                                            foreach (LeaderboardEntry entry in get.Results)
                                            {
                                                // Entries with a score of 0 or less are left out, so
                                                // users without a real score do not appear.
                                                if (entry.sco > 0)
                                                {
                                                    ret.AddOnce(entry);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A successful call with no result set is treated as
                                            // an error and sends the whole lookup to the form
                                            // path.
                                            catched = true;
                                        }
                                    }

                                    go = true;
                                }, null);

                                // Same polling wait as the query path: each batch must finish
                                // before the next one starts.
                                while (!go)
                                {
                                    Threading.Thread.Sleep(20);
                                }
                            }
                            catch
                            {
                                catched = true;
                            }
                        }

                        Threader.RunOnUIThread(() =>
                        {
                            if (!catched)
                            {
                                if (callback != null)
                                {
                                    // The sort runs only when a callback exists, just before the
                                    // list is handed over.
                                    ret.Sort(new ScoreComparer(ScoreComparer.Direction.Desc));
                                    callback(ret);
                                }
                            }
                            else
                            {
                                Common.usePHP = true;
                                // After a failure every id is requested again through the form
                                // path; entries from batches that had already succeeded are
                                // discarded with the old list.
                                GetScores(leaderboard, max, limits, ids, callback, ignoreCache);
                            }
                        });
                    });
                }
                else
                {
                    Common.mono.StartCoroutine(_GetScores(leaderboard, now, max, limits, ids, callback, ignoreCache));
                }
            });
        }

        /// <summary>
        /// Builds the form for the backend query. Conditions are indexed 0 to 2: le equality, a
        /// positive-score condition chosen by type, and the dat range.
        /// </summary>
        private static WWWForm QueryForm(string leaderboard, DateTime now, int max, LeaderboardType limits)
        {
            WWWForm form = new WWWForm();

            long[] llimits = GetLimits(limits, now);

            string index = SelectIndex(limits);

            form.AddField("table", TABLE_NAME);

            form.AddField("key[0]", "le");
            form.AddField("comp[0]", "EQ");
            form.AddField("vtype[0]", "S");
            form.AddField("value[0]", leaderboard);

            // Unlike the direct path, the form query also requires a positive "day" or "wek" for
            // daily or weekly boards, or a positive "sco" for all-time.
            switch (limits)
            {
                case LeaderboardType.ResetDaily:
                    form.AddField("key[1]", "day");
                    form.AddField("comp[1]", "GT");
                    form.AddField("vtype[1]", "N");
                    form.AddField("value[1]", "0");
                    break;
                case LeaderboardType.ResetWeekly:
                    form.AddField("key[1]", "wek");
                    form.AddField("comp[1]", "GT");
                    form.AddField("vtype[1]", "N");
                    form.AddField("value[1]", "0");
                    break;
                case LeaderboardType.Normal:
                    form.AddField("key[1]", "sco");
                    form.AddField("comp[1]", "GT");
                    form.AddField("vtype[1]", "N");
                    form.AddField("value[1]", "0");
                    break;
                default:
                    break;
            }

            // The date condition is added only for the three handled types, the same as
            // CreateQueryFilter.
            if (llimits != null && llimits.Length == 2)
            {
                form.AddField("key[2]", "dat");
                form.AddField("comp[2]", "BETWEEN");
                form.AddField("vtype[2]", "N");
                form.AddField("value[2][0]", llimits[0].ToString());
                form.AddField("value[2][1]", llimits[1].ToString());
            }

            form.AddField("limit", max);
            form.AddField("backward", "true");
            form.AddField("index", index);

            return form;
        }

        /// <summary>
        /// Form-path top-list query. Always calls back, with an empty list on a transport error, an
        /// "ERROR" body or unparsable JSON.
        /// </summary>
        private static IEnumerator _GetScores(string leaderboard, DateTime now, int max, LeaderboardType limits, Action<List<LeaderboardEntry>> callback, bool ignoreCache = false)
        {
            WWW getRequest = new WWW("http://leaderboard-backend.example/Query.php", QueryForm(leaderboard, now, max, limits));
            yield return getRequest;

            List<LeaderboardEntry> results = new List<LeaderboardEntry>();

            if (string.IsNullOrEmpty(getRequest.error) && getRequest.text != "ERROR")
            {
                Common.Log("Get Scores PHP From leaderboard " + leaderboard + " " + limits.ToString() + " friends false completed correctly.");

                JSONNode jsonUser = null;
                if (Utils.TryParseJSON(getRequest.text, out jsonUser) && jsonUser["data"] != null)
                {
                    JSONArray scores = jsonUser["data"].AsArray;

                    foreach (JSONNode s in scores)
                    {
                        LeaderboardEntry score = new LeaderboardEntry(s);
                        // Rows without an id or leaderboard name are skipped. Order is kept as the
                        // backend returns it, with no sort here.
                        if (!string.IsNullOrEmpty(score.id) && !string.IsNullOrEmpty(score.le))
                        {
                            results.Add(score);
                        }
                    }
                }
            }

            if (callback != null)
            {
                callback(results);
            }
        }

        /// <summary>
        /// Builds the batch-lookup form: each id adds one value[0][] and one value[1][] field, so
        /// the n-th id pairs with the n-th copy of the leaderboard name. All ids go in one post; no
        /// batching by 100 happens on this path.
        /// </summary>
        private static WWWForm BatchGetForm(string leaderboard, DateTime now, int max, LeaderboardType limits, List<string> ids)
        {
            WWWForm form = new WWWForm();

            long[] llimits = GetLimits(limits, now);

            string index = SelectIndex(limits);

            form.AddField("table", TABLE_NAME);

            form.AddField("key[0]", "id");
            form.AddField("comp[0]", "EQ");
            form.AddField("vtype[0]", "S");

            form.AddField("key[1]", "le");
            form.AddField("comp[1]", "EQ");
            form.AddField("vtype[1]", "S");

            for (int i = 0; i < ids.Count; i++)
            {
                form.AddField("value[0][]", ids[i]);
                form.AddField("value[1][]", leaderboard);
            }

            form.AddField("limit", max);
            form.AddField("backward", "true");
            form.AddField("index", index);

            return form;
        }

        /// <summary>
        /// Form-path id lookup. The callback always receives a list sorted by score descending,
        /// empty on any failure.
        /// </summary>
        private static IEnumerator _GetScores(string leaderboard, DateTime now, int max, LeaderboardType limits, List<string> ids, Action<List<LeaderboardEntry>> callback, bool ignoreCache = false)
        {
            WWW getRequest = new WWW("http://leaderboard-backend.example/GetItems.php", BatchGetForm(leaderboard, now, max, limits, ids));
            yield return getRequest;

            List<LeaderboardEntry> results = new List<LeaderboardEntry>();

            // Here any body containing "ERROR" counts as a failure, while the query path checks
            // for an exact "ERROR" body.
            if (string.IsNullOrEmpty(getRequest.error) && !getRequest.text.Contains("ERROR"))
            {
                Common.Log("Get Scores PHP From leaderboard " + leaderboard + " " + limits.ToString() + " friends true completed correctly.");
                Common.Log(getRequest.text);

                JSONNode jsonUser = null;

                if (Utils.TryParseJSON(getRequest.text, out jsonUser) && jsonUser["data"] != null)
                {
                    JSONArray scores = jsonUser["data"].AsArray;

                    foreach (JSONNode s in scores)
                    {
                        LeaderboardEntry score = new LeaderboardEntry(s);
                        // Same positive-score rule as the direct batch lookup, with duplicates
                        // added through AddOnce.
                        if (!string.IsNullOrEmpty(score.id) && !string.IsNullOrEmpty(score.le) && score.sco > 0)
                        {
                            results.AddOnce(score);
                        }
                    }
                }
            }
            else
            {
                Common.Log("Get Scores PHP From leaderboard " + leaderboard + " " + limits.ToString() + " friends error\n" + getRequest.error + " " + getRequest.text);
            }

            if (callback != null)
            {
                results.Sort(new ScoreComparer(ScoreComparer.Direction.Desc));
                callback(results);
            }
        }

        /// <summary>
        /// Placeholder row for "no position": score -1, rank "-", label "IO", and the local picture
        /// or "-".
        /// </summary>
        private static LeaderboardElement VoidMe()
        {
            SocialProfile sp = UsersManager.PreferredLocalSocialData();

            string Pic = "-";

            if (sp != null)
            {
                Pic = StorageUser.SafeGet(sp.pic);
            }

            return new LeaderboardElement(-1, "-", "IO", Pic);
        }

        /// <summary>
        /// Builds the player's own row for a displayed leaderboard. The rank is exact when the
        /// player is in the list; otherwise the cached score is used with a rank like "50+" for a
        /// 50-entry list.
        /// </summary>
        public static LeaderboardElement GetMyPosition(string leaderboardName, List<LeaderboardElement> leaderboard, LeaderboardType limits = LeaderboardType.Normal)
        {
            SocialProfile sp = UsersManager.PreferredLocalSocialData();

            string Pic = "-";

            if (sp != null)
            {
                Pic = StorageUser.SafeGet(sp.pic);
            }

            int i;
            // List order is taken as rank order, so index 0 becomes rank "1". This scan runs
            // outside the try below.
            for (i = 0; i < leaderboard.Count; i++)
            {
                if (leaderboard[i].id.Equals(SyncManager.MyUsername))
                {
                    return new LeaderboardElement(leaderboard[i].score, (i + 1).ToString(), "IO", Pic);
                }
            }

            try
            {
                if (MyScores != null && MyScores.ContainsKey(leaderboardName))
                {
                    long score = -1;
                    // The cached value for the requested period is used; for example a ResetDaily
                    // view reads scoreDay, which is 0 after any IncrementScore and so gives the
                    // placeholder.
                    switch (limits)
                    {
                        case LeaderboardType.Normal:
                            score = MyScores[leaderboardName].scoreAll;
                            break;
                        case LeaderboardType.ResetDaily:
                            score = MyScores[leaderboardName].scoreDay;
                            break;
                        case LeaderboardType.ResetWeekly:
                            score = MyScores[leaderboardName].scoreWeek;
                            break;
                        default:
                            return VoidMe();
                    }

                    if (score > 0)
                    {
                        DateTime now = DateTime.Now;
                        // Common.today replaces the device clock when Common.realTimeLastDate is
                        // not -1.
                        if (Common.realTimeLastDate != -1)
                        {
                            now = Common.today;
                        }

                        var limitsValue = GetLimits(limits, now.Date);

                        long at = Utils.ToTimeStamp(MyScores[leaderboardName].lastSent);

                        // The cached score counts only if it was last sent inside the current
                        // window. A migrated score dated a month back passes for Normal but not
                        // for a daily or weekly window.
                        if (at >= limitsValue[0] && at <= limitsValue[1])
                        {
                            return new LeaderboardElement(score, (leaderboard.Count + "+"), "IO", Pic);
                        }
                        else
                        {
                            return VoidMe();
                        }
                    }
                    else
                    {
                        return VoidMe();
                    }
                }
                else if (TournamentsManager.myTournamentsData != null && TournamentsManager.myTournamentsData.ContainsKey(leaderboardName))
                {
                    long score = TournamentsManager.myTournamentsData[leaderboardName].score;
                    if (score > 0)
                    {
                        return new LeaderboardElement(score, (leaderboard.Count + "+"), "IO", Pic);
                    }
                    else
                    {
                        return VoidMe();
                    }
                }
                else
                {
                    return VoidMe();
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex.Message + ex.StackTrace);
                return VoidMe();
            }
        }
        /// <summary>
        /// Deletes one user's item on a leaderboard and, when that user is the local player,
        /// removes the matching local cache entry.
        /// </summary>
        public static void DeleteScore(string username, string leaderboard, Action<bool> callback)
        {
            Common.Init();

            Common.Log("Called Delete Score for " + username + " in leaderboard " + leaderboard);

            // leaderboard is not checked here; only a null username or an uninitialised client
            // fails early.
            if (!Common.IsInited || username == null)
            {
                Threader.RunOnUIThread(() =>
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                });
                return;
            }

            if (!Common.usePHP)
            {
                // Deletes by hash key username and range key leaderboard.
                Common.context.DeleteAsync<LeaderboardEntry>(username, leaderboard, (AmazonDynamoDBResult result) =>
                {
                    DeleteScoreCallback(username, leaderboard, result, callback);
                }, null);
            }
            else
            {
                Common.mono.StartCoroutine(_DeleteScore(username, leaderboard, (s) =>
                {
                    if (s)
                    {
                        Common.Log("Delete Score PHP for " + username + " in leaderboard " + leaderboard + " completed correctly.");
                        
                        // Local caches change only for the player's own deletions, and only one
                        // cache is touched: MyScores first, tournaments only if MyScores lacks the
                        // name.
                        if (username == SyncManager.MyUsername)
                        {
                            if (MyScores.ContainsKey(leaderboard))
                            {
                                MyScores.Remove(leaderboard);
                            }
                            else if (TournamentsManager.myTournamentsData.ContainsKey(leaderboard))
                            {
                                TournamentsManager.myTournamentsData.Remove(leaderboard);
                            }
                        }
                    }
                    else
                    {
                        Common.LogError("Delete Score PHP for " + username + " in leaderboard " + leaderboard + " error");
                    }

                    if (callback != null)
                    {
                        callback(s);
                    }
                }));
            }
        }

        /// <summary>
        /// Handles the direct delete result. On error it sets the shared flag and calls DeleteScore
        /// again, which then takes the form path.
        /// </summary>
        private static void DeleteScoreCallback(string username, string leaderboard, AmazonDynamoDBResult result, Action<bool> callback)
        {
            if (result.Exception != null)
            {
                Common.LogError("Delete Score for " + username + " in leaderboard " + leaderboard + " exception:\n" + result.Exception.Message);
                Common.usePHP = true;
                DeleteScore(username, leaderboard, callback);
            }
            else
            {
                Common.Log("Delete Score for " + username + " in leaderboard " + leaderboard + " completed correctly.");

                if (username == SyncManager.MyUsername)
                {
                    if (MyScores.ContainsKey(leaderboard))
                    {
                        MyScores.Remove(leaderboard);
                    }
                    else if (TournamentsManager.myTournamentsData.ContainsKey(leaderboard))
                    {
                        TournamentsManager.myTournamentsData.Remove(leaderboard);
                    }
                }

                // Only the callback is moved to the UI thread; the cache removal above runs on the
                // thread that delivered the result.
                Threader.RunOnUIThread(() =>
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                });
            }
        }

        /// <summary>
        /// Delete form identifies the item by its two typed key fields.
        /// </summary>
        private static WWWForm DeleteForm(string id, string leaderboard)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);
            form.AddField("key[0]", "id");
            form.AddField("vtype[0]", "S");
            form.AddField("value[0]", id);
            form.AddField("key[1]", "le");
            form.AddField("vtype[1]", "S");
            form.AddField("value[1]", leaderboard);

            return form;
        }

        private static IEnumerator _DeleteScore(string id, string leaderboard, Action<bool> callback)
        {
            WWWForm form = DeleteForm(id, leaderboard);
            // Unlike the other forms, the secret here comes from the id being deleted, not the
            // local player's username.
            form.AddField("secret", Common.EncryptString(
                    id,
                    Common.KEY
                ));
            WWW req = new WWW("https://leaderboard-backend.example/DeleteItem.php", form);
            yield return req;

            // Success requires a body of exactly "OK"; anything else, including a transport error,
            // reports false.
            if (string.IsNullOrEmpty(req.error) && req.text == "OK")
            {
                if (callback != null)
                {
                    callback(true);
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }
    }
}
