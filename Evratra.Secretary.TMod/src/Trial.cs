namespace Evratra.Secretary.TMod
{
    using System;
    using System.Web;
    using Evratra.Secretary.AppStore;
    using Evratra.Secretary.BlackBox;
    using Evratra.Secretary.Support.Common;

    /// <summary>
    /// The trial state kept in the store, and the trial form's pages that a program opens.
    /// </summary>
    public static class Trial
    {
        /// <summary>
        /// True while no trial or licence is registered on this computer: no serial is stored yet.
        /// </summary>
        public static bool IsNewTrial()
        {
            return string.IsNullOrEmpty(LSStore.Read(SupportPaths.RegKey_Serial));
        }

        public static bool IsTrial()
        {
            return LSStore.Read(TrialPaths.RegKey_Trial) == "1";
        }

        public static void SetTrialFlag(bool trial)
        {
            LSStore.Write(TrialPaths.RegKey_Trial, trial ? "1" : "");
        }

        /// <summary>
        /// A purchase was started from the trial form.
        /// </summary>
        public static bool IsTryToBuy()
        {
            return LSStore.Read(TrialPaths.RegKey_TriedToBuy) == "1";
        }

        /// <summary>
        /// Activates online and asks the server whether the licence is paid; only an activated copy that the
        /// server answers "YES" for leaves the trial.
        /// </summary>
        public static bool CheckFullLicensed()
        {
            ActivationLib.ActivateOnline();
            string res = "";
            try
            {
                if (WebUtils.Connect())
                {
                    res = WebUtils.WebCall(TrialPaths.URL_IsFullLicense + "?token=" + HttpUtility.UrlEncode(ActivationLib.EToken));
                }
            }
            catch (Exception)
            {
            }
            if (ActivationLib.IsActivated && res == "YES")
            {
                SetTrialFlag(false);
                return true;
            }
            return false;
        }

        public static void TrialLog(string evt)
        {
            LLog.Info("Trial " + evt);
        }

        public static void ShowPurchase()
        {
            TrialForm form = new TrialForm();
            form.ShowPurchase();
            form.ShowDialog();
        }

        public static void ShowActivateTrial()
        {
            TrialForm form = new TrialForm();
            form.ShowActivateTrial();
            form.ShowDialog();
        }

        /// <summary>
        /// At a program start, after a purchase begun in the trial form: activates the paid licence and shows the
        /// outcome ("Activation will take place upon the next startup"). Returns whether the form was shown.
        /// </summary>
        public static bool ShowActivatePurchase()
        {
            if (!IsTryToBuy() || !IsTrial())
            {
                return false;
            }
            TrialLog("Startup_ActivatePurchase");
            TrialForm form = new TrialForm();
            if (CheckFullLicensed())
            {
                form.ShowActivateFullLicenseSuccess();
            }
            else
            {
                form.ShowActivateFullLicenseFailureOnTryToBuy();
            }
            form.ShowDialog();
            return true;
        }
    }
}
