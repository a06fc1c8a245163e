// Stands in for Amazon Cognito's CognitoAWSCredentials (AWS SDK for Unity): no identity service here, so it gives no real credentials.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AnonymousAWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { }
    }
}
