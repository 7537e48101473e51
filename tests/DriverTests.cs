/*
 * Tests for DriverHandler against throwaway application folders built by AppFolder. Each test
 * instance subscribes Report to the singleton's MessageOccurred event and records each message
 * with its value, so tests can assert the exact progress sequence. Instances from earlier tests
 * stay subscribed, but each adds only to its own list. Driver scripts are small shell commands
 * whose side effects show where and whether they ran.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CommonInterfaces;
using Xunit;

namespace CyreZo.Tests
{
    public class DriverTests
    {
        private const string GPRS = "GSM/GPRS/EDGE/UMTS Devices";
        private const string Adapters = "Network Adapters";
        private readonly ArrayList messages = new ArrayList();

        public DriverTests()
        {
            DriverHandler.Instance.MessageOccurred += Report;
        }

        private void Report(string message, int newValue)
        {
            messages.Add(message + " " + newValue);
        }

        [Fact]
        public void InstallSingleDeviceRunsTheSetupAndRecordsIt()
        {
            // One GPRS group, Id 6, not yet installed.
            string path = AppFolder.Create(AppFolder.Group("6", "Sony Ericsson GC89", GPRS, false, "PCMCIA\\SONY"));
            XmlDocument catalog = AppFolder.Open(path);
            Directory.CreateDirectory(Path.Combine(path, "Plugins"));
            // The shipped map is copied in, so OpenPluginMap has a file to read.
            File.Copy(Path.Combine(AppFolder.DataPath, "Plugins", "PluginsMap.xml"), Path.Combine(path, "Plugins", "PluginsMap.xml"));
            Assert.True(ZMCfgHandler.Instance.OpenPluginMap(path));
            // The install script writes its working directory, proving where it ran.
            AppFolder.Driver(path, "6", "cab", "printf '%s' \"$PWD\" > installed.txt\n", "");

            DriverHandler.Instance.InstallSingleDevice(path, catalog, "6");

            string temp = Path.Combine(path, "Drivers", "Temp", "6");
            // The setup is expected to run inside Drivers\Temp\6.
            Assert.Equal(temp, File.ReadAllText(Path.Combine(temp, "installed.txt")));
            Assert.Equal("true", AppFolder.Installed(path, "6"));
            Assert.Contains("Installing Driver for Sony Ericsson GC89... 30", messages.ToArray());
            // Installing is expected to add this map entry to PluginsManager's mapper.
            Assert.Contains(PluginsManager.Instance.Mapper.MapEntries, e => e.DeviceID2 == "Sony Ericsson 802.11b Wireless LAN Adapter");
        }

        [Fact]
        public void UnInstallSingleDeviceRunsTheUninstallerAndClearsTemp()
        {
            string path = AppFolder.Create(AppFolder.Group("3", "Huawei E220", GPRS, true, "USB\\VID_12D1", type: "lzh"));
            XmlDocument catalog = AppFolder.Open(path);
            // The script runs from Drivers\Temp\3, so ../../ puts removed.txt in Drivers.
            AppFolder.Driver(path, "3", "lzh", "", "printf removed > ../../removed.txt\n");

            DriverHandler.Instance.UnInstallSingleDevice(path, catalog, "3");

            Assert.True(File.Exists(Path.Combine(path, "Drivers", "removed.txt")));
            Assert.Equal("false", AppFolder.Installed(path, "3"));
            Assert.False(Directory.Exists(Path.Combine(path, "Drivers", "Temp")));
        }

        [Fact]
        public void RollBackUninstallsAllButTheLAN2100()
        {
            // Three installed groups; the third is the LAN 2100, which rollback must leave alone.
            string path = AppFolder.Create(AppFolder.Group("1", "Option GlobeTrotter", GPRS, true, "PCMCIA\\OPTION")
                + AppFolder.Group("2", "Intel PRO/100", Adapters, true, "PCI\\VEN_8086")
                + AppFolder.Group("3", "3Com LAN 2100", Adapters, true, "PCI\\VEN_10B7"));
            XmlDocument catalog = AppFolder.Open(path);
            foreach (string id in new[] { "1", "2", "3" })
                AppFolder.Driver(path, id, "cab", "", "printf removed > ../../removed" + id + ".txt\n");

            Assert.True(DriverHandler.Instance.RollBack(path, catalog));

            // Only groups 1 and 2 report progress, at 10 and 33, and no message names the LAN
            // 2100.
            Assert.Equal(new[] { "Uninstalling Option GlobeTrotter 10", "Uninstalling Intel PRO/100 33" }, messages.ToArray());
            Assert.Equal("false", AppFolder.Installed(path, "1"));
            Assert.Equal("false", AppFolder.Installed(path, "2"));
            Assert.Equal("true", AppFolder.Installed(path, "3"));
            // Its uninstall script never ran, and it still reads as installed.
            Assert.False(File.Exists(Path.Combine(path, "Drivers", "removed3.txt")));
        }

        [Fact]
        public void GetSupportedGPRSDeviceSplitsAbsentAndPresentDevices()
        {
            // Groups: 1 absent; 2 disabled; 3 installed and present; 4 absent; 5 a present
            // adapter; 7 an absent adapter.
            string path = AppFolder.Create(AppFolder.Group("1", "Option GlobeTrotter", GPRS, false, "PCMCIA\\OPTION")
                + AppFolder.Group("2", "Novatel Merlin", GPRS, false, "PCMCIA\\NOVATEL", enabled: false)
                + AppFolder.Group("3", "Huawei E220", GPRS, true, "USB\\VID_12D1")
                + AppFolder.Group("4", "Sierra AirCard", GPRS, false, "PCMCIA\\SIERRA")
                + AppFolder.Group("5", "Intel PRO/100", Adapters, false, "Intel(R) PRO/100")
                + AppFolder.Group("7", "3Com LAN 2100", Adapters, false, "3Com"));
            XmlDocument catalog = AppFolder.Open(path);
            ArrayList present = new ArrayList();
            // The present device names begin with the DevIDStrings of groups 3 and 5.
            present.Add(new HardwareDevice("USB\\VID_12D1&PID_1003"));
            present.Add(new NetworkAdapter("Intel(R) PRO/100 VE Network Connection"));
            ComboBox combo = new ComboBox();
            ArrayList selected = new ArrayList();

            DriverHandler.Instance.GetSupportedGPRSDevice(path, combo, present, catalog, selected);

            // Only the enabled, absent GPRS groups 1 and 4 are listed; the second item's value 2
            // is its 1-based position.
            Assert.Equal(2, combo.Items.Count);
            Assert.Equal("Option GlobeTrotter", combo.Items[0].ToString());
            Assert.Equal("4", ((ListItem)combo.Items[1]).m_strValue);
            Assert.Equal(2, ((ListItem)combo.Items[1]).m_intValue);
            // Present matches, GPRS or adapter, go to selected as Ids in catalog order.
            Assert.Equal(new[] { "3", "5" }, selected.ToArray());
            Assert.Equal(new[] { "Huawei E220", "Intel PRO/100" }, DriverHandler.Instance.GetDeviceName(path, selected, catalog));
            // Group 3 is the only installed GPRS device.
            Assert.Equal("3", DriverHandler.Instance.GetInstalledGPRSDevicebyMelsatia(catalog));
        }

        [Fact]
        public void GetInstalledDevicesFindsThisMachinesAdapters()
        {
            AppFolder.Open(AppFolder.Create());
            ArrayList adapters = new ArrayList();
            ArrayList modems = new ArrayList();

            DriverHandler.Instance.GetInstalledDevices(adapters, modems);

            // This needs a machine with at least one network interface.
            Assert.NotEmpty(adapters);
            Assert.All(adapters.ToArray(), a => Assert.IsType<NetworkAdapter>(a));
        }
    }
}
