/*
 * Keeps one record per device in a remote table and mirrors it in prefs under FALLBACK_PREF
 * through the thisDevice property. The record holds the ad-free expiry ticks, the owned packs,
 * progress, start time and best score. Each operation first tries the DynamoDB SDK client from
 * Common. After MAX_ATTEMPS failures it flips the shared Common.usePHP flag and starts over with a
 * form POST whose JSON reply MiniJSON parses, and every later operation then takes that path too.
 * A load must finish (LoadedUser true) before AddPurchase proceeds, and setting LoadedUser resends
 * any start or score parked in prefs by earlier failures.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Amazon;
using Amazon.Runtime;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.DataModel;
using System.Threading;

using MiniJSON;

namespace Daltebex.Dynamo
{
    /// <summary>
    /// Every member is static, so all callers share one cached record, one loaded flag and one
    /// retry mode.
    /// </summary>
    public class IAPDBManager
    {
        /// <summary>
        /// Table named by every batch get and UpdateItemRequest, and sent as the "table" form field
        /// on the fallback path.
        /// </summary>
        public const string TABLE_NAME = "Scopa_IAP";
        /// <summary>
        /// Prefs key holding the cached record as the string that IAPEntry's string constructor
        /// reads. Its mere presence makes IsPaidUser true, and CreateMergedEntry folds it into
        /// every load.
        /// </summary>
        public const string FALLBACK_PREF = "iapFullJson";
        /// <summary>
        /// Attempts per path: five SDK tries, then the flag flips and five fallback tries, so one
        /// operation can issue up to ten requests before it gives up.
        /// </summary>
        public const int MAX_ATTEMPS = 5;

        /// <summary>
        /// Holds start ticks whose final ReportStart failed. LoadedUser's setter resends them, and
        /// any successful ReportStart deletes the key.
        /// </summary>
        private const string PREF_KEY_START_TO_SEND = "startToSendPref";
        /// <summary>
        /// Score and leaderboard milliseconds parked by a failed SendLeaderboardScore. Both keys
        /// must exist for the resend in LoadedUser's setter to run.
        /// </summary>
        private const string PREF_KEY_SCORE_TO_SEND = "prefScoreToSend";
        private const string PREF_KEY_SCORE_TO_SEND_G = "prefScoreToSendG";

        /// <summary>
        /// Backing field. It is set true when a load ends with data, with an empty id list, or
        /// after every attempt on both paths failed.
        /// </summary>
        private static bool _LoadedUser = false;
        /// <summary>
        /// Raised each time LoadedUser is set to true, after the parked resends have been started.
        /// </summary>
        public static event Action OnUserLoaded;

        /// <summary>
        /// The cached record has no backing field; reads and writes go straight to prefs.
        /// </summary>
        public static IAPEntry thisDevice
        {
            get
            {
                // Each read builds a new IAPEntry from the stored string, so edits to a returned
                // object are lost unless a whole entry is assigned back. That is why the report
                // methods rebuild and assign a full entry.
                if (BetterPrefs.HasKey(FALLBACK_PREF))
                    return new IAPEntry(BetterPrefs.GetString(FALLBACK_PREF, string.Empty));
                else
                    return null;
            }
            private set
            {
                // Null removes the stored string, which also turns IsPaidUser false.
                if (value == null)
                {
                    if (BetterPrefs.HasKey(FALLBACK_PREF))
                        BetterPrefs.DeleteKey(FALLBACK_PREF);
                }
                else
                {
                    // Writing the entry is left to the entry itself.
                    value.SaveToDisk();
                }
            }
        }

        public static bool UserHasPack(string packID)
        {
            // The IsPaidUser test comes first so packs is only read when a cached record exists.
            return (IsPaidUser && thisDevice.packs.Contains(packID));
        }

        public static bool LoadedUser
        {
            get
            {
                return _LoadedUser;
            }
            private set
            {
                // The flag is stored before the resends and the event, so OnUserLoaded handlers
                // already see true. Setting false only clears the flag.
                _LoadedUser = value;
                if (value)
                {
                    // Resends a score left by a failed leaderboard submission. saveUser false
                    // keeps the server reply from replacing the record the load just merged.
                    if (BetterPrefs.HasKey(PREF_KEY_SCORE_TO_SEND) && BetterPrefs.HasKey(PREF_KEY_SCORE_TO_SEND_G))
                    {
                        ReportScore(0, "b_n15", BetterPrefs.GetLong(PREF_KEY_SCORE_TO_SEND, 0L), false);
                        SendLeaderboardScore(BetterPrefs.GetLong(PREF_KEY_SCORE_TO_SEND, 0L), BetterPrefs.GetLong(PREF_KEY_SCORE_TO_SEND_G, 0L));
                    }
                    if (BetterPrefs.HasKey(PREF_KEY_START_TO_SEND))
                    {
                        // Resends start ticks left by a ReportStart that failed on both paths.
                        // Because the key is s_n15, the public overload first writes the ticks
                        // into the cached record when one exists.
                        ReportStart("s_n15", BetterPrefs.GetLong(PREF_KEY_START_TO_SEND, 0L), null, false);
                    }

                    if (OnUserLoaded != null)
                        OnUserLoaded();
                }
            }
        }


        /*  * * * * * * * * * * * * * 
         *     LOAD IAP DATA   
         *  * * * * * * * * * * * * * */

        static public void LoadData(List<string> devices)
        {
            // devices lists the record ids to fetch and merge. If Common does not initialise, the
            // method returns without touching LoadedUser, so AddPurchaseWait keeps waiting.
            Common.Init();
            if (!Common.IsInited)
                return;

            // Reset first so AddPurchase calls made during this load wait for its result.
            LoadedUser = false;
            // Nothing to fetch: the user is marked loaded at once and the cached record stays as
            // it is.
            if (devices == null || devices.Count == 0)
            {
                LoadedUser = true;
                return;
            }
            LoadData(0, devices);
        }

        static private void LoadData(int attempt, List<string> ids)
        {
        	Debug.Log("LoadData1");
            Common.Log("Called Load IAP data " + String.Join(",", ids.ToArray()) + " " + attempt);
            // Retry ladder: after MAX_ATTEMPS SDK failures, switch the shared flag to the fallback
            // and restart at 0. After MAX_ATTEMPS fallback failures, mark the user loaded anyway,
            // keeping the previous cached record, so waiters are released.
            if (attempt >= MAX_ATTEMPS)
            {
            	Debug.Log("LoadData2");
                if (!Common.usePHP)
                {
                    Common.usePHP = true;
                    LoadData(0, ids);
                }
                else
                {
                    LoadedUser = true;
                }

                return;
            }
            else
            {
            	Debug.Log("LoadData3");
                if (!Common.usePHP)
                {
                	Debug.Log("LoadData4");
                    // The worker removes ids as it batches them, so it works on a copy and ids
                    // stays whole for retries.
                    var devices = new List<string>(ids);
                    // Gathers items from each successful chunk. Each attempt starts with a new
                    // list, so a failed attempt's partial results are dropped.
                    var res = new List<IAPEntry>();

                    // The loop below blocks while waiting for each chunk, so it runs on a pool
                    // thread rather than the UI thread.
                    ThreadPool.QueueUserWorkItem(delegate (object t)
                    {
                    	Debug.Log("LoadData5");
    					bool go = false;
    					bool catched = false;
                        try
                        {
                        	Debug.Log("LoadData6");
	                        // One batch get per pass; catched ends the loop after the first
	                        // failing chunk.
	                        while (devices.Count > 0 && !catched)
	                        {
	                            go = false;
	                            var listLoads = Common.context.CreateBatchGet<IAPEntry>();
	                            // Takes ids from the end of the list, at most 100 per batch. For
	                            // 250 ids the passes fetch 100, 100 and then 50.
	                            for (int i = devices.Count - 1; i >= 0; i--)
	                            {
	                                listLoads.AddKey(devices[i]);
	                                devices.RemoveAt(i);
	                                if (listLoads.Keys.Count == 100)
	                                    break;
	                            }
	    					
	                            // The callback either stores the chunk's items or marks failure,
	                            // and sets go in both cases so the wait below always ends.
	                            listLoads.ExecuteAsync(delegate (AmazonDynamoDBResult result)
	                            {
	                                if (result.Exception != null)
	                                {
	    								catched = true;
	                                    Common.LogError("Chunk Load IAP Data exception:\n" + result.Exception.Message);
	                                }
	                                else
	                                {
	                                    Common.Log("Chunk Load IAP Data completed correctly.");
	    								foreach (IAPEntry item in listLoads.Results)
	                                    {
	                                        res.Add(item);
	                                    }
	                                }
	                                    	
	    							go = true;
	                            });
	    					
	    						// Polls every 20 ms until the chunk callback has run, which makes
	    						// the chunks run one after another.
	    						while (!go)
	    							Thread.Sleep(20);
	                        }
	                    }
	                    catch
	                    {
	                        // An exception while building or running a batch counts as a failed
	                        // attempt.
	                        catched = true;
	                    }

						Debug.Log("LoadData7");
	                    // Merging, saving and retrying run on the UI thread, and a retry queues a
	                    // fresh worker from there.
	                    Threader.RunOnUIThread(delegate ()
	                    {
	                    	Debug.Log("LoadData8");
	                    	if (!catched)
	                        {
	                            // Merges the fetched items with the local copy. The result is null
	                            // when nothing was fetched and no local copy exists, and storing
	                            // null clears the cache.
	                            thisDevice = CreateMergedEntry(res);
	                            LoadedUser = true;
	                            Common.Log(String.Format("Load IAP Data final device {0}", (thisDevice != null) ? thisDevice.ToString() : "not found"));
                                Anal.LogGADimension (IsPaidUser ? "Spender" : "NonSpender");
	                        }
	                        else
	                        {
	                            // Any failed chunk makes the whole id list be fetched again.
	                            LoadData(attempt + 1, ids);
	                        }
	                    });
	                });
                }
                else
                {
                	Debug.Log("LoadData8 ");
    				Debug.Log("Check0 " + attempt + " " + ids.Count);
                    Debug.Log("Check1: " + Common.mono.ToString());
                    Debug.Log("Check2");
                    // The fallback path runs as a coroutine on Common.mono.
                    Common.mono.StartCoroutine(_LoadData(attempt, ids));
                }

                return;
            }
        }

        /// <summary>
        /// Folds the fetched records and the local cached one into a single record for this device.
        /// Returns null only when there is nothing to fold.
        /// </summary>
        static private IAPEntry CreateMergedEntry(List<IAPEntry> entries)
        {
            if (BetterPrefs.HasKey(FALLBACK_PREF))
            {
                // The local copy contributes only progress, start and best score. Its ad expiry
                // and packs are cleared, so those two come only from fetched records.
                var iap = new IAPEntry(BetterPrefs.GetString(FALLBACK_PREF, string.Empty));
                iap.adsUntil = 0;
                iap.packs = new List<string>();
                entries.Add(iap);
            }

            Common.Log("Creating Merged Entry " + entries.Count);
            IAPEntry res = null;
            if (entries.Count > 0)
            {
                // Seeds: progress -1, so any entry with progress 0 or more wins; start at
                // DateTime.MinValue ticks; best score 0.
                res = new IAPEntry();
                // The merged record is keyed to this device's identifier, whichever ids were
                // loaded.
                res.deviceID = SystemInfo.deviceUniqueIdentifier;
                res.adsUntil = 0;
                res.packs = new List<string>();
                res.progressN15 = -1;
                res.startN15 = DateTime.MinValue.Ticks;
                res.bestScoreN15 = 0;

                foreach (var entry in entries)
                {
                    Common.Log("Merging " + entry.ToString());
                    // The latest ad expiry wins.
                    if (entry.adsUntil > res.adsUntil)
                        res.adsUntil = entry.adsUntil;

                    // The highest non-negative progress wins and brings its own start, and on a
                    // tie the later start wins. Entries (3, start 100), (3, start 200) and (2,
                    // start 500) merge to progress 3 with start 200.
                    if (entry.progressN15 >= 0 && entry.progressN15 > res.progressN15) // new max
                    {
                        res.progressN15 = entry.progressN15;
                        res.startN15 = entry.startN15;
                    }
                    else if (entry.progressN15 >= 0 && entry.progressN15 == res.progressN15 
                        && entry.startN15 > res.startN15)
                    {
                        res.startN15 = entry.startN15;
                    }

                    try
                    {
                        // The largest positive best score wins. new DateTime throws for tick
                        // values outside DateTime's range, and the empty catch skips such a score
                        // instead of failing the merge.
                        if (entry.bestScoreN15 > 0)
                        {
                            if ((DateTime.MaxValue - (new DateTime(entry.bestScoreN15))).TotalSeconds > 0 &&
                                entry.bestScoreN15 > res.bestScoreN15)
                            {
                                res.bestScoreN15 = entry.bestScoreN15;
                            }
                        }
                    } catch
                    {
                    }

                    // Packs from every entry are gathered into the merged list through AddOnce.
                    foreach (var pack in entry.packs)
                    {
                        res.packs.AddOnce(pack);
                    }
                }
            }
            Common.Log(String.Format("Result {0}", (res != null) ? res.ToString() : "not found"));
            return res;
        }

        /// <summary>
        /// Fallback load: a form POST naming the table, the key attribute id of type S, and the ids
        /// as repeated value[0][] fields.
        /// </summary>
        static IEnumerator _LoadData(int attempt, List<string> devices)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            /* KEY FIELD */
            form.AddField("key[0]", "id");
            form.AddField("vtype[0]", "S");

            /* VALUES */
            int i = 0;
            // The form carries at most the first 100 ids; this path does not batch.
            while (i < devices.Count && i < 100)
            {
                form.AddField("value[0][]", devices[i]);
                i++;
            }
            WWW getRequest = new WWW("http://iap-backend.example/GetItems.php", form);
            yield return getRequest;

            // Success needs both no transport error and a body other than the literal ERROR.
            if (String.IsNullOrEmpty(getRequest.error) && getRequest.text != "ERROR")
            {
                Dictionary<string, object> responseData = null;
                try
                {
                    // Malformed JSON is handled like a reply without a data list and leads to a
                    // retry.
                    responseData = Json.Deserialize(getRequest.text) as Dictionary<string, object>;
                }
                catch
                {
                    responseData = null;
                }
                // The expected reply is an object whose data member is a list of item objects.
                if (responseData != null && responseData.ContainsKey("data") && responseData["data"] is List<object>)
                {
                    var entries = new List<IAPEntry>();
                    Dictionary<string, object> mE = null;
                    foreach (var e in responseData["data"] as List<object>)
                    {
                        // Each item is serialised back to JSON because IAPEntry is built from a
                        // string on this path.
                        mE = e as Dictionary<string, object>;
                        if (mE != null)
                            entries.Add(new IAPEntry(Json.Serialize(mE)));
                    }

                    thisDevice = CreateMergedEntry(entries);
                    LoadedUser = true;
                    Common.Log(String.Format("PHP Load IAP data {0} completed correctly. {1}", SystemInfo.deviceUniqueIdentifier, (thisDevice != null) ? thisDevice.ToString() : "not found"));

                }
                else
                {
                    Common.LogError("PHP Load IAP data " + SystemInfo.deviceUniqueIdentifier + " error");
                    // The retry goes back through LoadData, which decides whether to try again,
                    // switch paths or give up.
                    LoadData(attempt + 1, devices);
                }
            }
            else
            {
                Common.LogError("PHP Load IAP data " + SystemInfo.deviceUniqueIdentifier + " error");
                LoadData(attempt + 1, devices);
            }
        }

        public static bool IsPaidUser
        {
            get
            {
                // True whenever a cached record exists, whether or not it holds packs or ad time.
                return thisDevice != null;
            }
        }

        public static bool AdsDisabled
        {
            get
            {
                // Ads stay off while the stored expiry date, compared by calendar day, is today or
                // later; 0 means none. An expiry of tomorrow at 08:00 counts for all of today and
                // tomorrow.
                return IsPaidUser && thisDevice.adsUntil > 0 && (new DateTime(thisDevice.adsUntil)).Date >= AppLoader.SafeNow.Date;
            }
        }

        
        /*  * * * * * * * * * * * * * 
         *     ADD PURCHASE   
         *  * * * * * * * * * * * * * */

        static public void AddPurchase(string pack, long days, Action<bool> callback)
        {
            // days is the ad-free length to add and may be 0 for a pack-only purchase. Negative
            // days or failed initialisation report false at once.
            Common.Log("Called AddPurchase for days " + days);
            Common.Init();
            if (!Common.IsInited || days < 0)
            {
                if (callback != null) callback(false);
                return;
            }

            // The write waits for a finished load because the ad update depends on the cached
            // expiry.
            Common.mono.StartCoroutine(AddPurchaseWait(pack, days, callback));
        }

        static private IEnumerator AddPurchaseWait(string pack, long days, Action<bool> callback)
        {
            // Polls once per frame; if no load ever completes, the write never starts and the
            // callback is not called.
            while (!LoadedUser)
                yield return null;

            AddPurchase(0, pack, days, callback);
        }

        static private void AddPurchase(int attempt, string pack, long days, Action<bool> callback)
        {
            // Same two-path retry ladder as LoadData; false is reported only after both paths
            // fail.
            if (attempt >= MAX_ATTEMPS)
            {
                if (!Common.usePHP)
                {
                    Common.usePHP = true;
                    AddPurchase(0, pack, days, callback);
                }
                else
                {
                    if (callback != null) callback(false);
                }

                return;
            }

            if (!Common.usePHP)
            {
                var request = new UpdateItemRequest();
                request.TableName = TABLE_NAME;
                // The record key is this device's identifier, whatever ids LoadData fetched.
                request.Key["id"] = new AttributeValue(SystemInfo.deviceUniqueIdentifier);

                if (days > 0)
                {
                    request.AttributeUpdates["ad"] = new AttributeValueUpdate();

                    // With no record or an expired one, an absolute expiry of now plus days is
                    // PUT. Otherwise the length in ticks is ADDed to the stored expiry, so the
                    // remaining time is kept.
                    if (thisDevice == null || thisDevice.adsUntil < AppLoader.SafeNow.Ticks)
                    {
                        request.AttributeUpdates["ad"].Value = new AttributeValue { N = AppLoader.SafeNow.AddDays(days).Ticks.ToString() };
                        request.AttributeUpdates["ad"].Action = AttributeAction.PUT;
                    }
                    else
                    {
                        // DateTime(0).AddDays(days).Ticks equals days times 864,000,000,000, so 30
                        // days adds 25,920,000,000,000 ticks.
                        request.AttributeUpdates["ad"].Value = new AttributeValue { N = new DateTime(0).AddDays(days).Ticks.ToString() };
                        request.AttributeUpdates["ad"].Action = AttributeAction.ADD;
                    }
                }

                if (!String.IsNullOrEmpty(pack))
                {
                    // The pack goes into the sf string set with ADD, which extends the existing
                    // set instead of replacing it.
                    request.AttributeUpdates["sf"] = new AttributeValueUpdate();
                    request.AttributeUpdates["sf"].Value = new AttributeValue();
                    request.AttributeUpdates["sf"].Value.SS.Add(pack);
                    request.AttributeUpdates["sf"].Action = AttributeAction.ADD;
                }

                // ALL_NEW makes the reply carry the whole updated item, which then becomes the
                // cached record.
                request.ReturnValues = ReturnValue.ALL_NEW;

                Common.client.UpdateItemAsync(request, delegate (AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result)
                {
                    // The SDK callback is handled on the UI thread before the cache or the
                    // caller's callback is touched.
                    Threader.RunOnUIThread(delegate ()
                    {
                        if (result.Exception == null && result.Response.Attributes != null)
                        {
                            Common.Log("AddPurchase for days " + days + " completed correctly");
                            thisDevice = new IAPEntry(result.Response.Attributes);
                            if (callback != null) callback(true);
                        }
                        else
                        {
                            Common.LogError("AddPurchase for days " + days + " exception:\n" + result.Exception.Message);
                            // Retries with the next attempt number; the ladder at the top decides
                            // when to switch paths.
                            AddPurchase(attempt + 1, pack, days, callback);
                        }
                    });
                });
            }
            else
            {
                Common.mono.StartCoroutine(_AddPurchase(attempt, pack, days, callback));
            }
        }

        /// <summary>
        /// Fallback purchase sends the same update as indexed form fields. The pack uses index 0
        /// and the ad expiry index 1, so either index may be absent.
        /// </summary>
        static IEnumerator _AddPurchase(int attempt, string pack, long days, Action<bool> callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            /* KEYS */
            form.AddField("keys[0]", "id");
            form.AddField("kTypes[0]", "S");
            form.AddField("kValues[0]", SystemInfo.deviceUniqueIdentifier);

            /* ATTRIBUTES, TYPES, ACTIONS AND VALUES */
            if (!String.IsNullOrEmpty(pack))
            {
                form.AddField("attributes[0]", "sf");
                form.AddField("types[0]", "SS");
                form.AddField("actions[0]", "ADD");
                form.AddField("values[0]", pack);
            }
            if (days > 0)
            {
                form.AddField("attributes[1]", "ad");
                form.AddField("types[1]", "N");
                // Same choice between PUT and ADD as on the SDK path.
                if (thisDevice == null || thisDevice.adsUntil < AppLoader.SafeNow.Ticks)
                {
                    form.AddField("actions[1]", "PUT");
                    form.AddField("values[1]", AppLoader.SafeNow.AddDays(days).Ticks.ToString());
                }
                else
                {
                    form.AddField("actions[1]", "ADD");
                    form.AddField("values[1]", new DateTime(0).AddDays(days).Ticks.ToString());
                }
            }
            form.AddField("returnValues", "ALL_NEW");
            // The secret field carries the device identifier passed through Common.EncryptString
            // with Common.KEY.
            form.AddField("secret", Common.EncryptString(UnityEngine.SystemInfo.deviceUniqueIdentifier, Common.KEY));

            WWW updateRequest = new WWW("http://iap-backend.example/UpdateItemReturn.php", form);
            yield return updateRequest;

            if (String.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR")
            {
                var responseData = (Json.Deserialize(updateRequest.text) as Dictionary<string, object>);
                Dictionary<string, object> resultData = null;
                if (responseData != null && responseData.ContainsKey("data") && responseData["data"] is List<object>)
                {
                    // The reply's data list must hold at least one object, and the first one
                    // becomes the cached record.
                    if ((responseData["data"] as List<object>).Count > 0 &&
                    (resultData = ((responseData["data"] as List<object>)[0]) as Dictionary<string, object>) != null)
                    {
                        thisDevice = new IAPEntry(Json.Serialize(resultData));
                        Common.Log("PHP AddPurchase for days " + days + " completed correctly");
                        if (callback != null) callback(true);
                    }
                    else
                    {
                        Common.LogError("PHP AddPurchase " + SystemInfo.deviceUniqueIdentifier + " error");
                        AddPurchase(attempt + 1, pack, days, callback);
                    }
                }
                else
                {
                    Common.LogError("PHP AddPurchase " + SystemInfo.deviceUniqueIdentifier + " error");
                    AddPurchase(attempt + 1, pack, days, callback);
                }
            }
            else
            {
                Common.LogError("PHP AddPurchase " + SystemInfo.deviceUniqueIdentifier + " error");
                AddPurchase(attempt + 1, pack, days, callback);
            }
        }


        /*  * * * * * * * * * * * * * 
         *     REPORT PROGRESS   
         *  * * * * * * * * * * * * * */

        public static void ReportProgress(string progressKey, int? finalValue, Action<bool> callback)
        {
            // instant cache
            if (thisDevice != null && progressKey == "n15")
            {
                // Updates the cache before the server answers, using finalValue if given or else
                // one more than the cached progress. Only the n15 key is mirrored into
                // progressN15, and other keys go to the server only.
                thisDevice = new IAPEntry() { 
                    deviceID = thisDevice.deviceID, 
                    packs = thisDevice.packs, 
                    progressN15 = (finalValue.HasValue) ? finalValue.Value : (thisDevice.progressN15+1),
                    startN15 = thisDevice.startN15,
                    bestScoreN15 = thisDevice.bestScoreN15,
                    adsUntil = thisDevice.adsUntil
                };
            }

            ReportProgress(0, progressKey, finalValue, callback);
        }

        private static void ReportProgress(int attempt, string progressKey, int? finalValue, Action<bool> callback)
        {
            Common.Log("Called ReportProgress for pack " + progressKey + " " + attempt);
            // False is reported only after both paths fail. The early cache update is not rolled
            // back.
            if (attempt >= MAX_ATTEMPS)
            {
                if (!Common.usePHP)
                {
                    Common.usePHP = true;
                    ReportProgress(0, progressKey, finalValue, callback);
                }
                else
                {
                    if (callback != null) callback(false);
                }

                return;
            }

            if (!Common.usePHP)
            {
                var request = new UpdateItemRequest();
                request.TableName = TABLE_NAME;
                request.Key["id"] = new AttributeValue(SystemInfo.deviceUniqueIdentifier);
                request.AttributeUpdates[progressKey] = new AttributeValueUpdate();
                // With finalValue the server value is PUT. Without it, ADD 1 increments the stored
                // number, matching the cache step in the public overload.
                if (finalValue.HasValue)
                {
                    request.AttributeUpdates[progressKey].Action = AttributeAction.PUT;
                    request.AttributeUpdates[progressKey].Value = new AttributeValue { N = finalValue.Value.ToString() };
                }
                else
                {
                    request.AttributeUpdates[progressKey].Action = AttributeAction.ADD;
                    request.AttributeUpdates[progressKey].Value = new AttributeValue { N = "1" };
                }
                request.ReturnValues = ReturnValue.ALL_NEW;

                Common.client.UpdateItemAsync(request, delegate (AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result)
                {
                    Threader.RunOnUIThread(delegate ()
                    {
                        if (result.Exception == null && result.Response.Attributes != null)
                        {
                            Common.Log("ReportProgress for pack " + progressKey + " completed correctly");
                            // The server's item replaces the cached one, overriding the early
                            // local value.
                            thisDevice = new IAPEntry(result.Response.Attributes);
                            if (callback != null) callback(true);
                        }
                        else
                        {
                            Common.LogError("ReportProgress for pack " + progressKey + " exception:\n" + result.Exception.Message);
                            ReportProgress(attempt + 1, progressKey, finalValue, callback);
                        }
                    });
                });
            }
            else
            {
                Common.mono.StartCoroutine(_ReportProgress(attempt, progressKey, finalValue, callback));
            }
        }

        /// <summary>
        /// Fallback progress write uses the same PUT-or-ADD choice, and the reply is handled the
        /// same way as in _AddPurchase.
        /// </summary>
        static IEnumerator _ReportProgress(int attempt, string progressKey, int? finalValue, Action<bool> callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            /* KEY FIELD */
            form.AddField("keys[0]", "id");
            form.AddField("kTypes[0]", "S");
            form.AddField("kValues[0]", SystemInfo.deviceUniqueIdentifier);

            /* ATTRIBUTES, TYPES, ACTIONS AND VALUES */
            form.AddField("attributes[0]", progressKey);
            form.AddField("types[0]", "N");
            if (finalValue.HasValue)
            {
                form.AddField("actions[0]", "PUT");
                form.AddField("values[0]", finalValue.Value.ToString());
            }
            else
            {
                form.AddField("actions[0]", "ADD");
                form.AddField("values[0]", "1");
            }

            form.AddField("secret", Common.EncryptString(UnityEngine.SystemInfo.deviceUniqueIdentifier, Common.KEY));
            form.AddField("returnValues", "ALL_NEW");

            WWW updateRequest = new WWW("http://iap-backend.example/UpdateItemReturn.php", form);
            yield return updateRequest;

            if (String.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR")
            {
                var responseData = (Json.Deserialize(updateRequest.text) as Dictionary<string, object>);
                Dictionary<string, object> resultData = null;
                if (responseData != null && responseData.ContainsKey("data") && responseData["data"] is List<object>)
                {
                    if ((responseData["data"] as List<object>).Count > 0 &&
                    (resultData = ((responseData["data"] as List<object>)[0]) as Dictionary<string, object>) != null)
                    {
                        thisDevice = new IAPEntry(Json.Serialize(resultData));
                        Common.Log("PHP ReportProgress for pack " + progressKey + " completed correctly");
                        if (callback != null) callback(true);
                    }
                    else
                    {
                        Common.LogError("PHP ReportProgress for pack " + progressKey + " error");
                        ReportProgress(attempt + 1, progressKey, finalValue, callback);
                    }
                }
                else
                {
                    Common.LogError("PHP ReportProgress for pack " + progressKey + " error");
                    ReportProgress(attempt + 1, progressKey, finalValue, callback);
                }
            }
            else
            {
                Common.LogError("PHP ReportProgress for pack " + progressKey + " error");
                ReportProgress(attempt + 1, progressKey, finalValue, callback);
            }
        }


        /*  * * * * * * * * * * * * * 
         *     REPORT START   
         *  * * * * * * * * * * * * * */

        public static void ReportStart(string startKey, long ticksValue, Action<bool> callback, bool saveUser = true)
        {
            // instant cache
            if (thisDevice != null && startKey == "s_n15")
            {
                // Stores the start ticks in the cache at once. Only the s_n15 key is mirrored into
                // startN15.
                thisDevice = new IAPEntry()
                {
                    deviceID = thisDevice.deviceID,
                    packs = thisDevice.packs,
                    progressN15 = thisDevice.progressN15,
                    startN15 = ticksValue,
                    bestScoreN15 = thisDevice.bestScoreN15,
                    adsUntil = thisDevice.adsUntil
                };
            }

            ReportStart(0, startKey, ticksValue, callback, saveUser);
        }

        private static void ReportStart(int attempt, string startKey, long ticksValue, Action<bool> callback, bool saveUser)
        {
            Common.Log("Called ReportStart for pack " + startKey + " " + attempt);
            if (attempt >= MAX_ATTEMPS)
            {
                if (!Common.usePHP)
                {
                    Common.usePHP = true;
                    ReportStart(0, startKey, ticksValue, callback, saveUser);
                }
                else
                {
                    // Parks the ticks in prefs so the next completed load resends them; the
                    // callback still gets false.
                    BetterPrefs.SetLong(PREF_KEY_START_TO_SEND, ticksValue, true);
                    if (callback != null) callback(false);
                }

                return;
            }

            if (!Common.usePHP)
            {
                var request = new UpdateItemRequest();
                request.TableName = TABLE_NAME;
                request.Key["id"] = new AttributeValue(SystemInfo.deviceUniqueIdentifier);
                request.AttributeUpdates[startKey] = new AttributeValueUpdate();
                request.AttributeUpdates[startKey].Action = AttributeAction.PUT;
                request.AttributeUpdates[startKey].Value = new AttributeValue { N = ticksValue.ToString() };
                request.ReturnValues = ReturnValue.ALL_NEW;

                Common.client.UpdateItemAsync(request, delegate (AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result)
                {
                    Threader.RunOnUIThread(delegate ()
                    {
                        if (result.Exception == null && result.Response.Attributes != null)
                        {
                            Common.Log("ReportStart for pack " + startKey + " completed correctly");
                            // With saveUser false the cached record is left alone; LoadedUser's
                            // setter uses this for resends.
                            if (saveUser)
                                thisDevice = new IAPEntry(result.Response.Attributes);
                            // A successful send clears any parked start, including one left by an
                            // earlier failure.
                            if (BetterPrefs.HasKey(PREF_KEY_START_TO_SEND))
                                BetterPrefs.DeleteKey(PREF_KEY_START_TO_SEND);
                            if (callback != null) callback(true);
                        }
                        else
                        {
                            Common.LogError("ReportStart for pack " + startKey + " exception:\n" + result.Exception.Message);
                            ReportStart(attempt + 1, startKey, ticksValue, callback, saveUser);
                        }
                    });
                });
            }
            else
            {
                Common.mono.StartCoroutine(_ReportStart(attempt, startKey, ticksValue, callback, saveUser));
            }
        }

        /// <summary>
        /// Fallback start write: PUT of the ticks, with the same reply handling and parked-value
        /// cleanup as the SDK path.
        /// </summary>
        private static IEnumerator _ReportStart(int attempt, string startKey, long ticksValue, Action<bool> callback, bool saveUser)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            /* KEY FIELD */
            form.AddField("keys[0]", "id");
            form.AddField("kTypes[0]", "S");
            form.AddField("kValues[0]", SystemInfo.deviceUniqueIdentifier);

            /* ATTRIBUTES, TYPES, ACTIONS AND VALUES */
            form.AddField("attributes[0]", startKey);
            form.AddField("types[0]", "N");
            form.AddField("actions[0]", "PUT");
            form.AddField("values[0]", ticksValue.ToString());

            form.AddField("secret", Common.EncryptString(UnityEngine.SystemInfo.deviceUniqueIdentifier, Common.KEY));
            form.AddField("returnValues", "ALL_NEW");

            WWW updateRequest = new WWW("http://iap-backend.example/UpdateItemReturn.php", form);
            yield return updateRequest;

            if (String.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR")
            {
                var responseData = (Json.Deserialize(updateRequest.text) as Dictionary<string, object>);
                Dictionary<string, object> resultData = null;
                if (responseData != null && responseData.ContainsKey("data") && responseData["data"] is List<object>)
                {
                    if ((responseData["data"] as List<object>).Count > 0 &&
                    (resultData = ((responseData["data"] as List<object>)[0]) as Dictionary<string, object>) != null)
                    {
                        if (saveUser)
                            thisDevice = new IAPEntry(Json.Serialize(resultData));

                        if (BetterPrefs.HasKey(PREF_KEY_START_TO_SEND))
                            BetterPrefs.DeleteKey(PREF_KEY_START_TO_SEND);

                        Common.Log("PHP ReportStart for pack " + startKey + " completed correctly");
                        if (callback != null) callback(true);
                    }
                    else
                    {
                        Common.LogError("PHP ReportStart for pack " + startKey + " error");
                        ReportStart(attempt + 1, startKey, ticksValue, callback, saveUser);
                    }
                }
                else
                {
                    Common.LogError("PHP ReportStart for pack " + startKey + " error");
                    ReportStart(attempt + 1, startKey, ticksValue, callback, saveUser);
                }
            }
            else
            {
                Common.LogError("PHP ReportStart for pack " + startKey + " error");
                ReportStart(attempt + 1, startKey, ticksValue, callback, saveUser);
            }
        }


        /*  * * * * * * * * * * * * * 
         *      Utilities   
         *  * * * * * * * * * * * * * */
        public static void ReportRestart(string progressKey, Action<bool> callback)
        {
            // Sends one more than the cached progress as a final value, so the server PUTs it
            // rather than ADDing 1. It needs a cached record, because thisDevice is read without a
            // null check.
            ReportProgress(progressKey, thisDevice.progressN15 + 1, callback);
        }


        /*  * * * * * * * * * * * * * 
         *       SEND SCORE
         *  * * * * * * * * * * * * * */

        public static void SendScore(string key)
        {
            // Without a cached record there is no start time to measure from, so nothing is sent.
            if (thisDevice == null)
                return;

            // The score is DateTime.MaxValue minus the elapsed time, in ticks, so a shorter run
            // scores higher. A 10 s run gives 3155378975999999999 minus 100,000,000 ticks.
            var score = (DateTime.MaxValue - (AppLoader.SafeNow - new DateTime(thisDevice.startN15))).Ticks;
            // Only a score that beats the cached best is sent.
            if (score > thisDevice.bestScoreN15)
            {
                // The leaderboard value is the elapsed time in milliseconds: 10,000 for the 10 s
                // run.
                var gScore = (long)(AppLoader.SafeNow - new DateTime(thisDevice.startN15)).TotalMilliseconds;

                // saveUser true lets the server reply replace the cache, so the new best score is
                // kept.
                ReportScore(0, key, score, true);
                SendLeaderboardScore(score, gScore);
            }
        }

        static void SendLeaderboardScore(long score, long gScore)
        {
            // Submits under n15. On failure both values are parked in prefs for the resend in
            // LoadedUser's setter, and on success both parked keys are cleared.
            SyncManager.SendScore("n15", score,
                delegate (bool res2)
                {
                    if (!res2)
                    {
                        BetterPrefs.SetLong(PREF_KEY_SCORE_TO_SEND, score, true);
                        BetterPrefs.SetLong(PREF_KEY_SCORE_TO_SEND_G, gScore, true);
                    }
                    else
                    {
                        if (BetterPrefs.HasKey(PREF_KEY_SCORE_TO_SEND))
                            BetterPrefs.DeleteKey(PREF_KEY_SCORE_TO_SEND);
                        if (BetterPrefs.HasKey(PREF_KEY_SCORE_TO_SEND_G))
                            BetterPrefs.DeleteKey(PREF_KEY_SCORE_TO_SEND_G);
                    }
                }, false, true, null, gScore);
        }

        /// <summary>
        /// PUTs score under key. There is no callback, and after both paths fail the method simply
        /// stops.
        /// </summary>
        private static void ReportScore(int attempt, string key, long score, bool saveUser = true)
        {
            Common.Log("Called SendScore for pack " + key + " " + attempt);
            if (attempt >= MAX_ATTEMPS)
            {
                if (!Common.usePHP)
                {
                    Common.usePHP = true;
                    ReportScore(0, key, score, saveUser);
                }

                return;
            }

            if (!Common.usePHP)
            {
                var request = new UpdateItemRequest();
                request.TableName = TABLE_NAME;
                request.Key["id"] = new AttributeValue(SystemInfo.deviceUniqueIdentifier);
                request.AttributeUpdates[key] = new AttributeValueUpdate();
                request.AttributeUpdates[key].Action = AttributeAction.PUT;
                request.AttributeUpdates[key].Value = new AttributeValue { N = score.ToString() };
                request.ReturnValues = ReturnValue.ALL_NEW;

                Common.client.UpdateItemAsync(request, delegate (AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result)
                {
                    Threader.RunOnUIThread(delegate ()
                    {
                        if (result.Exception == null && result.Response.Attributes != null)
                        {
                            // saveUser false, as used by the resend on load, keeps the cached
                            // record unchanged.
                            if (saveUser)
                                thisDevice = new IAPEntry(result.Response.Attributes);
                            Common.Log("SendScore for pack " + key + " completed correctly " + thisDevice.bestScoreN15);
                        }
                        else
                        {
                            Common.LogError("SendScore for pack " + key + " exception:\n" + result.Exception.Message);
                            // Retries through the same ladder with the next attempt number.
                            ReportScore(attempt + 1, key, score, saveUser);
                        }
                    });
                });
            }
            else
            {
                Common.mono.StartCoroutine(_ReportScore(attempt, key, score, saveUser));
            }
        }

        /// <summary>
        /// Fallback score write: the same form layout and reply checks as the other updates, but
        /// nothing is reported back to a caller.
        /// </summary>
        static IEnumerator _ReportScore(int attempt, string key, long score, bool saveUser)
        {
            WWWForm form = new WWWForm();
            form.AddField("table", TABLE_NAME);

            /* KEY FIELD */
            form.AddField("keys[0]", "id");
            form.AddField("kTypes[0]", "S");
            form.AddField("kValues[0]", SystemInfo.deviceUniqueIdentifier);

            /* ATTRIBUTES, TYPES, ACTIONS AND VALUES */
            form.AddField("attributes[0]", key);
            form.AddField("types[0]", "N");
            form.AddField("actions[0]", "PUT");
            form.AddField("values[0]", score.ToString());

            form.AddField("secret", Common.EncryptString(UnityEngine.SystemInfo.deviceUniqueIdentifier, Common.KEY));
            form.AddField("returnValues", "ALL_NEW");

            WWW updateRequest = new WWW("http://iap-backend.example/UpdateItemReturn.php", form);
            yield return updateRequest;

            if (String.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR")
            {
                var responseData = (Json.Deserialize(updateRequest.text) as Dictionary<string, object>);
                Dictionary<string, object> resultData = null;
                if (responseData != null && responseData.ContainsKey("data") && responseData["data"] is List<object>)
                {
                    if ((responseData["data"] as List<object>).Count > 0 &&
                    (resultData = ((responseData["data"] as List<object>)[0]) as Dictionary<string, object>) != null)
                    {
                        if (saveUser)
                            thisDevice = new IAPEntry(Json.Serialize(resultData));

                        Common.Log("PHP SendScore for pack " + key + " completed correctly");
                    }
                    else
                    {
                        Common.LogError("PHP SendScore for pack " + key + " error");
                        ReportScore(attempt + 1, key, score, saveUser);
                    }
                }
                else
                {
                    Common.LogError("PHP SendScore for pack " + key + " error");
                    ReportScore(attempt + 1, key, score, saveUser);
                }
            }
            else
            {
                Common.LogError("PHP SendScore for pack " + key + " error");
                ReportScore(attempt + 1, key, score, saveUser);
            }
        }
    }
}
