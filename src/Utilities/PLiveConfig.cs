/*
 * PLive connection settings, whose passkey is refreshed from each response's PassKey header; a
 * missing or empty header keeps the previous passkey.
 */
using System.Net;

namespace Utilities
{
    public class PLiveConfig
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PassKey { get; set; }
        public string Cie { get; set; }

        public void UpdatePasskeyFromResponse(HttpWebResponse response)
        {
            var passKey = response.Headers[ProgressionUtils.PASSKEY_HEADER];
            if (!string.IsNullOrEmpty(passKey)) PassKey = passKey;
        }
    }
}
