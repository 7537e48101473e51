/*
 * Keeps the supportDriver.xml document that records which drivers are installed, sets up the
 * BugsHandler log that other classes reach through ConfigLogger, and runs external commands.
 * OpenLog must succeed first: it configures and creates the log handler and loads the document.
 * Committed and Rollbacked then flip a DeviceGroup's Installed attribute and save the file at
 * once. SetHelpLanguage rewrites the help page links for a culture.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace CyreZo
{
    public class Logger
    {
        private static readonly Logger instance = new Logger();

        public static Logger Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Static and assigned only in OpenLog. Before that, ConfigLogger returns null and any Log
        /// call through it throws.
        /// </summary>
        private static BugsHandler bugHandler;
        
        public BugsHandler ConfigLogger
        {
            get { return bugHandler; }
        }

        /// <summary>
        /// The document and its folder are kept from OpenLog, and every save writes back to
        /// supportDriver.xml in that folder.
        /// </summary>
        private XmlDocument xdoc;
        private string docName;
        
        private Logger()
        {
        }
        static Logger()
        {
        }

        /// <summary>
        /// Returns false and leaves xmlDoc untouched when supportDriver.xml is missing. After a
        /// load error it also returns false, but the logger is already configured and xmlDoc
        /// already holds a new empty document.
        /// </summary>
        public bool OpenLog(ref XmlDocument xmlDoc, String strAppPath)
        {
            if (File.Exists(Path.Combine(strAppPath, "supportDriver.xml")))
            {
                try
                {
                    BugsHandler.DebugTrace = true;
                    BugsHandler.EncryptLogs = false;
                    BugsHandler.LogEnabled = true;
                    BugsHandler.LogFilePath = Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles"), "CfgLog.txt");
                    bugHandler = BugsHandler.getHandler();
                    docName = strAppPath;
                    xmlDoc = new XmlDocument();
                    xmlDoc.Load(Path.Combine(strAppPath, "supportDriver.xml"));
                    xdoc = xmlDoc;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        public void CloseLog()
        {
            try
            {
                // Save errors are swallowed without being logged.
                if (xdoc != null)
                    xdoc.Save(Path.Combine(docName, "supportDriver.xml"));
            }
            catch (Exception)
            {
            
            }
        }

               

        /// <summary>
        /// Sets Installed to "true" and saves at once, so the file matches each finished install.
        /// An unknown Id is ignored, and errors go back to the caller.
        /// </summary>
        public void Committed(String Id)
        {
            try
            {
                if (xdoc != null)
                {
                    XmlNode deviceGroupNode = xdoc.SelectSingleNode("//DeviceGroup [@Id='" + Id + "']");
                    if (deviceGroupNode != null)
                    {
                        deviceGroupNode.Attributes["Installed"].InnerText = "true";
                        xdoc.Save(Path.Combine(docName, "supportDriver.xml"));
                    }
                }
            }
            catch (Exception c)
            {
                throw c;
            }
        }

         /// <summary>
         /// Does the same as Committed but writes "false".
         /// </summary>
         public void  Rollbacked(String Id)
        {
            try
            {
                if (xdoc != null)
                {
                    XmlNode deviceGroupNode = xdoc.SelectSingleNode("//DeviceGroup [@Id='" + Id + "']");
                    if (deviceGroupNode != null)
                    {
                        deviceGroupNode.Attributes["Installed"].InnerText = "false";
                        xdoc.Save(Path.Combine(docName, "supportDriver.xml"));
                    }
                }
            }
            catch (Exception c)
            {
                throw c;

            }
        }

        /// <summary>
        /// Starts Filename with Argument in strDrvPath, hidden, and waits up to 25 seconds. It
        /// returns 0 once the process has started and -1 only when an exception occurs, for example
        /// when the file cannot be found. The process exit code is never read.
        /// </summary>
        public int RunProcess(string strDrvPath, string Filename, string Argument)
        {
            Process process = new Process();
            try
            {

                Logger.Instance.ConfigLogger.Log("DriverPath :" + strDrvPath + " FileName:" + Filename + " Arguments :" +
                                           Argument);
                ProcessStartInfo psinfo = new ProcessStartInfo();
                
                psinfo.Arguments = Argument;

                psinfo.FileName = Filename;
                psinfo.WorkingDirectory = strDrvPath;

                psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                psinfo.CreateNoWindow = true;
                process.StartInfo = psinfo;
                process.Start();
                process.WaitForExit(25000);
                process.Close();
                return 0;
            }
            catch (Exception e)
            {
                Instance.ConfigLogger.Log(e, false);
                process.Close();
            }

            return -1;
        }
        /// <summary>
        /// Rewrites Guide\default.htm so its links point to &lt;culture&gt;guidecontent.htm. It
        /// changes nothing if the page already points to an es, en or it version or to the given
        /// culture's, which keeps repeated calls from stacking prefixes. With culture "de", the
        /// text "guidecontent.htm" becomes "deguidecontent.htm".
        /// </summary>
        public void SetHelpLanguage(string culture, string appPath)
        {
            appPath = Path.Combine(appPath, "Guide");
            try
            {

                if (File.Exists(Path.Combine(appPath, "default.htm")))
                {
                     StreamReader sr = new StreamReader(Path.Combine(appPath, "default.htm"));
                     string strcontent = sr.ReadToEnd();
                    // The page is rewritten even when this test fails, and WriteLine adds a line
                    // break at the end.
                    if (strcontent != "" && strcontent.IndexOf("guidecontent.htm") >= 0 && strcontent.IndexOf("esguidecontent.htm") < 0 && strcontent.IndexOf("enguidecontent.htm") < 0 && strcontent.IndexOf("itguidecontent.htm") < 0 && strcontent.IndexOf(culture + "guidecontent.htm") < 0)
                    {
                        strcontent = strcontent.Replace("guidecontent.htm", culture + "guidecontent.htm");
                    }
                    // The reader must be closed before the writer reopens the same file for
                    // overwrite.
                    sr.Close();
                    StreamWriter sw = new StreamWriter(Path.Combine(appPath, "default.htm"), false, System.Text.Encoding.Default);
                    sw.WriteLine(strcontent);
                    sw.Close();

                }

            }
            catch (Exception e)
            {
                Instance.ConfigLogger.Log(e, false);
            }
        }
    }
}
