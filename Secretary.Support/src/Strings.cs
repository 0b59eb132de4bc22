/*
 * Holds the fixed user-facing texts of the support program as compile-time constants. These are
 * status lines for updates and upgrades, each starting with "> ", and messages for failed or
 * halted installs.
 */
using System.Linq;

using Evratra.Secretary.Support.Common;

namespace Evratra.Secretary.Support
{
    class Strings
    {
        /// <summary>
        /// Shown once an update or rollback has finished, or when an update still has to continue.
        /// </summary>
        public const string Update_UpdateCompletedSuccessfully = "> Update has completed successfully. Click to launch Evratra Secretary.";
        public const string Update_RollbackCompletedSuccessfully = "> Rollback has completed successfully. Click to launch Evratra Secretary.";
        public const string Update_ContinueUpdate = "> Click to continue installing updating of Evratra Secretary.";
        
        /// <summary>
        /// Update status lines: current, offline, updates available, or blocked until activation.
        /// </summary>
        public const string Update_MostUpdated = "> You are using the most updated version of Evratra Secretary.";
        public const string Update_CheckWhenConnected = "> Click to check for updates when you are connected to the internet.";
        public const string Update_UpdatesAvailable = "> Updates are available for Evratra Secretary. Click to update now.";
        public const string Update_ToActivate = "> Evratra Secretary has to be activated before updates are provided. Click to activate now.";
        
        /// <summary>
        /// Upgrade status lines, about a new version rather than updates to the installed one.
        /// </summary>
        public const string Upgrade_NewVersion = "> A new version of Evratra Secretary is available. Click to find out more.";
        public const string Upgrade_LastestVersion = "> You are using the latest version of Evratra Secretary.";
        public const string Upgrade_CheckWhenConnected = "> Click to check for upgrades when you are connected to the internet.";



        /// <summary>
        /// Texts for an install that failed or was halted.
        /// </summary>
        public const string Systemerror = "An error has been encountered while installing updates. You may reinstall from Secretary Support or sent error report to Evratra.";
        public const string UserCancel = "Installing updates is halted, you may reinstall from Secretary Support.";

        public const string Msg_UpdateError = "An error has been encoutered while updating Evratra Secretary. Please report this error to Evratra Support";
        public const string Msg_RollbackError = "An error has been encoutered while rolling back Evratra Secretary. Please report this error to Evratra Support";


    }
}
