namespace Evratra.Secretary.TMod
{
    using Evratra.Secretary.Support.Common;

    public static class TrialPaths
    {
        //registry paths

        public static string RegKey_Firstname = "firstname";
        public static string RegKey_Lastname = "lastname";
        public static string RegKey_TriedToBuy = "TriedToBuy";
        public static string RegKey_Trial = "trial";

        //web services

        public static string URL_Eula = @"http://" + SupportPaths.LSServer + @"/eula.aspx";
        public static string URL_PurchaseTrial = @"http://" + SupportPaths.LSServer + @"/purchase.aspx";
        public static string URL_RegisterTrial = @"http://" + SupportPaths.LSServer + @"/app/trial/registertrial.aspx";
        public static string URL_IsFullLicense = @"http://" + SupportPaths.LSServer + @"/app/trial/isfulllicense.aspx";
    }
}
