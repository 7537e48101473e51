using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using AppDataHandler;

namespace AppDataHandler
{
	/// <summary>
	/// Finds the bearer profiles under ProfilesRootPath and keeps the standard profile chosen for
	/// each network type in a file in AppDataHandler's PathOfData.
	/// </summary>
	public class ProfilesManager
	{
		private const string StandardProfilesFileName = "StandardProfiles.dat";
		private string profilesRootPath;
		private Hashtable standardProfiles;

		public string ProfilesRootPath
		{
			get { return profilesRootPath; }
			set { profilesRootPath = value; }
		}

		/// <summary>
		/// Full paths of the profile files in ProfilesRootPath\typeOfNetwork, with those of its
		/// subfolders when includeSubFolders is set; null when that folder is absent.
		/// </summary>
		public string[] getBearerProfiles(string typeOfNetwork, bool includeSubFolders)
		{
			string folder = Path.Combine(profilesRootPath, typeOfNetwork);
			if (!Directory.Exists(folder))
				return null;
			return Directory.GetFiles(folder, "*", includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		public void setStdProfile(string typeOfNetwork, string pathOfProfile)
		{
			StandardProfiles[typeOfNetwork] = pathOfProfile;
		}

		public void unsetStdProfile(string typeOfNetwork, string pathOfProfile)
		{
			StandardProfiles.Remove(typeOfNetwork);
		}

		public void saveStandardProfiles()
		{
			CyreZo.AppDataHandler.Instance.WriteDataFile(StandardProfilesFileName, StandardProfiles);
		}

		private Hashtable StandardProfiles
		{
			get
			{
				if (standardProfiles == null)
					standardProfiles = (Hashtable)CyreZo.AppDataHandler.Instance.ReadDataFile(StandardProfilesFileName) ?? new Hashtable();
				return standardProfiles;
			}
		}
	}

	/// <summary>
	/// A standard application: the key it is known by and the path of its program.
	/// </summary>
	public class StandardApplication
	{
		public string strKey;
		public string strLocation;
	}

	public class StandardApplicationList : List<StandardApplication>
	{
		public StandardApplication GetItem(string key)
		{
			foreach (StandardApplication item in this)
			{
				if (item.strKey == key)
					return item;
			}
			return null;
		}
	}
}

namespace CyreZo
{
	public enum ZMEdition
	{
		Enterprise
	}

	public enum OEMCard
	{
		NonOEM
	}

	public enum ExternalApplications
	{
		Email,
		WebBrowser,
		IM
	}

	[Serializable]
	public struct ProviderCollection
	{
		public string DialUserId;
		public string DialPassword;
		public string DialDomain;
	}

	[Serializable]
	public class SecurityDetails
	{
		public string UserLoginID = "";
	}

	/// <summary>
	/// The installation's licence, user and dial-up data, kept in one file.
	/// </summary>
	[Serializable]
	public class CriticalData
	{
		public string InstallerTicks = "";
		public string ProductKey = "";
		public ZMEdition Edition;
		public OEMCard OEMFlag;
		public bool IsCDDistribution;
		public long UsageTicks;
		public string MachineHash = "";
		public string UserEmail = "";
		public SecurityDetails UserSecurityDetails = new SecurityDetails();
		public string GUILanguage = "";
		public int MaxBespokeApps;
		public string SkinName = "";
		public bool IsTrial;
		public string WSProductKeyURL = "";
		public string WSSessionURL = "";
		public string WSAutoUpdateURL = "";
		public bool Activated;
		public Hashtable DialAccountCredentials = new Hashtable();
	}

	/// <summary>
	/// Singleton over the application's data files in PathOfData: the critical data, the GUI's
	/// key/values, the standard applications and the standard profiles. Each is read on first use
	/// and written back by its Update method.
	/// </summary>
	public class AppDataHandler
	{
		private const string CriticalDataFileName = "CriticalData.dat";
		private const string GUIDataFileName = "GUIData.dat";
		private const string StandardApplicationsFileName = "StandardApplications.xml";
		private static readonly AppDataHandler instance = new AppDataHandler();
		private static readonly XmlSerializer standardApplicationsSerializer = new XmlSerializer(typeof(StandardApplicationList));
		private string pathOfData = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		private CriticalData criticalDetails;
		private Hashtable guiData;
		private StandardApplicationList standardApplications;
		private ProfilesManager profilesMgr = new ProfilesManager();

		private AppDataHandler()
		{
		}

		public static AppDataHandler Instance
		{
			get { return instance; }
		}

		public string PathOfData
		{
			get { return pathOfData; }
			set { pathOfData = value; }
		}

		public CriticalData CriticalDetails
		{
			get
			{
				if (criticalDetails == null)
					criticalDetails = (CriticalData)ReadDataFile(CriticalDataFileName) ?? new CriticalData();
				return criticalDetails;
			}
		}

		public ProfilesManager ProfilesMgr
		{
			get { return profilesMgr; }
		}

		public StandardApplicationList StandardApplications
		{
			get
			{
				if (standardApplications == null)
				{
					using (FileStream stream = File.OpenRead(Path.Combine(pathOfData, StandardApplicationsFileName)))
						standardApplications = (StandardApplicationList)standardApplicationsSerializer.Deserialize(stream);
				}
				return standardApplications;
			}
		}

		public void UpdateCriticalData()
		{
			WriteDataFile(CriticalDataFileName, CriticalDetails);
		}

		public void WriteKey(string key, string value)
		{
			GUIData[key] = value;
		}

		public void UpdateGUIDataFile()
		{
			WriteDataFile(GUIDataFileName, GUIData);
		}

		public void UpdateStandardApplications()
		{
			using (FileStream stream = File.Create(Path.Combine(pathOfData, StandardApplicationsFileName)))
				standardApplicationsSerializer.Serialize(stream, StandardApplications);
		}

		private Hashtable GUIData
		{
			get
			{
				if (guiData == null)
					guiData = (Hashtable)ReadDataFile(GUIDataFileName) ?? new Hashtable();
				return guiData;
			}
		}

		/// <summary>
		/// The object kept in the file of that name in PathOfData, or null when there is none.
		/// </summary>
		internal object ReadDataFile(string fileName)
		{
			string path = Path.Combine(pathOfData, fileName);
			if (!File.Exists(path))
				return null;
			using (FileStream stream = File.OpenRead(path))
				return new BinaryFormatter().Deserialize(stream);
		}

		internal void WriteDataFile(string fileName, object data)
		{
			using (FileStream stream = File.Create(Path.Combine(pathOfData, fileName)))
				new BinaryFormatter().Serialize(stream, data);
		}
	}
}
