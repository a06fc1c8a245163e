/*
 * Reads and writes player records, mappings from social-network profiles to user ids, and per-user
 * ANR string sets across three tables. Each operation tries the DynamoDB object-persistence
 * context or low-level client first, and otherwise posts forms to PHP endpoints from coroutines.
 * Public entry points call Common.Init and reject uninitialised state or missing input by invoking
 * the callback with false, null or an empty dictionary. They then branch on the shared static flag
 * Common.usePHP; when a DynamoDB call reports an exception, the handler sets that flag and
 * re-invokes the same public method, so that request and every later one go through the PHP path,
 * and nothing in this class sets the flag back. Batch reads run on a thread-pool worker that
 * blocks on each asynchronous page or batch, while results reach callers on the UI thread through
 * Threader or from a coroutine on Common.mono.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using SimpleJSON;
using UnityEngine;
using VelteVio;

namespace Daltebex.Dynamo
{
	public class UsersManager
	{
		/// <summary>
		/// Users table: items are keyed by id plus a range attribute st, and every lookup in this
		/// class fixes st to "0".
		/// </summary>
		public const string USERS_TABLE_NAME = "Scopa_Users";
		/// <summary>
		/// Social table: items are keyed by sID, which is the network prefix from
		/// SocialMapping.SocialPrefix followed by the profile ID, and point to a user id.
		/// </summary>
		public const string SOCIAL_TABLE_NAME = "Scopa_Social";
		/// <summary>
		/// ANR table: items are keyed by user id and hold a string set attribute anrs, which the
		/// update requests add to or remove from.
		/// </summary>
		public const string ANR_TABLE_NAME = "Scopa_ANRs";

		private const int MAX_QUERY = 1990;
		/// <summary>
		/// Group size for _BatchQuery: it starts this many social lookups at once and waits for all
		/// of them to answer before starting more.
		/// </summary>
		private const int QUERY_LENGTH = 35;

		/// <summary>
		/// Builds the PHP form for a single social-table key; value[0] carries the sID string,
		/// which the caller has already prefixed.
		/// </summary>
		private static WWWForm GetMappingForm(string sID)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.SOCIAL_TABLE_NAME);
			form.AddField ("key[0]", "sID");
			form.AddField ("vtype[0]", "S");
			form.AddField ("value[0]", sID);
			return form;
		}

		/// <summary>
		/// List variant: every sID is appended under value[0][], which the endpoint receives as an
		/// array, so one post covers the whole batch; the caller caps a batch at 100 entries.
		/// </summary>
		private static WWWForm GetMappingForm(List<string> sIDs)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.SOCIAL_TABLE_NAME);
			form.AddField ("key[0]", "sID");
			form.AddField ("vtype[0]", "S");
			for (int i = 0; i < sIDs.Count; i++) {
				form.AddField ("value[0][]", sIDs [i]);
			}
			return form;
		}

		/// <summary>
		/// Same layout as the single-key mapping form, but against the ANR table and keyed on id.
		/// </summary>
		private static WWWForm GetANRForm(string ID)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.ANR_TABLE_NAME);
			form.AddField ("key[0]", "id");
			form.AddField ("vtype[0]", "S");
			form.AddField ("value[0]", ID);
			return form;
		}

		/// <summary>
		/// Multi-key ANR form; _GetPushANRs passes at most 100 ids per call.
		/// </summary>
		private static WWWForm GetANRForm(List<string> IDs)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.ANR_TABLE_NAME);
			form.AddField ("key[0]", "id");
			form.AddField ("vtype[0]", "S");
			for (int i = 0; i < IDs.Count; i++) {
				form.AddField ("value[0][]", IDs[i]);
			}
			return form;
		}

		/// <summary>
		/// Composite-key form for the users table: key[0] is the hash key id and key[1] is the
		/// range key st, and both are typed as strings.
		/// </summary>
		private static WWWForm GetForm(string id, string skey)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.USERS_TABLE_NAME);
			form.AddField ("key[0]", "id");
			form.AddField ("vtype[0]", "S");
			form.AddField ("value[0]", id);
			form.AddField ("key[1]", "st");
			form.AddField ("vtype[1]", "S");
			form.AddField ("value[1]", skey);
			return form;
		}

		/// <summary>
		/// For each id it appends one value[0][] and one value[1][] entry, so the two arrays stay
		/// the same length and position n pairs ids[n] with skey. Ids a, b, c with skey "0" give
		/// value[0][] = a,b,c and value[1][] = 0,0,0.
		/// </summary>
		private static WWWForm GetForm(List<string> ids, string skey)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.USERS_TABLE_NAME);
			form.AddField ("key[0]", "id");
			form.AddField ("vtype[0]", "S");
			form.AddField ("key[1]", "st");
			form.AddField ("vtype[1]", "S");
			for (int i = 0; i < ids.Count; i++) {
				form.AddField ("value[0][]", ids [i]);
				form.AddField ("value[1][]", skey);
			}
			return form;
		}

		/// <summary>
		/// Equality query on a secondary index chosen by network: st must be "0" and the network's
		/// ID attribute must equal the profile ID after StorageUser.CleanID. A network other than
		/// the three handled by SocialQueryIndex sends a null index value.
		/// </summary>
		private static WWWForm QueryForm(SocialProfile profile)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.USERS_TABLE_NAME);
			var key = StorageUser.SocialProfileIDKey (profile.network);
			form.AddField ("index", SocialQueryIndex (profile.network));

			form.AddField ("key[0]", "st");
			form.AddField ("vtype[0]", "S");
			form.AddField ("value[0]", "0");
			form.AddField ("comp[0]", "EQ");


			form.AddField ("key[1]", key);
			form.AddField ("vtype[1]", "S");
			form.AddField ("value[1]", StorageUser.CleanID(profile.ID));
			form.AddField ("comp[1]", "EQ");
			return form;
		}

		/// <summary>
		/// Scan request that returns only id and si1 through si4, with one IN condition for each
		/// network that has at least one profile in the list. Condition indices are assigned
		/// consecutively, so a list holding only Twitter and Google+ profiles yields key[0] for
		/// Twitter and key[1] for Google+. Profiles on other networks are ignored, and an empty
		/// list produces a form with no conditions.
		/// </summary>
		private static WWWForm ScanForm(List<SocialProfile> users)
		{
			var form = new WWWForm();
			form.AddField ("table", UsersManager.USERS_TABLE_NAME);

			form.AddField ("toGet[]", "id");
			form.AddField ("toGet[]", "si1");
			form.AddField ("toGet[]", "si2");
			form.AddField ("toGet[]", "si3");
			form.AddField ("toGet[]", "si4");

			// Next free condition index; it is bumped only after a network actually adds a
			// condition.
			int i = 0;

			SocialNetwork net;

			List<string> args;

			net = SocialNetwork.Facebook;

			args = new List<string> ();

			foreach (var us in users) {
				if (us.network == net)
					args.Add (StorageUser.CleanID(us.ID));
			}

			// Skipped when no profile uses this network, so the form never contains an empty IN
			// list.
			if (args.Count > 0) {
				form.AddField ("key[" + i + "]", StorageUser.SocialProfileIDKey (net));
				form.AddField ("comp[" + i + "]", "IN");
				form.AddField ("vtype[" + i + "]", "S");
				foreach (string s in args) {
					form.AddField ("value[" + i + "][]", s);
				}
				i++;
			}

			net = SocialNetwork.Twitter;

			args = new List<string> ();

			foreach (var us in users) {
				if (us.network == net)
					args.Add (StorageUser.CleanID(us.ID));
			}

			if (args.Count > 0) {
				form.AddField ("key[" + i + "]", StorageUser.SocialProfileIDKey (net));
				form.AddField ("comp[" + i + "]", "IN");
				form.AddField ("vtype[" + i + "]", "S");
				foreach (string s in args) {
					form.AddField ("value[" + i + "][]", s);
				}
				i++;
			}

			net = SocialNetwork.GooglePlus;

			args = new List<string> ();

			foreach (var us in users) {
				if (us.network == net)
					args.Add (StorageUser.CleanID(us.ID));
			}

			if (args.Count > 0) {
				form.AddField ("key[" + i + "]", StorageUser.SocialProfileIDKey (net));
				form.AddField ("comp[" + i + "]", "IN");
				form.AddField ("vtype[" + i + "]", "S");
				foreach (string s in args) {
					form.AddField ("value[" + i + "][]", s);
				}
				i++;
			}
			
			return form;
		}
		
		#region CRUD

		/// <summary>
		/// Stamps LastEdit with SyncManager.Now and writes the whole record, then reports true on
		/// success. A null user or failed initialisation reports false without any network call.
		/// </summary>
		public static void SaveUser(StorageUser user, Action<bool> callback)
		{
			Common.Log ("Called Save User " + (user != null ? user.id : null));
			
			Common.Init ();
			
			if (!Common.IsInited || user == null) {
				if (callback != null)
					callback (false);
				
				return;
			}

			// Set before the branch, so the PHP retry after a DynamoDB failure stamps the record
			// again with a fresh time.
			user.LastEdit = SyncManager.Now;

			if (!Common.usePHP) {
				Common.context.SaveAsync<StorageUser> (user, (result) => {

					// The SDK callback is marshalled to the UI thread before any logging, flag
					// change or user callback runs.
					Threader.RunOnUIThread (() => {
						if (result.Exception != null) {
							Common.LogError ("Save User " + user.id + " exception:\n" + result.Exception.Message);
							
							// Once the shared flag is set, the recursive call takes the _SaveUser
							// branch, so it cannot loop back into DynamoDB.
							Common.usePHP = true;
							
							SaveUser (user, callback);
						} else {
							Common.Log ("Save User " + user.id + " completed correctly.");

							if (callback != null)
								callback (true);
						}
					});
				});
			} else {
				Common.mono.StartCoroutine (_SaveUser (user, callback));
			}
		}
		
		/// <summary>
		/// PHP save: posts the record's own form fields plus a secret derived from the user id
		/// through Common.EncryptString. Only an empty error together with a body of exactly "OK"
		/// counts as success.
		/// </summary>
		private static IEnumerator _SaveUser (StorageUser user, Action<bool> callback)
		{
			if (user == null) {
				if (callback != null)
					callback (false);
				yield break;
			}
			
			var form = user.ToWWW ();
			form.AddField ("secret", Common.EncryptString (user.id, Common.KEY));
			
			var saveRequest = new WWW ("https://api.example/SaveItem.php", form);

			yield return saveRequest;
			
			if (string.IsNullOrEmpty (saveRequest.error) && (saveRequest.text == "OK")) {
				Common.Log ("Save User " + user.id + " completed correctly.");

				if (callback != null)
					callback (true);
			} else {
				Common.LogError ("Save User " + user.id + " error:\n" + saveRequest.error + " " + saveRequest.text);
				
				if (callback != null)
					callback (false);
			}
		}

		/// <summary>
		/// Cached record for the signed-in player; it stays null until GetMe loads it or SetMe
		/// assigns it.
		/// </summary>
		private static StorageUser _Me;

		public static StorageUser Me {
			get {
				return _Me;
			}
		}

		/// <summary>
		/// Replaces the cache directly, with no network call; passing null makes the next GetMe
		/// load from the server.
		/// </summary>
		public static void SetMe (StorageUser user)
		{
			_Me = user;
		}
		
		/// <summary>
		/// Loads the record keyed by SyncManager.MyUsername with range "0" into _Me, unless a
		/// cached value exists and forceUpdate is false. A cache hit answers true immediately.
		/// </summary>
		public static void GetMe (Action<bool> callback, bool forceUpdate = false)
		{
			if (_Me != null && !forceUpdate) {
				Common.Log ("Get Me from cache");
				
				if (callback != null)
					callback (true);
			} else {
				
				Common.Init ();
				
				if (!Common.IsInited) {
					if (callback != null)
						callback (false);
					
					return;
				}
				
				Common.Log ("Called Get Me");

				if (!Common.usePHP) {

					Common.context.LoadAsync<StorageUser>(SyncManager.MyUsername, "0", (result) => {
						
						Threader.RunOnUIThread (() => {
							if (result.Exception != null) {
								Common.LogError ("Get Me exception:\n" + result.Exception.Message);
								
								// Cleared before the retry, so the recursive call skips the cache
								// even when forceUpdate was false.
								_Me = null;
								
								Common.usePHP = true;
								
								GetMe (callback, forceUpdate);
							} else {
								Common.Log ("Get Me completed corretly.");
								// The callback gets true whenever no exception occurred, whatever
								// result.Result holds.
								_Me = result.Result;
								if (callback != null)
									callback (true);
							}
						});
					});
				} else {
					// The PHP path reports true only when _GetUser produced a record; a missing
					// user leaves _Me null.
					Common.mono.StartCoroutine (_GetUser (SyncManager.MyUsername, (u) => {
						_Me = u;
						if (callback != null)
							callback (u != null);
					}));
				}
			}
		}
		
		/// <summary>
		/// Loads one user by id with range key "0" and hands the record, or null, to the callback.
		/// A null id or uninitialised state yields null immediately.
		/// </summary>
		public static void GetUser (string app42ID, Action<StorageUser> callback)
		{
			Common.Init ();
			
			Common.Log ("Called Get User " + app42ID);
			
			if (!Common.IsInited || app42ID == null) {
				if (callback != null)
					callback (null);
				
				return;
			}

			if (!Common.usePHP) {

				Common.context.LoadAsync<StorageUser>(app42ID, "0", (result) => {
					
					Threader.RunOnUIThread (() => {
						if (result.Exception != null) {
							Common.LogError ("Get User " + app42ID + " exception:\n" + result.Exception.Message);
							
							Common.usePHP = true;
							
							GetUser (app42ID, callback);
						} else {
							Common.Log ("Get User " + app42ID + " completed correctly.");
							if (callback != null)
								callback (result.Result);
						}
					});
				});
			} else {
								
				Common.mono.StartCoroutine (_GetUser (app42ID, (u) => {
					if (callback != null)
						callback (u);
				}));
			}
		}

		/// <summary>
		/// PHP read: posts the composite key (id, "0") and builds a StorageUser from the first
		/// element of the response's data array. A transport error, an "ERROR" body, unparsable
		/// JSON, or a record whose id StorageUser.IsSet rejects all yield null.
		/// </summary>
		private static IEnumerator _GetUser(string id, Action<StorageUser> callback)
		{
			var getRequest = new WWW ("https://api.example/GetItem.php", GetForm (id, "0"));
			
			yield return getRequest;
			
			StorageUser user = null;
			if (string.IsNullOrEmpty (getRequest.error) && (getRequest.text != "ERROR")) {
				JSONNode jsonUser = null;
				if (Utils.TryParseJSON (getRequest.text, out jsonUser)) {
					user = new StorageUser (jsonUser ["data"].AsArray [0]);
					Common.Log ("Get User " + id + " PHP completed correctly.");
					if(!StorageUser.IsSet(user.id))
						user = null;
				}
			}
			
			if (callback != null) {
				callback (user);
			}
		}
		#endregion
		#region Social
		/// <summary>
		/// Maps a network to the secondary index used by QueryForm and GetUserFromSocial; any other
		/// network returns null.
		/// </summary>
		private static string SocialQueryIndex(SocialNetwork n)
		{
			switch (n) {
				case SocialNetwork.Facebook:
					return "si1";
				case SocialNetwork.Twitter:
					return "si2";
				case SocialNetwork.GooglePlus:
					return "si3";
				default:
					return null;
			}
		}

		/// <summary>
		/// Finds the user record whose stored ID for the profile's network equals the cleaned
		/// profile ID, and passes the first match or null. The DynamoDB path queries that network's
		/// index on a worker thread; the PHP path posts QueryForm and keeps at most one result.
		/// </summary>
		public static void GetUserFromSocial (SocialProfile socialData, Action<StorageUser> callback)
		{
			Common.Init ();
			
			Common.Log ("Called Get User From Social " + (socialData != null ? socialData.network + " " + socialData.ID : "null"));
			
			if (!Common.IsInited || socialData == null) {
				if (callback != null)
					callback (null);
				
				return;
			}
			
			if (!Common.usePHP) {
				// Runs on a pool thread because the loop below blocks while it waits for each
				// asynchronous page.
				ThreadPool.QueueUserWorkItem((System.Object t) => {
					QueryFilter query = new QueryFilter ();
					
					var key = StorageUser.SocialProfileIDKey (socialData.network);
					query.AddCondition ("st", QueryOperator.Equal, "0");
					query.AddCondition (key, QueryOperator.Equal, StorageUser.CleanID(socialData.ID));
					
					QueryOperationConfig q = new QueryOperationConfig {
						IndexName = SocialQueryIndex (socialData.network),
						Filter = query,
						ConsistentRead = false
					};
					
					bool catched = false;
					StorageUser ret = null;
					bool go = false;
					try {
						var s = Common.context.FromQueryAsync<StorageUser> (q);

						// Fetches pages until the query is exhausted, a user is found or an error
						// occurs; ret and catched are written by the page callback and read here.
						while(!s.IsDone && ret == null && !catched) {
							go = false;
							// The callback is asked to run off the main thread, so it can set go
							// without depending on the UI loop while this worker sleeps.
							s.GetNextSetAsync ((resultSet) => {
								
								if (resultSet.Exception == null) {
									if (resultSet.Result != null) {
										// Takes the first non-null item on the page and stops
										// reading that page.
										foreach (StorageUser u in resultSet.Result) {
											if (u != null) {
												ret = u;
												break;
											}
										}
									}
								} else {
									catched = true;
									Common.LogError ("Get User From Social " + socialData.network + " " + socialData.ID + " exception:\n" + resultSet.Exception.Message + resultSet.Exception.StackTrace);
								}
								go = true;
							},new Amazon.Runtime.AsyncOptions{ExecuteCallbackOnMainThread = false});

							// Polls every 20 ms until the callback for this page has run, turning
							// the asynchronous call into a blocking step.
							while(!go) {
								Thread.Sleep(20);
							}
						}
					} catch {
						catched = true;
					}

					Threader.RunOnUIThread (() => {
						if (!catched) {
							Common.Log ("Get User From Social " + socialData.network + " " + socialData.ID + " completed correctly.\n" + (ret == null ? "NOT FOUND" : ret.id));
							if(callback != null)
								callback(ret);
						} else {
							Common.usePHP = true;
							
							GetUserFromSocial(socialData, callback);
						}
					});
				});
			} else {	
				// With a limit of 1, ParseMultiResults stops after the first record whose id is
				// set.
				Common.mono.StartCoroutine (_DoQuery (socialData, 1, (List<StorageUser> results) => {
					if(results.Count > 0)
					{
						if(callback != null)
							callback(results[0]);
					} else if(callback != null)
						callback(null);
				}));
			}
		}

		/// <summary>
		/// Writes a social-table item whose sID is the network prefix plus profile.ID and which
		/// points to forceUsername, or to SyncManager.MyUsername when that is null. Unlike the
		/// user-table queries, the ID is used as given rather than passed through CleanID.
		/// </summary>
		public static void AddSocialMapping (SocialProfile profile, Action<bool> callback, string forceUsername = null)
		{
			Common.Log ("Called Add Social Mapping " + profile.network + " " + profile.ID);
			
			Common.Init ();
			
			if (!Common.IsInited) {
				if (callback != null)
					callback (false);
				
				return;
			}

			// Resolved before the branch, so the PHP retry receives the same username explicitly.
			if (forceUsername == null) {
				forceUsername = SyncManager.MyUsername;
			}
			
			if (!Common.usePHP) {
				var mapping = new SocialMapping ();
				mapping.sID = SocialMapping.SocialPrefix (profile.network) + profile.ID;
				mapping.id = forceUsername;
				
				Common.context.SaveAsync<SocialMapping> (mapping, (result) => {
					Threader.RunOnUIThread (() => {
						if (result.Exception != null) {
							Common.LogError ("Save Social Mapping " + profile.network + " " + profile.name + " exception:\n" + result.Exception.Message);
							
							Common.usePHP = true;
							
							AddSocialMapping (profile, callback, forceUsername);

						} else {
							Common.Log ("Save Social Mapping " + profile.network + " " + profile.name + " completed correctly.");
							
							if (callback != null)
								callback (true);
						}
					});
				});
			} else {
				Common.mono.StartCoroutine (_AddSocialMapping (profile, callback, forceUsername));
			}
		}

		/// <summary>
		/// PHP version: posts the mapping's fields with a secret derived from the sID. Only an
		/// empty error and a body of "OK" count as success, and neither outcome is logged.
		/// </summary>
		private static IEnumerator _AddSocialMapping (SocialProfile profile, Action<bool> callback, string forceUsername)
		{
			SocialMapping mapping = new SocialMapping ();
			mapping.sID = SocialMapping.SocialPrefix (profile.network) + profile.ID;
			mapping.id = forceUsername;
			
			var form = mapping.ToWWW ();
			form.AddField ("secret", Common.EncryptString (mapping.sID, Common.KEY));
			
			var saveRequest = new WWW ("https://api.example/SaveItem.php", form);
			
			yield return saveRequest;
			
			if (string.IsNullOrEmpty (saveRequest.error) && saveRequest.text.Equals ("OK")) {				
				
				if (callback != null)
					callback (true);
			} else {
				
				if (callback != null)
					callback (false);
			}
		}

		/// <summary>
		/// Deletes the social-table item keyed by prefix plus profile.ID; the callback is optional
		/// and gets true only on a confirmed delete.
		/// </summary>
		public static void RemoveSocialMapping (SocialProfile profile, Action<bool> callback = null)
		{
			Common.Log ("Called Remove Social Mapping " + profile.network + " " + profile.ID);
			
			Common.Init ();
			
			if (!Common.IsInited) {
				if (callback != null)
					callback (false);
				
				return;
			}
			
			if (!Common.usePHP) {
				Common.context.DeleteAsync<SocialMapping> (SocialMapping.SocialPrefix (profile.network) + profile.ID,(result) => {
					Threader.RunOnUIThread (() => {
						if (result.Exception != null) {
							Common.LogError ("Remove Social Mapping " + profile.network + " " + profile.ID + " exception:\n" + result.Exception.Message);
							
							Common.usePHP = true;
							
							RemoveSocialMapping (profile, callback);
						} else {
							Common.Log ("Remove Social Mapping " + profile.network + " " + profile.ID + " completed correctly.");
							
							if (callback != null)
								callback (true);
						}
					});
				});
			} else {
				Common.mono.StartCoroutine (_RemoveSocialMapping (profile, callback));
			}
		}

		/// <summary>
		/// Posts the single-key mapping form with a secret computed from that same sID; success
		/// requires the body "OK".
		/// </summary>
		private static IEnumerator _RemoveSocialMapping (SocialProfile profile, Action<bool> callback)
		{
			var form = UsersManager.GetMappingForm (SocialMapping.SocialPrefix (profile.network) + profile.ID);
			form.AddField ("secret", Common.EncryptString (SocialMapping.SocialPrefix (profile.network) + profile.ID, Common.KEY));
			
			var req = new WWW ("https://api.example/DeleteItem.php", form);
			
			yield return req;
			
			if (string.IsNullOrEmpty (req.error) && (req.text == "OK")) {
				if (callback != null)
					callback (true);
			} else {
				if (callback != null)
					callback (false);
			}
		}

		//ANR
		public static void AddANRMapping (string user, string anr, Action<bool> callback)
		{
			// Adds anr to the user's anrs string set in the ANR table; an empty user or anr
			// reports false.
			Common.Init ();
			
			Common.Log ("Called Add ANRMapping for user " + user);
			
			if (!Common.IsInited || string.IsNullOrEmpty (user) || string.IsNullOrEmpty (anr)) {
				if (callback != null)
					callback (false);
				
				return;
			}
			
			if (!Common.usePHP) {
				// The request is built and sent on a pool thread, but the result still comes back
				// through the UI thread.
				ThreadPool.QueueUserWorkItem ((System.Object t) => {
					var requ = new Amazon.DynamoDBv2.Model.UpdateItemRequest ();
					requ.TableName = ANR_TABLE_NAME;

					requ.Key ["id"] = new Amazon.DynamoDBv2.Model.AttributeValue { S = user };
					
					requ.ExpressionAttributeValues [":a"] = new Amazon.DynamoDBv2.Model.AttributeValue {
						SS = new List<string> { anr }
					};

					// ADD with a one-element string set inserts anr into the set, creating the
					// item or attribute when missing; repeated calls leave a single copy because
					// sets hold distinct values.
					requ.UpdateExpression = "ADD anrs :a";

					Common.client.UpdateItemAsync (requ, (result) => {
						
						Threader.RunOnUIThread (() => {
							if (result.Exception == null) {
								Common.Log ("Add ANRMapping for user " + user + " completed correctly");
								
								if (callback != null)
									callback (true);
							} else {
								Common.Log ("Add ANRMapping for user " + user + " exception\n" + result.Exception.Message + result.Exception.StackTrace);
								Common.usePHP = true;
								AddANRMapping (user, anr, callback);
							}
						});
					});
				});
			} else {
				Common.mono.StartCoroutine (_AddANRMapping (user, anr, callback));
			}
		}

		/// <summary>
		/// PHP update: describes one attribute action with parallel indexed fields (attribute,
		/// action, type, value) against the key given in keys, kTypes and kValues. Success is any
		/// non-error body other than "ERROR", which is looser than the "OK" check used by saves and
		/// deletes.
		/// </summary>
		private static IEnumerator _AddANRMapping (string user, string anr, Action<bool> callback)
		{
			var form = new WWWForm();
			form.AddField("table", ANR_TABLE_NAME);
			form.AddField("keys[0]", "id");
			form.AddField("kTypes[0]", "S");
			form.AddField("kValues[0]", user);
			form.AddField("attributes[0]", "anrs");
			form.AddField("actions[0]", "ADD");
			form.AddField("types[0]", "SS");
			form.AddField("values[0]", anr);

			form.AddField ("secret", Common.EncryptString (user, Common.KEY));

			
			var updateRequest = new WWW ("https://api.example/UpdateItem.php", form);
			
			yield return updateRequest;

			if (string.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR") {
				Common.Log("Add ANR Mapping PHP for user " + user + " completed correctly");
				
				if (callback != null)
					callback(true);
			} else {
				Common.Log("Add ANR Mapping PHP for user " + user + " failed");

				if (callback != null)
					callback(false);
			}
		}

		public static void RemoveANRMapping (string user, string anr, Action<bool> callback)
		{
			// Mirrors AddANRMapping but removes anr from the set and keeps its other entries.
			Common.Init ();
			
			Common.Log ("Called Remove ANRMapping for user " + user);
			
			if (!Common.IsInited || string.IsNullOrEmpty (user) || string.IsNullOrEmpty (anr)) {
				if (callback != null)
					callback (false);
				
				return;
			}
			
			if (!Common.usePHP) {
				ThreadPool.QueueUserWorkItem ((System.Object t) => {
					var requ = new Amazon.DynamoDBv2.Model.UpdateItemRequest ();
					requ.TableName = ANR_TABLE_NAME;
					
					requ.Key ["id"] = new Amazon.DynamoDBv2.Model.AttributeValue { S = user };
					
					requ.ExpressionAttributeValues [":a"] = new Amazon.DynamoDBv2.Model.AttributeValue {
						SS = new List<string> { anr }
					};
					
					// DELETE on a set attribute removes only the listed elements; removing a value
					// that is not in the set leaves the item unchanged.
					requ.UpdateExpression = "DELETE anrs :a";
					
					Common.client.UpdateItemAsync (requ, (result) => {
						
						Threader.RunOnUIThread (() => {
							if (result.Exception == null) {
								Common.Log ("Remove ANRMapping for user " + user + " completed correctly");
								
								if (callback != null)
									callback (true);
							} else {
								Common.Log ("Remove ANRMapping for user " + user + " exception\n" + result.Exception.Message + result.Exception.StackTrace);
								Common.usePHP = true;
								RemoveANRMapping (user, anr, callback);
							}
						});
					});
				});
			} else {
				Common.mono.StartCoroutine (_RemoveANRMapping (user, anr, callback));
			}
		}
		
		private static IEnumerator _RemoveANRMapping (string user, string anr, Action<bool> callback)
		{
			// Same form as _AddANRMapping except that the action is DELETE.
			var form = new WWWForm();
			form.AddField("table", ANR_TABLE_NAME);
			form.AddField("keys[0]", "id");
			form.AddField("kTypes[0]", "S");
			form.AddField("kValues[0]", user);
			form.AddField("attributes[0]", "anrs");
			form.AddField("actions[0]", "DELETE");
			form.AddField("types[0]", "SS");
			form.AddField("values[0]", anr);
			
			form.AddField ("secret", Common.EncryptString (user, Common.KEY));
			
			
			var updateRequest = new WWW ("https://api.example/UpdateItem.php", form);
			
			yield return updateRequest;
			
			if (string.IsNullOrEmpty(updateRequest.error) && updateRequest.text != "ERROR") {
				Common.Log("Remove ANR Mapping PHP for user " + user + " completed correctly");
				
				if (callback != null)
					callback(true);
			} else {
				Common.Log("Remove ANR Mapping PHP for user " + user + " failed");
				
				if (callback != null)
					callback(false);
			}
		}
		
		public static void GetPushANRs (List<string> users, Action<Dictionary<string, List<string>>> callback)
		{
			// Collects the anrs sets for a list of user ids into a dictionary from id to list.
			// Null or empty input returns an empty dictionary at once; on the DynamoDB path only
			// users with a non-empty set appear in it.
			Common.Init ();
			
			Common.Log ("Called Get Push ANRs From Social on " + (users != null ? users.Count : 0) + " elements");
			
			var ret = new Dictionary<string, List<string>>();
			if (!Common.IsInited || (users == null) || (users.Count == 0)) {
				if (callback != null)
					callback (ret);
				
				return;
			}
			
			if (!Common.usePHP) {
				ThreadPool.QueueUserWorkItem((System.Object t) => {

					// Works on a separate list filled through AddOnce, so the caller's list
					// survives for the PHP retry.
					List<string> uids = new List<string> ();
					foreach (string sID in users) {
						uids.AddOnce(sID);
					}

					bool go = false;
					bool catched = false;
					while (uids.Count > 0 && !catched) {
						try {
							go = false;
							var get = Common.context.CreateBatchGet<ANRMapping>();
							// Takes ids from the end of the list and removes them, stopping at 100
							// keys per batch, the BatchGetItem limit. 230 ids give batches of 100,
							// 100 and 30.
							for(int i = uids.Count-1; i >= 0; i--) {
								get.AddKey(uids[i]);
								uids.RemoveAt(i);
								if(get.Keys.Count == 100)
									break;
							}
							
							get.ExecuteAsync((results)=>{
								if(results.Exception != null) {
									Common.LogError("Get Push ANRs From Social exception:\n" + results.Exception.Message);
									catched = true;
								} else {
									Common.Log("Get Push ANRs From Social completed correctly.");
									if(get.Results != null) {
										foreach(ANRMapping m in get.Results) {
											if(m != null && m.anrs != null && m.anrs.Count > 0) {
												Common.Log(m.id + " " + m.anrs.Count);
												ret[m.id] = m.anrs;
											}
										}
									} else {
										// A null Results collection is treated as failure, which
										// sends the whole request to the PHP path.
										catched = true;
									}
								}
								
								go = true;
							}, null);
							
							while(!go) {
								Thread.Sleep(20);
							}
						} catch {
							catched = true;
						}
					}

					Threader.RunOnUIThread (() => {
						if (!catched) {
							if (callback != null)
								callback (ret);
						} else {
							Common.usePHP = true;
							
							GetPushANRs (users, callback);
						}
					});
				});
			} else {	
				Common.mono.StartCoroutine (_GetPushANRs (users, callback));
			}
		}
		
		/// <summary>
		/// PHP batch read in groups of 100. It removes ids from the list it is given, so the
		/// caller's list is empty afterwards, and toCheck keeps a copy for matching. A batch with a
		/// transport error or a bad body is skipped and the loop moves on, so the callback always
		/// runs with whatever was found; unlike the DynamoDB path, a matched mapping is stored even
		/// when its anrs is null or empty.
		/// </summary>
		private static IEnumerator _GetPushANRs (List<string> ids, Action<Dictionary<string, List<string>>> callback)
		{
			Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
			
			List<string> toCheck = new List<string> (ids);
			
			while (ids.Count > 0) {
				List<string> sIDs = new List<string> ();
				
				for (int i = ids.Count - 1; i >= 0; i--) {
					sIDs.Add (ids [i]);
					ids.RemoveAt (i);
					if (sIDs.Count == 100)
						break;
				}
				
				var getRequest = new WWW ("https://api.example/GetItems.php", GetANRForm (sIDs));
				
				yield return getRequest;
				
				if (string.IsNullOrEmpty (getRequest.error) && (getRequest.text != "ERROR")) {
					JSONNode jsonUser = null;
					if (Utils.TryParseJSON (getRequest.text, out jsonUser) && jsonUser ["data"] != null) {
						var users = jsonUser ["data"].AsArray;
						foreach (JSONNode u in users) {
							var m = new ANRMapping (u);
							
							// Only response items whose id is among the requested ids are kept,
							// keyed by the requested string.
							foreach(string sid in toCheck) {
								if(sid == m.id) {
									results[sid] = m.anrs;
									break;
								}
							}
						}
					}
				}
			}
			
			if (callback != null)
				callback (results);
		}

		public static void GetApp42IDsFromSocial (List<SocialProfile> users, Action<Dictionary<SocialProfile, string>> callback)
		{
			// Resolves each social profile to the user id stored in its mapping, returning a
			// dictionary from profile to id; profiles without a mapping are absent.
			Common.Init ();
			
			Common.Log ("Called Get App42IDs From Social on " + (users != null ? users.Count : 0) + " elements");
			
			var ret = new Dictionary<SocialProfile, string>();
			if (!Common.IsInited || (users == null) || (users.Count == 0)) {
				if (callback != null)
					callback (ret);
				
				return;
			}
			
			if (!Common.usePHP) {
				ThreadPool.QueueUserWorkItem ((System.Object t) => {
					
					List<string> ids = new List<string> ();
					foreach (SocialProfile u in users) {
						// Keys are the prefix plus the raw profile ID, matching how
						// AddSocialMapping writes them.
						ids.AddOnce(SocialMapping.SocialPrefix (u.network) + u.ID);
					}
					
					bool go = false;
					bool catched = false;
					try {
						while (ids.Count > 0 && !catched) {
							go = false;
							var get = Common.context.CreateBatchGet<SocialMapping> ();
							for (int i = ids.Count - 1; i >= 0; i--) {
								get.AddKey (ids [i]);
								ids.RemoveAt (i);
								if (get.Keys.Count == 100)
									break;
							}
							
							get.ExecuteAsync ((results) => {
								if (results.Exception != null) {
									Common.LogError ("Get App42IDs From Social exception:\n" + results.Exception.Message);
									catched = true;
								} else {
									Common.Log ("Get App42IDs From Social completed correctly.");
									foreach (SocialMapping m in get.Results) {
										foreach (SocialProfile s in users) {
											// Splits the stored sID into its first character and
											// the rest. A match needs the rest to equal the
											// profile ID and the first character to equal the
											// network's prefix, so with prefix P, sID P123 matches
											// a profile with ID 123 on P's network; this
											// comparison matches only one-character prefixes.
											if (s.ID.Equals (m.sID.Substring (1)) && m.sID.Substring (0, 1).Equals (SocialMapping.SocialPrefix (s.network))) {
												ret [s] = m.id;
												break;
											}
										}
									}
								}
								
								go = true;
							}, null);
							
							while (!go) {
								Thread.Sleep (20);
							}
						}
					} catch {
						catched = true;
					}
					Threader.RunOnUIThread (() => {
						if (!catched) {
							if (callback != null)
								callback (ret);
						} else {
							Common.usePHP = true;
							
							GetApp42IDsFromSocial (users, callback);
						}
					});
				});
			} else {	
				Common.mono.StartCoroutine (_GetApp42IDsFromSocial (users, callback));
			}
		}
		
		/// <summary>
		/// PHP counterpart that posts 100 sIDs at a time. Like _GetPushANRs, it drains the profiles
		/// list it receives and matches replies against the toCheck copy by rebuilding each
		/// profile's full sID.
		/// </summary>
		private static IEnumerator _GetApp42IDsFromSocial (List<SocialProfile> profiles, Action<Dictionary<SocialProfile, string>> callback)
		{
			Dictionary<SocialProfile, string> results = new Dictionary<SocialProfile, string>();
			
			List<SocialProfile> toCheck = new List<SocialProfile> (profiles);
			
			while (profiles.Count > 0) {
				List<string> sIDs = new List<string> ();
				
				for (int i = profiles.Count - 1; i >= 0; i--) {
					sIDs.Add (SocialMapping.SocialPrefix (profiles [i].network) + profiles [i].ID);
					profiles.RemoveAt (i);
					if (sIDs.Count == 100)
						break;
				}
				
				var getRequest = new WWW ("https://api.example/GetItems.php", GetMappingForm (sIDs));
				
				yield return getRequest;
				
				if (string.IsNullOrEmpty (getRequest.error) && !getRequest.text.Equals ("ERROR")) {
					JSONNode jsonUser = null;
					if (Utils.TryParseJSON (getRequest.text, out jsonUser) && jsonUser ["data"] != null) {
						var users = jsonUser ["data"].AsArray;
						foreach (JSONNode u in users) {
							var m = new SocialMapping (u);
							
							foreach (SocialProfile p in toCheck) {
								var id = SocialMapping.SocialPrefix (p.network) + p.ID;
								if (id == m.sID) {
									results [p] = m.id;
									break;
								}
							}
						}
					}
				}
			}
			
			if (callback != null)
				callback (results);
		}			
		
		/// <summary>
		/// Posts QueryForm for one profile and hands the parsed records, capped at limit, to the
		/// callback.
		/// </summary>
		private static IEnumerator _DoQuery(SocialProfile socialData, int limit, Action<List<StorageUser>> callback)
		{
			var getRequest = new WWW ("https://api.example/Query.php", QueryForm (socialData));

			yield return getRequest;
			
			ParseMultiResults (getRequest, limit, callback);
		}
		
		/// <summary>
		/// Scan counterpart that uses ScanForm over several profiles; the parsed records are also
		/// capped at limit.
		/// </summary>
		private static IEnumerator _DoScan(List<SocialProfile> socialData, int limit, Action<List<StorageUser>> callback)
		{
			var getRequest = new WWW("https://api.example/Scan.php", ScanForm (socialData));
			
			yield return getRequest;
			
			ParseMultiResults (getRequest, limit, callback);
		}

		/// <summary>
		/// Resolves many profiles by running GetUserFromSocial for up to QUERY_LENGTH of them at a
		/// time, and waits until every lookup in a group has answered before starting the next. For
		/// example, 80 profiles run as groups of 35, 35 and 10. It removes processed profiles from
		/// the list it is given and maps each matched profile to its user id.
		/// </summary>
		private static IEnumerator _BatchQuery(List<SocialProfile> users, int limit, Action<Dictionary<SocialProfile,string>> callback)
		{
			bool go = true;

			Dictionary<SocialProfile, string> ret = new Dictionary<SocialProfile, string> ();

			int totResponses = 0;
			int totUsers = users.Count;
			
			while (users.Count > 0) {
				// go becomes true when the last answer of the previous group arrives; it is polled
				// every 25 ms.
				while (!go)
					yield return new WaitForSeconds (0.025f);
				
				int responses = 0;
				go = false;
				
				List<SocialProfile> toQuery = new List<SocialProfile> ();
				int i = 0;
				while (i < QUERY_LENGTH && i < users.Count) {
					toQuery.Add (users [i]);
					i++;
				}
				
				foreach (var u in toQuery) {
					// Removed before its lookup starts, so the outer loop's list shrinks by one
					// whole group on each pass.
					users.Remove (u);
					StartQueryForUser (u, (data, us) => {
						if(us != null)
							ret[data] = us.id;
						// Counts every answer, including not-found ones, so the final wait ends
						// once all totUsers lookups have replied.
						totResponses++;
						if (++responses == toQuery.Count) {
							go = true;
						}
					});
				}
			}
			
			// Yields a frame at a time until every lookup has replied, which covers the last group
			// that the outer loop does not wait for.
			while (totResponses < totUsers)
				yield return 0;
			
			if (callback != null)
				callback (ret);
		}
		
		/// <summary>
		/// Turns a PHP response with a data array into StorageUser records, skipping any whose id
		/// StorageUser.IsSet rejects and stopping once limit records are collected. A transport
		/// error, an "ERROR" body or unparsable JSON gives an empty list; the callback always runs.
		/// </summary>
		private static void ParseMultiResults(WWW req, int limit, Action<List<StorageUser>> callback)
		{
			List<StorageUser> results = new List<StorageUser> ();
			if (string.IsNullOrEmpty (req.error) && (req.text != "ERROR")) {
				JSONNode json = null;
				if (Utils.TryParseJSON (req.text, out json)) {
					
					if (json ["data"] != null) {
						var users = json ["data"].AsArray;
						foreach (JSONNode u in users) {
							var user = new StorageUser (u);
							if (StorageUser.IsSet (user.id)) {
								results.Add (user);
							}
							if (results.Count == limit)
								break;
						}
					}
				}
			}
			
			if (callback != null)
				callback (results);
		}
		
		/// <summary>
		/// Adapts GetUserFromSocial so the callback also receives the profile that was looked up,
		/// which lets _BatchQuery key its results.
		/// </summary>
		private static void StartQueryForUser(SocialProfile user, Action<SocialProfile, StorageUser> callback)
		{
			GetUserFromSocial(user, (StorageUser r) => {
				if(callback != null)
					callback(user, r);
			});
		}
		
		/// <summary>
		/// True when the record's attribute for the profile's network (si1, si2 or si3) equals the
		/// cleaned profile ID; other networks and a null attribute give false.
		/// </summary>
		private static bool CheckID(SocialProfile user, StorageUser found)
		{
			switch (user.network) {
				case SocialNetwork.Facebook:
					return found.si1 != null && found.si1.Equals(StorageUser.CleanID(user.ID));
				case SocialNetwork.Twitter:
					return found.si2 != null && found.si2.Equals(StorageUser.CleanID(user.ID));
				case SocialNetwork.GooglePlus:
					return found.si3 != null && found.si3.Equals(StorageUser.CleanID(user.ID));
			}
			return false;
		}

		/// <summary>
		/// Loads the records for a list of user ids with range "0" and returns a dictionary from id
		/// to record; absent ids are missing from it.
		/// </summary>
		public static void GetUsers (List<string> app42IDs, Action<Dictionary<string, StorageUser>> callback)
		{
			Common.Init ();
			
			Common.Log ("Called Get Users");
			
			var res = new Dictionary<string, StorageUser> ();
			if (!Common.IsInited || (app42IDs == null) || (app42IDs.Count == 0)) {
				if (callback != null)
					callback (res);
				
				return;
			}
			
			if (!Common.usePHP) {
				ThreadPool.QueueUserWorkItem((System.Object t) => {

					// This copy is consumed batch by batch, so app42IDs stays intact for the PHP
					// retry.
					List<string> ids = new List<string> (app42IDs);
					bool go = false;
					
					bool catched = false;
					try {
						while(ids.Count > 0 && !catched) {
							go = false;
							BatchGet<StorageUser> get = Common.context.CreateBatchGet<StorageUser>();
							for(int i = ids.Count-1; i >= 0; i--) {
								// Batches hold up to 100 composite keys, taken from the end of the
								// list.
								get.AddKey(ids[i], "0");
								ids.RemoveAt(i);
								if(get.Keys.Count == 100)
									break;
							}

							get.ExecuteAsync((result)=>{
								if(result.Exception != null) {
									catched = true;
									Common.LogError("Get Users exception:\n" + result.Exception.Message);
								} else {
									Common.Log("Get Users completed correctly.");
									// Results from all batches accumulate in res; after a failure
									// the retry starts again with a new dictionary.
									foreach(var r in get.Results)
										res[r.id] = r;
								}
								
								go = true;
							});
							
							while(!go) {
								Thread.Sleep(20);
							}
						}
					} catch {
						catched = true;
					}
					
					Threader.RunOnUIThread (() => {
						if (!catched) {
							if (callback != null)
								callback (res);
						} else {
							Common.usePHP = true;
							
							GetUsers (app42IDs, callback);
						}
					});
				});
			} else {	
				// The PHP path sends every id in a single post, without splitting them into
				// batches of 100.
				Common.mono.StartCoroutine(_GetUsers(app42IDs, (u) => {
					foreach(StorageUser us in u)
						res[us.id] = us;

					if (callback != null)
						callback(res);
				}));
			}
		}
		
		/// <summary>
		/// Posts every id paired with range "0" and keeps the records whose id is set; any kind of
		/// failure yields an empty list.
		/// </summary>
		private static IEnumerator _GetUsers (List<string> ids, Action<List<StorageUser>> callback)
		{
			var getRequest = new WWW ("https://api.example/GetItems.php", GetForm (ids, "0"));
			
			yield return getRequest;
			
			List<StorageUser> results = new List<StorageUser> ();
			if (string.IsNullOrEmpty (getRequest.error) && !getRequest.text.Equals ("ERROR")) {
				JSONNode jsonUser = null;
				if (Utils.TryParseJSON (getRequest.text, out jsonUser) && jsonUser ["data"] != null) {
					var users = jsonUser ["data"].AsArray;
					foreach (JSONNode u in users) {
						var user = new StorageUser (u);
						if (StorageUser.IsSet (user.id))
							results.Add (user);
					}
				}
			}
			
			if (callback != null) {
				callback (results);
			}
		}

		//SyncManager Hooks

		public static SocialProfile PreferredLocalSocialData ()
		{
			// Returns the first locally stored profile in StorageUser.SN_ORDER priority, or null
			// when none is present.
			for(int i = 0; i < StorageUser.SN_ORDER.Length; i++) {
				var data = SyncManager.GetLocalProfile (StorageUser.SN_ORDER[i]);
				if (data != null)
					return data;
			}
			
			return null;
		}
		#endregion
		//Users Deletion
		
		public static void DeleteUser(string username, Action<bool> callback = null)
		{
			// Deletes the user record (username, "0"); the callback is optional.
			Common.Init ();
			
			Common.Log ("Called Delete User " + username);
			
			if (!Common.IsInited || username == null) {
				// Here the failure callback is routed through Threader.RunOnUIThread, whereas the
				// other entry points call it directly.
				Threader.RunOnUIThread (() => {
					if (callback != null)
						callback (false);
				});
				
				return;
			}
			
			if (!Common.usePHP) {
				Common.context.DeleteAsync<StorageUser> (username, "0",(result) => {
					// Logging runs on the SDK callback thread, before the switch to the UI thread
					// for the callback or the PHP retry.
					if (result.Exception != null) {
						Common.LogError ("Delete user " + username + " exception:\n" + result.Exception.Message);
					} else {
						Common.Log ("Delete User " + username + " completed correctly.");
					}
					Threader.RunOnUIThread (() => {						
						if (result.Exception == null) {
							if (callback != null)
								callback (true);
						} else {
							Common.usePHP = true;
							
							DeleteUser(username, callback);
						}
					});
				});
			} else {
				Common.mono.StartCoroutine (_DeleteUser (username, callback));
			}
		}
		
		/// <summary>
		/// PHP delete: posts the composite key with a secret derived from the id; success requires
		/// the body "OK".
		/// </summary>
		private static IEnumerator _DeleteUser (string id, Action<bool> callback)
		{
			var form = UsersManager.GetForm (id, "0");
			form.AddField ("secret", Common.EncryptString (id, Common.KEY));
			
			var req = new WWW ("https://api.example/DeleteItem.php", form);
			
			yield return req;
			
			if (string.IsNullOrEmpty (req.error) && req.text.Equals ("OK")) {
				if (callback != null)
					callback (true);
			} else {
				if (callback != null)
					callback (false);
			}
		}
	}
}
