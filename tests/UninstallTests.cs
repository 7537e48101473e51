/*
 * Runs UninstallationHandler and ServiceHandler against a folder whose catalog holds one group, id
 * "1", created anew by the constructor for each test. The tests cover deleting the folder while
 * keeping what Install.log lists, rolling back a driver's install state, starting an uninstaller
 * with the "/u" argument, and the log lines written when the SCM service executable is absent.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CyreZo.Tests
{
    public class UninstallTests
    {
        private readonly string path;

        public UninstallTests()
        {
            path = AppFolder.Create(AppFolder.Group("1", "Option GlobeTrotter", "GSM/GPRS/EDGE/UMTS Devices", true, "PCMCIA\\OPTION"));
        }

        [Fact]
        public void DeleteFolderKeepsWhatInstallLogLists()
        {
            AppFolder.Open(path);
            Directory.CreateDirectory(Path.Combine(path, "Drivers", "Temp", "1"));
            Directory.CreateDirectory(Path.Combine(path, "Profiles"));
            Directory.CreateDirectory(Path.Combine(path, "Logs"));
            Directory.CreateDirectory(Path.Combine(path, "Guide"));
            File.WriteAllText(Path.Combine(path, "Guide", "default.htm"), "");
            File.WriteAllText(Path.Combine(path, "Drivers", "1.cab"), "");
            File.WriteAllText(Path.Combine(path, "Profiles", "Home.prf"), "");
            File.WriteAllText(Path.Combine(path, "Sessions.zbn"), "");
            // Under [Files], each line is a full path followed by "=": supportDriver.xml, Drivers,
            // 1.cab, Drivers/Temp, Logs and Guide/default.htm.
            File.WriteAllText(Path.Combine(path, "Install.log"), "[Files]\n"
                + Path.Combine(path, "supportDriver.xml") + "=\n"
                + Path.Combine(path, "Drivers") + "=\n"
                + Path.Combine(path, "Drivers", "1.cab") + "=\n"
                + Path.Combine(path, "Drivers", "Temp") + "=\n"
                + Path.Combine(path, "Logs") + "=\n"
                + Path.Combine(path, "Guide", "default.htm") + "=\n");

            // Traced through the assertions: the listed files supportDriver.xml, 1.cab and
            // default.htm survive, but the listed directories Drivers/Temp and Logs are removed,
            // as are the unlisted Profiles and Sessions.zbn.
            Assert.True(UninstallationHandler.Instance.DeleteFolder(path));

            Assert.True(File.Exists(Path.Combine(path, "supportDriver.xml")));
            Assert.True(File.Exists(Path.Combine(path, "Drivers", "1.cab")));
            Assert.True(File.Exists(Path.Combine(path, "Guide", "default.htm")));
            Assert.False(Directory.Exists(Path.Combine(path, "Profiles")));
            Assert.False(Directory.Exists(Path.Combine(path, "Drivers", "Temp")));
            Assert.False(Directory.Exists(Path.Combine(path, "Logs")));
            Assert.False(File.Exists(Path.Combine(path, "Sessions.zbn")));
        }

        [Fact]
        public void UninstallDriverRollsBackTheCatalog()
        {
            // Registers a cab driver for group "1", with two empty strings, so UninstallDriver has
            // a driver to roll back.
            AppFolder.Driver(path, "1", "cab", "", "");

            Assert.True(UninstallationHandler.Instance.UninstallDriver(path, AppFolder.Open(path)));
            Assert.Equal("false", AppFolder.Installed(path, "1"));
            // A null catalog must make UninstallDriver return false.
            Assert.False(UninstallationHandler.Instance.UninstallDriver(path, null));
        }

        [Fact]
        public void UninstallApplicationOnErrorRunsTheUninstaller()
        {
            AppFolder.Open(path);
            string uninstaller = Path.Combine(path, "setup.sh");
            // The script writes its first argument to args.txt beside itself, so the test can see
            // what the handler passed; chmod +x lets it be run by its own path.
            File.WriteAllText(uninstaller, "#!/bin/sh\nprintf '%s' \"$1\" > \"$(dirname \"$0\")/args.txt\"\n");
            Process.Start("chmod", "+x " + uninstaller).WaitForExit();

            UninstallationHandler.Instance.UninstallApplicationOnError(uninstaller);

            Assert.Equal("/u", File.ReadAllText(Path.Combine(path, "args.txt")));
        }

        [Fact]
        public void ServiceJobsLogThatNoServiceIsThere()
        {
            AppFolder.Open(path);

            // No ServiceController/SCMService.exe exists in the folder, so installing only logs
            // that it was not found, and UninstallService still returns true while logging that
            // the service does not exist.
            ServiceHandler.Instance.InstallSCMService(path);
            Assert.True(UninstallationHandler.Instance.UninstallService(path));

            // The expected text joins the folder path with a backslash-separated tail, so it must
            // match the logged line character for character.
            Assert.Contains(Path.Combine(path, "ServiceController\\SCMService.exe") + " Not found!! Hence service not installed.", AppFolder.Log());
            Assert.Contains("Service does not exist.Hence Un-Installation Unsuccessful.", AppFolder.Log());
        }
    }
}
