/*
 * Writes a client record with the W04 request. For Client entities, it reads the new record back
 * so the DONE reply can carry its data.
 */
using Obdevo.request;
using System;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class W04Command : BaseWriteCommand
    {
        public W04Command(ObdevoConfig config, CreateEntityRequest request) : base(config, request) { }

        protected override string getRequestName()
        {
            return "W04";
        }

        /// <summary>
        /// After a Client write, msg is taken as the new client number and the record is read back
        /// with a CNUM filter over a second connection. The read has no request, so its replies
        /// stay in responses, and the last one is "DONE,n".
        /// </summary>
        protected override string getReturnMsg(string msg)
        {
            var request = (CreateEntityRequest)this.request;
            if (request.entityName.Equals("Client"))
            {
                var getClientCommand = new R01Command(config, null, "CLI", "CNUM", string.Format("/CNUM=={0}", msg));
                getClientCommand.connectAndExecute();
                if (getClientCommand.responses.Count > 1)
                {
                    // The second-to-last response is the last row's JSON, so msg 123 gives "123|"
                    // followed by that JSON.
                    return string.Format("{0}|{1}", msg, getClientCommand.responses[getClientCommand.responses.Count - 2]);
                }
            }
            return base.getReturnMsg(msg);
        }

    }
}
