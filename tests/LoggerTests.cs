/*
 * Exercises the Logger singleton against throwaway application folders built by AppFolder: loading
 * and saving the driver catalog, recording install state for a group id, starting a process in a
 * folder, and rewriting the help guide's link for a language. Each test builds its own folder and
 * opens it through AppFolder before calling Logger.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace CyreZo.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void OpenLogLoadsTheCatalogAndCloseLogSavesIt()
        {
            // A fresh GUID-named path under the temp folder does not exist, so OpenLog must report
            // failure.
            XmlDocument missing = null;
            Assert.False(Logger.Instance.OpenLog(ref missing, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));

            // The created folder's catalog holds a single group with id "3".
            string path = AppFolder.Create(AppFolder.Group("3", "Modem", "GSM/GPRS/EDGE/UMTS Devices", false, "USB\\VID_1"));
            XmlDocument catalog = AppFolder.Open(path);
            Logger.Instance.ConfigLogger.Log("opened " + path);
            // The logged line must show up in the folder's log, read back through AppFolder.Log.
            Assert.Contains("opened " + path, AppFolder.Log());

            // Only the in-memory document changes here; the assertion below passes only if
            // CloseLog writes that change to supportDriver.xml.
            catalog.GetElementById("3").SetAttribute("Enabled", "false");
            Logger.Instance.CloseLog();
            Assert.Contains("Enabled=\"false\"", File.ReadAllText(Path.Combine(path, "supportDriver.xml")));
        }

        [Fact]
        public void CommittedAndRollbackedSaveTheInstallState()
        {
            string path = AppFolder.Create(AppFolder.Group("3", "Modem", "GSM/GPRS/EDGE/UMTS Devices", false, "USB\\VID_1"));
            AppFolder.Open(path);

            // The group's Installed value is read back from disk after each call and must go from
            // "true" to "false".
            Logger.Instance.Committed("3");
            Assert.Equal("true", AppFolder.Installed(path, "3"));
            Logger.Instance.Rollbacked("3");
            Assert.Equal("false", AppFolder.Installed(path, "3"));
        }

        [Fact]
        public void RunProcessRunsInTheDriverFolder()
        {
            string path = AppFolder.Create();
            AppFolder.Open(path);
            File.WriteAllText(Path.Combine(path, "setup.sh"), "printf ran > ran.txt\n");

            // The script writes ran.txt by a relative path, so the file lands in path only if the
            // process runs there; 0 means it ran, -1 that the program could not be started.
            Assert.Equal(0, Logger.Instance.RunProcess(path, "sh", "setup.sh"));
            Assert.True(File.Exists(Path.Combine(path, "ran.txt")));
            Assert.Equal(-1, Logger.Instance.RunProcess(path, "no-such-setup", ""));
        }

        [Fact]
        public void SetHelpLanguageRewritesTheGuideOnce()
        {
            string path = AppFolder.Create();
            AppFolder.Open(path);
            string guide = Path.Combine(path, "Guide");
            Directory.CreateDirectory(guide);
            File.WriteAllText(Path.Combine(guide, "default.htm"), "<a href='guidecontent.htm'>");

            // The second call with the same language must leave one "es" prefix on the link, not
            // two.
            Logger.Instance.SetHelpLanguage("es", path);
            Logger.Instance.SetHelpLanguage("es", path);
            Assert.Equal("<a href='esguidecontent.htm'>", File.ReadAllText(Path.Combine(guide, "default.htm")).TrimEnd());

            // Resetting the page lets "de" be tested from the unprefixed link.
            File.WriteAllText(Path.Combine(guide, "default.htm"), "<a href='guidecontent.htm'>");
            Logger.Instance.SetHelpLanguage("de", path);
            Logger.Instance.SetHelpLanguage("de", path);
            Assert.Equal("<a href='deguidecontent.htm'>", File.ReadAllText(Path.Combine(guide, "default.htm")).TrimEnd());
        }
    }
}
