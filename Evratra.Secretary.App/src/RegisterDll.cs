using System;
using System.Runtime.InteropServices;

namespace Evratra.Secretary.App
{
    public class RegisterDll
    {
        /// <summary>
        /// The function frees the loaded dynamic-link library (DLL) module and, if necessary, decrements its reference count.
        /// When the reference count reaches zero, the module is    unloaded from the address space of the calling process and the handle is no longer valid
        ///  </summary>
        /// <param name="hModule">The loaded DLL module. The LoadLibrary or GetModuleHandle function returns this handle.</param>
        /// <returns>If the function succeeds, the return value is nonzero.
        /// If the function fails, the return value is zero.
        /// To get extended error information, call GetLastError.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);


        /// <summary>
        /// The function maps a loaded module into the address space of the calling process.
        /// The mapping can have additional restrictions, such as loading the module as an executable module or for use with resources only,
        /// and can be excluded from showing up in the debugger.
        /// </summary>
        /// <param name="lpFileName">Parameter was of type LPCTSTR</param>
        /// <param name="hFile">This parameter is reserved for future use and must be NULL.</param>
        /// <param name="dwFlags">The action to be taken when loading the module. If no flags are specified, the behavior of this function is identical to that of the LoadLibrary function. This parameter must be one of the following values</param>
        /// <returns>If the function succeeds, the return value is a handle to the module.
        ///If the function fails, the return value is NULL.
        ///If the loader cannot resolve the import address table for the module, the loader fails, the return value is NULL, and the exact error code is ERROR_MOD_NOT_FOUND.
        ///This binary error value can be checked using GetLastError.
        ///To get extended error information, call GetLastError</returns>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string lpFileName, IntPtr hFile, [MarshalAs(UnmanagedType.U4)] LoadLibraryFlags dwFlags);


        [Flags]
        public enum LoadLibraryFlags : uint
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
        }

        /// <summary>
        /// The GetProcAddress function retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
        /// </summary>
        /// <param name="hModule">Handle to the DLL module that contains the function or variable. The LoadLibrary or GetModuleHandle function returns this handle.</param>
        /// <param name="lpProcName">Function or variable name, or the function's ordinal value. If this parameter is an ordinal value, it must be in the low-order word; the high-order word must be zero.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, String lpProcName);

        /// <summary>
        /// Signature of the export a COM DLL provides for self-registration; it returns an HRESULT,
        /// negative on failure.
        /// </summary>
        internal delegate uint DllRegisterServer();


        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// True only if the DLL can be loaded from this process. It does not check registry
        /// entries.
        /// </summary>
        public static bool IsDllRegistered(string DllName)
        {
            bool result = false;
            try
            {
                // The handle is freed at once, so the check leaves no module loaded.
                IntPtr h = LoadLibrary(DllName);
                if (h != IntPtr.Zero)
                {
                  FreeLibrary(h); //Free the library handle.
                }
                result = (h != IntPtr.Zero);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// True only if the export ran and returned a success HRESULT.
        /// </summary>
        public static bool RegisterCOMDll(string file)
        {
            IntPtr h = IntPtr.Zero;
            try
            {
                //Load the DLL into the current process
                h = LoadLibraryEx(file, IntPtr.Zero, 0);
                //Get the address of the function
                IntPtr fnAddr = GetProcAddress(h, "DllRegisterServer");
                DllRegisterServer fn = (DllRegisterServer)Marshal.GetDelegateForFunctionPointer(fnAddr, typeof(DllRegisterServer));
                return (int)fn() >= 0;
            }
            catch (Exception ex)
            {
                Evratra.Secretary.BlackBox.LLog.ErrorException(ex.Message, ex);
                return false;
            }
            finally
            {
                // Freed on failure too, so no module stays loaded.
                if (h != IntPtr.Zero)
                    FreeLibrary(h);
            }
        }
    }
}
