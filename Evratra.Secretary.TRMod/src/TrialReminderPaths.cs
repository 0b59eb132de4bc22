namespace Evratra.Secretary.TRMod
{
    using Evratra.Secretary.Support.Common;

    public static class TrialReminderPaths
    {
        //registry paths

        public static string RegKey_FirstReminderDone = "FirstReminderDone";
        public static string RegKey_DoNotShowSupport = "DoNotShowSupport";
        public static string RegKey_DoNotRemindPurchase = "DoNotRemindPurchase";
        // days with ten uses, counted by UTMod.UsageTracker
        public static string RegKey_HitTenUsageDayCount = "HitTenUsageDayCount";
        public static string RegKey_PromptBuyAgain = "PromptBuyAgain";
        public static string RegKey_CheckDate = "CheckDate";

        //web services

        public static string URL_SubmitComment = @"http://" + SupportPaths.LSServer + @"/app/report/submitcomment.aspx";
    }
}
