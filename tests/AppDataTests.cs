/*
 * xUnit tests for the jobs that keep data beside the library. They read back what was written from
 * AppFolder.DataPath, so they expect the tested singletons to write their files there. xUnit makes
 * a new instance per test, so the constructor opens a fresh application folder before each one.
 * The singletons keep their state across tests, so tests clear the fields they check.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Xunit;

namespace CyreZo.Tests
{
    /// <summary>
    /// The jobs that keep their data in the library's own folder: profiles, standard applications,
    /// critical data and the product key.
    /// </summary>
    public class AppDataTests
    {
        public AppDataTests()
        {
            AppFolder.Open(AppFolder.Create());
        }

        /// <summary>
        /// Unlike AppDataHandler.ReadDataFile, this throws when the file is absent, so a file that
        /// was never written fails the test.
        /// </summary>
        private static object ReadDataFile(string fileName)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(AppFolder.DataPath, fileName)))
                return new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void GetProfilesListsTheProfilesOfAType()
        {
            string profiles = Path.Combine(AppFolder.DataPath, "Profiles");
            // DataPath outlives runs, so the profile tree is rebuilt from scratch for exact
            // counts.
            if (Directory.Exists(profiles))
                Directory.Delete(profiles, true);
            // Each type gets one profile at its top level and one in a subfolder, to show which
            // types include subfolders.
            Directory.CreateDirectory(Path.Combine(profiles, "GPRS", "Operator"));
            Directory.CreateDirectory(Path.Combine(profiles, "CS", "Old"));
            File.WriteAllText(Path.Combine(profiles, "GPRS", "Home.prf"), "");
            File.WriteAllText(Path.Combine(profiles, "GPRS", "Operator", "Roaming.prf"), "");
            File.WriteAllText(Path.Combine(profiles, "CS", "Dial.prf"), "");
            File.WriteAllText(Path.Combine(profiles, "CS", "Old", "Legacy.prf"), "");

            // Names are expected without the ".prf" extension, and both GPRS files are expected,
            // so the GPRS subfolder is searched.
            ProfileInfo[] gprs = ProfileHandler.Instance.GetProfiles(NetworkType.GPRS);
            string[] names = Array.ConvertAll(gprs, p => p.Name);
            Array.Sort(names);
            Assert.Equal(new[] { "Home", "Roaming" }, names);
            Assert.Contains(gprs, p => p.Path == Path.Combine(profiles, "GPRS", "Home.prf"));
            // CS is expected to give only Dial, so its Old subfolder is not searched; WLAN_SONY
            // has no folder and gives null.
            Assert.Single(ProfileHandler.Instance.GetProfiles(NetworkType.CS));
            Assert.Null(ProfileHandler.Instance.GetProfiles(NetworkType.WLAN_SONY));
        }

        [Fact]
        public void SetDefaultProfileAndRollBackProfilesKeepTheRecord()
        {
            // Two types are set so the rollback can be shown to remove GPRS while keeping Lan.
            ProfileHandler.Instance.SetDefaultProfile(NetworkType.GPRS, "/profiles/GPRS/Home.prf");
            ProfileHandler.Instance.SetDefaultProfile(NetworkType.Lan, "/profiles/Lan/Office.prf");
            // Setting a default writes the record at once, keyed by the enum name.
            Assert.Equal("/profiles/GPRS/Home.prf", ((Hashtable)ReadDataFile("StandardProfiles.dat"))["GPRS"]);

            ProfileHandler.Instance.RollBackProfiles();
            Hashtable record = (Hashtable)ReadDataFile("StandardProfiles.dat");
            Assert.False(record.ContainsKey("GPRS"));
            Assert.Equal("/profiles/Lan/Office.prf", record["Lan"]);
        }

        [Fact]
        public void SetApplicationWritesTheStandardApplications()
        {
            // A random path cannot match a value left from an earlier run.
            string browser = "/opt/browser-" + Guid.NewGuid().ToString("N");
            StdAppsHandler.Instance.SetApplication(ExternalApplications.WebBrowser, browser);

            XmlDocument file = new XmlDocument();
            file.Load(Path.Combine(AppFolder.DataPath, "StandardApplications.xml"));
            // WebBrowser is stored under the key KeyStdWeb; the Email entry must already exist in
            // the file and must not take the new path.
            Assert.Equal(browser, file.SelectSingleNode("//StandardApplication[strKey='KeyStdWeb']/strLocation").InnerText);
            Assert.NotEqual(browser, file.SelectSingleNode("//StandardApplication[strKey='KeyStdEmail']/strLocation").InnerText);
        }

        [Fact]
        public void ProductKeyIsRefusedAndNotStored()
        {
            // Cleared so CheckProductKeyExist cannot pass on a key kept from another test.
            AppDataHandler.Instance.CriticalDetails.ProductKey = "";
            UserDetail user = new UserDetail();
            user.ProductKey = "AAAA-BBBB-CCCC-DDDD";
            // KeyGen.validateKey throws for every key, so the check must fail and store nothing.
            Assert.False(ZMCfgHandler.Instance.CheckProductKey(user));
            Assert.False(ZMCfgHandler.Instance.CheckProductKeyExist());
        }

        [Fact]
        public void ConfigureInstallationRecordsNothingForARefusedKey()
        {
            string criticalFile = Path.Combine(AppFolder.DataPath, "CriticalData.dat");
            string guiFile = Path.Combine(AppFolder.DataPath, "GUIData.dat");
            // The files are deleted so that their absence afterwards proves nothing was written.
            File.Delete(criticalFile);
            File.Delete(guiFile);
            CriticalData data = AppDataHandler.Instance.CriticalDetails;
            data.InstallerTicks = data.ProductKey = "";
            string install = AppFolder.Create();
            // The settings file asks for language ESP; GUILanguage staying empty shows it was not
            // applied once the key was refused.
            File.WriteAllText(Path.Combine(install, "install.sss"),
                "<silentsettings><variables><var name='LangID' value='ESP'/></variables></silentsettings>");
            UserDetail user = new UserDetail();
            user.Username = "user";
            user.ProductKey = "AAAA-BBBB-CCCC-DDDD";

            ZMCfgHandler.Instance.ConfigureInstallation(install, user);
            // The critical data is a shared singleton, so these fields are cleared again before
            // other tests read it.
            data.InstallerTicks = data.ProductKey = "";
            Assert.False(File.Exists(criticalFile));
            Assert.False(File.Exists(guiFile));
            Assert.Equal("", data.GUILanguage);
        }

        [Fact]
        public void UpdateCriticalDataKeepsOneDialUpEntry()
        {
            // The same DialUpDetail is saved twice with new values, so a second entry would mean
            // adding instead of replacing under "NETWORK AGGREGATOR".
            DialUpDetail dialUp = new DialUpDetail();
            dialUp.UserId = "first";
            ZMCfgHandler.Instance.UpdateCriticalData(dialUp);
            dialUp.UserId = "second";
            dialUp.Password = "secret";
            ZMCfgHandler.Instance.UpdateCriticalData(dialUp);

            Hashtable credentials = ((CriticalData)ReadDataFile("CriticalData.dat")).DialAccountCredentials;
            Assert.Single(credentials);
            ProviderCollection entry = (ProviderCollection)credentials["NETWORK AGGREGATOR"];
            Assert.Equal("second", entry.DialUserId);
            Assert.Equal("secret", entry.DialPassword);
        }

        [Fact]
        public void UpdateCriticalInformationReportsAMissingDatabase()
        {
            // Only that some exception is thrown is checked, not its type.
            Assert.ThrowsAny<Exception>(() => ZMCfgHandler.Instance.UpdateCriticalInformation("user"));
        }
    }
}
