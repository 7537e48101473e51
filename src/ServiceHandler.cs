/*
 * Installs and removes a Windows service named ZMSCMService by running InstallUtil.exe from the
 * current runtime's folder against ServiceController\SCMService.exe under the given application
 * folder. Callers reach one shared instance through Instance. Both public methods first ask the
 * service control manager whether the service is registered. If the service already exists,
 * installing uninstalls it and then reinstalls it once, with a call counter stopping further
 * retries. Errors are caught and written to the configuration logger, not rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

namespace CyreZo
{
	public class ServiceHandler
	{
		#region Class Level Variables
		/// <summary>
		/// Created once when the class is first used; the private constructor keeps other code from
		/// making another instance.
		/// </summary>
		private static readonly ServiceHandler instance = new ServiceHandler();
        /// <summary>
        /// Counts the InstallSCMService calls in progress, so the remove-and-reinstall retry runs at
        /// most once per call.
        /// </summary>
        private int installCount = 0;
		#endregion

		#region Constructors
		private ServiceHandler()
		{
		}
		#endregion

		#region Public Properties
		public static ServiceHandler Instance
		{
			get{ return instance; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// AppPath is the application folder. The executable must be in its ServiceController
		/// subfolder; if it is not there, only a log line is written.
		/// </summary>
		public void InstallSCMService(string AppPath)
		{
            // Incremented before any work and decremented in finally, so the count stays balanced
            // even when an exception escapes.
            installCount++;
            try
            {
                if (!ServiceExists("ZMSCMService"))
                {
                    string path = Path.Combine(AppPath, @"ServiceController\SCMService.exe");
                    // InstallUtil.exe is taken from the folder of the runtime this process runs
                    // on, not from AppPath.
                    string installerPath = RuntimeEnvironment.GetRuntimeDirectory();

                    if (File.Exists(path) == true)
                    {
                        installerPath = Path.Combine(installerPath, @"InstallUtil.exe");
                        // The path is wrapped in quotes so that a folder name with spaces reaches
                        // InstallUtil as a single argument.
                        ProcessStartInfo psi = new ProcessStartInfo(installerPath, "\"" + path + "\"");
                        psi.CreateNoWindow = true;
                        // UseShellExecute must be false for CreateNoWindow to take effect.
                        psi.UseShellExecute = false;

                        Process p = new Process();
                        p.StartInfo = psi;
                        p.Start();
                        // Blocks until InstallUtil exits. Its exit code is not read, so the log
                        // line below reports success whenever the executable was found.
                        p.WaitForExit();
                        p.Close();
                        p.Dispose();
                        Logger.Instance.ConfigLogger.Log(path + " Found, Service installed.");
                    }
                    else
                        Logger.Instance.ConfigLogger.Log(path + " Not found!! Hence service not installed.");
                }
                else
                {
                    Logger.Instance.ConfigLogger.Log("Service already exist.Try to removing existing Service.");
                    try
                    {
                        // An existing service is removed and then installed again. On an outer
                        // call installCount is 1, so one reinstall runs; that nested call makes it
                        // 2, which stops any further recursion.
                        this.UNInstallSCMService(AppPath);
                        if (installCount < 2)   //Also check that in all case (exisiting path String or Application Path) UNInstall Service is called.
                            this.InstallSCMService(AppPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.ConfigLogger.Log(ex, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ConfigLogger.Log(ex, false);
            }
            finally
            {
                installCount--;
            }
        }

        /// <summary>
        /// Mirrors the install path: runs InstallUtil with /u on the same executable, and only when
        /// the service is currently registered.
        /// </summary>
        public void UNInstallSCMService(string AppPath)
        {
            try
            {
                if (ServiceExists("ZMSCMService") == true)
                {
                    string path = Path.Combine(AppPath, @"ServiceController\SCMService.exe");
                    string installerPath = RuntimeEnvironment.GetRuntimeDirectory();
                    if (File.Exists(path) == true)
                    {
                        installerPath = Path.Combine(installerPath, @"InstallUtil.exe");

                        ProcessStartInfo psi = new ProcessStartInfo(installerPath, "/u \"" + path + "\"");
                        psi.CreateNoWindow = true;
                        psi.UseShellExecute = false;
                        Process p = new Process();
                        p.StartInfo = psi;
                        p.Start();
                        p.WaitForExit();
                        p.Close();
                        p.Dispose();

                        Logger.Instance.ConfigLogger.Log(path + " Found, Service Un-installed.");
                    }
                    else
                        Logger.Instance.ConfigLogger.Log(path + " Not found!! Hence service not Uninstalled.");
                }
                else
                    Logger.Instance.ConfigLogger.Log("Service does not exist.Hence Un-Installation Unsuccessful.");
            }
            catch (Exception ex)
            {
                Logger.Instance.ConfigLogger.Log(ex, false);
            }
        }

        #endregion

        #region Private Methods
		/// <summary>
		/// Compares names without regard to case or surrounding spaces by upper-casing and trimming
		/// both sides. Any error while listing services gives false, which sends InstallSCMService
		/// down the fresh-install branch.
		/// </summary>
		private bool ServiceExists( string strServName )
		{
			bool bServiceFound = false;	
			try
			{
				ServiceController[] services = ServiceController.GetServices();
				
				foreach( ServiceController service in services)
				{
					if (service.ServiceName.ToUpper().Trim() == strServName.ToUpper().Trim())
					{
						bServiceFound = true;
						break;
					}
				}
			}
			catch
			{}
			return bServiceFound;
		}
        #endregion
	}
}
