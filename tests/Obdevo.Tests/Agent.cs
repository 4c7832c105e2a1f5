using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Amazon.SQS.Model;
using Newtonsoft.Json;
using Utilities;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace Obdevo.Tests
{
    // Starts the stand-ins of stubs/ and the agent as Program does, from an obdevo.config beside Obdevo.exe.
    public class Agent : IDisposable
    {
        private readonly Process standIns;
        private readonly JaldaVio jaldaVio;

        public Agent()
        {
            // These are set before the first SQS call, since AwsClientManager builds its single
            // client once and keeps it.
            Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "local");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "local");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SQS", "http://127.0.0.1:9324");
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("node", "stubs/start.js") { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PLIVE_USER"] = "agent";
            start.EnvironmentVariables["PLIVE_PASSWORD"] = "plive-secret";
            standIns = Process.Start(start);
            if (standIns.StandardOutput.ReadLine() != "ready") throw new Exception("The stand-ins did not start");

            JaldaVio.WriteConfiguration(GoodConfig(), Path.GetDirectoryName(typeof(JaldaVio).Assembly.Location));
            jaldaVio = new JaldaVio();
            // startPolling blocks, so it runs on a background thread that cannot keep the test
            // process alive.
            new Thread(jaldaVio.startPolling) { IsBackground = true }.Start();
        }

        public static Config GoodConfig()
        {
            var config = new Config("127.0.0.1", 2131, null);
            config.PLive = new PLiveConfig { Url = "http://127.0.0.1:8090", Username = "agent", Password = "plive-secret" };
            config.Obdevo.NoCie = "001";
            config.Obdevo.Username = "ADMIN";
            config.Obdevo.Password = "obdevo";
            return config;
        }

        public string NewQueue()
        {
            // The GUID gives each call its own queue, so replies from separate tests never mix.
            return AwsClientManager.get().getAmazonSQS().CreateQueue("replies-" + Guid.NewGuid().ToString("N")).QueueUrl;
        }

        // Sends a request to the agent's queue as the Progression server would, and returns its replies.
        public List<string> Ask(string requestType, BaseRequest request)
        {
            request.ResponseQueueUrl = NewQueue();
            var message = new SendMessageRequest("http://127.0.0.1:9324/123456789012/obdevo", JsonConvert.SerializeObject(request));
            message.MessageAttributes["RequestType"] = new MessageAttributeValue { DataType = "String", StringValue = requestType };
            AwsClientManager.get().getAmazonSQS().SendMessage(message);
            return Replies(request.ResponseQueueUrl);
        }

        // The replies up to the first that is not a JSON record.
        public List<string> Replies(string queue)
        {
            var replies = new List<string>();
            var receive = new ReceiveMessageRequest(queue) { WaitTimeSeconds = 1, MaxNumberOfMessages = 10 };
            // Polls until 30 seconds pass or the last reply is not JSON: ["{...}"] keeps it going,
            // a trailing "DONE,2" ends it, and receiving nothing gives an empty list.
            for (var deadline = DateTime.Now.AddSeconds(30); DateTime.Now < deadline && (replies.Count == 0 || replies[replies.Count - 1].StartsWith("{"));)
            {
                replies.AddRange(AwsClientManager.get().getAmazonSQS().ReceiveMessage(receive).Messages.ConvertAll(m => m.Body));
            }
            return replies;
        }

        public void Dispose()
        {
            jaldaVio.stop();
            standIns.Kill();
        }
    }
}
