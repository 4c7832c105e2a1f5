/*
 * Reads rows from a table on the Obdevo server and reports each row as a JSON object keyed by
 * field name. execute first runs an R03 command on the same session to learn the table's field
 * names. It then sends an R01 request that lists those fields, optionally with a filter. Each data
 * line is parsed as CSV, and the reply ends with "DONE," and the number of rows reported.
 * TestCommand reuses the R03 exchange as a connection check and answers with the server's welcome
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Obdevo.tcp;
using Csv;
using log4net;
using Newtonsoft.Json;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class R01Command : BaseCommand
    {
        /// <summary>
        /// Counts data lines sent as responses; the DONE reply uses this count.
        /// </summary>
        private int count = 0;

        private string aux;
        private string index;
        private string filter;

        private CsvOptions options;
        private List<string> fields;

        public R01Command(ObdevoConfig config, BaseRequest request, string aux, string index) : base(config, request)
        {
            this.aux = aux;
            this.index = index;
            this.options = new CsvOptions();
            this.options.HeaderMode = HeaderMode.HeaderAbsent;
            this.options.Separator = ',';
        }

        /// <summary>
        /// Used by W04Command to read back a single client by filter.
        /// </summary>
        public R01Command(ObdevoConfig config, BaseRequest request, string aux, string index, string filter) : base(config, request)
        {
            this.aux = aux;
            this.index = index;
            this.filter = filter;
            this.options = new CsvOptions();
            this.options.HeaderMode = HeaderMode.HeaderAbsent;
        }

        protected override string getRequest()
        {
            // With no filter, request 5 on CLI/CNUM with fields A and B gives
            // "5,R01,,CLI,CNUM,,A,B". A filter of "/CNUM==12" gives
            // "5,R01,,CLI,CNUM,,/CNUM==12,A,B".
            string filterString = ",,";
            if (filter != null)
            {
                filterString += filter + ",";
            }
            return reqNo + ",R01,," + aux + "," + index + filterString + String.Join(",", fields);
        }

        public override void execute()
        {
            // Runs on this open session, so the field list is known before getRequest builds the
            // R01 line.
            var fieldsCommand = new R03Command(this.config, this.request, connection, this.aux);
            fieldsCommand.execute();

            this.fields = fieldsCommand.fields;
            debug(fields.Count + " fields: " + String.Join(",", fields));

            if (this.fields.Count < 1)
            {
                throw new Exception("Unable to read fields!");
            }

            base.execute();
        }

        protected override bool processLine(string line)
        {
        	// Error replies carry their message in the fourth comma field, which is reported and
        	// then thrown.
        	if (line.StartsWith(reqNo + ",R01,ERR")){
                var error = line.Split(',')[3];
                sendResponse("ERROR: " + error);
                throw new Exception(error);
        	}
            else if (line.StartsWith(reqNo + ",R01,OK,END")){
                string nbLigne = line.Split(',')[4];
                sendResponse("DONE," + count);

                return false;
        	}
            else if (line.StartsWith(reqNo + ",R01,OK,BEGIN")) return true;
            else
            {
                processData(line);
                return true;
            }
        }

        protected virtual void processData(string data)
        {
            debug(data);
            // Inserts a space after a backslash that sits before a closing quote and comma. The
            // TrimEnd below removes that space again, so a value like C:\ is preserved.
            data = data.Replace("\\\",\"", "\\ \",\"");
            var dic = new Dictionary<string, string>();
            var csvLine = CsvReader.ReadFromText(data, options).First();
            for (int i = 0; i < csvLine.Values.Length; i++)
            {
                // Values beyond the known field count are dropped.
                if (i < fields.Count)
                {
                    var key = fields[i];
                    dic.Add(key, csvLine.Values[i].TrimEnd());
                }
            }
            sendResponse(JsonConvert.SerializeObject(dic));
            count++;
        }
    }

    class TestCommand: R03Command
    {
        /// <summary>
        /// A field listing of table IDF serves as a connection test.
        /// </summary>
        public TestCommand(ObdevoConfig config, BaseRequest request) : base(config, request, "IDF") { }

        protected override bool processLine(string line)
        {
            var readNextLine = base.processLine(line);
            // Once the listing has ended, the command answers "OK," plus the welcome line.
            if(!readNextLine) sendResponse("OK," + version);
            return readNextLine;
        }
    }
}
