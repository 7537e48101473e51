/*
 * Installs and uninstalls device drivers described by DeviceGroup elements in the supportDriver
 * XML document, and fills the device choice UI from the same document. Each driver archive under
 * Drivers is unpacked into Drivers\Temp\<Id> by Cabhandler or LhaHandler. The install or uninstall
 * command named in the element's attributes is then run in that folder through Logger.RunProcess.
 * After that, Logger flips the element's Installed attribute and saves the file. Progress goes out
 * through the MessageOccurred event, and Application.DoEvents keeps the form painting during the
 * blocking waits. Most methods catch and log exceptions rather than throw, so callers see failure
 * only through return values or unchanged state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using CommonInterfaces;

namespace CyreZo
{
    public class DriverHandler
    {
        /// <summary>
        /// This is a singleton reached through Instance, and the private constructor stops other
        /// copies from being made.
        /// </summary>
        private static readonly DriverHandler instance = new DriverHandler();
        public static DriverHandler Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Raised with a status text and a progress percentage. Every raise checks for null first,
        /// so having no subscriber is allowed.
        /// </summary>
        public event MessageDelegate MessageOccurred;
        /// <summary>
        /// This flag is static and so shared by all users. When it is true, InstallSingleDevice and
        /// RollBackGPRSDevice skip their opening progress message.
        /// </summary>
        private static bool issecondcall = false;
        public bool IsSecondCall
        {
            get { return issecondcall; }
            set { issecondcall = value; }
        }

        private DriverHandler()
        {
        }

        /// <summary>
        /// Fills both lists in place. If network detection throws, modem detection is skipped and
        /// the exception is only logged.
        /// </summary>
        public void GetInstalledDevices(ArrayList objNetWork, ArrayList objModem)
        {

            try
            {
                DevicesUtil.DetectNetworkAdapters(objNetWork);
                DevicesUtil.DetectModems(objModem);
            }
            catch (Exception e)
            {
                 Logger.Instance.ConfigLogger.Log(e, false);
            }
        }

        /// <summary>
        /// Sorts enabled DeviceGroup elements. GPRS groups that match installed hardware go into
        /// objSelectDriver by Id, and the other enabled GPRS groups become combo entries. Network
        /// adapter groups are added to objSelectDriver only when matched, so unmatched adapters are
        /// never offered.
        /// </summary>
        public void GetSupportedGPRSDevice(string AppPath, ComboBox cmbGPRSDevice,
                                           ArrayList objInstalledDevice, XmlDocument xDoc, ArrayList objSelectDriver)
        {
            try
            {
                // Combo entries are numbered from 1 in document order, and only entries actually
                // added are counted.
                int intIndex = 1;

                XmlNodeList deviceGroupList = GPRSDevices(xDoc);
                if (deviceGroupList != null)
                {
                    foreach (XmlNode xnode in deviceGroupList)
                    {
                        // An element without an Enabled attribute throws here. That ends the whole
                        // scan at the catch below and keeps whatever was added so far.
                        if (xnode.Attributes["Enabled"].InnerText == "true")
                        {
                            if (IsDeviceExist(objInstalledDevice, xnode))
                            {
                                objSelectDriver.Add(xnode.Attributes["Id"].InnerText);
                            }
                            else
                            {
                                ListItem objItem =
                                    new ListItem(xnode.Attributes["DispName"].InnerText,
                                                 xnode.Attributes["Id"].InnerText, intIndex);
                                cmbGPRSDevice.Items.Add(objItem);
                                intIndex = intIndex + 1;
                            }
                        }
                    }
                }
                // The same node list variable is reused for the second query. A null result from a
                // failed query just skips this part.
                deviceGroupList = NetWorkAdapters(xDoc);
                if (deviceGroupList != null)
                {
                    foreach (XmlNode xnode in deviceGroupList)
                        if (xnode.Attributes["Enabled"].InnerText == "true" && IsDeviceExist(objInstalledDevice, xnode))
                        {
                            objSelectDriver.Add(xnode.Attributes["Id"].InnerText);
                        }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);

            }
        }

        /// <summary>
        /// Uninstalls each DeviceGroup marked Installed='true' and reports progress per device. It
        /// returns true once the loop ends, even when single uninstalls failed. False comes only
        /// from a null document, a null node list or an exception.
        /// </summary>
        public bool RollBack(string strApplicationPath, XmlDocument xDocSupportDrv)
        {
            string strInvokeString;
            string strArgument;
            string strDrvPath;
            string strFilename;
            string type;
            int intProgress;
            int intUninstalled;
            int count;
            int progressStep=0;
            bool IsOk = false;
            //Percentage of progress bar
            try
            {
                if (xDocSupportDrv != null)
                {
                    XmlNodeList xNode = GetInstalledDevicesbyMelsatia(xDocSupportDrv);
                    if (xNode != null)
                    {
                        count = xNode.Count;
                        if (count > 0)
                        {
                            // Integer division: 3 installed devices give a step of 33, and more
                            // than 100 give 0, which the floor below turns into a steady 10.
                            progressStep = 100 / count;
                        }
                        intUninstalled = 0;
                            foreach (XmlNode Node in xNode)
                                if (Node.Attributes["Installed"].InnerText == "true")
                                {
                                    // Skipped devices do not advance intUninstalled, so they take
                                    // no share of the progress bar.
                                    if (Node.Attributes["DispName"].InnerText.IndexOf("LAN 2100") >= 0 || Node.Attributes["DispName"].InnerText.IndexOf("2200 Network Adapters") >= 0)
                                        continue;
                                    // The first device would report 0, so values below 10 are
                                    // raised to 10. With a step of 33 the reports are 10, 33 and
                                    // 66.
                                    intProgress = intUninstalled * progressStep;
                                    if (intProgress < 10)
                                        intProgress = 10;
                                    if (MessageOccurred != null)
                                    {
                                        MessageOccurred("Uninstalling " + Node.Attributes["DispName"].InnerText, intProgress);
                                        Application.DoEvents();
                                    }                                    
                                    strDrvPath = Path.Combine(strApplicationPath, "Drivers\\Temp");
                                    strInvokeString = Node.Attributes["UnInstallString"].InnerText;
                                    strArgument = Node.Attributes["UninstallArg"].InnerText;
                                    strFilename = Node.Attributes["Id"].InnerText;
                                    type = Node.Attributes["type"].InnerText;
                                    // Unpacks the archive into Drivers\Temp\<Id>, replacing any
                                    // earlier copy, because the uninstall command runs with that
                                    // folder as its working directory.
                                    ExtractDriver(strApplicationPath, strFilename, type);
                                    strDrvPath = Path.Combine(strDrvPath, strFilename);
                                    int intRet = Logger.Instance.RunProcess(strDrvPath, strInvokeString, strArgument);
                                    // Blocks until the listed helper processes have gone before
                                    // the next device is handled.
                                    CheckProcessStillRunning();
                                    // Installed is set to false only when RunProcess reports that
                                    // the command was started. A failure to start leaves the
                                    // element marked installed.
                                    if (intRet == 0)
                                        Logger.Instance.Rollbacked(strFilename);
                                    intUninstalled = intUninstalled + 1;
                                }
                            IsOk = true;
                        
                    }
                }
                else
                    Logger.Instance.ConfigLogger.Log(Path.Combine(strApplicationPath, "supportDriver.xml") +
                                                     " Not Loaded properly.Reason could be syntax error.");
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
           
            return IsOk;

        }
        /// <summary>
        /// Uninstalls one device chosen by Id and reports no progress. Unlike RollBack, it then
        /// deletes the whole Drivers\Temp folder. An unknown Id does nothing.
        /// </summary>
        public void UnInstallSingleDevice(string strApplicationPath, XmlDocument xDocSupportDrv, 
                                                              string deviceId)
        {
            try
            {
                XmlNode xNode = xDocSupportDrv.SelectSingleNode("//DeviceGroup[@Id='" + deviceId + "']");
                if(xNode!=null)
                {
                    string strDrvPath = Path.Combine(strApplicationPath, "Drivers\\Temp");
                    string strInvokeString = xNode.Attributes["UnInstallString"].InnerText;
                    string strArgument = xNode.Attributes["UninstallArg"].InnerText;
                    string type = xNode.Attributes["type"].InnerText;
                    ExtractDriver(strApplicationPath, deviceId, type);
                    strDrvPath = Path.Combine(strDrvPath, deviceId);
                    int intRet = Logger.Instance.RunProcess(strDrvPath, strInvokeString, strArgument);
                    CheckProcessStillRunning();
                    if (intRet == 0)
                        Logger.Instance.Rollbacked(deviceId);
                    // The cleanup has its own catch, so a locked temp folder is logged without
                    // disturbing the uninstall result already saved.
                    try
                    {
                        //Delete temporary folder after unistalling the driver

                        if (Directory.Exists(Path.Combine(strApplicationPath, "Drivers\\Temp")))
                            Directory.Delete(Path.Combine(strApplicationPath, "Drivers\\Temp"), true);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.ConfigLogger.Log(e, false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }       
        }
        /// <summary>
        /// Installs one device. It recreates an empty Drivers\Temp\&lt;deviceId&gt; and always
        /// unpacks &lt;deviceId&gt;.cab there, whatever the element's type says. It then runs the
        /// InstallString command and, on success, marks the element Installed.
        /// </summary>
        public void InstallSingleDevice(string strApplicationPath, XmlDocument xDocSupportDrv, string deviceId)
        {
            try
            {
                string strDrvPath = Path.Combine(Path.Combine(strApplicationPath, "Drivers\\Temp"), deviceId);
                if (Directory.Exists(strDrvPath))
                {
                    Logger.Instance.ConfigLogger.Log("Removing " + strDrvPath);
                    // Removing the old copy first keeps files from an earlier extraction out of
                    // this run.
                    Directory.Delete(strDrvPath, true);
                }
                if (!Directory.Exists(strDrvPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strDrvPath);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.ConfigLogger.Log(e, false);
                        Logger.Instance.ConfigLogger.Throw(e);
                    }

                }
                try
                {
                    if (!IsSecondCall  && MessageOccurred != null)
                    {
                        MessageOccurred("Initializing installation...", 15);
                        Application.DoEvents();
                    }
                    // The boolean result is ignored, so a failed extraction still goes on to the
                    // install command.
                    Cabhandler.Instance.ExtractCab(strApplicationPath, Path.Combine("Drivers", deviceId + ".cab"),
                                                   "Drivers\\Temp\\" + deviceId + "\\");
                }
                catch (Exception e)
                {
                    Logger.Instance.ConfigLogger.Log(e, false);
                }
                // GetElementById finds only elements whose Id attribute is declared as an ID type,
                // for example by the document's DTD. Otherwise it returns null and nothing is
                // installed or marked.
                XmlElement xelement = xDocSupportDrv.GetElementById(deviceId);
                if(xelement!=null)
                {
                    string strargument = xelement.Attributes["InstallArg"].InnerText;
                    string strinvokestring = xelement.Attributes["InstallString"].InnerText;

                    if (MessageOccurred != null)
                        MessageOccurred("Installing Driver for " + xelement.Attributes["DispName"].InnerText + "...", 30);
                    Application.DoEvents();
                    Logger.Instance.ConfigLogger.Log("Start Installing Driver of " + xelement.Attributes["DispName"].InnerText);
                    // The command runs with the extracted folder as its working directory. A
                    // result of 0 means it was started and waited on for up to 25 seconds.
                    int retint = Logger.Instance.RunProcess(strDrvPath, strinvokestring, strargument);
                    Application.DoEvents();
                    if (retint == 0)
                    {
                        string DeviceName = xelement.Attributes["DispName"].InnerText;
                        Logger.Instance.ConfigLogger.Log("Installation of Driver " + DeviceName+" successfully completed");
                        Logger.Instance.Committed(deviceId);
                        // Devices "6" and "8" also get an extra WLAN entry written by ZMCfgHandler
                        // after a successful install.
                        if (deviceId == "6")
                            ZMCfgHandler.Instance.AddWLANSonyEricEntry();
                        if (deviceId == "8")
                            ZMCfgHandler.Instance.AddWLANVodafoneEntry();
                    }
                                       
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
        }

        /// <summary>
        /// Returns display names in the same order as objSelectDriver. An id with no matching
        /// element, a null document or an exception leaves null in that slot, and the array length
        /// always equals the list count.
        /// </summary>
        public string[] GetDeviceName(string AppPath, ArrayList objSelectDriver, XmlDocument xmlSupportDrv)
        {
            string[] strDrvName = new string[objSelectDriver.Count];
            try
            {
                if (xmlSupportDrv != null)
                {
                    for (int i = 0; i < objSelectDriver.Count; i++)
                    {
                        XmlElement xElem = xmlSupportDrv.GetElementById(objSelectDriver[i].ToString());
                        if (xElem != null)
                            strDrvName[i] = xElem.Attributes["DispName"].InnerText;
                    }
                }
                else
                    Logger.Instance.ConfigLogger.Log("supportDriver.xml file not found");
            }
            catch (System.Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
            return strDrvName;

        }


        /// <summary>
        /// Selects by the DefDispCategory attribute. It returns null after a logged exception,
        /// which is why callers test for null.
        /// </summary>
        public XmlNodeList GPRSDevices(XmlDocument xDoc)
        {
            try
            {
                return xDoc.SelectNodes("//DeviceGroup[@DefDispCategory='GSM/GPRS/EDGE/UMTS Devices']");
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
                return null;
            }

        }

        /// <summary>
        /// Works like GPRSDevices but for the network adapter category.
        /// </summary>
        public XmlNodeList NetWorkAdapters(XmlDocument xDoc)
        {
            try
            {
                return xDoc.SelectNodes("//DeviceGroup[@DefDispCategory='Network Adapters']");
            }
            catch (System.Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
                return null;
            }
        }
        /// <summary>
        /// Selects every DeviceGroup whose Installed attribute is exactly 'true', across all
        /// categories.
        /// </summary>
        public XmlNodeList GetInstalledDevicesbyMelsatia(XmlDocument xDoc)
        {
            try
            {
                return xDoc.SelectNodes("//DeviceGroup[@Installed='true']");
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
                return null;
            }
        }
        /// <summary>
        /// Returns the Id of the first GPRS group marked installed, in document order. It returns
        /// an empty string when none is installed or on any error, including a null node list from
        /// GPRSDevices.
        /// </summary>
        public string GetInstalledGPRSDevicebyMelsatia(XmlDocument xDoc)
        {
            try
            {
                XmlNodeList deviceGroupList = GPRSDevices(xDoc);
                string strRet = "";
                for (int i = 0; i < deviceGroupList.Count; i++)
                {
                    if (deviceGroupList[i].Attributes["Installed"].InnerText == "true")
                    {
                        strRet = deviceGroupList[i].Attributes["Id"].InnerText;
                        break;
                    }

                }
                return strRet;
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
            return "";
        }
        /// <summary>
        /// Polls three process names in turn, each every half second, until no process with that
        /// name remains. Any error while polling ends that loop early. The UI is pumped between
        /// polls, so the form stays responsive while installers finish.
        /// </summary>
        public void CheckProcessStillRunning()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        Process[] procs = Process.GetProcessesByName("SetupWLD");
                        if (procs.Length == 0)
                            break;
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
            // This fixed pause runs even when nothing was found, so every call lasts at least 3
            // seconds.
            System.Threading.Thread.Sleep(3000);

            try
            {
                while (true)
                {
                    try
                    {
                        Process[] procs = Process.GetProcessesByName("iproinst");
                        if (procs.Length == 0)
                            break;
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    catch
                    {
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
            try
            {
                while (true)
                {
                    try
                    {
                        Process[] procs = Process.GetProcessesByName("SbrngApi");
                        if (procs.Length == 0)
                            break;
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
        }

        /// <summary>
        /// Prepares Drivers\Temp\&lt;ID&gt; and unpacks Drivers\&lt;ID&gt;.&lt;type&gt; into it. If
        /// the old folder cannot be deleted, the failure is logged and extraction still goes into
        /// the existing folder.
        /// </summary>
        void ExtractDriver(string AppPath, string ID, string type)
        {
            try
            {
                string path = Path.Combine(Path.Combine(AppPath, "Drivers\\Temp"), ID);
                if (Directory.Exists(path))
                {
                    try
                    {
                        Directory.Delete(path, true);
                        Logger.Instance.ConfigLogger.Log(path + " Already Exist,  Successfully deleted");
                    }
                    catch
                    {
                        Logger.Instance.ConfigLogger.Log(path + " Already Exist, Not Successfully deleted");
                    }
                }
                if (!Directory.Exists(path))
                {

                    try
                    {
                        Directory.CreateDirectory(path);

                    }
                    catch (Exception e)
                    {
                        Logger.Instance.ConfigLogger.Log(e, false);
                        Logger.Instance.ConfigLogger.Throw(e);

                    }
                }

                // The type comes from the element's type attribute and is compared
                // case-sensitively, so "LZH" goes to the default branch.
                switch (type)
                {
                    case "cab":
                        Cabhandler.Instance.ExtractCab(AppPath, Path.Combine("Drivers", ID + "." + type),
                                                       "Drivers\\Temp\\" + ID + "\\");
                        break;
                    case "lzh":
                        LhaHandler.Instance.ExtractArchive(AppPath, Path.Combine("Drivers", ID + "." + type),
                                                           "Drivers\\Temp\\" + ID + "\\");
                        break;
                    // Unknown or empty types fall back to <ID>.cab through Cabhandler.
                    default:
                        Cabhandler.Instance.ExtractCab(AppPath, Path.Combine("Drivers", ID + ".cab"),
                                                       "Drivers\\Temp\\" + ID + "\\");
                        break;
                }
                Logger.Instance.ConfigLogger.Log(ID + ".cab Extracted...");
            }
            catch(Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }

        }
        /// <summary>
        /// True when any installed device string starts with the DevIDString of any child of
        /// device. For example, an installed id "ABC\123" matches a DevIDString of "ABC". A child
        /// without that attribute throws, and the exception goes to the caller.
        /// </summary>
        bool IsDeviceExist(ArrayList objInstalledDevice, XmlNode device)
        {
            bool bExist = false;

            if (device != null)
            {
                string strHardWare;
                for (int index = 0; index < objInstalledDevice.Count; index++)
                {
                    XmlNodeList objList = device.ChildNodes;
                    foreach (XmlNode node in objList)
                    {
                        strHardWare = node.Attributes["DevIDString"].InnerText;

                        if (objInstalledDevice[index].ToString().StartsWith(strHardWare))
                        {
                            bExist = true;
                            // The break leaves only the inner loop. Later outer passes may still
                            // run but can never set the result back to false.
                            break;
                        }
                    }
                }
            }
            return bExist;
        }

        /// <summary>
        /// Uninstalls only installed GPRS groups and deletes Drivers\Temp after each one. It has no
        /// outer catch, so a null node list or a missing attribute throws to the caller.
        /// </summary>
        private void RollBackGPRSDevice(string strApplicationPath, XmlDocument xDocSupportDrv)
        {
            XmlNodeList xNode = GetInstalledDevicesbyMelsatia(xDocSupportDrv);
            foreach (XmlNode Node in xNode)
                if (Node.Attributes["Installed"].InnerText == "true" && Node.Attributes["DefDispCategory"].InnerText == "GSM/GPRS/EDGE/UMTS Devices")
                {
                    string strDrvPath = Path.Combine(strApplicationPath, "Drivers\\Temp");
                    string strInvokeString = Node.Attributes["UnInstallString"].InnerText;
                    string strArgument = Node.Attributes["UninstallArg"].InnerText;
                    string strFilename = Node.Attributes["Id"].InnerText;
                    string type = Node.Attributes["type"].InnerText;
                    ExtractDriver(strApplicationPath, strFilename, type);
                    strDrvPath = Path.Combine(strDrvPath, strFilename);
                    // The progress value is fixed at 20 for every device here, unlike the stepped
                    // values in RollBack.
                    if (!IsSecondCall && MessageOccurred != null)
                    {
                        MessageOccurred("Uninstalling " + Node.Attributes["DispName"].InnerText + "...", 20);
                        Application.DoEvents();
                    }
                    int intRet = Logger.Instance.RunProcess(strDrvPath, strInvokeString, strArgument);
                    CheckProcessStillRunning();
                    if (intRet == 0)
                        Logger.Instance.Rollbacked(strFilename);
                    try
                    {
                        //Delete temporary folder after unistalling the driver
                        if (Directory.Exists(Path.Combine(strApplicationPath, "Drivers\\Temp")))
                            Directory.Delete(Path.Combine(strApplicationPath, "Drivers\\Temp"), true);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.ConfigLogger.Log(e, false);
                    }
                }
        }
    }
}
