/*
 * Test helpers that make and inspect throwaway application folders. Create copies the shipped
 * supportDriver.xml from DataPath into a new temp folder and inserts extra DeviceGroup markup.
 * Open then loads it with Logger.OpenLog, as the installer does. Group builds that markup, and
 * Driver packs install and uninstall scripts into Drivers\<id>.<type> with the library's archive
 * handlers. Installed reloads the catalog from disk, so tests see what was saved rather than what
 * is in memory.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace CyreZo.Tests
{
    /// <summary>
    /// Makes a fresh application folder holding the shipped catalog with the given DeviceGroup
    /// elements, and opens it with Logger.OpenLog as the installer does.
    /// </summary>
    internal static class AppFolder
    {
        public static readonly string DataPath = Path.GetDirectoryName(typeof(Logger).Assembly.Location);

        public static string Create(string deviceGroups = "")
        {
            // The "N" format gives 32 hex digits with no dashes, so each folder name is unique.
            string path = Path.Combine(Path.GetTempPath(), "cyrezo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            string catalog = File.ReadAllText(Path.Combine(DataPath, "supportDriver.xml"));
            // The groups go in as the last children of the root; when deviceGroups is empty the
            // copy is unchanged.
            File.WriteAllText(Path.Combine(path, "supportDriver.xml"), catalog.Replace("</SupportDriver>", deviceGroups + "</SupportDriver>"));
            return path;
        }

        public static XmlDocument Open(string path)
        {
            XmlDocument catalog = null;
            Assert.True(Logger.Instance.OpenLog(ref catalog, path));
            return catalog;
        }

        /// <summary>
        /// Values are spliced in single-quoted and unescaped, so they must not hold quotes,
        /// ampersands or angle brackets; InstallArg and UninstallArg name the scripts that Driver
        /// writes.
        /// </summary>
        public static string Group(string id, string dispName, string category, bool installed, string devIDString, bool enabled = true, string type = "cab")
        {
            return "<DeviceGroup Id='" + id + "' DispName='" + dispName + "' DefDispCategory='" + category
                + "' Enabled='" + (enabled ? "true" : "false") + "' Installed='" + (installed ? "true" : "false")
                + "' type='" + type + "' InstallString='sh' InstallArg='install.sh' UnInstallString='sh' UninstallArg='uninstall.sh'>"
                + "<Device DevIDString='" + devIDString + "'/></DeviceGroup>";
        }

        /// <summary>
        /// Packs a driver archive Drivers\&lt;id&gt;.&lt;type&gt; holding install.sh and uninstall.sh
        /// with the library's own archive handlers.
        /// </summary>
        public static void Driver(string path, string id, string type, string installScript, string uninstallScript)
        {
            // The source folder is deleted after packing, so only the archive is left for the code
            // under test.
            string pack = Path.Combine(path, "Drivers", "pack" + id);
            Directory.CreateDirectory(pack);
            File.WriteAllText(Path.Combine(pack, "install.sh"), installScript);
            File.WriteAllText(Path.Combine(pack, "uninstall.sh"), uninstallScript);
            // "lzh" selects the LHA handler and any other type a cab; paths are relative to the
            // folder and use backslashes.
            if (type == "lzh")
                Assert.True(LhaHandler.Instance.CreateArchive(path, "Drivers\\pack" + id, "Drivers\\" + id + ".lzh"));
            else
                Assert.True(Cabhandler.Instance.CreateCab(path, "Drivers\\pack" + id, "Drivers\\" + id + ".cab"));
            Directory.Delete(pack, true);
        }

        public static string Log()
        {
            return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "CfgLog.txt"));
        }

        public static string Installed(string path, string id)
        {
            XmlDocument catalog = new XmlDocument();
            catalog.Load(Path.Combine(path, "supportDriver.xml"));
            // XmlDocument.GetElementById finds the group only if the catalog declares Id as an ID
            // attribute.
            return catalog.GetElementById(id).GetAttribute("Installed");
        }
    }
}
