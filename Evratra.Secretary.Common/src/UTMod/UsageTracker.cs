namespace Evratra.Secretary.UTMod
{
    using System;
    using System.Globalization;
    using Evratra.Secretary.AppStore;
    using Evratra.Secretary.BlackBox;

    /// <summary>
    /// Records each use of the program's functions: a log line a use, and the count of the day's uses in the store.
    /// A day that reaches ten uses is counted in HitTenUsageDayCount, which the trial reminder reads.
    /// </summary>
    public static class UsageTracker
    {
        private const string RegKey_UsageDate = "UsageDate";
        private const string RegKey_UsageCount = "UsageCount";
        // TRMod.TrialReminderPaths.RegKey_HitTenUsageDayCount (TRMod is out of this part's sight)
        private const string RegKey_HitTenUsageDayCount = "HitTenUsageDayCount";
        private static readonly object sync = new object();

        public static void AddStat(LSStats stat)
        {
            try
            {
                LLog.Trace("Usage " + stat);
                lock (sync)
                {
                    string today = DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    int count = 0;
                    if (LSStore.Read(RegKey_UsageDate) == today)
                    {
                        int.TryParse(LSStore.Read(RegKey_UsageCount), out count);
                    }
                    else
                    {
                        LSStore.Write(RegKey_UsageDate, today);
                    }
                    count++;
                    LSStore.Write(RegKey_UsageCount, count.ToString(CultureInfo.InvariantCulture));
                    if (count == 10)
                    {
                        int days;
                        int.TryParse(LSStore.Read(RegKey_HitTenUsageDayCount), out days);
                        LSStore.Write(RegKey_HitTenUsageDayCount, (days + 1).ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Usage not recorded", ex);
            }
        }
    }
}
