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
            string path = Path.Combine(Path.GetTempPath(), "cyrezo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            string catalog = File.ReadAllText(Path.Combine(DataPath, "supportDriver.xml"));
            File.WriteAllText(Path.Combine(path, "supportDriver.xml"), catalog.Replace("</SupportDriver>", deviceGroups + "</SupportDriver>"));
            return path;
        }

        public static XmlDocument Open(string path)
        {
            XmlDocument catalog = null;
            Assert.True(Logger.Instance.OpenLog(ref catalog, path));
            return catalog;
        }

        public static string Group(string id, string dispName, string category, bool installed, string devIDString, bool enabled = true)
        {
            return "<DeviceGroup Id='" + id + "' DispName='" + dispName + "' DefDispCategory='" + category
                + "' Enabled='" + (enabled ? "true" : "false") + "' Installed='" + (installed ? "true" : "false")
                + "' type='cab' InstallString='sh' InstallArg='install.sh' UnInstallString='sh' UninstallArg='uninstall.sh'>"
                + "<Device DevIDString='" + devIDString + "'/></DeviceGroup>";
        }

        public static string Installed(string path, string id)
        {
            XmlDocument catalog = new XmlDocument();
            catalog.Load(Path.Combine(path, "supportDriver.xml"));
            return catalog.GetElementById(id).GetAttribute("Installed");
        }
    }
}
