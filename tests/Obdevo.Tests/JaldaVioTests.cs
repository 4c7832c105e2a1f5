using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Obdevo.command;
using Obdevo.Exceptions;
using Obdevo.request;
using Utilities.SQS.Requests;
using Xunit;

namespace Obdevo.Tests
{
    public class JaldaVioTests : IClassFixture<Agent>
    {
        private readonly Agent agent;

        public JaldaVioTests(Agent agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TestRequestAnswersTheWelcomeLine()
        {
            // A test request gets one line: OK, then the server's welcome text.
            Assert.Equal(new[] { "OK,Obdevo MainTCP 9.2.1" }, agent.Ask("TestRequest", new TestRequest()));
        }

        [Fact]
        public void SyncRequestSendsEachRecordOfClientsAndProducts()
        {
            var clients = agent.Ask("SyncRequest", new SyncRequest { EntityName = "Client" });
            // Records come as one JSON line each and the last line counts them: four replies end
            // with DONE,3.
            Assert.Equal("DONE," + (clients.Count - 1), clients.Last());
            var client = JObject.Parse(clients[0]);
            // Comparing sequences checks order, so the JSON must keep the columns in the order
            // they were read.
            Assert.Equal(new[] { "CNUM", "CNOM", "CADR", "CVILLE", "CTEL" }, client.Properties().Select(p => p.Name));
            Assert.Equal("1001", (string)client["CNUM"]);
            // a backslash before the closing quote is read whole, and the next value stays apart
            Assert.Equal("450 boul. Laurier \\", (string)client["CADR"]);
            // The accented letter must survive the trip from Obdevo to the reply queue.
            Assert.Equal("Québec", (string)client["CVILLE"]);

            var products = agent.Ask("SyncRequest", new SyncRequest { EntityName = "Product" });
            // Exactly two products are expected: the third reply is already the DONE line.
            Assert.Equal(new[] { "10", "20" }, products.Take(2).Select(p => (string)JObject.Parse(p)["PNUM"]));
            Assert.Equal("DONE,2", products[2]);
        }

        [Fact]
        public void SyncRequestSendsEachRowOfConfigAndTaxConfig()
        {
            var config = agent.Ask("SyncRequest", new SyncRequest { EntityName = "Config" });
            Assert.Equal("TPS", (string)JObject.Parse(config[0])["STXFEDESC"]);
            // ROWCOUNT is the row's 1-based position, as the tax rows 1 and 2 below show.
            Assert.Equal("1", (string)JObject.Parse(config[0])["ROWCOUNT"]);
            Assert.Equal("DONE,1", config[1]);

            var taxes = agent.Ask("SyncRequest", new SyncRequest { EntityName = "TaxConfig" });
            Assert.Equal(new[] { "TPS/TVQ", "TPS" }, taxes.Take(2).Select(t => (string)JObject.Parse(t)["TAXDESC"]));
            Assert.Equal(new[] { "1", "2" }, taxes.Take(2).Select(t => (string)JObject.Parse(t)["ROWCOUNT"]));
            Assert.Equal("DONE,2", taxes[2]);
        }

        [Fact]
        public void CreateEntityRequestCreatesAClientAndAnswersIt()
        {
            // Pairs are NAME=value split on commas; with a backslash as escapeChar, the escaped
            // comma stays inside CNOM.
            var request = new CreateEntityRequest { entityName = "Client", escapeChar = "\\", data = "CNOM=Boulangerie Roy\\, Fils,CVILLE=Lévis" };
            // A created client is answered by one line: DONE, its new number, a bar, then the
            // record as JSON, whose CNUM must equal that number.
            var done = Regex.Match(agent.Ask("CreateEntityRequest", request).Single(), @"^DONE,(\d+)\|(.+)$");
            Assert.True(done.Success);
            var client = JObject.Parse(done.Groups[2].Value);
            Assert.Equal(done.Groups[1].Value, (string)client["CNUM"]);
            Assert.Equal("Boulangerie Roy, Fils", (string)client["CNOM"]);
        }

        [Fact]
        public void CreateEntityRequestCreatesAnInvoice()
        {
            var request = new CreateEntityRequest { entityName = "Invoicing", data = "CNUM=1002,FMONTANT=125.50" };
            // An invoice is answered by DONE and a number only, with no record after it.
            Assert.Matches(@"^DONE,\d+$", agent.Ask("CreateEntityRequest", request).Single());
        }

        [Fact]
        public void ConfigurationIsWrittenReadAndTested()
        {
            // A new empty folder has no configuration file, so GetConfiguration must fall back to
            // defaults.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var defaults = JaldaVio.GetConfiguration(folder);
            Assert.Equal("127.0.0.1", defaults.Obdevo.Hostname);
            Assert.Equal(2131, defaults.Obdevo.Port);

            JaldaVio.WriteConfiguration(Agent.GoodConfig(), folder);
            // The password must not appear as plain element text in the file, yet it reads back as
            // obdevo.
            Assert.DoesNotContain(">obdevo<", File.ReadAllText(Path.Combine(folder, Config.OBDEVO_CONFIG_FILE_NAME)));
            var config = JaldaVio.GetConfiguration(folder);
            Assert.Equal("obdevo", config.Obdevo.Password);
            Assert.Equal("001", config.Obdevo.NoCie);
            Assert.Equal("http://127.0.0.1:8090", config.PLive.Url);
            JaldaVio.TestConfig(config);
        }

        [Fact]
        public void AWrongPasswordOrAnUnreachableObdevoIsReported()
        {
            var config = Agent.GoodConfig();
            config.Obdevo.Password = "wrong";
            var queue = agent.NewQueue();
            // The command runs straight from the test, not through the agent, yet still puts its
            // reply on the queue.
            new R03Command(config.Obdevo, new TestRequest { ResponseQueueUrl = queue }, "IDF").connectAndExecute();
            Assert.Equal(new[] { "ERROR: Login failed: Invalid user or password" }, agent.Replies(queue));
            // TestConfig reports the same failure by throwing, with the reply line as its message.
            var e = Assert.Throws<ObdevoConfigException>(() => JaldaVio.TestConfig(config));
            Assert.Equal("ERROR: Login failed: Invalid user or password", e.Message);

            // no welcome line, so no sdkVersion attribute: the error must still reach the reply queue
            config.Obdevo.Port = 2139;
            new R03Command(config.Obdevo, new TestRequest { ResponseQueueUrl = queue }, "IDF").connectAndExecute();
            Assert.StartsWith("ERROR: ", agent.Replies(queue).Single());
        }

        [Fact]
        public void AnObdevoErrorLineIsSentBack()
        {
            var request = new CreateEntityRequest { entityName = "Invoicing", data = "CNUM=999,FMONTANT=10.00" };
            // Obdevo's own error text comes back after ERROR: as the first reply.
            Assert.Equal("ERROR: Unknown client 999", agent.Ask("CreateEntityRequest", request)[0]);
        }
    }
}
