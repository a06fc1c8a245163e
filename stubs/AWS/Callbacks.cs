// Stands in for the AWS SDK for Unity's callback types (AsyncOptions, results, callbacks) and its main-thread callback delivery.
using System;
using System.Threading.Tasks;

namespace Amazon.Runtime
{
    public class AsyncOptions
    {
        public bool ExecuteCallbackOnMainThread { get; set; } = true;
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Request = request;
            Response = response;
            Exception = exception;
        }

        public TRequest Request { get; }
        public TResponse Response { get; }
        public Exception Exception { get; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> result);

    public static class AmazonCallbacks
    {
        // The game points this at its main-thread queue; null runs callbacks on the completing thread.
        public static Action<Action> MainThreadDispatcher;

        internal static void Run(Func<Task> call, Action<Exception> done, AsyncOptions options)
        {
            Run(async () => { await call().ConfigureAwait(false); return true; }, (bool _, Exception e) => done(e), options);
        }

        internal static async void Run<T>(Func<Task<T>> call, Action<T, Exception> done, AsyncOptions options)
        {
            T result = default;
            Exception error = null;
            try { result = await Task.Run(call).ConfigureAwait(false); }
            catch (Exception e) { error = e; }
            Action deliver = () => done(result, error);
            Action<Action> dispatcher = MainThreadDispatcher;
            if (dispatcher != null && (options == null || options.ExecuteCallbackOnMainThread))
                dispatcher(deliver);
            else
                try { deliver(); }
                catch (Exception e) { Console.Error.WriteLine("AWS callback threw: " + e); }
        }
    }
}

namespace Amazon.DynamoDBv2.DataModel
{
    public class AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
    }

    public class AmazonDynamoDBResult<TResult> : AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(TResult result, Exception exception) : base(exception) { Result = result; }

        public TResult Result { get; }
    }

    public delegate void AmazonDynamoDBCallback(AmazonDynamoDBResult result);

    public delegate void AmazonDynamoDBCallback<TResult>(AmazonDynamoDBResult<TResult> result);
}
