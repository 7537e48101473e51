/*
 * Checks how ZMCfgHandler adds LAN and WLAN entries to the plugin map held by PluginsManager. The
 * constructor writes a two-entry map to the folder's Plugins directory, a wildcard LAN entry at
 * priority 5 and a "Known LAN" entry at priority 1. It then clears the in-memory list and reloads
 * it through OpenPluginMap, so each test starts from the saved file.
 */
using System.Collections;
using System.IO;
using System.Xml;
using CommonInterfaces;
using Xunit;

namespace CyreZo.Tests
{
    public class PluginMapTests
    {
        private readonly string path;

        public PluginMapTests()
        {
            path = AppFolder.Create();
            AppFolder.Open(path);
            Directory.CreateDirectory(Path.Combine(path, "Plugins"));
            // Mapper is shared singleton state, so it is cleared before seeding and again after
            // saving.
            PluginsManager.Instance.Mapper.MapEntries.Clear();
            PluginsManager.Instance.Mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Lan, "*", "*", "ZM008.Dll", "LANPlugin", 5));
            PluginsManager.Instance.Mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Lan, "Known LAN", "Known LAN", "ZM008.Dll", "LANPlugin", 1));
            PluginsManager.Instance.Mapper.SavePluginsMap(Path.Combine(path, "Plugins"));
            PluginsManager.Instance.Mapper.MapEntries.Clear();
            Assert.True(ZMCfgHandler.Instance.OpenPluginMap(path));
        }

        /// <summary>
        /// The live entry list that ZMCfgHandler edits.
        /// </summary>
        private PersistentPluginsMapEntries Entries
        {
            get { return PluginsManager.Instance.Mapper.MapEntries; }
        }

        [Fact]
        public void AddLANEntryAddsNewWiredAdapters()
        {
            ArrayList devices = new ArrayList();
            devices.Add(new NetworkAdapter("WAN Miniport (IP)"));
            devices.Add(new NetworkAdapter("WAN Miniport (PPTP)"));
            devices.Add(new NetworkAdapter("Intel Wireless 3945"));
            devices.Add(new NetworkAdapter("Known LAN"));
            devices.Add(new NetworkAdapter("Realtek LAN"));
            devices.Add(new HardwareDevice("COM1"));

            // AddLANEntry edits both inputs: the device list ends with 4 of its 6 items, and the
            // map gains one entry, for Realtek LAN, since Known LAN already has one.
            ZMCfgHandler.Instance.AddLANEntry(devices);

            Assert.Equal(4, devices.Count);
            Assert.Equal(3, Entries.Count);
            Assert.Equal("Realtek LAN", Entries[2].DeviceID1);
            // The new entry takes priority 5, and the wildcard entry at index 0 moves from 5 to 6.
            Assert.Equal(5, Entries[2].Priority);
            Assert.Equal(6, Entries[0].Priority);
        }

        [Fact]
        public void WLANEntriesAreAddedOnceAndSaved()
        {
            // Each add is called twice, yet the saved file must hold exactly two WLan entries.
            ZMCfgHandler.Instance.AddWLANSonyEricEntry();
            ZMCfgHandler.Instance.AddWLANSonyEricEntry();
            ZMCfgHandler.Instance.AddWLANVodafoneEntry();
            ZMCfgHandler.Instance.AddWLANVodafoneEntry();
            ZMCfgHandler.Instance.SavePlgMapEntry();

            XmlDocument map = new XmlDocument();
            map.Load(Path.Combine(path, "Plugins", "PluginsMap.xml"));
            // Entries are picked by their NetworkTypeOfPlugin child; the first must be for the
            // Sony Ericsson adapter and the second must use NDISPlugin, in the order the adds were
            // made.
            XmlNodeList wlan = map.SelectNodes("//PersistentPluginsMapEntry[NetworkTypeOfPlugin='WLan']");
            Assert.Equal(2, wlan.Count);
            Assert.Equal("Sony Ericsson 802.11b Wireless LAN Adapter", wlan[0].SelectSingleNode("DeviceID2").InnerText);
            Assert.Equal("NDISPlugin", wlan[1].SelectSingleNode("PluginName").InnerText);
        }
    }
}
