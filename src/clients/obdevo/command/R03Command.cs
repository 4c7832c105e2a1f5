/*
 * Asks the Obdevo server for the field list of one table with an R03 request. It collects the
 * first column of each data line as a field name. The collected list in fields is what R01Command
 * builds its row request from.
 */
using System;
using System.Collections.Generic;
using Obdevo.tcp;
using log4net;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class R03Command : BaseCommand
    {
        private string aux;
        public List<string> fields { get; }

        public R03Command(ObdevoConfig config, BaseRequest request, string aux) : base(config, request)
        {
            this.aux = aux;
            this.fields = new List<string>();
        }

        /// <summary>
        /// Shares an open session when run from R01Command.
        /// </summary>
        public R03Command(ObdevoConfig config, BaseRequest request, tcp.MainTcpConnection connection, string aux) : base(config, request, connection)
        {
            this.aux = aux;
            this.fields = new List<string>();
        }

        protected override string getRequest()
        {
            // For request 4 on CLI, this sends "4,R03,CLI".
            return reqNo + ",R03," + aux;
        }

        protected override bool processLine(string line)
        {
        	if (line.StartsWith(reqNo + ",R03,ERR")){
                // The error message is the fourth comma field; it is thrown without sending a
                // response here.
                throw new Exception(line.Split(',')[3]);
        	}
            else if (line.StartsWith(reqNo + ",R03,OK,END")){
                return false;
        	}
            else if (line.StartsWith(reqNo + ",R03,OK,BEGIN")) return true;
            else
            {
                processData(line);
                return true;
            }
        }

        protected virtual void processData(string data)
        {
            // Takes the text before the first comma, without quotes, so a line starting "CNUM",
            // gives CNUM.
            var field = data.Split(',')[0].Replace("\"", "");
            debug("Adding field " + field);
            fields.Add(field);
        }
    }
}
