namespace Evratra.Secretary.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tells the kind of a document by the extension of its path, ignoring case.
    /// </summary>
    public static class FileTypeTester
    {
        private static readonly HashSet<string> Html = Set(".htm", ".html", ".mht", ".mhtml");
        private static readonly HashSet<string> Office = Set(
            ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm",
            ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".xltm",
            ".ppt", ".pptx", ".pptm", ".pot", ".potx", ".potm", ".pps", ".ppsx", ".ppsm",
            ".rtf", ".msg", ".vsd", ".vsdx", ".pub", ".mpp", ".one");
        private static readonly HashSet<string> RichText = Set(".rtf");
        private static readonly HashSet<string> Text = Set(".txt", ".log", ".csv", ".xml", ".ini");

        public static bool IsHtmlFile(string path)
        {
            return Html.Contains(ExtensionOf(path));
        }

        public static bool IsOfficeFile(string path)
        {
            return Office.Contains(ExtensionOf(path));
        }

        public static bool IsRichTextFile(string path)
        {
            return RichText.Contains(ExtensionOf(path));
        }

        public static bool IsTextFile(string path)
        {
            return Text.Contains(ExtensionOf(path));
        }

        internal static string ExtensionOf(string path)
        {
            string name = DomainPath.NameOf(path);
            int dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot);
        }

        private static HashSet<string> Set(params string[] extensions)
        {
            return new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase);
        }
    }
}
