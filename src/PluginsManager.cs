/*
 * Keeps the plug-in map, a list of entries saying which plug-in in which dll serves a device of a
 * network type and at what priority, as XML in PluginsMap.xml of a plug-ins folder. PluginsMapper
 * holds one list in memory. LoadPluginsMap replaces that list wholesale from the file, and
 * SavePluginsMap overwrites the file with it, so changes made through MapEntries persist only
 * after a save. PluginsManager is a singleton holding one mapper and PathOfPlugins, which
 * LoadPlugins needs set. Its State stays NotLoaded until every dll in that folder has loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CyreZo
{
	public enum NetworkType
	{
		CS,
		GPRS,
		WLAN_VODA,
		WLAN_SONY,
		Lan,
		WLan
	}

	public enum PluginsManagerActState
	{
		NotLoaded,
		LoadingCompleted
	}

	/// <summary>
	/// One line of the plug-in map: which plug-in of which dll serves a device of a network type,
	/// and at what priority.
	/// </summary>
	public class PersistentPluginsMapEntry
	{
		public NetworkType NetworkTypeOfPlugin;
		public string DeviceID1;
		public string DeviceID2;
		public string PluginDll;
		public string PluginName;
		public int Priority;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to rebuild entries when the map
		/// is loaded.
		/// </summary>
		public PersistentPluginsMapEntry()
		{
		}

		public PersistentPluginsMapEntry(NetworkType networkType, string deviceID1, string deviceID2, string pluginDll, string pluginName, int priority)
		{
			NetworkTypeOfPlugin = networkType;
			DeviceID1 = deviceID1;
			DeviceID2 = deviceID2;
			PluginDll = pluginDll;
			PluginName = pluginName;
			Priority = priority;
		}
	}

	/// <summary>
	/// A named list type gives the serializer a concrete root type for the file.
	/// </summary>
	public class PersistentPluginsMapEntries : List<PersistentPluginsMapEntry>
	{
	}

	/// <summary>
	/// Reads and writes the plug-in map file of a plug-ins folder.
	/// </summary>
	public class PluginsMapper
	{
		private const string MapFileName = "PluginsMap.xml";
		/// <summary>
		/// One static serializer is shared, since building an XmlSerializer for a type is costly.
		/// </summary>
		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(PersistentPluginsMapEntries));
		private PersistentPluginsMapEntries mapEntries = new PersistentPluginsMapEntries();

		public PersistentPluginsMapEntries MapEntries
		{
			get { return mapEntries; }
		}

		/// <summary>
		/// File.OpenRead throws when the map file is absent; if deserializing fails, the old
		/// entries are kept, because the assignment happens only after Deserialize returns.
		/// </summary>
		public void LoadPluginsMap(string pathOfPlugins)
		{
			using (FileStream stream = File.OpenRead(Path.Combine(pathOfPlugins, MapFileName)))
				mapEntries = (PersistentPluginsMapEntries)serializer.Deserialize(stream);
		}

		public void SavePluginsMap(string pathOfPlugins)
		{
			// File.Create truncates an existing map, so the file ends up holding exactly the
			// in-memory entries.
			using (FileStream stream = File.Create(Path.Combine(pathOfPlugins, MapFileName)))
				serializer.Serialize(stream, mapEntries);
		}
	}

	/// <summary>
	/// Singleton that loads the plug-in assemblies of PathOfPlugins and owns the plug-in map.
	/// </summary>
	public class PluginsManager
	{
		private static readonly PluginsManager instance = new PluginsManager();
		private string pathOfPlugins;
		private PluginsManagerActState state = PluginsManagerActState.NotLoaded;
		private PluginsMapper mapper = new PluginsMapper();

		private PluginsManager()
		{
		}

		public static PluginsManager Instance
		{
			get { return instance; }
		}

		public string PathOfPlugins
		{
			get { return pathOfPlugins; }
			set { pathOfPlugins = value; }
		}

		public PluginsManagerActState State
		{
			get { return state; }
		}

		public PluginsMapper Mapper
		{
			get { return mapper; }
		}

		public void LoadPlugins()
		{
			// The state is reset first, so an exception from a bad dll leaves it at NotLoaded.
			state = PluginsManagerActState.NotLoaded;
			foreach (string file in Directory.GetFiles(pathOfPlugins))
			{
				// ToLower makes ".DLL" match too; only the top folder is searched.
				if (Path.GetExtension(file).ToLower() == ".dll")
					Assembly.LoadFrom(file);
			}
			state = PluginsManagerActState.LoadingCompleted;
		}
	}
}
