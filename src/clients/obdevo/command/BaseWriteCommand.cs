/*
 * Sends one write request whose data comes verbatim from a CreateEntityRequest. Before the write,
 * an ESCAPE command runs on the same session, and the single reply line is reported as DONE or
 * ERROR. Subclasses give the request name and may enrich the returned message.
 */
using System;
using Obdevo.request;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public abstract class BaseWriteCommand : BaseCommand
    {

        private string data;
        private string escapeChar;

        public BaseWriteCommand(ObdevoConfig config, CreateEntityRequest request) : base(config, request)
        {
            data = request.data;
            escapeChar = request.escapeChar;
        }

        public override void execute()
        {
            // Sets the escape character on the already open session before the write request goes
            // out.
            var escapeCommand = new EscapeCommand(this.config, this.request, connection, escapeChar);
            escapeCommand.execute();
            base.execute();
        }

        protected override string getRequest()
        {
            // For request number 7 and name W05, this gives "7,W05,," followed by the data.
            return string.Format("{0},{1},,{2}",reqNo, getRequestName(), data);
        }

        protected override bool processLine(string line)
        {
            // The third field is the status and the fourth the message, so "7,W05,OK,123" reports
            // "DONE,123".
            var parts = line.Split(',');
            var command = parts[2];
            var msg = parts[3];

            if (command == "ERR")
            {
                // The error is reported here and then thrown, which makes connectAndExecute log it
                // and report it as well.
                sendResponse("ERROR: " + msg);
                throw new Exception(msg);
            }

            sendResponse(string.Format("DONE,{0}", getReturnMsg(msg)));
            // A write yields a single reply line, so reading stops here.
            return false;
        }

        protected virtual string getReturnMsg(string msg)
        {
            return msg;
        }

        protected abstract string getRequestName();
    }
}
