using System;
using System.Diagnostics;

namespace BelviLix.Plugins.Application.Models
{
    /// <summary>
    /// Handles Win32-application execution.
    /// </summary>
    public class Win32Application
    {
        private string executable;

        /// <summary>
        /// Constractor for Win32-application.
        /// </summary>
        /// <param name="executableFileWithPath">Full path to executable to be run.</param>
        public Win32Application(string executableFileWithPath)
        {
            this.executable = executableFileWithPath;
        }

        /// <summary>
        /// Run executable with given arguments.
        /// </summary>
        /// <param name="arguments">Command line parameters to be passed to executable application.</param>
        /// <returns>Returned value of executed application. Set to -1, if application was not run.</returns>
        public int Run(string arguments)
        {
            // Returns -1 without starting anything when no executable path is given.
            if (String.IsNullOrEmpty(this.executable))
                return -1;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Arguments = arguments;
            processInfo.FileName = this.executable;
            processInfo.WindowStyle = ProcessWindowStyle.Normal;

            int exitCode;
            // Process.Start can return null when an existing process is reused, and start failures
            // throw to the caller.
            using (Process process = Process.Start(processInfo))
            {
                // Polls every half second and blocks the calling thread until the program exits,
                // so a call from the UI thread freezes the window.
                while (!process.HasExited)
                {
                    System.Threading.Thread.Sleep(500);
                }
                exitCode = process.ExitCode;
            }

            return exitCode;
        }
    }
}
