/*
 * Request bodies read from the queue; each carries the queue where replies go.
 */
namespace Utilities.SQS.Requests
{
    public class BaseRequest
    {
        public string ResponseQueueUrl { get; set; }
    }

    public class TestRequest : BaseRequest
    {
    }

    public class SyncRequest : BaseRequest
    {
        public string EntityName { get; set; }
    }
}
