/*
 * Runs one request-and-reply exchange with the Obdevo MainTCP server. connectAndExecute opens a
 * connection and reads the welcome line as the version. It logs in and calls execute, which
 * numbers the request, sends it, and passes reply lines to processLine until that returns false.
 * Subclasses supply the request text and the line handling, and sub-commands built with an
 * existing connection run only execute on that same open session. Replies go to the request's SQS
 * response queue, or are kept in lastResponse and responses when there is none.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Amazon.SQS.Model;
using Obdevo.tcp;
using log4net;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace Obdevo.command
{
    public abstract class BaseCommand
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BaseCommand));

        /// <summary>
        /// Shared by all commands; each execute takes the next value atomically, so replies can be
        /// matched by their request-number prefix.
        /// </summary>
        public static int REQ_NUMBER = 0;

        protected int reqNo;
        protected string version;
        protected tcp.MainTcpConnection connection;

        public ObdevoConfig config { get; set; }
        public BaseRequest request { get; set; }
        public string lastResponse { get; set; }
        public List<string> responses { get; set; }

        public BaseCommand(ObdevoConfig config, BaseRequest request)
        {
            this.config = config;
            this.request = request;
            responses = new List<string>();
        }

        /// <summary>
        /// Used for sub-commands that reuse a session which is already open and logged in.
        /// </summary>
        public BaseCommand(ObdevoConfig config, BaseRequest request, tcp.MainTcpConnection connection)
        {
            this.config = config;
            this.request = request;
            this.connection = connection;
            responses = new List<string>();
        }

        public virtual void connectAndExecute()
        {
            try
            {
                connection = new tcp.MainTcpConnection();

                // This is logged before connect is attempted.
                debug("Connected to Obdevo MainTCP at " + config.Hostname + ":" + config.Port);

                connection.connect(config.Hostname, config.Port);

                try
                {
                    // Order matters: the server sends its welcome line first, a login must
                    // succeed, and only then is the request sent.
                    readWelcome();
                    doLogin();
                    execute();
                }
                finally
                {
                    connection.close();
                }
            }
            catch (Exception e)
            {
                debug(e.ToString());
                // Any failure is reported as "ERROR: " plus its message, except one whose text is
                // this exact queue-not-found message, which is only logged.
                if (e.Message != "The specified queue does not exist for this wsdl version.") sendResponse("ERROR: " + e.Message);
                LOG.Error(e);
            }
        }

        public virtual void execute()
        {
            // Runs on every execute, including sub-commands, so one session uses several numbers.
            reqNo = Interlocked.Increment(ref REQ_NUMBER);

            sendRequest(getRequest());
            readResponse();
        }

        private void doLogin()
        {
            sendRequest("LOGIN," + config.NoCie + "," + config.Username + "," + config.Password);
            var response = connection.sr.ReadLine();
            debug(response);
            // A reply such as "LOGIN,ERR,Bad user" fails with its third comma field, "Bad user".
            if (response.StartsWith("LOGIN,ERR"))
            {
                throw new Exception("Login failed: " + response.Split(',')[2]);
            }
        }

        private string readWelcome()
        {
            var welcome = connection.sr.ReadLine();
            debug(welcome);
            // The welcome line is kept and sent later as the sdkVersion message attribute.
            version = welcome;
            return welcome;
        }

        private void sendRequest(string request)
        {
            // Login lines are masked in the log so the password is never written out.
            debug("Sending request: " + (request.StartsWith("LOGIN,") ? "LOGIN,*****" : request));
            connection.sw.WriteLine(request);
        }

        protected virtual void sendResponse(string response)
        {
            if (request != null && !string.IsNullOrEmpty(request.ResponseQueueUrl))
            {
                var amazonSQS = AwsClientManager.get().getAmazonSQS();

                // Each call sends one SQS message with the agent assembly version and the server
                // welcome line as attributes.
                var sqsRequest = new SendMessageRequest(request.ResponseQueueUrl, response);
                SQSUtils.CopyExtraAttributes(sqsRequest.MessageAttributes, new Dictionary<string, string>
                {
                    { "wsVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                    { "sdkVersion", version }
                });
                amazonSQS.SendMessage(sqsRequest);
            }
            else
            {
                // Without a response queue the text is kept locally, which is what TestConfig and
                // W04Command read.
                LOG.Info(response);
                this.lastResponse = response;
                this.responses.Add(response);
            }

        }

        /// <summary>
        /// Reads at least one line, then keeps reading until processLine returns false.
        /// </summary>
        protected virtual void readResponse()
        {
            string line;
            do
            {
                line = connection.sr.ReadLine();
            } while (processLine(line));
        }

        protected void debug(string msg)
        {
            if (config.Debug) LOG.Debug(msg);
        }

        protected abstract string getRequest();
        protected abstract bool processLine(string line);
    }
}
