/*
 * Sets up a new installation. It fills and saves the licensing and user record from a product key
 * and the installer's install.sss settings, stores dial-up credentials, inserts a row into a
 * session-log database, and adds entries to the network plugin map. The shared instance keeps the
 * plugin manager and its map entries between calls. OpenPluginMap must therefore run before
 * AddLANEntry, the two wireless entry methods or SavePlgMapEntry, and SavePlgMapEntry is what
 * writes their additions to disk. Also declares data structs for user and dial-up details, restart
 * options, and sequential-layout structs for Windows token privileges.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonInterfaces;

namespace CyreZo
{
	public struct ProfileInfo
	{
		public string Name;
		public string Path;

	}

	internal class PrivilegeException: Exception
	{
		public PrivilegeException():base()
		{}

		public PrivilegeException( string message ):base( message )
		{}
	}

	#region Structures required for plugins
	/// <summary>
	/// Sequential layout with Pack=1 keeps these fields in declared order with no padding between
	/// them when marshalled to native code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct LUID
	{
		public int LowPart;
		public int HighPart;
	}
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct LUID_AND_ATTRIBUTES
	{
		public LUID pLuid;
		public int Attributes;
	}
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct TOKEN_PRIVILEGES 
	{
		public int PrivilegeCount;
		/// <summary>
		/// Only one privilege entry fits inline in this struct.
		/// </summary>
		public LUID_AND_ATTRIBUTES Privileges;
	}
	#endregion

	public struct DialUpDetail
	{
		public string UserId;
		public string Password;
		public string Domain;
	}

	public struct UserDetail
	{
		public string Username;
		public string Email;
		public string ProductKey;
	}

	public enum RestartOptions 
	{
		LogOff = 0x00000000,
		PowerOff = 0x00000008,
		Reboot = 0x00000002,
		ShutDown = 0x00000001,
		/// <summary>
		/// Suspend and Hibernate evaluate to -1 and -2, which keeps them distinct from the other
		/// members.
		/// </summary>
		Suspend = 0x00000000 -1,
		Hibernate = 0x00000000 -2
	}

	public class ZMCfgHandler
	{
		#region Class Level Variables
		private static readonly ZMCfgHandler instance = new ZMCfgHandler();
		
		/// <summary>
		/// Set by OpenPluginMap and null until then.
		/// </summary>
		private PluginsManager objPluginsManager;
		/// <summary>
		/// Taken from objPluginsManager.Mapper.MapEntries by OpenPluginMap. The add methods search
		/// through this field but add new entries through the mapper.
		/// </summary>
		private PersistentPluginsMapEntries objPersistentPluginsMapEntries;
		#endregion

		#region Constructors
		private ZMCfgHandler()
		{
		}
		#endregion

		#region Public Properties
		public static ZMCfgHandler Instance
		{
			get{ return instance; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Finds the first var element with the given name attribute under silentsettings/variables
		/// anywhere in the document and returns its value attribute. Returns an empty string when
		/// there is no such node, or after logging when the lookup throws.
		/// </summary>
		private string getNodeValue( XmlDocument rootNode, string variableName )
		{
			string returnValue = "";
			try
			{
				XmlNode node = rootNode.SelectSingleNode("//silentsettings/variables/var[@name='" + variableName + "']");
				if (node != null)
					returnValue = node.Attributes["value"].InnerText;
			}
			catch( Exception er )
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
			return returnValue;
		}
		
		/// <summary>
		/// Does anything only when install.sss exists in pathOfInstFile and the stored record has
		/// neither installer ticks nor a product key, so running it on an already configured
		/// install changes nothing.
		/// </summary>
		public void ConfigureInstallation(string pathOfInstFile, UserDetail srctUserdetail)
		{
			try
			{
                // Points the data store at the folder of the running assembly before
                // CriticalDetails is read.
                AppDataHandler.Instance.PathOfData = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				XmlDocument xmlDoc = new XmlDocument();
				if( File.Exists( Path.Combine(pathOfInstFile, "install.sss") ) )
				{
					xmlDoc.Load(Path.Combine(pathOfInstFile, "install.sss"));

					CriticalData criticalData = AppDataHandler.Instance.CriticalDetails; 
					if(criticalData.InstallerTicks.Length == 0 && criticalData.ProductKey.Length == 0)
					{
						// The install time is stored as DateTime ticks and is also appended to
						// MachineHash below.
						criticalData.InstallerTicks = DateTime.Now.Ticks.ToString();
						criticalData.ProductKey = srctUserdetail.ProductKey;

						// Only the distribution mode and trial period of the decoded key are used;
						// edition and OEM flag are set to fixed values.
						ProductKeyInfo productKeyInfo = KeyGen.genProdKeyInfo(criticalData.ProductKey);
						criticalData.Edition = ZMEdition.Enterprise;
						criticalData.OEMFlag = OEMCard.NonOEM;

						criticalData.IsCDDistribution = productKeyInfo.DistMode==DistributionMode.CD;

                        // Each trial period maps to a fixed UsageTicks amount. NoTrialPeriod gets
                        // the same amount as OneYear, and an unlisted value gets the TwoMonths
                        // amount.
                        switch (productKeyInfo.TrialPeriod)
						{
							case TrialPeriod.OneMonth:
                                criticalData.UsageTicks = 12960000000000;
								break;
							case TrialPeriod.TwoMonths:
                                criticalData.UsageTicks = 25920000000000;
								break;
							case TrialPeriod.SixMonths:
                                criticalData.UsageTicks = 77760000000000;
								break;
							case TrialPeriod.OneYear:
                                criticalData.UsageTicks = 315360000000000;
								break;
							case TrialPeriod.NoTrialPeriod:
                                criticalData.UsageTicks = 315360000000000;
								break;
							default:
								criticalData.UsageTicks = 25920000000000;
								break;
						}
						// Colons are removed from the machine id, then '-' and the install ticks
						// are appended: an id "AB:CD" with ticks "633" gives "ABCD-633".
						criticalData.MachineHash = DevicesUtil.GetMachineId().Replace( ":", "" ) + "-" + criticalData.InstallerTicks;

						// The user name is written to the GUI data file here, separately from the
						// critical record saved further down.
						AppDataHandler.Instance.WriteKey("KeyRegUser", srctUserdetail.Username);
						AppDataHandler.Instance.UpdateGUIDataFile();

						criticalData.UserEmail = srctUserdetail.Email;
						criticalData.UserSecurityDetails.UserLoginID = srctUserdetail.Username;
						#region Get selected Installation Language
						// The installer's LangID selects the GUI language. A missing or unlisted
						// code falls back to English.
						switch(getNodeValue(xmlDoc, "LangID"))
						{
							case "ENU":	//English
								criticalData.GUILanguage = "en";
								break;
							case "ESP":	//Espanol
								criticalData.GUILanguage = "es";
								break;
							case "ITA":	//Itali
								criticalData.GUILanguage = "it";
								break;
							default:	//English
								criticalData.GUILanguage = "en";
								break;
						}
						#endregion

						criticalData.MaxBespokeApps = 20;
						criticalData.SkinName = "default";
						criticalData.IsTrial = true;

						criticalData.WSProductKeyURL = "http://www.vendor.example/zm2/ws/zm2productkey/productkey.asmx";
						criticalData.WSSessionURL = "http://www.vendor.example/zm2/ws/zm2sessionlogs/sessionlogs.asmx";
						criticalData.WSAutoUpdateURL = "http://www.vendor.example/zm2/ws/zm2autoupdate/auwebservice.asmx";
						criticalData.Activated = false;

						Logger.Instance.ConfigLogger.Log(LogInfoLevel.Debug,"End");
						// The record is saved before the database insert. If
						// UpdateCriticalInformation then throws, the error is logged by the catch
						// below and the saved record remains.
						AppDataHandler.Instance.UpdateCriticalData();
						UpdateCriticalInformation(criticalData.UserSecurityDetails.UserLoginID);
					}
				}
			}
			catch( Exception er )
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
		  }
		
        /// <summary>
        /// A key counts as valid when validateKey does not throw; any exception gives false.
        /// </summary>
        public bool CheckProductKey(UserDetail srctUserdetail)
		{
			try
			{
				KeyGen.validateKey(srctUserdetail.ProductKey);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Returns false when the stored key is an empty string or when reading the record throws.
		/// </summary>
		public bool CheckProductKeyExist()
		{
			try
			{
				CriticalData criticalData = AppDataHandler.Instance.CriticalDetails;
				if(criticalData.ProductKey == "")
					return false;
				else
					return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		public void UpdateCriticalData(DialUpDetail srctDialUP)
		{
			try
			{
				CriticalData criticalData = AppDataHandler.Instance.CriticalDetails; 
				
				// ProviderCollection is a value type: it is used after its fields are set, with no
				// constructor call.
				ProviderCollection providerCollData;
				providerCollData.DialUserId = srctDialUP.UserId;
				providerCollData.DialPassword = srctDialUP.Password;
				providerCollData.DialDomain = srctDialUP.Domain;

				// Any earlier entry under this key is removed first, so the new credentials take
				// its place.
				if(criticalData.DialAccountCredentials.Contains("NETWORK AGGREGATOR"))
					criticalData.DialAccountCredentials.Remove("NETWORK AGGREGATOR");

				criticalData.DialAccountCredentials.Add("NETWORK AGGREGATOR", providerCollData);
				AppDataHandler.Instance.UpdateCriticalData();
			}
			catch (Exception er)
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
		}
		
		/// <summary>
		/// Loads plugins from appPath\Plugins and waits in one-second steps, with no time limit,
		/// until the manager reports LoadingCompleted. It then loads the plugin map and keeps its
		/// entries. On error it shows the exception text in a message box, logs it and returns
		/// false.
		/// </summary>
		public bool OpenPluginMap(string appPath)
		{
			try
			{
				objPluginsManager = PluginsManager.Instance;
				objPluginsManager.PathOfPlugins = System.IO.Path.Combine(appPath, @"Plugins");
				objPluginsManager.LoadPlugins();
				while( objPluginsManager.State != PluginsManagerActState.LoadingCompleted )
				{
					System.Threading.Thread.Sleep(1000);
				}
				objPluginsManager.Mapper.LoadPluginsMap(objPluginsManager.PathOfPlugins);
				objPersistentPluginsMapEntries = objPluginsManager.Mapper.MapEntries;
				return true;
			}
			catch (Exception er)
			{
				MessageBox.Show(er.ToString());
				Logger.Instance.ConfigLogger.Log(er, false);
				return false;
			}
		}
		
		/// <summary>
		/// Modifies the caller's list: every device whose name contains WAN is removed, with a
		/// case-sensitive match. Each remaining wired network adapter (name without Wireless or
		/// WLAN) that has no LAN entry with the same DeviceID1 then gets a new LAN plugin entry.
		/// </summary>
		public void AddLANEntry(ArrayList devices)
		{
			try
			{
				HardwareDevice device;
				for( int i = 0; i < devices.Count; i++ )
				{
					device = (HardwareDevice)devices[i];
					if( device.Name.IndexOf( "WAN" ) > -1 )
					{
						devices.RemoveAt(i);
						// Stepping back re-checks the element that shifted into slot i after the
						// removal.
						i--;
					}
				}
				for(int i = 0; i < devices.Count; i++)
				{
					device = (HardwareDevice)devices[i];
					if( device is NetworkAdapter )
					{
						if( device.Name.IndexOf("Wireless") < 0 && device.Name.IndexOf("WLAN") < 0 )
						{
							bool flag = false;
							int priority = 0, indexOfWild = -1;
							// The scan is repeated for every adapter, so the wildcard priority is
							// re-read after each change. If several LAN wildcard entries exist,
							// the last one wins; with none, the priority stays 0.
							for( int j = 0; j < objPersistentPluginsMapEntries.Count; j++ )
							{
								if( objPersistentPluginsMapEntries[j].NetworkTypeOfPlugin == NetworkType.Lan )
								{
									if( objPersistentPluginsMapEntries[j].DeviceID1 == device.Name )
										flag = true;
									if( objPersistentPluginsMapEntries[j].DeviceID1 == "*" )
									{
										priority = objPersistentPluginsMapEntries[j].Priority;
										indexOfWild = j;
									}
								}
							}
							if(false == flag)
							{
								// The new entry takes the wildcard's priority and the wildcard
								// moves one higher: with a wildcard at 5, the adapter gets 5 and
								// the wildcard becomes 6.
								objPluginsManager.Mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Lan, device.Name, device.Name, "ZM008.Dll", "LANPlugin", priority));
								if(indexOfWild > -1)
									objPersistentPluginsMapEntries[indexOfWild].Priority = priority + 1;
							}
						}
					}
				}
			}
			catch(Exception er)
			{
                Logger.Instance.ConfigLogger.Log(er, false);
			}
		}

		/// <summary>
		/// Uses the same scheme as AddLANEntry for one fixed adapter name, matched against WLan
		/// entries and mapped to the NDIS plugin library.
		/// </summary>
		public void AddWLANSonyEricEntry()
		{
			bool present = false;
			int priority = 0;
			int indexOfWild = -1;
			try
			{
				for( int j = 0; j < objPersistentPluginsMapEntries.Count; j++ )
				{
					if( objPersistentPluginsMapEntries[j].NetworkTypeOfPlugin == NetworkType.WLan )
					{
						if( objPersistentPluginsMapEntries[j].DeviceID1 == @"Sony Ericsson 802.11b Wireless LAN Adapter - Packet Scheduler" )
							present = true;
						if( objPersistentPluginsMapEntries[j].DeviceID1 == "*" )
						{
							priority = objPersistentPluginsMapEntries[j].Priority;
							indexOfWild = j;
						}
					}
				}
				if( false == present )
				{
					objPluginsManager.Mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.WLan, @"Sony Ericsson 802.11b Wireless LAN Adapter - Packet Scheduler", @"Sony Ericsson 802.11b Wireless LAN Adapter", "ZM006.Dll", "NDISPlugin", priority));
					if( indexOfWild > -1 )
						objPersistentPluginsMapEntries[indexOfWild].Priority = priority + 1;
				}
			}
			catch( Exception er ) {Logger.Instance.ConfigLogger.Log(er, false);}
		}

		/// <summary>
		/// Identical to the previous method apart from the adapter name, which is used for both
		/// device IDs.
		/// </summary>
		public void AddWLANVodafoneEntry()
		{
			bool present = false;
			int priority = 0;
			int indexOfWild = -1;
			try
			{
				for( int j = 0; j < objPersistentPluginsMapEntries.Count; j++ )
				{
					if( objPersistentPluginsMapEntries[j].NetworkTypeOfPlugin == NetworkType.WLan )
					{
						if( objPersistentPluginsMapEntries[j].DeviceID1 == "Fusion UMTS GPRS WLAN - 802.11b/g Wireless - Packet Scheduler Miniport" )
							present = true;
						if( objPersistentPluginsMapEntries[j].DeviceID1 == "*" )
						{
							priority = objPersistentPluginsMapEntries[j].Priority;
							indexOfWild = j;
						}
					}
				}
				if( false == present )
				{
					objPluginsManager.Mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.WLan, @"Fusion UMTS GPRS WLAN - 802.11b/g Wireless - Packet Scheduler Miniport", @"Fusion UMTS GPRS WLAN - 802.11b/g Wireless - Packet Scheduler Miniport", "ZM006.Dll", "NDISPlugin", priority));
					if( indexOfWild > -1 )
						objPersistentPluginsMapEntries[indexOfWild].Priority = priority + 1;
				}
			}
			catch( Exception er ) {Logger.Instance.ConfigLogger.Log(er, false);}
		}

		/// <summary>
		/// Writes the map, including entries added by the methods above, back to the plugins
		/// folder. Exceptions reach the caller.
		/// </summary>
		public void SavePlgMapEntry()
		{
			objPluginsManager.Mapper.SavePluginsMap(objPluginsManager.PathOfPlugins);
		}

		/// <summary>
		/// Inserts one row into tblGeneralInformation of ZM2SessionLogs.mdb in the GuiPlugins
		/// folder next to the executable, using the Jet OLE DB provider.
		/// </summary>
		public void UpdateCriticalInformation(string strUserName)
		{
			OleDbConnection con =null;
			OleDbCommand ocmd;
			string databasePath = null;
            CriticalData criticalData = null;

			databasePath = Path.Combine( Path.GetDirectoryName( Application.ExecutablePath ), @"GuiPlugins\ZM2SessionLogs.mdb");
			if( databasePath.Length == 0 ) throw new ApplicationException( "DatabasePath property not set." );

			try
			{
				con = new OleDbConnection( "Provider=Microsoft.Jet.OLEDB.4.0;Data source=" + databasePath );
                criticalData = AppDataHandler.Instance.CriticalDetails;
				ocmd = new OleDbCommand();
				ocmd.Connection = con;

				con.Open();

                ocmd.CommandText = "insert into tblGeneralInformation" +
                                 "(strProductKey, strActivatedusername, intActivationID, strLicenseId, strOSVersion, strMachineHash, strEdition, strOEMFlag, strZMVersion," +
								 "strUserEmail) " +
								 "values(?,?,0,0,?,?,?,?,'ZMVersion',?);";
				// OLE DB parameters are positional, so these calls must stay in the order of the ?
				// marks; the parameter names do not matter.
				ocmd.Parameters.AddWithValue("@ProductKey", criticalData.ProductKey ?? "");
				ocmd.Parameters.AddWithValue("@ActivatedUserName", strUserName ?? "");
				// Only the major OS version number is stored.
				ocmd.Parameters.AddWithValue("@OSVersion", Environment.OSVersion.Version.Major.ToString());
				ocmd.Parameters.AddWithValue("@MachineHash", criticalData.MachineHash ?? "");
				ocmd.Parameters.AddWithValue("@Edition", ((int)criticalData.Edition).ToString());
				ocmd.Parameters.AddWithValue("@OEMFlag", ((int)criticalData.OEMFlag).ToString());
				ocmd.Parameters.AddWithValue("@UserEmail", criticalData.UserEmail ?? "");

				ocmd.ExecuteNonQuery();

			}
			catch (Exception ) {throw;}
			finally {con.Close();}
		}
		#endregion
	}
}
