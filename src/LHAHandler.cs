/*
 * Runs lha.exe from the Drivers folder under the application path to build an archive from a
 * folder or unpack one into a folder. It follows the same pattern as the cabinet handler: quoted
 * absolute paths, a bounded wait, and false only when an exception is thrown and logged. The
 * command text is written to the log before each start, so failed runs can be reproduced from the
 * log.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CyreZo
{
    public class LhaHandler
    {
        private static readonly LhaHandler instance = new LhaHandler();

        static LhaHandler() { }
        public LhaHandler() { }

        public static LhaHandler Instance
        {
            get { return instance; }
        }

        public bool CreateArchive(string AppPath, string sourceFolder, string destinationFolder)
        {
            try
            {
                // The archive path is given first and the source folder second, with a \*.*
                // wildcard so every file in that folder is added.
                string Arguments = "a ";
                Arguments = Arguments + "\""
                    + Path.Combine(AppPath, destinationFolder) + "\"" + " " + "\""
                    + Path.Combine(AppPath, sourceFolder) + "\\*.*" + "\"";

                string DrivePath = Path.Combine(AppPath, "Drivers");
                Process process = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.Arguments = Arguments;
                Logger.Instance.ConfigLogger.Log(Arguments);
                psi.FileName = "lha.exe";
                psi.WorkingDirectory = DrivePath;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = false;
                process.StartInfo = psi;
                process.Start();
                // Returns after at most 25 seconds whether or not lha.exe has finished, and its
                // exit code is not read.
                process.WaitForExit(25000);
                process.Close();
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
                return false;
            }
        }

        public bool ExtractArchive(string AppPath, string sourceFolder, string destinationFolder)
        {
            try
            {
                string Arguments = "x ";
                // Path.Combine keeps a trailing backslash on destinationFolder and one more is
                // appended, so "Drivers\Temp\5\" becomes "...\Temp\5\\" inside the quotes.
                Arguments = Arguments + "\""
                            + Path.Combine(AppPath, sourceFolder) + "\"" + " " + "\""
                            + Path.Combine(AppPath, destinationFolder) + (destinationFolder.EndsWith("\\") ? "\\" : "") + "\"";
                string DrivePath = Path.Combine(AppPath, "Drivers");

                Process process = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.Arguments = Arguments;
                Logger.Instance.ConfigLogger.Log(Arguments);
                psi.FileName = "lha.exe";
                psi.WorkingDirectory = DrivePath;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                process.StartInfo = psi;
                process.Start();
                // Extraction may run up to 600 seconds before the method returns true.
                process.WaitForExit(600000);
                process.Close();
                return true;

            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
                return false;
            }
        }
    }
}
