/*
 * Builds one DynamoDB client and context per endpoint and sends the SDK's callbacks to the UI
 * thread when a Threader behaviour exists. On first use it creates any table from the bundled
 * "dynamo_tables" schema that the server lacks. It also offers logging, AES encryption of form
 * secrets, URI escaping and a clock that records today's date. Init must run before client or
 * context are read. Reassigning Endpoint makes IsInited false, so the next Init rebuilds both.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using SimpleJSON;
using UnityEngine;

namespace Daltebex.Dynamo
{
	/// <summary>
	/// Client e context DynamoDB verso l'endpoint delle impostazioni (questa macchina), fallback PHP, log e utilita'
	/// </summary>
	public static class Common
	{
		/// <summary>Impostazioni locali: endpoint e credenziali (mai una chiave reale)</summary>
		public static string Endpoint = Environment.GetEnvironmentVariable("SCOPA_DYNAMO") ?? "http://127.0.0.1:8000";
		public static string AccessKey = "local";
		public static string SecretKey = "local";
		public static string KEY = "local";

		public static bool usePHP { get; set; }
		public static long realTimeLastDate = -1;
		public static DateTime today;

		static string initedEndpoint;
		/// <summary>
		/// Compares against the endpoint Init last used rather than a flag, so a changed Endpoint
		/// counts as not initialized.
		/// </summary>
		public static bool IsInited { get { return initedEndpoint == Endpoint; } }
		public static AmazonDynamoDBClient client { get; private set; }
		public static CallbackDynamoDBContext context { get; private set; }
		/// <summary>
		/// Falls back to the SyncManager instance when no Threader behaviour is present.
		/// </summary>
		public static MonoBehaviour mono { get { return Threader.Mono != null ? Threader.Mono : (MonoBehaviour)SyncManager.Instance; } }

		public static void Init()
		{
			if (IsInited)
				return;
			client = CallbackDynamoDBContext.CreateClient(Endpoint, AccessKey, SecretKey);
			context = new CallbackDynamoDBContext(client);
			// Without a Threader, SDK callbacks run inline on whichever thread completes them.
			AmazonCallbacks.MainThreadDispatcher = a =>
			{
				if (Threader.Mono != null)
					Threader.RunOnUIThread(a);
				else
					a();
			};
			// Set before the table check, so a failed check is only logged and is not retried by
			// later Init calls.
			initedEndpoint = Endpoint;
			try
			{
				CreateMissingTables();
			}
			catch (Exception e)
			{
				LogError("Tables not checked: " + e.Message);
			}
		}

		/// <summary>
		/// Crea le tabelle dello schema (dynamo_tables) che il server non ha
		/// </summary>
		static void CreateMissingTables()
		{
			// Blocks the calling thread until the server returns its table names.
			List<string> existing = client.ListTablesAsync(new ListTablesRequest()).Result.TableNames;
			foreach (JSONNode t in JSON.Parse(Resources.Load<TextAsset>("dynamo_tables").text).AsArray)
			{
				if (existing.Contains(t["TableName"].Value))
					continue;
				// Every created table, and each of its indexes below, gets 5 read and 5 write
				// capacity units; indexes project all attributes.
				CreateTableRequest req = new CreateTableRequest { TableName = t["TableName"].Value, KeySchema = Keys(t["KeySchema"]), ProvisionedThroughput = new ProvisionedThroughput(5, 5) };
				foreach (JSONNode a in t["AttributeDefinitions"].AsArray)
					req.AttributeDefinitions.Add(new AttributeDefinition(a["AttributeName"].Value, a["AttributeType"].Value));
				foreach (JSONNode i in t["GlobalSecondaryIndexes"].AsArray)
					req.GlobalSecondaryIndexes.Add(new GlobalSecondaryIndex { IndexName = i["IndexName"].Value, KeySchema = Keys(i["KeySchema"]), Projection = new Projection { ProjectionType = ProjectionType.ALL }, ProvisionedThroughput = new ProvisionedThroughput(5, 5) });
				// A table whose schema lists no indexes sends no index list at all instead of an
				// empty one.
				if (req.GlobalSecondaryIndexes.Count == 0)
					req.GlobalSecondaryIndexes = null;
				client.CreateTableAsync(req).Wait();
				Log("Created table " + req.TableName);
			}
		}

		static List<KeySchemaElement> Keys(JSONNode keys)
		{
			List<KeySchemaElement> list = new List<KeySchemaElement>();
			foreach (JSONNode k in keys.AsArray)
				list.Add(new KeySchemaElement(k["AttributeName"].Value, k["KeyType"].Value));
			return list;
		}

		public static void Log(string message)
		{
			Debug.Log("[Dynamo] " + message);
		}

		public static void LogError(string message)
		{
			Debug.LogError("[Dynamo] " + message);
		}

		/// <summary>
		/// Il "secret" dei form PHP: AES con la chiave condivisa, IV in testa, in base64
		/// </summary>
		public static string EncryptString(string text, string key)
		{
			using (Aes aes = Aes.Create())
			{
				// The key is the SHA-256 of the shared string, so a string of any length gives a
				// 32-byte AES-256 key.
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				// Aes.Create supplies a random IV, and a null text is encrypted as an empty string
				// with PKCS7 padding.
				byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), aes.IV);
				// Output is the 16-byte IV followed by the ciphertext; a 5-byte text pads to 16,
				// giving 32 bytes, or 44 base64 characters.
				byte[] all = new byte[aes.IV.Length + data.Length];
				aes.IV.CopyTo(all, 0);
				data.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		public static string EscapeJSON(string json)
		{
			// Plain percent-encoding of the whole string, with nothing specific to JSON.
			return Uri.EscapeDataString(json);
		}

		public static string UnEscapeJSON(string json)
		{
			return Uri.UnescapeDataString(json);
		}

		/// <summary>
		/// L'ora sicura (data del server quando nota)
		/// </summary>
		public static void GetNow(Action<DateTime> callback)
		{
			// Updates today and realTimeLastDate before invoking the callback synchronously.
			DateTime now = AppLoader.SafeNow;
			today = now.Date;
			realTimeLastDate = now.Ticks;
			callback(now);
		}
	}
}
