// Stand-in for Evratra.AuthServices.AuthServicesClient, the client half of the maker's licence service (keys,
// serials and the server handshake), which can't be had here. It always refuses: it makes no key, CheckKey and
// CheckClientResponseString are never true, and it reads no licence data out of a key or a serial.
namespace Evratra.AuthServices
{
    using System;
    using Evratra.Secretary.AppStore;

    public static class AuthServicesClient
    {
        /// <summary>The token naming this install to the server: the stored serial, the machine, a nonce.</summary>
        public static string GenerateEToken()
        {
            return GetSerial() + "-" + Environment.MachineName + "-" + Guid.NewGuid().ToString("N");
        }

        public static string GetKeyFromEKey(string ekey)
        {
            return "";
        }

        public static bool CheckKey(string key)
        {
            return false;
        }

        public static string GetServerResponseString(string serverChallenge)
        {
            return "";
        }

        public static string GenerateClientChallengeString()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static bool CheckClientResponseString(string challenge, string response)
        {
            return false;
        }

        /// <summary>The stored serial (SupportPaths.RegKey_Serial).</summary>
        public static string GetSerial()
        {
            return LSStore.Read("serial") ?? "";
        }

        public static int GetMonths(string key)
        {
            return 0;
        }

        public static DateTime GetDateTimeFromSerial(string serial)
        {
            return DateTime.MinValue;
        }
    }
}
