/*
 * Reads named fields from one dbf file on the Obdevo server with an R09 request. Each data line is
 * reported as a JSON object that maps the requested fields by position, plus a ROWCOUNT entry. The
 * final reply is "DONE," followed by the line count that the server gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Obdevo.tcp;
using Csv;
using log4net;
using Newtonsoft.Json;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public class R09Command : BaseCommand
    {
        private string filename;
        private string fieldsToFetch;

        private CsvOptions options;
        private List<string> fields;

        private int rowCount = 0;


        public R09Command(ObdevoConfig config, BaseRequest request, string filename) : base(config, request)
        {
            this.filename = filename;
            this.options = new CsvOptions();
            this.options.HeaderMode = HeaderMode.HeaderAbsent;
        }

        public R09Command(ObdevoConfig config, BaseRequest request, string filename, string fieldsToFetch) : this(config, request, filename)
        {
            this.fieldsToFetch = fieldsToFetch;
        }

        /// <summary>
        /// Builds the field list here rather than in the constructor, so processData depends on
        /// this having run for the current request. A null list sends nothing after the file name
        /// and maps only ROWCOUNT.
        /// </summary>
        protected override string getRequest()
        {
            if (fieldsToFetch == null) fields = new List<string>();
            else fields = new List<string>(fieldsToFetch.Split(','));
            fields.Add("ROWCOUNT");
            // For request 9 on SOLDE.dbf, this gives "9,R09,,SOLDE.dbf,,," followed by the field
            // list.
            return reqNo + ",R09,," + filename + ",,," + fieldsToFetch;
        }

        protected override bool processLine(string line)
        {
        	if (line.StartsWith(reqNo + ",R09,ERR")){
                throw new Exception(line.Split(',')[3]);
        	}
            else if (line.StartsWith(reqNo + ",R09,OK,END")){
                // Unlike R01Command, the count reported comes from the END line's fifth field, not
                // from a local counter.
                string nbLigne = line.Split(',')[4];
                sendResponse("DONE," + nbLigne);

                return false;
        	}
            else if (line.StartsWith(reqNo + ",R09,OK,BEGIN")) return true;
            else
            {
                processData(line);
                return true;
            }
        }

        protected void processData(string data)
        {
            debug(data);
            // Gives each row a 1-based number, which is added to its JSON as ROWCOUNT.
            rowCount++;

            var dic = new Dictionary<string, string>();
            var csvLine = CsvReader.ReadFromText(data, this.options).First();
            for (int i = 0; i < csvLine.Values.Length; i++)
            {
                // Values are matched to the requested names by position.
                dic.Add(fields[i], csvLine.Values[i]);

            }
            dic.Add("ROWCOUNT", rowCount.ToString());
            sendResponse(JsonConvert.SerializeObject(dic));

        }
    }
}
