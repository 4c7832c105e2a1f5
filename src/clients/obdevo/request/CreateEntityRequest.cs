/*
 * Carries a create request from SQS: entityName picks the write command, escapeChar is sent with
 * ESCAPE and data is appended to the write line unchanged.
 */
using Utilities.SQS.Requests;

namespace Obdevo.request
{
    public class CreateEntityRequest : BaseRequest
    {
        public string entityName { get; set; }
        public string escapeChar { get; set; }
        public string data { get; set; }
        public CreateEntityRequest() {}
    }
}
