/*
 * Request type with no fields of its own beyond BaseRequest.
 */
using Utilities.SQS.Requests;

namespace Obdevo.request
{
    public class ConfigRequest : BaseRequest
    {

        public ConfigRequest() {}
    }
}
