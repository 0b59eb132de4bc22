/*
 * Decides how startup activation goes. An unactivated install shows the activation dialog, while
 * an activated one re-activates online and maps the returned status, offering an update when the
 * status is OK. Outcomes are reported as ActivationState values. Update checks and message
 * downloads swallow their exceptions and fall back to false or an empty string.
 */
using Evratra.Secretary.Support.Common;
using System.Windows;
using System;

namespace Evratra.Secretary.Activation
{
    public static class LSActivator
    {
       
        public static ActivationState Activate()
        {
            if (!ActivationLib.IsActivated)
            {
                return HandleActivation();
            }
            else
            {
                // The returned status string drives the outcome, and only "OK" and "NOK" are
                // recognised.
                string status = ActivationLib.ReActivateOnline();
                return HandleReactivation(status);
            }
       
        }
        public static ActivationState HandleActivation()
        {
           ActivateForm.ShowActivation();
            // The dialog is modal, so IsActivated already reflects whatever the user did in it.
            if (!ActivationLib.IsActivated) // no luck
                return ActivationState.ActivationNotSuccessful;
            else
                return ActivationState.ActivationSuccessful;
        }

        public static ActivationState HandleReactivation(string status)
        {
            switch (status)
            {
                case "OK":
                    // True only when the user accepted the prompt, which happens after the support
                    // download process has been started.
                    if (CheckForUpdates())
                    {
                        return ActivationState.ActivationSuccessfulDownload;
                    }
                    return ActivationState.ActivationSuccessful;

                 case "NOK":
                    return ActivationState.ActivationNotSuccessful;
                default:
                    // Covers any other status, null included, because a switch on a null string
                    // takes the default branch.
                    return ActivationState.ActivationDefault;
            }
        }

        static bool CheckForUpdates()
        {
           
            try
            {
                //check if update exists
                if (UpdateLib.IsAutoUpdateEnabled)
                {
                    string downloadVersion = UpdateLib.AvailableDownloadVersion;                   
                    // Versions are compared as numbers, so "10.0" is later than "9.0"; a version
                    // already declined is not offered again, only a later one.
                    if (downloadVersion != null && downloadVersion != "" && UpdateLib.ParseVersion(UpdateLib.CancelledDownloadVersion) < UpdateLib.ParseVersion(downloadVersion))
                    {
                        if (UpdatesAvailable.ShowUpdatesAvailable() == System.Windows.Forms.DialogResult.Yes)
                        {
                            return true;
                        }
                        else
                        {
                            UpdateLib.CancelledDownloadVersion = downloadVersion;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Reached when auto-update is off, no version is available, the prompt was declined,
            // or any step threw.
            return false;
        }
       
        public static string DownloadMessage()
        {
            try
            {
                return MessageLib.DownloadMessages();
            }
            catch (Exception)
            {
                // Any failure while fetching messages yields an empty string instead of an
                // exception.
                return "";
            }
        }


        /// <summary>
        /// The members take the default values 0 to 3 in declaration order.
        /// </summary>
        public enum ActivationState
        {
            ActivationSuccessful,
            ActivationSuccessfulDownload,
            ActivationNotSuccessful,
            ActivationDefault
        }

    }
}
