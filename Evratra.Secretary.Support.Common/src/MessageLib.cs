/*
 * Fetches the application message text from the web service, making sure a session exists first
 * and returning an empty string when no connection can be made.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Evratra.AuthServices;
using Evratra.Secretary.AppStore;

namespace Evratra.Secretary.Support.Common
{
    public static class MessageLib
    {
        public static string DownloadMessages()
        {
            if (WebUtils.Connect())
            {
                return WebAppMessage(ActivationLib.EToken);
            }
            return "";
        }
        public static string WebAppMessage(string eToken)
        {
            // The token is URL-encoded so characters such as + or & survive in the query string.
            string URL = SupportPaths.URL_GetAppMessage + "?token=" + WebUtils.Encode(eToken);
            return WebUtils.WebCall(URL);
        }
    }
}
