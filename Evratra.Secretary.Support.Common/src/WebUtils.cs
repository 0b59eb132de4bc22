/*
 * Sends HTTP GET requests to the support server and runs the login handshake those requests need.
 * Every request goes through WebCall and shares one static cookie container, so a session cookie
 * set during AuthServer is sent on every later call. Connect first asks the server whether the
 * session is still alive and runs the challenge-response handshake only when it is not. The Web*
 * helpers each build a URL from SupportPaths plus optional query text and return the raw response
 * body.
 */
using System;
using System.IO;
using System.Net;
using Evratra.AuthServices;
using System.Web;

namespace Evratra.Secretary.Support.Common
{
    public static class WebUtils
    {
        #region Fields.............................

        /// <summary>
        /// Shared by every request in the process, so cookies from one call, including the session,
        /// carry over to the next.
        /// </summary>
        public static CookieContainer ckc = new CookieContainer();

        #endregion

        #region Methods............................

        public static bool Connect()
        {
            // Any exception, such as an unreachable server, makes Connect return false rather than
            // throw.
            try
            {
                if (IsSessionActive())
                {
                    return true;
                }
                else
                {
                    return AuthServer();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool HasConnection()
        {
            try
            {
                // Any response body, even an empty one, counts as connected; only an exception
                // from the request gives false.
                if (WebCheckConnection() != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The handshake runs both ways. The server's challenge is answered through
        /// AuthServicesClient and sent back, and only if the server replies OK, in any letter case,
        /// does the client send its own challenge and check the server's answer. Both directions
        /// must pass for true.
        /// </summary>
        public static bool AuthServer()
        {
            try
            {
                string serverStr = WebGetServerChallenge();
                string serverResponse = AuthServicesClient.GetServerResponseString(serverStr);
                string clientChallengeResult = WebClientToServerResponse(serverResponse);
                if (clientChallengeResult.ToUpper().Equals("OK"))
                {
                    string clientStr = AuthServicesClient.GenerateClientChallengeString();
                    string serverResponseResult = WebGetServerToClientResponse(clientStr);
                    if (AuthServicesClient.CheckClientResponseString(clientStr, serverResponseResult))//checks out
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsSessionActive()
        {
            // Needs an exact, case-sensitive TRUE body; an exception from the request propagates
            // to the caller.
            if (WebCheckSessionAlive().Equals("TRUE"))
                return true;
            else
                return false;
        }

        public static string WebCall(string url)
        {
            string data = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.CookieContainer = ckc;
            // GetResponse throws on HTTP error statuses and network failures, so callers get an
            // exception rather than an empty string.
            StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream());
            data = sr.ReadToEnd();
            sr.Close();
            return data;
        }

        public static string Encode(string val)
        {
            return HttpUtility.UrlEncode(val);
        }
        #endregion
        #region Methods............................

        public static string WebCheckConnection()
        {
            string URL = SupportPaths.URL_CheckConnection;
            return WebCall(URL);
        }

        public static string WebCheckSessionAlive()
        {
            string URL = SupportPaths.URL_CheckSessionAlive;
            return WebCall(URL);
        }

        public static string WebGetServerChallenge()
        {
            string URL = SupportPaths.URL_ServerToClientChallenge;
            return WebCall(URL);
        }
        public static string WebClientToServerResponse(string response)
        {
            string URL = SupportPaths.URL_ServerToClientChallenge + "?key=" + response;
            return WebCall(URL);
        }

        public static string WebGetServerToClientResponse(string challenge)
        {
            string URL = SupportPaths.URL_ClientToServerChallenge + "?clientstr=" + challenge;
            return WebCall(URL);
        }
        #endregion
    }
}
