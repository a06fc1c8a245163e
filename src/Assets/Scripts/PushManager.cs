using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;


namespace Daltebex.Dynamo
{
	public class PushManager : BetterMonoBehaviour<PushManager>
	{		
		public string AndroidPlatformApplicationArn = string.Empty;
		public string iOSPlatformApplicationArn = string.Empty;
		public string AndroidTopic = string.Empty;
		public string iOSTopic = string.Empty;
		public string GoogleConsoleProjectId = string.Empty;
		#if UNITY_ANDROID && !UNITY_EDITOR
		private const string CLASS_NAME = "com.VelteVio.VelteVioNotifications.AWSUnityGCMWrapper";
		#endif	
		
		private Amazon.RegionEndpoint _cognitoRegion = Amazon.RegionEndpoint.USEast1;
		private Amazon.RegionEndpoint _snsRegion = Amazon.RegionEndpoint.USWest2;
		
		//Get your unique arn from the push notification output
		private string _endpointArn;
		
		// Since this is used by GCM, only the project number is needed and should not have the project- prefix

		// For topionic subscription/unsubscription , you have to authenticate to AWS
		// I don't like to expose AWS Access and Private keys on the device so lets use
		// AWS Cognito. Create a cognito pool here - https://console.aws.amazon.com/cognito/home?region=us-east-1
		
		private Amazon.Runtime.AWSCredentials _credentials;
		private Amazon.SimpleNotificationService.IAmazonSimpleNotificationService _snsClient;
		
		private Amazon.Runtime.AWSCredentials Credentials 
		{
			get {
				if(this._credentials == null) {
					this._credentials = new Amazon.CognitoIdentity.CognitoAWSCredentials(
						"YOUR_COGNITO_IDENTITY_POOL_ID",
						this._cognitoRegion 
						);
				}
				return this._credentials;
			}
		}
		
		public Amazon.SimpleNotificationService.IAmazonSimpleNotificationService SnsClient 
		{ 
			get {
				if(this._snsClient == null) {
					this._snsClient = new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient(this.Credentials, this._snsRegion);
				}
				return this._snsClient;
			}
		}

		static Dictionary<string, List<string>> cachedANRs = new Dictionary<string, List<string>>();
		
		public static void SendPushToUser(string userID, string pushMessage, Action<bool> callback) {
			Common.Log("send push to user " + userID);
			if(cachedANRs.ContainsKey(userID)) {
				int toSend = cachedANRs[userID].Count;
				bool success = false;
				Common.Log("has cached anrs " + toSend);
				if(toSend > 0) {
					foreach(var anr in cachedANRs[userID]) {
						var request = new Amazon.SimpleNotificationService.Model.PublishRequest();
						request.TargetArn = anr;
						request.Message = pushMessage;
						if(anr.Contains("iOS")) {
							request.MessageStructure = "json";
							JSONClass message = new JSONClass();
							var j = JSONNode.Parse(pushMessage);
							string body = (j["alert"] == null) ? "Vieni a giocare!" : j["alert"].Value;
							message["default"] = body;
							string title = (j["title"] == null) ? "Scopa" : j["title"].Value;
							string link = (j["link"] == null) ? "-" : j["link"].Value;
							string date = (j["date"] == null) ? "12345" : j["date"].Value;
							string type = (j["type"] == null) ? "0" : j["type"].Value;
							JSONClass ios = new JSONClass();
							ios["aps"]["alert"] = body;
							ios["title"] = title;
							ios["link"] = link;
							ios["date"] = date;
							ios["type"] = type;
							message["APNS"] = ios.ToString();
							message["APNS_SANDBOX"] = ios.ToString();
							request.Message = message.ToString();
							Debug.Log(request.Message);
						}
						if(!string.IsNullOrEmpty(anr)) {
							Common.Log("send to anr " + anr);
							PushManager.Instance.SnsClient.PublishAsync(request, (response) =>
							{						
								if(response.Exception == null) {
									success = true;
								}
								if(--toSend <= 0) {
									Common.Log("done " + success);
									if(callback != null) callback(success);
								}
							}
							);
						} else {
							if(--toSend <= 0) {
								Common.Log("done " + success);
								if(callback != null) callback(success);
							}
						}
					}
				} else {
					if(callback != null) callback(false);
				}
			} else {
				UsersManager.GetPushANRs(
					new List<string>(){userID},
					(result) => {
						if(result != null && result.ContainsKey(userID) && result[userID] != null && result[userID].Count > 0) {
							cachedANRs[userID] = result[userID];
							SendPushToUser(userID, pushMessage, callback);
						} else {
							if(callback != null) callback(false);
						}
					}
				);
			}
		}
		
