/*
 * Runs CabArc.exe as a child process from the Drivers folder under the application path. It either
 * packs a folder's files into a cabinet or unpacks a cabinet into a folder. Both calls go through
 * the shared Instance and pass quoted absolute paths built from the application path. Each waits a
 * bounded time for the tool and returns false only when an exception is thrown, which it logs
 * through Logger's ConfigLogger.
 */
using System;
using System.Diagnostics;
using System.IO;
namespace CyreZo
{
	public class Cabhandler
	{
		private static readonly Cabhandler instance = new Cabhandler();

		static Cabhandler() { }
		public Cabhandler() { }

		public static Cabhandler Instance
		{
			get { return instance; }
		}

		public bool CreateCab(string AppPath, string sourceFolder, string destinationFolder)
		{
			try
			{ 
                string Arguments = "-p -r n ";
				// The destination cabinet comes first and the source folder second, with a \*.*
				// wildcard on the source so every file in it is packed.
				Arguments = Arguments + "\""
					+ Path.Combine(AppPath, destinationFolder) + "\"" + " " + "\""
					+ Path.Combine(AppPath, sourceFolder) + "\\*.*" + "\"";
            
                string DrivePath = Path.Combine(AppPath, "Drivers");
				Process process = new Process();
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.Arguments = Arguments;
				Logger.Instance.ConfigLogger.Log(Arguments);
				psi.FileName = "CabArc.exe";
				psi.WorkingDirectory = DrivePath;
				psi.WindowStyle = ProcessWindowStyle.Hidden;
				psi.CreateNoWindow = false;
				process.StartInfo = psi;
				process.Start();
				// This waits at most 25 seconds and never reads the exit code, so true only means
				// the process was started.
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

		public bool ExtractCab(string AppPath, string sourceFolder, string destinationFolder)
		{
			try
			  {				
					string Arguments = "-p x ";
					// Path.Combine keeps a trailing backslash, and one more is added for it, so
					// "Drivers\Temp\7\" ends as "...\Temp\7\\" before the closing quote.
					Arguments = Arguments +"\""
								+ Path.Combine(AppPath, sourceFolder) + "\"" + " " + "\""
								+ Path.Combine(AppPath, destinationFolder) + (destinationFolder.EndsWith("\\") ? "\\" : "") +  "\"";
					string DrivePath = Path.Combine(AppPath, "Drivers");
			
					Process process = new Process();
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.Arguments = Arguments;
					psi.FileName = "CabArc.exe";
					psi.WorkingDirectory = DrivePath;
				    psi.WindowStyle = ProcessWindowStyle.Hidden;
					psi.CreateNoWindow = true;
					process.StartInfo = psi;
					process.Start();
					// Extraction may take up to 600 seconds before the call returns.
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
