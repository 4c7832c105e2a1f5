/*
 * Adds HTTP Basic authorization to a request, plus the PassKey header only when a passkey is
 * known.
 */
using System;
using System.Net;
using System.Text;

namespace Utilities
{
    public static class ProgressionUtils
    {
        public const string PASSKEY_HEADER = "PassKey";

        public static void AuthenticateRequest(HttpWebRequest request, string username, string password, string passKey)
        {
            // Username and password are joined with a colon, then encoded as UTF-8 and Base64:
            // agent and plive-secret encode "agent:plive-secret".
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
            if (!string.IsNullOrEmpty(passKey)) request.Headers[PASSKEY_HEADER] = passKey;
        }
    }
}
