/*
 * Works out the installed version and asks the update web service which newer versions exist. The
 * service reply is read as a comma-separated list: the first entry is a download within the same
 * major version, the second an upgrade to a higher major version. Both checks connect first and
 * turn any failure into an empty string, which callers read as nothing available. Settings for
 * auto update and for a cancelled download version are read from and written to LSStore.
 */
using System;
using Evratra.Secretary.AppStore;
using System.Reflection;

namespace Evratra.Secretary.Support.Common
{
    public static class UpdateLib
    {
        #region Fields......................................

        /// <summary>
        /// Cache for CurrentInstalledVersion; an empty string means the version has not been read
        /// yet.
        /// </summary>
        static string curVer = "";

        #endregion

        #region Properties.................................
        public static string CurrentInstalledVersion
        {
            get
            {
                if (curVer == "")
                {
                    // This is the assembly holding this code, so the version is this library's,
                    // not necessarily the host executable's.
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    curVer = assembly.GetName().Version.ToString();
                }
                return curVer;

            }
        }

        public static bool IsAutoUpdateEnabled
        {
            get
            {
                object autoUpdateFlag = LSStore.Read(SupportPaths.RegKey_AutoUpdate);
                // Auto update counts as on only when the stored value's text is exactly 1; any
                // other value means off.
                return (autoUpdateFlag.ToString() == "1");
            }
        }

        public static string CancelledDownloadVersion
        {
            get
            {
                try
                {
                    object checkedVersion = LSStore.Read(SupportPaths.RegKey_CheckVersion);
                    // Concatenating with an empty string turns a null stored value into an empty
                    // string instead of throwing.
                    return checkedVersion + "";
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                LSStore.Write(SupportPaths.RegKey_CheckVersion, value);
            }
        }

        public static string AvailableDownloadVersion  // version if any are available else return ""
        {
            get
            {
                try
                {
                    if (WebUtils.Connect())
                    {
                        string vers = WebVersionCheck(CurrentInstalledVersion) ?? "";
                        string[] versions = vers.Split(',');
                        if (versions.Length > 0 && versions[0]!="")
                        {
                            Version installed = ParseVersion(CurrentInstalledVersion), offered = ParseVersion(versions[0]);
                            if (installed.Major == offered.Major && installed < offered)
                            {
                                return versions[0];
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "";
            }
        }

        public static string AvailableUpgradeVersion  // version if any are available else return ""
        {
            get
            {
                try
                {
                    if (WebUtils.Connect())
                    {
                        string vers = WebVersionCheck(CurrentInstalledVersion) ?? "";
                        string[] versions = vers.Split(',');
                        if (versions.Length > 1 && versions[1] != "")
                        {
                            // An upgrade is offered only when the major version of the second
                            // listed version is greater.
                            if (ParseVersion(CurrentInstalledVersion).Major < ParseVersion(versions[1]).Major)
                            {
                                return versions[1];
                            }
                        }
                    }
                }
                catch
                {
                }
                return "";
            }
        }

        #endregion

        #region Methods.....................................

        public static string WebVersionCheck(string curVer)
        {
            // The query carries the installed version; the raw reply text is returned for the
            // properties above to split.
            string URL = SupportPaths.URL_GetUpdateVersion + "?dtver=" + CurrentInstalledVersion;
            return WebUtils.WebCall(URL);
        }

        // Versions are compared part by part as numbers; an empty or unreadable text counts as 0.0.
        public static Version ParseVersion(string version)
        {
            Version parsed;
            return Version.TryParse(version, out parsed) ? parsed : new Version();
        }

        #endregion
    }
}
