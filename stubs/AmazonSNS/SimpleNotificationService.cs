// Stands in for Amazon SNS (AWS SDK for Unity): no push service here; it answers locally and records what it was asked.
using System.Collections.Generic;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;

namespace Amazon.SimpleNotificationService
{
    public interface IAmazonSimpleNotificationService
    {
        void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request,
            AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback, AsyncOptions options = null);
        void DeleteEndpointAsync(DeleteEndpointRequest request,
            AmazonServiceCallback<DeleteEndpointRequest, DeleteEndpointResponse> callback, AsyncOptions options = null);
        void SubscribeAsync(string topicArn, string protocol, string endpoint,
            AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback, AsyncOptions options = null);
        void PublishAsync(PublishRequest request,
            AmazonServiceCallback<PublishRequest, PublishResponse> callback, AsyncOptions options = null);
    }

    public class AmazonSimpleNotificationServiceClient : IAmazonSimpleNotificationService
    {
        // Every request any client was asked, in order (for tests).
        public static readonly List<object> Requests = new List<object>();

        /// <summary>
        /// Credentials and region are ignored, and nothing is sent.
        /// </summary>
        public AmazonSimpleNotificationServiceClient(AWSCredentials credentials, RegionEndpoint region) { }

        public void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request,
            AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback, AsyncOptions options = null)
        {
            // The endpoint ARN is built from the application ARN and the device token: app ARN "A"
            // and token "T" give "A/endpoint/T". SNS instead returns an ARN ending in an id it
            // generates.
            Answer(request, new CreatePlatformEndpointResponse { EndpointArn = request.PlatformApplicationArn + "/endpoint/" + request.Token }, callback);
        }

        public void DeleteEndpointAsync(DeleteEndpointRequest request,
            AmazonServiceCallback<DeleteEndpointRequest, DeleteEndpointResponse> callback, AsyncOptions options = null)
        {
            Answer(request, new DeleteEndpointResponse(), callback);
        }

        public void SubscribeAsync(string topicArn, string protocol, string endpoint,
            AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback, AsyncOptions options = null)
        {
            var request = new SubscribeRequest { TopicArn = topicArn, Protocol = protocol, Endpoint = endpoint };
            Answer(request, new SubscribeResponse(), callback);
        }

        public void PublishAsync(PublishRequest request,
            AmazonServiceCallback<PublishRequest, PublishResponse> callback, AsyncOptions options = null)
        {
            Answer(request, new PublishResponse(), callback);
        }

        /// <summary>
        /// Calls back at once, on the calling thread, with a null exception, so no call here fails.
        /// The SDK calls back only after the service replies, and it can pass an error.
        /// </summary>
        static void Answer<TRequest, TResponse>(TRequest request, TResponse response, AmazonServiceCallback<TRequest, TResponse> callback)
        {
            lock (Requests) Requests.Add(request);
            callback?.Invoke(new AmazonServiceResult<TRequest, TResponse>(request, response, null));
        }
    }
}

namespace Amazon.SimpleNotificationService.Model
{
    public class CreatePlatformEndpointRequest
    {
        public string PlatformApplicationArn { get; set; }
        public string Token { get; set; }
    }

    public class CreatePlatformEndpointResponse
    {
        public string EndpointArn { get; set; }
    }

    public class DeleteEndpointRequest
    {
        public string EndpointArn { get; set; }
    }

    public class DeleteEndpointResponse { }

    public class SubscribeRequest
    {
        public string TopicArn { get; set; }
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
    }

    public class SubscribeResponse { }

    public class PublishRequest
    {
        public string TargetArn { get; set; }
        public string Message { get; set; }
        public string MessageStructure { get; set; }
    }

    public class PublishResponse { }
}
