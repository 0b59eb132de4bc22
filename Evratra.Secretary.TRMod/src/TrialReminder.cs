namespace Evratra.Secretary.TRMod
{
    using System;
    using System.Globalization;
    using Evratra.Secretary.AppStore;
    using Evratra.Secretary.BlackBox;
    using Evratra.Secretary.Support.Common;
    using Evratra.Secretary.TMod;

    /// <summary>
    /// When and which trial reminder a program start shows, and what the reminder reads and sends.
    /// </summary>
    public static class TrialReminder
    {
        // the trial-ending reminder is shown from this many days before the end
        private const int EndingDays = 7;
        // days with ten uses before the purchase reminder (ReminderForm keeps counts below this)
        private const int UsageDays = 3;
        // days between two "any problems?" questions
        private const int ProblemsDays = 7;

        /// <summary>
        /// Days left of the licence: it ends 30 days a licence month after its start. Negative once ended.
        /// </summary>
        public static int LicenseEndDays()
        {
            return (ActivationLib.BeginDate.AddDays(30 * ActivationLib.LicenseDuration) - DateTime.Today).Days;
        }

        public static bool IsFirstReminder()
        {
            return LSStore.Read(TrialReminderPaths.RegKey_FirstReminderDone) != "1";
        }

        public static void SetCheckDateNow()
        {
            LSStore.Write(TrialReminderPaths.RegKey_CheckDate, DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        public static void SubmitComment(string comment)
        {
            try
            {
                if (WebUtils.Connect())
                {
                    WebUtils.WebCall(TrialReminderPaths.URL_SubmitComment + "?token=" + WebUtils.Encode(ActivationLib.EToken)
                        + "&comment=" + WebUtils.Encode(comment));
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Comment not sent", ex);
            }
        }

        /// <summary>
        /// Called at a program start for a trial copy. A purchase begun earlier is activated first; otherwise at most
        /// one reminder a day, once a choice was made: the trial's end when it is near, the purchase reminder after
        /// enough days of use, or the "any problems?" question a week after the last answer, each unless declined.
        /// </summary>
        public static void ShowReminder()
        {
            if (!Trial.IsTrial() || Trial.ShowActivatePurchase())
            {
                return;
            }
            DateTime checkDate;
            bool isChecked = DateTime.TryParseExact(LSStore.Read(TrialReminderPaths.RegKey_CheckDate), "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out checkDate);
            if (isChecked && checkDate >= DateTime.Today)
            {
                return;
            }
            int usageDays;
            int.TryParse(LSStore.Read(TrialReminderPaths.RegKey_HitTenUsageDayCount), out usageDays);

            // ReminderForm's modes: 0 trial ending, 1 any problems, 2 purchase
            int mode;
            if (LicenseEndDays() <= EndingDays)
            {
                mode = 0;
            }
            else if (usageDays >= UsageDays && LSStore.Read(TrialReminderPaths.RegKey_DoNotRemindPurchase) != "1")
            {
                mode = 2;
            }
            else if (LSStore.Read(TrialReminderPaths.RegKey_DoNotShowSupport) != "1"
                && (DateTime.Today - (isChecked ? checkDate : ActivationLib.BeginDate)).Days >= ProblemsDays)
            {
                mode = 1;
            }
            else
            {
                return;
            }
            ReminderForm form = new ReminderForm();
            if (mode == 0)
            {
                form.ShowEndingPurchase();
            }
            else if (mode == 1)
            {
                form.ShowAnyProblems();
            }
            else
            {
                form.ShowPurchase();
            }
            Trial.TrialLog("Reminder_Show");
            form.ShowDialog();
        }
    }
}
