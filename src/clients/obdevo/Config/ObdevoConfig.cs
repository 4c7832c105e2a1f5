/*
 * Carries the connection and login settings for the Obdevo MainTCP server, including the company
 * number sent at login and the flag that turns on debug logging in commands.
 */
using log4net;
using Utilities;

namespace Obdevo
{
    public class ObdevoConfig
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ObdevoConfig));

        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string NoCie { get; set; }
        public bool Debug { get; set; }

        /// <summary>
        /// Requires non-blank host, user name, password and company number and a nonzero port;
        /// Debug is not checked.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Hostname) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password)
                && !string.IsNullOrWhiteSpace(NoCie) && Port != 0;
        }

        public override string ToString()
        {
            return JSonConverter.ConvertObjectToJSon(this);
        }
    }
}
