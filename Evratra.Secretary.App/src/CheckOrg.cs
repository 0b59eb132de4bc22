/*
 * Gate called before organiser writes. It warns once when the store nears capacity. Once the store
 * reports being full, it returns false for the rest of the process without querying again.
 */
using System.Windows;
using Evratra.Secretary.BlackBox;


namespace Evratra.Secretary.App
{
    static class CheckOrg
    {
        static bool hasFlaggedMax = false;
        static bool isMax = false;

        static bool hasFlaggedMaxing = false;
        static bool isMaxing = false;

        static public bool IsOrgOK()
        {
            if (isMax)
                return false;


            // This check runs before the near-full test, so a full store shows only the full
            // message.
            if (!hasFlaggedMax && Domain.Model.LOrganise.DBMax())
            {
                hasFlaggedMax = true;
                isMax = true;
                Support.Common.AppError.ShowError("Organiser has reached its maximum capacity. You are advised to report this and our support engineers will help you mitigate this issue.");
                return false;
            }

            if (!hasFlaggedMaxing && Domain.Model.LOrganise.DBMaxing())
            {
                hasFlaggedMaxing = true;
                isMaxing = true;
                // This is only a warning, so the caller may still proceed, and hasFlaggedMaxing
                // stops it from repeating.
                Support.Common.AppError.ShowError("Organiser will be reaching its maximum capacity soon. You are advised to report this and our support engineers will help you mitigate this issue.");

                return true;
            }

            return true;
        }
    }
}
