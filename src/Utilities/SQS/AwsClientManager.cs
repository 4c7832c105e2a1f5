using Amazon.SQS;

namespace Utilities.SQS
{
    // One SQS client, set up by the AWS SDK from its own settings (AWS_REGION, AWS_ACCESS_KEY_ID,
    // AWS_SECRET_ACCESS_KEY, and AWS_ENDPOINT_URL_SQS to reach another endpoint).
    public class AwsClientManager
    {
        private static readonly AwsClientManager INSTANCE = new AwsClientManager();
        private AmazonSQSClient amazonSQS;

        public static AwsClientManager get()
        {
            return INSTANCE;
        }

        public AmazonSQSClient getAmazonSQS()
        {
            // The lock makes concurrent first calls share one client rather than each building its
            // own.
            lock (this)
            {
                // Built on first use, so the AWS settings must be in place before this call.
                return amazonSQS ?? (amazonSQS = new AmazonSQSClient());
            }
        }
    }
}
