/*
 * Command-line driver step for an application folder: it either installs the drivers named by
 * device Id or rolls back every installed one, then prints the devices the catalog marks as
 * installed. Logger.OpenLog runs first and fills the XmlDocument that every later call reads and
 * updates. Install mode opens the plug-in map, lists which supported GPRS devices are absent and
 * which are present, and installs each requested Id while printing progress. It then adds LAN
 * entries and saves the map before closing the log. Exit code 2 means a bad command line, 1 an
 * unopenable folder and 0 success.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace CyreZo.Example
{
    /// <summary>
    /// Does the installer's part on an application folder:
    ///   Example.exe &lt;folder&gt; [device Id ...]   installs the given drivers
    ///   Example.exe uninstall &lt;folder&gt;         rolls back every installed driver
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A lone "uninstall" has no folder to act on, so it is refused; a folder literally
            // named uninstall can never be installed, because the first argument is read as the
            // keyword.
            if (args.Length == 0 || (args[0] == "uninstall" && args.Length < 2))
            {
                Console.Error.WriteLine("usage: Example.exe <folder> [device Id ...] | Example.exe uninstall <folder>");
                return 2;
            }
            bool uninstall = args[0] == "uninstall";
            string folder = uninstall ? args[1] : args[0];
            XmlDocument catalog = null;
            // OpenLog hands back the catalog through the ref parameter, and all later calls work
            // on that document, so on false the program stops before touching anything.
            if (!Logger.Instance.OpenLog(ref catalog, folder))
            {
                Console.Error.WriteLine("Cannot open " + folder + ": it holds no readable supportDriver.xml, or ProgramFiles is not set.");
                return 1;
            }
            if (uninstall)
            {
                UninstallationHandler.Instance.UninstallDriver(folder, catalog);
                // The log is closed here for uninstall and at the end of Install otherwise, so the
                // listing below runs with the log closed on both paths.
                Logger.Instance.CloseLog();
            }
            else
                Install(folder, catalog, args);
            Console.WriteLine("Installed devices:");
            // The listing reads the in-memory catalog after the install or rollback, so it
            // reflects this run's changes.
            foreach (XmlNode device in DriverHandler.Instance.GetInstalledDevicesbyMelsatia(catalog))
                Console.WriteLine("  " + device.Attributes["DispName"].InnerText);
            return 0;
        }

        /// <summary>
        /// Takes args whole, because everything after args[0] is a device Id to install.
        /// </summary>
        private static void Install(string folder, XmlDocument catalog, string[] args)
        {
            // The plug-in map is opened before any device is installed and is only saved at the
            // end, after every install and the LAN entries.
            ZMCfgHandler.Instance.OpenPluginMap(folder);
            ArrayList adapters = new ArrayList();
            ArrayList modems = new ArrayList();
            DriverHandler.Instance.GetInstalledDevices(adapters, modems);
            // Adapters and modems are merged only for matching against the catalog; the adapters
            // list is kept on its own for AddLANEntry.
            ArrayList devices = new ArrayList(adapters);
            devices.AddRange(modems);
            ComboBox supported = new ComboBox();
            ArrayList present = new ArrayList();
            DriverHandler.Instance.GetSupportedGPRSDevice(folder, supported, devices, catalog, present);
            Console.WriteLine("Supported GPRS devices not present:");
            foreach (ListItem item in supported.Items)
                Console.WriteLine("  " + item.m_intValue + ". " + item.m_strText + " (Id " + item.m_strValue + ")");
            // ToArray(typeof(string)) throws unless every element of present is a string Id.
            Console.WriteLine("Present device Ids: " + string.Join(", ", (string[])present.ToArray(typeof(string))));

            // Subscribing after the listing means only messages from the installs below are
            // printed, each prefixed with its percentage.
            DriverHandler.Instance.MessageOccurred += delegate (string message, int newValue)
            {
                Console.WriteLine(newValue + "% " + message);
            };
            // Starts at 1 because args[0] is the folder; with no Ids only the LAN entries and the
            // map save happen.
            for (int i = 1; i < args.Length; i++)
                DriverHandler.Instance.InstallSingleDevice(folder, catalog, args[i]);
            ZMCfgHandler.Instance.AddLANEntry(adapters);
            ZMCfgHandler.Instance.SavePlgMapEntry();
            Logger.Instance.CloseLog();
        }
    }
}
