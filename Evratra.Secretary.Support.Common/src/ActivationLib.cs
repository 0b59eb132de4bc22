/*
 * Handles activation for the installed copy. A stored EKey value is read through LSStore,
 * converted to a key by AuthServicesClient and checked there. Online activation and reactivation
 * send a cached token and the installed version to a server endpoint, and store the returned EKey.
 * ActivateOnline stores the reply only after its key passes CheckKey. The license length and
 * begin-date lookups turn any exception into 0 or a default DateTime.
 */
namespace Evratra.Secretary.Support.Common
{
    using System;
    using Evratra.AuthServices;
    using Evratra.Secretary.AppStore;

    public static class ActivationLib
    {
        /// <summary>
        /// Holds the token from GenerateEToken. It stays empty until EToken is first read, and
        /// ResetEToken empties it so the next read generates a fresh one.
        /// </summary>
        private static string etoken = "";

        public static string Serial
        {
            get => AuthServicesClient.GetSerial();
        }

        public static int LicenseDuration
        {
            get
            {
                try
                {
                    // Any exception from the lookup gives 0, so a failed lookup looks the same as
                    // a zero-month license.
                    return AuthServicesClient.GetMonths(Key);
                }
                catch (Exception e)
                {
                    return 0;
                }
            }
        }

        public static DateTime BeginDate
        {
            get
            {
                try
                {
                    // The begin date is decoded from the serial itself. On failure the result is
                    // DateTime.MinValue.
                    return AuthServicesClient.GetDateTimeFromSerial(Serial);
                }
                catch (Exception e)
                {
                    return new DateTime();
                }
            }
        }

        public static void ResetEToken()
        {
            etoken = "";
        }

        public static string EToken
        {
            get
            {
                if (etoken == "")
                {
                    etoken = AuthServicesClient.GenerateEToken();
                }
                return etoken;
            }
        }

        /// <summary>
        /// There is no caching: every read and every write goes straight to LSStore under
        /// RegKey_Key.
        /// </summary>
        public static string EKey
        {
            get => LSStore.Read(SupportPaths.RegKey_Key);
            set => LSStore.Write(SupportPaths.RegKey_Key, value);
        }

        public static string Key
        {
            get
            {
                // A null from the store is treated as empty. An empty value is returned as ""
                // without calling GetKeyFromEKey.
                string ret = EKey ?? "";
                if (ret != "")
                {
                    ret = AuthServicesClient.GetKeyFromEKey(ret);
                }
                return ret;
            }
        }

        public static bool IsActivated
        {
            get
            {
                string Key = ActivationLib.Key;
                // The null and empty checks come before CheckKey, so an install with no stored
                // EKey reports false without running CheckKey.
                if (Key != null && Key != "" && AuthServicesClient.CheckKey(Key))
                {
                    return true;
                }
                return false;
            }
        }

        public static void ActivateOnline()
        {
            try
            {
                // When Connect returns false, the method returns silently and nothing is stored.
                if (WebUtils.Connect())
                {
                    string EKeyRes = WebActivate(EToken, UpdateLib.CurrentInstalledVersion);

                    // The reply is decoded and checked before it replaces EKey, so an empty or
                    // rejected reply leaves the previous EKey in place.
                    if (EKeyRes != null && EKeyRes != "" && AuthServicesClient.CheckKey(AuthServicesClient.GetKeyFromEKey(EKeyRes)))
                    {
                        EKey = EKeyRes;
                        // The value "1" is written only when the setting is empty, so a choice the
                        // user has already made is kept.
                        if (LSStore.Read(SupportPaths.RegKey_AutoUpdate) == "")
                        {
                            //set the auto-update default
                            LSStore.Write(SupportPaths.RegKey_AutoUpdate, "1");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from the connection, the web call or the key checks produces a
                // non-fatal dialog, with the exception message passed as its log.
                AppError.ShowError("Activation is not successful. Unable to connect to the server. Please check your internet connection and try again.", e.Message);
            }
        }

        /// <summary>
        /// Returns "OK" after storing a new EKey. Returns "NOK" after clearing EKey and showing the
        /// fatal dialog. Returns "DEFAULT" when there is no connection or the server replies
        /// "default". Unlike ActivateOnline, any other reply is stored without a CheckKey test.
        /// </summary>
        public static string ReActivateOnline()
        {
            string ret = "DEFAULT";
            try
            {
                if (WebUtils.Connect())
                {
                    // The ToUpper comparisons make the "NOK" and "DEFAULT" matches
                    // case-insensitive.
                    string EKeyRes = ret = WebReActivate(EToken, UpdateLib.CurrentInstalledVersion);
                    if (ret.ToUpper().Equals("NOK"))
                    {
                        EKey = "";
                        AppError.ShowFatalError("Reactivation of Evratra Secretary is not successful.");
                    }
                    else if (!ret.ToUpper().Equals("DEFAULT"))
                    {
                        EKey = EKeyRes;
                        return "OK";
                    }
                }
            }
            catch (Exception e)
            {
            }
            return ret.ToUpper();
        }


        public static string WebActivate(string eToken, string curVer)
        {
            // Both values pass through WebUtils.Encode before going into the query string. The
            // string from WebCall is returned unchanged.
            string url = SupportPaths.URL_Activation + "?token=" + WebUtils.Encode(eToken) + "&dtversion=" + WebUtils.Encode(curVer);
            return WebUtils.WebCall(url);
        }

        public static string WebReActivate(string eToken, string curVer)
        {
            string url = SupportPaths.URL_Reactivation + "?token=" + WebUtils.Encode(eToken) + "&dtversion=" + WebUtils.Encode(curVer);
            return WebUtils.WebCall(url);
        }
    }
}
