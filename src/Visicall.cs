/*
 * Starts a process in the session of the user at the physical console from inside a service, using
 * the Win32 session and token calls. IOMonitorHelper uses it to pass the encoded PDF path to
 * explorer.
 */
using System;

using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DraroTra
{
    class Visicall
    {
        #region DllImport Win32
        
        #region STARTUPINFO, PROCESS_INFORMATION
        /// <summary>
        /// Mirrors the Win32 STARTUPINFO layout: field order and types must match, because the
        /// struct is passed by reference to the native call.
        /// </summary>
        public struct STARTUPINFO
        {
            public int cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// CreateProcessAsUser fills this with handles that the caller must close.
        /// </summary>
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessID;
            public int dwThreadID;
        }
        #endregion
        
        /// <summary>
        /// CharSet.Auto marshals strings as UTF-16 on Windows, which matches the W entry point.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUserW", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CreateProcessAsUser(
            IntPtr hToken,
            String lpApplicationName,
            String lpCommandLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            bool bInheritHandle,
            int dwCreationFlags,
            IntPtr lpEnvironment,
            IntPtr lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation
            );
        /// <summary>
        /// Returns a primary token for the user logged on in a session; only a caller with
        /// LocalSystem rights, which ProjectInstaller sets, may use it.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        private static extern uint WTSQueryUserToken(uint SessionId, ref IntPtr phToken);
        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);


        #endregion
        
        public static void SendVisiCall(String _path)
        {

            STARTUPINFO si = new STARTUPINFO(); // Cоздадим нововый  процесс
            // cb tells the API the size of the STARTUPINFO it was given.
            si.cb = Marshal.SizeOf(si);
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            IntPtr token = IntPtr.Zero; // Получим Token текущей сессии ( IntPtr.Zero для локальной сессии, >0 для терминального сервера)


            // The console session is the one on the physical screen, not a remote desktop session.
            WTSQueryUserToken(WTSGetActiveConsoleSessionId(), ref token);

            // Runs explorer in that user's session with the encoded argument, so the launch goes
            // to the interactive desktop and not to the service session. Return values are not
            // checked.
            CreateProcessAsUser(token,// Заполняем PROCESS_INFORMATION и SECURITY_ATTRIBUTES и запускаем процесс как пользовательский 
                     null,
                     "explorer "+ _path,
                     IntPtr.Zero,
                     IntPtr.Zero,
                     false,
                     0,
                     IntPtr.Zero,
                     IntPtr.Zero,
                     ref si,
                     out pi);

            // The new process is never waited on, so its thread and process handles and the token
            // are closed right away; otherwise each printed file would leave kernel handles open.
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);
            CloseHandle(token);
        }

   }

}
