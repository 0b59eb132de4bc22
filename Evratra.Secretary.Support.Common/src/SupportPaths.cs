/*
 * Keeps the store key names, install-relative file paths and server endpoints in public static
 * fields. They are initialized in textual order, so each derived value reads fields already set
 * above it: FileMainPath feeds File_Bin, which feeds the executable paths, and LSServer feeds
 * every URL. Derived strings are computed once at type initialization. Assigning a new
 * FileMainPath or LSServer afterwards does not change paths or URLs already built from them.
 */
namespace Evratra.Secretary.Support.Common
{
    using System;
    using System.IO;

    public static class SupportPaths
    {
        public static bool IsTest = false;

        //general

        public static string LSServer = "www.evratra.example";

        //registry paths

        public static string RegPath = @"SOFTWARE\EVRATRA\SECRETARY";

        /// <summary>
        /// Names of the values that are read and written through LSStore. ActivationLib uses
        /// RegKey_Key and RegKey_AutoUpdate.
        /// </summary>
        public static string RegKey_AutoUpdate = "autoupdate";
        public static string RegKey_Key = "key";
        public static string RegKey_CheckVersion = "checkversion";
        public static string RegKey_CleanLS = "cleanLS";
        public static string RegKey_RollBackon = "rollbackon";
        public static string RegKey_LastUpdateDate = "lastdateofupdate";
        public static string RegKey_Serial = "serial";
        public static string RegKey_Email = "email";
        public static string RegKey_AllowRollBack = "allowrollback";
        public static string RegKey_DownloadedUpdateVersion = "downloadedupdateversion";

        //file paths

        public static string FileMainPath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;

        /// <summary>
        /// FileMainPath is the parent of the application's base directory. For a base directory
        /// X:\App\bin\ it is X:\App, so File_Bin points to X:\App\bin even when the running program
        /// sits in binTemp or Updating.
        /// </summary>
        public static string File_Bin = FileMainPath + @"\bin";
        public static string File_BinTemp = FileMainPath + @"\binTemp";

        public static string File_LSPath = File_Bin + @"\Evratra.Secretary.App.exe";

        public static string File_SupportExePath = File_Bin + @"\Secretary.Support.exe";

        public static string File_ServicePath = File_Bin + @"\EvratraWS.exe";
        public static string File_Updating = FileMainPath + @"\Updating";
        public static string File_Backup = FileMainPath + @"\Backup";

        //file paths - updating

        public static string File_UpdateTempFile = File_Updating + @"\updates.temp";
        /// <summary>
        /// The update archive, its temp file and the rollback copier all sit in the Updating
        /// folder, so all of them follow File_Updating.
        /// </summary>
        public static string File_UpdateZipFile = File_Updating + @"\updates.zip";

        //file paths - rolling back

        public static string File_UpdateRollbackCopierPath = File_Updating + @"\Evratra.Secretary.UpdateRollbackCopier.exe";

        //web services

        public static string URL_Activation = @"https://" + LSServer + @"/app/activate/activation.aspx";
        /// <summary>
        /// Every endpoint is HTTPS on LSServer. ActivationLib appends the token and dtversion query
        /// parameters to the activation and reactivation addresses.
        /// </summary>
        public static string URL_Reactivation = @"https://" + LSServer + @"/app/activate/reactivation.aspx";
        public static string URL_OfflineActivation = @"https://" + LSServer + @"/offlineactivation.aspx";
        public static string URL_CheckConnection = @"https://" + LSServer + @"/app/session/checkconnection.aspx";
        public static string URL_CheckSessionAlive = @"https://" + LSServer + @"/app/session/checksessionalive.aspx";
        public static string URL_ServerToClientChallenge = @"https://" + LSServer + @"/app/session/servertoclientchallenge.aspx";
        public static string URL_ClientToServerChallenge = @"https://" + LSServer + @"/app/session/clienttoserverchallenge.aspx";
        public static string URL_GetUpdateVersion = @"https://" + LSServer + @"/app/update/getupdateversion.aspx";
        public static string URL_GetUserEmail = @"https://" + LSServer + @"/app/update/getuseremail.aspx";
        public static string URL_SetUserEmail = @"https://" + LSServer + @"/app/update/setuseremail.aspx";
        public static string URL_SetUpdateInfo = @"https://" + LSServer + @"/app/update/setupdateinfo.aspx";
        public static string URL_DownloadUpdates = @"https://" + LSServer + @"/app/update/downloadupdates.aspx";
        public static string URL_Upgrade = @"https://" + LSServer + @"/upgrade.aspx";
        public static string Url_UploadReport = @"https://" + LSServer + @"/app/report/uploadreport.aspx";
        public static string Url_UploadUsage = @"https://" + LSServer + @"/app/report/uploadusage.aspx";
        public static string URL_GetAppMessage = @"https://" + LSServer + @"/app/message/getappmessage.aspx";
    }
}
