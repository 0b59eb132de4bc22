using System.Threading;
using System.Windows;
using Evratra.Secretary.TRMod;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The Support button's comment box. The comment goes to the maker's server as the trial reminder's
    /// comments do, behind the same session checks.
    /// </summary>
    public static class AppComment
    {
        public static void ShowCommentBox(Point screenPos)
        {
            string comment = AppInput.ShowInputBox("Your comment or problem, for Evratra support:", "", screenPos, false);
            if (!string.IsNullOrWhiteSpace(comment))
            {
                ThreadPool.QueueUserWorkItem(delegate { TrialReminder.SubmitComment(comment.Trim()); });
            }
        }
    }
}
