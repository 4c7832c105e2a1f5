/*
 * Runs the agent's main loop and its configuration helpers. startPolling rereads the configuration
 * and asks the PLive URL for an SQS queue URL. It then long-polls that queue, turning each message
 * into one Obdevo command by its RequestType attribute. Each command opens its own TCP session,
 * and its results go back through SQS. Any failure in the inner loop is logged, followed by a
 * ten-second pause, and the whole cycle restarts with a fresh configuration and queue URL. stop
 * only sets a flag that the loops check between receives.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using Amazon.SQS.Model;
using log4net;
using Newtonsoft.Json;
using Obdevo.command;
using Obdevo.request;
using Utilities;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace Obdevo
{
    public class JaldaVio
    {
        public static readonly string PLIVE_SYNC_SERVICE_NAME = "AlviLix - Obdevo Agent";
        public static readonly string PLIVE_MODULE_NAME = "obdevo";

        /// <summary>
        /// Pause after a missing URL or a polling failure: 10,000 ms, logged as 10 seconds.
        /// </summary>
        public static readonly int MILLIS_WAIT_BEFORE_RETRY = 10 * 1000;

        private ILog log;
        /// <summary>
        /// Checked by both loops; stop takes effect once the current receive, which can wait up to
        /// 20 seconds, has returned.
        /// </summary>
        bool shutdown = false;
        Config config;

        /// <summary>
        /// Logging is set up from the configuration file before the logger is fetched, so the Debug
        /// flag can raise the level first.
        /// </summary>
        public JaldaVio()
        {
            config = GetConfiguration(null);
            InitializeLog4Net(config);
            if (config?.Obdevo?.Debug ?? false) LogUtils.SetLogLevel(log4net.Core.Level.Debug);

            log = LogManager.GetLogger(typeof(JaldaVio));
        }

        public void startPolling()
        {
            while (!shutdown)
            {
                // Rereading on every pass lets a configuration written while the agent waits be
                // picked up without a restart.
                config = GetConfiguration(null);
                if (string.IsNullOrEmpty(config.PLive.Url))
                {
                    log.Info(string.Format("Config not set, retrying in {0} seconds", MILLIS_WAIT_BEFORE_RETRY / 1000));
                    Thread.Sleep(MILLIS_WAIT_BEFORE_RETRY);
                }
                else
                {
                    try
                    {
                        // The body of a successful GET to this endpoint is taken as the queue URL.
                        var sqsUrlUrl = config.PLive.Url + "/getQueueUrl";
                        var request = (HttpWebRequest)WebRequest.Create(sqsUrlUrl);
                        request.Method = "GET";
                        request.Timeout = 60000;
                        ProgressionUtils.AuthenticateRequest(request, config.PLive.Username, config.PLive.Password, config.PLive.PassKey);

                        var response = (HttpWebResponse)request.GetResponse();

                        if (response.StatusCode != HttpStatusCode.OK)
                            throw new System.Exception("An error occurred getting SQS Queue URL from Progession at " + sqsUrlUrl);

                        // The pass key is refreshed from this response before the body is read, so
                        // later authenticated calls use the new value.
                        config.PLive.UpdatePasskeyFromResponse(response);

                        var streamReader = new System.IO.StreamReader(response.GetResponseStream());
                        String queueUrl = streamReader.ReadToEnd();
                        streamReader.Close();
                        response.Close();

                        log.Info(string.Format("Got queue URL from Progression: {0}", queueUrl));

                        var amazonSQS = AwsClientManager.get().getAmazonSQS();
                        // Long polling: each call waits up to 20 seconds and returns at most one
                        // message.
                        var sqsRequest = new ReceiveMessageRequest(queueUrl)
                        {
                            WaitTimeSeconds = 20,
                            MaxNumberOfMessages = 1
                        };
                        // Requests every message attribute so that RequestType is present for the
                        // dispatch below.
                        sqsRequest.MessageAttributeNames.Add("All");

                        while (!shutdown)
                        {
                            var messages = amazonSQS.ReceiveMessage(sqsRequest);

                            if (messages.Messages.Count > 0)
                            {
                                foreach (var message in messages.Messages)
                                {
                                    // The message is deleted before it is handled, so one that
                                    // fails is not received again.
                                    amazonSQS.DeleteMessage(new DeleteMessageRequest(queueUrl, message.ReceiptHandle));

                                    // A missing RequestType attribute throws from the dictionary
                                    // lookup, and an empty one throws just below; both end the
                                    // inner loop.
                                    var requestType = message.MessageAttributes["RequestType"].StringValue;
                                    if (string.IsNullOrEmpty(requestType))
                                    {
                                        throw new System.Exception("Empty request type!");
                                    }
                                    // Commands catch their own errors and report them, so mostly
                                    // unknown types or sync entities reach the catch below.
                                    switch (requestType)
                                    {
                                        case "TestRequest":
                                            processTestRequest(JSonConverter.ConvertJSonToObject<TestRequest>(message.Body), config); break;
                                        case "SyncRequest":
                                            processSyncRequest(JSonConverter.ConvertJSonToObject<SyncRequest>(message.Body), config); break;
                                        case "CreateEntityRequest":
                                            processCreateEntityRequest(JSonConverter.ConvertJSonToObject<CreateEntityRequest>(message.Body), config); break;
                                        default:
                                            throw new System.Exception("Invalid request type: " + requestType);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // After this pause the outer loop fetches the configuration and queue URL
                        // again.
                        log.Error("Problem polling Progression", e);
                        Thread.Sleep(MILLIS_WAIT_BEFORE_RETRY);
                    }
                }
            }
        }

        private void processTestRequest(TestRequest testRequest, Config config)
        {
            TestCommand command = new TestCommand(config.Obdevo, testRequest);
            command.connectAndExecute();
        }

        /// <summary>
        /// Invoicing maps to W05 and Client to W04; any other entity name is ignored without a
        /// response.
        /// </summary>
        private void processCreateEntityRequest(CreateEntityRequest createEntityRequest, Config config)
        {
            if (createEntityRequest.entityName.Equals("Invoicing"))
            {
                var writeCommand = new W05Command(config.Obdevo, createEntityRequest);
                writeCommand.connectAndExecute();
            }
            else if (createEntityRequest.entityName.Equals("Client"))
            {
                var writeCommand = new W04Command(config.Obdevo, createEntityRequest);
                writeCommand.connectAndExecute();
            }

        }

        /// <summary>
        /// Maps each sync entity to a read command: Client and Product read tables CLI and PRO by
        /// their number index, while Config and TaxConfig read fixed field lists from a dbf file.
        /// </summary>
        private void processSyncRequest(SyncRequest syncRequest, Config config)
        {
            BaseCommand command;
            switch (syncRequest.EntityName)
            {
                case "Client":
                    command = new R01Command(config.Obdevo, syncRequest, "CLI", "CNUM"); break;
                case "Product":
                    command = new R01Command(config.Obdevo, syncRequest, "PRO", "PNUM"); break;
                case "Config":
                    command = new R09Command(config.Obdevo, syncRequest, "SOLDE.dbf", "SPTXF1,SPTXF2,SPTXF3,STXFEDESC,SDEFVENT,SDEFPROV,SNOFACT,SCFFACT"); break;
                case "TaxConfig":
                    command = new R09Command(config.Obdevo, syncRequest, "TAXPRO.dbf", "TAXPRC1,TAXPRC2,TAXFEDAV,TAXFEDAP,TAXAPESC,TAXDESC,TAXTYPE,LASTUPD,TAXROW,DUMMY"); break;
                default:
                    // The unknown name reaches the polling loop's catch, which restarts polling.
                    throw new System.Exception("Unsupported sync entity: " + syncRequest.EntityName);
            }
            command.connectAndExecute();
        }

        public void stop()
        {
            shutdown = true;
        }

        public static Config GetConfiguration(string path)
        {
            return Config.ReadFromXmlFile(path);
        }

        public static void WriteConfiguration(Config config, string path)
        {
            config.WriteToXmlFile(path);
        }

        /// <summary>
        /// The test request carries no response queue, so the command stores its replies in
        /// lastResponse, and an ERROR: reply is raised as an exception.
        /// </summary>
        public static void TestConfig(Config config)
        {
            var testRequest = new TestRequest();
            var testCommand = new TestCommand(config.Obdevo, testRequest);
            testCommand.connectAndExecute();
            if (testCommand.lastResponse.StartsWith("ERROR:"))
            {
                throw new Exceptions.ObdevoConfigException(testCommand.lastResponse, null);
            }
        }

        /// <summary>
        /// this.config has already been assigned by the constructor, so the company name comes from
        /// the same configuration that was read.
        /// </summary>
        private void InitializeLog4Net(Config config)
        {
            var serviceArguments = new LogUtils.LogContext(PLIVE_MODULE_NAME, config.PLive.Url, config.ConfigPath, Assembly.GetExecutingAssembly());
            serviceArguments.CompanyName = this.config?.PLive.Cie;
            LogUtils.InitializeLog4net(serviceArguments);
        }
    }
}
