/*
 * Lists and sets default connection profiles per network type through the AppDataHandler profile
 * manager. Creating the singleton points AppDataHandler at the folder of the running assembly.
 * GetProfiles then reads profiles from the Profiles subfolder there. SetDefaultProfile and
 * RollBackProfiles change the saved standard profile choice.
 */
using System;
using System.IO;
using AppDataHandler;
using System.Reflection;

namespace CyreZo
{
    public class ProfileHandler
    {
        private static readonly ProfileHandler instance = new ProfileHandler();
        public static ProfileHandler Instance
        {
            get { return instance; }
        }
        private ProfileHandler()
        {
            try
            {
                // Any failure here is ignored, so PathOfData keeps whatever value it had.
                AppDataHandler.Instance.PathOfData = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch (Exception) { }
            
        }

        static ProfileHandler()
        {
            

        }
        /// <summary>
        /// This function is used to get all profile of particular network type.
        /// </summary>
        /// <param name="typeOfNetwork">Type of Network e.g. CS,PS,WLAN_Sony Eric,WLAN_Vodafone</param>
        /// <returns>It return the array of Profileinfo structure.</returns>
        public ProfileInfo[] GetProfiles(NetworkType typeOfNetwork)
        {
            ProfileInfo[] stProfInfo = null;
            try
            {
                // The root is set again on each call, so it follows any later change to
                // PathOfData.
                AppDataHandler.Instance.ProfilesMgr.ProfilesRootPath = Path.Combine(AppDataHandler.Instance.PathOfData, "Profiles");
                string[] strBearerProfiles;
                // Only GPRS passes true as the second argument of getBearerProfiles. The check
                // compares enum names as text.
                if (NetworkType.GPRS.ToString() == typeOfNetwork.ToString())
                    strBearerProfiles = AppDataHandler.Instance.ProfilesMgr.getBearerProfiles(typeOfNetwork.ToString(), true);
                else
                    strBearerProfiles = AppDataHandler.Instance.ProfilesMgr.getBearerProfiles(typeOfNetwork.ToString(), false);

                if (strBearerProfiles != null)
                {
                    // Each returned path becomes a ProfileInfo named by its file name without
                    // extension, so "C:\P\Home.prf" gives "Home". A null result from the manager
                    // makes the method return null, not an empty array.
                    stProfInfo = new ProfileInfo[strBearerProfiles.Length];
                    for (int index = 0; index < strBearerProfiles.Length; index++)
                    {
                        stProfInfo[index] = new ProfileInfo();
                        stProfInfo[index].Path = strBearerProfiles[index];
                        stProfInfo[index].Name = Path.GetFileNameWithoutExtension(strBearerProfiles[index]);

                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown with their stack intact, unlike SetDefaultProfile, which
                // only logs them.
                throw;
            }
            return stProfInfo;
        }
        public void SetDefaultProfile(NetworkType typeOfNetwork, string pathOfProfile)
        {
            try
            {
                AppDataHandler.Instance.ProfilesMgr.setStdProfile(typeOfNetwork.ToString(), pathOfProfile);
                AppDataHandler.Instance.ProfilesMgr.saveStandardProfiles();
            }
            catch (Exception e)
            {
                Logger.Instance.ConfigLogger.Log(e, false);
            }
        }
        /// <summary>
        /// Clears the standard profile for four network types, each with an empty path, and saves
        /// once at the end. There is no catch, so errors reach the caller and a failure part-way
        /// leaves the later types unchanged.
        /// </summary>
        public void RollBackProfiles()
        {
            AppDataHandler.Instance.ProfilesMgr.unsetStdProfile(NetworkType.CS.ToString(), "");
            AppDataHandler.Instance.ProfilesMgr.unsetStdProfile(NetworkType.WLAN_VODA.ToString(), "");
            AppDataHandler.Instance.ProfilesMgr.unsetStdProfile(NetworkType.WLAN_SONY.ToString(), "");
            AppDataHandler.Instance.ProfilesMgr.unsetStdProfile(NetworkType.GPRS.ToString(), "");
            AppDataHandler.Instance.ProfilesMgr.saveStandardProfiles();
        }
    }
}
