/*
 * Maps a social network ID, the hash key of the Scopa_Social DynamoDB table, to a user ID, read
 * from JSON and packable into a WWWForm naming that table.
 */
using UnityEngine;
using SimpleJSON;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Amazon;
using Amazon.DynamoDBv2.DataModel;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using UnityEngine.SocialPlatforms;
using VelteVio;


namespace Daltebex.Dynamo
{
	[DynamoDBTable("Scopa_Social")]
	public class SocialMapping
	{
		[DynamoDBIgnore]
		public const string EMPTY_STRING = null;

		[DynamoDBHashKey]
		public string sID;
		[DynamoDBProperty]
		public string id;

		public SocialMapping() { }
		public SocialMapping(JSONNode json) {
			this.sID = Utils.TryReadJSON(json["sID"], EMPTY_STRING);
			this.id = Utils.TryReadJSON(json["id"], EMPTY_STRING);
		}
		
		public override string ToString()
		{
			string r = "==========SOCIAL MAPPING==========\n";
			r += "social ID: " + sID + "\n";
			r += "user ID: " + id + "\n";
			r += "================================";			
			return r;
		}
		
		
		public WWWForm ToWWW () 
		{
			WWWForm w = new WWWForm();
			// Post-incremented per field, so sID gets index 0 and id index 1.
			int i = 0;
			w.AddField("table", "Scopa_Social");
			E.AddDynamo(w, i++, "sID", this.sID);
			E.AddDynamo(w, i++, "id", this.id);
			return w;
		}
	
		
		public static string SocialPrefix(SocialNetwork n) {
			switch(n)
			{
			case SocialNetwork.Facebook: return "f";
			case SocialNetwork.Twitter: return "t";
			case SocialNetwork.GooglePlus: return "g";
			}
			// Any network not matched above falls back to the prefix "x".
			return "x";
		}
	}
}
