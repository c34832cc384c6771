/*
 * Checks whether this machine has the full .NET Framework 4 profile and reports the result through
 * the process exit code. It prints the runtime's major version, reads the framework setup registry
 * key, and then forces System.Web to load. Exit 2 means the registry check failed, 42 means an
 * assembly was missing, 60 means any other exception, and 1337 means every check passed.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using Microsoft.Win32;

namespace Agent.DotNETChecker
{
    static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Catches exceptions the try/catch cannot, such as failures during startup, and writes
            // them to the event log.
            AppDomain.CurrentDomain.UnhandledException += Application_UnhandledException;

                try
                {
                Thread.GetDomain().UnhandledException += Application_UnhandledException;
                // Write adds no newline, so any later message follows the version digit on the
                // same line.
                Console.Write(Environment.Version.Major);
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
                if (registryKey == null || registryKey.GetValue("Version") != null &&
                    registryKey.GetValue("Version").ToString().StartsWith("Version"))
                {
                    Console.WriteLine("Registry version not ok or not present: " + (registryKey == null
                        ? "null"
                        : registryKey.GetValue("Version")));
                    Environment.Exit(2);
                }

                // Constructing this System.Web type in a method of its own makes the runtime load
                // that assembly when the call runs, so a missing assembly surfaces as the
                // FileNotFoundException below rather than before Main starts.
                ConstructHtmlString();

                // Only reached when the registry check passed and System.Web loaded.
                Environment.Exit(1337);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                Console.WriteLine(ex);
                Console.WriteLine("Missing full .net profile");
                Environment.Exit(42);
                }
                catch (Exception ex)
                {

                Console.WriteLine(ex);
                Console.WriteLine("Unexpected exception");
                Environment.Exit(60);

                }

        }

        /// <summary>
        /// NoInlining keeps this call from being merged into Main, where compiling Main could load
        /// System.Web before the try block runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ConstructHtmlString()
        {
            new HtmlString("test");
        }

        static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            EventLog.WriteEntry("Alvelio.DotNetChecker",  "Unhandled exception. Dotnet not installed" + e.ExceptionObject);
        }
    }
}
