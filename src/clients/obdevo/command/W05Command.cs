/*
 * Write command that sends W05; JaldaVio uses it for Invoicing entities.
 */
using Obdevo.request;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class W05Command : BaseWriteCommand
    {
        public W05Command(ObdevoConfig config, CreateEntityRequest request) : base(config, request) { }

        protected override string getRequestName()
        {
            return "W05";
        }
    }
} 