		private static IEnumerator _SendPushesToARNs(List<string> arns, string message, string title, string type, Action<bool> callback) {
			WWWForm form = new WWWForm();
			for(int i = 0; i < arns.Count; i++) form.AddField("arns[" + i + "]", arns[i]);
			form.AddField("msg", message);
			form.AddField("title", title);
			form.AddField("type", type);
			WWW req = new WWW("http://push-server.example/SendPush.php", form);
			yield return req;
			if(string.IsNullOrEmpty(req.error) && req.text == "OK") {
				if(callback != null) callback(true);
			} else {
				if(callback != null) callback(false);
			}
		}
		
		public static void RegisterDevice(Action<string> callback)
		{	
			#if UNITY_ANDROID && !UNITY_EDITOR
			using (AndroidJavaClass pluginClass = new AndroidJavaClass(CLASS_NAME))
			{
				// Get GCM Registration ID
				string projectNumber = PushManager.Instance.GoogleConsoleProjectId;
				string googleRegId = pluginClass.CallStatic<string>("register", projectNumber);
				
				if(string.IsNullOrEmpty(googleRegId)) { 
					Common.LogError("Failed to get regID from google"); 
					if(callback != null) callback(null);
					return;
				}
				
				Common.Log("regID: " + googleRegId);
				
				var request = new Amazon.SimpleNotificationService.Model.CreatePlatformEndpointRequest
				{
					Token = googleRegId,
					PlatformApplicationArn = PushManager.Instance.AndroidPlatformApplicationArn
				};
				
				PushManager.Instance.SnsClient.CreatePlatformEndpointAsync( request, 
				                                                      (resultObject)=> {	
					if(resultObject.Exception == null) {
						Amazon.SimpleNotificationService.Model.CreatePlatformEndpointResponse response = resultObject.Response;
						
						PushManager.Instance._endpointArn = response.EndpointArn;
						Common.Log("Platform endpoint: " + response.EndpointArn);
						if(callback != null) callback(PushManager.Instance._endpointArn);
					} else {
						Common.LogError("endpoint creation error\n" + resultObject.Exception.Message + resultObject.Exception.StackTrace);	
						if(callback != null) callback(null);
					}
				});
			}
			#else
			if(callback != null) callback(null);
			#endif
		}
		
		private void CheckForDeviceToken()
		{
		}
		
		// Push ricevuta: il plugin la consegna qui (UnitySendMessage); un invito di un amico mostra il popup
		public void OnPushReceived(string json) {
			Invite invite;
			if(Invite.TryParseInvite(json, out invite)) UIManager.ShowPushInvitePopup(invite.name, invite.fromID, invite.numberOfPlayers);
		}
		
		public static void UnregisterDevice(Action callback)
		{
			if(!string.IsNullOrEmpty(PushManager.Instance._endpointArn)) {
				PushManager.Instance.SnsClient.DeleteEndpointAsync( 
				                                                   new Amazon.SimpleNotificationService.Model.DeleteEndpointRequest{ EndpointArn = PushManager.Instance._endpointArn }, 
				                                                   (resultObject)=> {	
						if(resultObject.Exception == null) {
							Common.Log("Deleted the endpoint. You will not get any new notifications");
						} else {
							Common.LogError("Delete endpoint exception\n" + resultObject.Exception.Message + resultObject.Exception.StackTrace);	
						}
						if(callback != null) callback();
				});
			} else {
				if(callback != null) callback();
			}
		}
		
		public static void SubscribeToTopic() {
			if(PushManager.Instance == null || string.IsNullOrEmpty(PushManager.Instance._endpointArn)) {
				Common.LogError("SubscribeToTopic no endpoint found");
				return;
			}
			
			string topic = PushManager.Instance.AndroidTopic;
			PushManager.Instance.SnsClient.SubscribeAsync( 
			                                              topic, "application", PushManager.Instance._endpointArn, 
			                                              (result)=> {
				Common.Log(String.Format("SubscribeToTopic result {0}", result.Exception == null ? "OK" : result.Exception.Message));
			});
		}
	}
}
