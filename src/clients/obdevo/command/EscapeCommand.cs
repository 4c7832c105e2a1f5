/*
 * Sends the ESCAPE command on an existing session, optionally with an escape character. It accepts
 * the single reply line unless that line reports an error.
 */
using System;
using Obdevo.tcp;
using log4net;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class EscapeCommand : BaseCommand
    {
        private string escapeChar;

        public EscapeCommand(ObdevoConfig config, BaseRequest request, tcp.MainTcpConnection connection, string escapeChar) : base(config, request, connection)
        {
            this.escapeChar = escapeChar;
        }

        protected override string getRequest()
        {
            // A null or empty character sends plain "ESCAPE"; otherwise it sends "ESCAPE,c".
            return "ESCAPE" + (String.IsNullOrEmpty(escapeChar) ? "" : "," + escapeChar);
        }

        protected override bool processLine(string line)
        {
            var parts = line.Split(',');
            // Unlike numbered replies, the status is the second field and the message the third;
            // quotes are stripped from an error message.
            var command = parts[1];
            var msg = parts[2];

            if (command == "ERR") throw new Exception(msg.Replace("\"", ""));

            return false;
        }
    }
}
