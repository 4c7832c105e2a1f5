/*
 * Request model that adds escapeChar and data strings to BaseRequest.
 */
using Utilities.SQS.Requests;

namespace Obdevo.request
{
    public class InvoicingRequest : BaseRequest
    {
        public string escapeChar { get; set; }
        public string data { get; set; }
    }
}
