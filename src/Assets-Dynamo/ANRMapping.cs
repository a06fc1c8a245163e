/*
 * Maps one DynamoDB row, a hash-key id and a list of strings, and can build it from a SimpleJSON
 * node.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;
using SimpleJSON;
using VelteVio;

namespace Daltebex.Dynamo
{
	[DynamoDBTable("Scopa_ANRs")]
	public class ANRMapping
	{
		[DynamoDBHashKey]
		public string id;
		[DynamoDBProperty]
		public List<string> anrs;

		public ANRMapping() { }
		public ANRMapping(JSONNode json)
		{
			id = Utils.TryReadJSON(json["id"]);
			anrs = new List<string>();
			// A missing "anrs" field leaves an empty list, never null.
			if (json["anrs"] != null)
			{
				foreach (JSONNode cur in json["anrs"].AsArray)
				{
					anrs.Add(cur.Value);
				}
			}
		}
	}
}
