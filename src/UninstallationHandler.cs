/*
 * Performs the cleanup steps of an uninstall: removing the service, rolling back drivers, deleting
 * installed files and folders, and running an uninstaller with /u. Each public method catches its
 * own errors and logs most of them, so a caller can run the steps one after another and continue
 * past a failure. File removal is driven by Install.log in the application folder. Lines ending in
 * '=' name paths to keep, and everything else found under the folder is deleted: files first, then
 * empty folders from the deepest level up.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace CyreZo
{
	public class UninstallationHandler
	{
		#region Class Level Variable
		private XmlDocument			xDoc;
		private static readonly UninstallationHandler instance = new UninstallationHandler();
		#endregion

		#region Constructors
		private UninstallationHandler()
		{}
		#endregion

		#region Public Properties
		public static UninstallationHandler Instance
		{
			get{ return instance; }
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Returns true whenever UNInstallSCMService returns, including after that method has
		/// caught and logged its own failure.
		/// </summary>
		public bool UninstallService( string strExecFolder )
		{
			try
			{
				ServiceHandler.Instance.UNInstallSCMService(strExecFolder);
				return true;
			}
			catch(Exception er)
			{
                Logger.Instance.ConfigLogger.Log(er, false);
                return false;
			}
		}

		/// <summary>
		/// A null document gives false and nothing is rolled back. Otherwise, after the rollback
		/// the method polls every 500 ms until no process named iproinst is running, then returns
		/// true. An error from the process query ends the wait early.
		/// </summary>
		public bool UninstallDriver( string strExecFolder, XmlDocument xDoc )
		{
			try
			{
				if( xDoc != null )
				{
					DriverHandler.Instance.RollBack( strExecFolder, xDoc );
					while( true )
					{
						try
						{
							Process[] arrIproinst = Process.GetProcessesByName("iproinst"); 
							if( arrIproinst.Length == 0 )
							{ 
								break;
							}
							else
							{
								System.Threading.Thread.Sleep( 500 );
							}
						}
						catch
						{
							break;
						}
					}
					return true;
				}
				else
					return false;
			}
			catch( Exception er )
			{
                Logger.Instance.ConfigLogger.Log(er, false);
                return false;
			}
		}

		/// <summary>
		/// Each step is tried on its own, so a failure in one does not skip the others. The result
		/// is true whether or not a step failed.
		/// </summary>
		public bool DeleteFolder( string strExecFolder )
		{
			try
			{
				RemoveAll( strExecFolder );
			}
			catch( Exception er )
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
			try
			{
				// Drivers\Temp and Logs are removed with all their contents, whatever Install.log
				// lists.
				if( Directory.Exists( Path.Combine( strExecFolder, "Drivers\\Temp" ) ) )
					Directory.Delete( Path.Combine( strExecFolder, "Drivers\\Temp" ), true );
			}
			catch( Exception er )
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
			try
			{
				if( Directory.Exists( Path.Combine( strExecFolder, "Logs" ) ) )
					Directory.Delete( Path.Combine( strExecFolder, "Logs" ), true );
			}
			catch( Exception )
			{}
			// Sessions.zbn is deleted even if Install.log lists it, and errors from this step and
			// the Logs step are ignored without logging.
			try
			{
				if( File.Exists( Path.Combine( strExecFolder, "Sessions.zbn" ) ) )
					File.Delete( Path.Combine( strExecFolder, "Sessions.zbn" ) );
			}
			catch( Exception )
			{}
			return true;
		}

		/// <summary>
		/// Runs the given program with /u in a hidden window and waits up to 25 seconds (1000 * 25
		/// ms). If it is still running after that, it is left running and only the handle is
		/// closed.
		/// </summary>
		public void UninstallApplicationOnError( string strPath )
		{
			Process Install = new Process();
			try
			{
				ProcessStartInfo psInfo = new ProcessStartInfo();
				psInfo.Arguments = "/u";				
				psInfo.FileName = strPath;
				psInfo.WindowStyle = ProcessWindowStyle.Hidden;
				psInfo.CreateNoWindow = true;
				Install.StartInfo = psInfo;
				Install.Start();
				Install.WaitForExit( 1000 * 25 );
				Install.Close();
			}
			catch( Exception er )
			{
				Logger.Instance.ConfigLogger.Log(er, false);
				Install.Close();
			}
		}
		#endregion
		
		#region Private Functions
		/// <summary>
		/// Without Install.log nothing under path is deleted; only a log line is written. Errors
		/// outside the per-item handlers are logged as a stack trace only.
		/// </summary>
		private void RemoveAll( string path )
		{
			try
			{
				if( File.Exists( Path.Combine( path, "Install.log" ) ) )
				{
					StreamReader objStreamReader = new StreamReader( Path.Combine( path, "Install.log" ) );
					ArrayList arrFileNames = new ArrayList();
					string strTemp;

					while( (strTemp = objStreamReader.ReadLine()) != null )
					{
						if( strTemp.EndsWith( "=" ) == true )
						{
							// Every '=' in the line is removed, not just the trailing one: a line
							// "C:\App\data.db=" becomes "C:\App\data.db".
							arrFileNames.Add( strTemp.Replace( "=", "" ) );
						}
					}
					objStreamReader.Close();

					ArrayList arrFiles = new ArrayList();
					DirectoryInfo di = new DirectoryInfo( path );
					// Full paths are collected, so a file is kept only when a log line matches its
					// absolute path exactly, including case, because ArrayList.Contains uses
					// string equality.
					GetFiles( di, "*.*", ref arrFiles );
					if( arrFiles != null )
					{
						for( int i = 0; i < arrFiles.Count; i++ )
						{
							try
							{
								// Any file whose name ends in INSTALL.LOG, in any case, is also
								// kept, so the log survives for a later run. Errors are ignored
								// per file, so one locked file does not stop the rest.
								if( arrFileNames.Contains( arrFiles[i] ) != true && arrFiles[i].ToString().ToUpper().EndsWith( "INSTALL.LOG" ) == false && File.Exists( arrFiles[i].ToString() ) == true )
								{
									// Clear attributes so that read-only files such as SCMService.exe can be deleted
									File.SetAttributes( arrFiles[i].ToString(), System.IO.FileAttributes.Normal );
									File.Delete( arrFiles[i].ToString() );
								}
							}
							catch( Exception )
							{}
						}
					}

					ArrayList arrFolders = new ArrayList();
					GetDirectories( di, "*.*", ref arrFolders );
					if( arrFolders != null )
					{
						// GetDirectories lists parents before their descendants, so walking the
						// list backwards visits child folders first.
						for( int i = arrFolders.Count - 1; i >= 0; i -- )
						{
							if( arrFileNames.Contains( arrFolders[i].ToString() ) != true )
							{
								try
								{
									// Children are deleted before their parents, and only when empty,
									// so a folder that still holds a kept file stays.
									if( Directory.Exists( arrFolders[i].ToString() ) == true )
										Directory.Delete( arrFolders[i].ToString(), false );
								}
								catch( Exception er )
								{
                                    Logger.Instance.ConfigLogger.Log(er, false);
								}
							}
						}
					}
				}
				else
					Logger.Instance.ConfigLogger.Log("Install Log File not found" );
			}
			catch( Exception err )
			{
				Logger.Instance.ConfigLogger.Log(err.StackTrace );
			}
		}

		/// <summary>
		/// Depth-first: adds this folder's matching files, then recurses into every subfolder with
		/// the same pattern.
		/// </summary>
		private void GetFiles( DirectoryInfo di, string searchPattern, ref ArrayList MyFiles )
		{
			FileInfo[] files = di.GetFiles( searchPattern );
			foreach( FileInfo file in files )
			{
				MyFiles.Add( file.FullName );
			}
			DirectoryInfo[] dirs = di.GetDirectories();
			foreach( DirectoryInfo dir in dirs )
			{
				GetFiles( dir, searchPattern, ref MyFiles );
			}
		}

		/// <summary>
		/// Adds all matching subfolders at this level before recursing into any of them, so each
		/// folder appears in the list ahead of its descendants.
		/// </summary>
		private void GetDirectories( DirectoryInfo di, string searchPattern, ref ArrayList MyFolders )
		{
			DirectoryInfo[] dirs = di.GetDirectories( searchPattern );
			foreach( DirectoryInfo dir in dirs )
			{
				MyFolders.Add( dir.FullName );
			}
			DirectoryInfo[] alldirs = di.GetDirectories();
			foreach( DirectoryInfo adir in alldirs )
			{
				GetDirectories( adir, searchPattern, ref MyFolders );
			}
		}
		#endregion
	}
}
