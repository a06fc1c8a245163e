// Stands in for the AWS SDK for Unity's callback calls on DynamoDBContext, AsyncSearch, BatchGet and AmazonDynamoDBClient, over AWSSDK.DynamoDBv2 4.x.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;

namespace Amazon.DynamoDBv2.DataModel
{
    public class CallbackDynamoDBContext
    {
        readonly DynamoDBContext context;

        public CallbackDynamoDBContext(IAmazonDynamoDB client)
        {
            context = new DynamoDBContextBuilder()
                .WithDynamoDBClient(() => client)
                .ConfigureContext(c => { c.DisableFetchingTableMetadata = false; c.Conversion = DynamoDBEntryConversion.V1; })
                .Build();
        }

        public static AmazonDynamoDBClient CreateClient(string serviceUrl, string accessKey, string secretKey)
        {
            AWSConfigs.InitializeCollections = true;
            return new AmazonDynamoDBClient(new BasicAWSCredentials(accessKey, secretKey),
                new AmazonDynamoDBConfig { ServiceURL = serviceUrl, AuthenticationRegion = "us-east-1" });
        }

        public void SaveAsync<T>(T value, AmazonDynamoDBCallback callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => context.SaveAsync(value), e => callback(new AmazonDynamoDBResult(e)), options);
        }

        public void LoadAsync<T>(object hashKey, object rangeKey, AmazonDynamoDBCallback<T> callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => context.LoadAsync<T>(hashKey, rangeKey), (r, e) => callback(new AmazonDynamoDBResult<T>(r, e)), options);
        }

        public void DeleteAsync<T>(object hashKey, AmazonDynamoDBCallback callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => context.DeleteAsync<T>(hashKey), e => callback(new AmazonDynamoDBResult(e)), options);
        }

        public void DeleteAsync<T>(object hashKey, object rangeKey, AmazonDynamoDBCallback callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => context.DeleteAsync<T>(hashKey, rangeKey), e => callback(new AmazonDynamoDBResult(e)), options);
        }

        public AsyncSearch<T> FromQueryAsync<T>(QueryOperationConfig queryConfig) => (AsyncSearch<T>)context.FromQueryAsync<T>(queryConfig);

        public BatchGet<T> CreateBatchGet<T>() => (BatchGet<T>)context.CreateBatchGet<T>();
    }

    public static class CallbackDynamoDBExtensions
    {
        public static void GetNextSetAsync<T>(this AsyncSearch<T> search, AmazonDynamoDBCallback<List<T>> callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => search.GetNextSetAsync(), (r, e) => callback(new AmazonDynamoDBResult<List<T>>(r, e)), options);
        }

        public static void ExecuteAsync(this BatchGet batch, AmazonDynamoDBCallback callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => batch.ExecuteAsync(), e => callback(new AmazonDynamoDBResult(e)), options);
        }

        public static void UpdateItemAsync(this IAmazonDynamoDB client, UpdateItemRequest request,
            AmazonServiceCallback<UpdateItemRequest, UpdateItemResponse> callback, AsyncOptions options = null)
        {
            AmazonCallbacks.Run(() => client.UpdateItemAsync(request),
                (r, e) => callback(new AmazonServiceResult<UpdateItemRequest, UpdateItemResponse>(request, r, e)), options);
        }

        extension<T>(BatchGet<T> batch)
        {
            public IReadOnlyList<Dictionary<string, AttributeValue>> Keys => (IReadOnlyList<Dictionary<string, AttributeValue>>)KeysField<T>.Field.GetValue(batch);
        }

        extension(AttributeValue value)
        {
            public bool IsSetN() => Internals.IsSetN(value);
            public bool IsSetS() => Internals.IsSetS(value);
            public bool IsSetSS() => Internals.IsSetSS(value);
        }

        extension(Primitive primitive)
        {
            public string StringValue => Internals.StringValue(primitive);
        }

        // The package's own internal members, reached without reflection.
        static class Internals
        {
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "IsSetN")] public static extern bool IsSetN(AttributeValue value);
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "IsSetS")] public static extern bool IsSetS(AttributeValue value);
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "IsSetSS")] public static extern bool IsSetSS(AttributeValue value);
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "get_StringValue")] public static extern string StringValue(Primitive primitive);
        }

        // The keys added so far (a List of the package's internal Key type).
        static class KeysField<T>
        {
            public static readonly FieldInfo Field = typeof(BatchGet<T>).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Instance);
        }
    }
}
