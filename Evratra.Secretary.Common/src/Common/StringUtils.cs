namespace Evratra.Secretary.Common
{
    using System.Globalization;

    public static class StringUtils
    {
        private static readonly string[] Units = { "KB", "MB", "GB", "TB" };

        /// <summary>
        /// A file size as people read it: "512 bytes", "1.5 KB", "20.25 MB".
        /// </summary>
        public static string SizeToString(long size)
        {
            if (size < 1024)
                return size.ToString(CultureInfo.CurrentCulture) + " bytes";
            double value = size / 1024.0;
            int unit = 0;
            while (value >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + Units[unit];
        }
    }
}
