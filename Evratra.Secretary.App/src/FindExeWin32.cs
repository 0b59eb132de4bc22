/*
 * Looks up the program Windows associates with a file through shell32's FindExecutable. It returns
 * that program's path, or text of the form "Error: (n)" on failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Evratra.Secretary.App
{
    public class FindExeWin32
    {
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        public static extern IntPtr FindExecutableA(String lpFile, String lpDirectory, StringBuilder lpResult);

        public static string FindExecutable(string pv_strFilename)
        {
            StringBuilder objResultBuffer = new StringBuilder(1024);
            IntPtr lngResultInfo = IntPtr.Zero;

            lngResultInfo = FindExecutableA(pv_strFilename, string.Empty, objResultBuffer);

            // FindExecutable returns a value above 32 on success; 32 or below is an error code,
            // and the buffer is then left unused.
            if (lngResultInfo.ToInt64() > 32)
            {
                return objResultBuffer.ToString();
            }
            else
            {
                return String.Format("Error: ({0})", lngResultInfo);
            }
        }
    }
}
