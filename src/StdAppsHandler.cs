/*
 * Records where a standard external program (email, web browser or instant messaging) is located
 * and saves the standard application list.
 */
namespace CyreZo
{
	public class StdAppsHandler
	{
		#region Class Level Variables
		private static readonly StdAppsHandler instance = new StdAppsHandler();
		#endregion

		#region Constructors
		private StdAppsHandler()
		{
			// The first use of Instance fixes the data folder as the folder that holds the running
			// assembly.
			AppDataHandler.Instance.PathOfData = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		}
		#endregion

		#region Public Properties
		public static StdAppsHandler Instance
		{
			get{ return instance; }
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// An enum value other than the three handled ones changes no entry, but the list is still
		/// saved.
		/// </summary>
		public void SetApplication(ExternalApplications enType, string pathOfApp)
		{
			if (enType == ExternalApplications.Email)
				AppDataHandler.Instance.StandardApplications.GetItem("KeyStdEmail").strLocation = pathOfApp;
			else if (enType == ExternalApplications.WebBrowser)
				AppDataHandler.Instance.StandardApplications.GetItem("KeyStdWeb").strLocation = pathOfApp;
			else if (enType == ExternalApplications.IM)
				AppDataHandler.Instance.StandardApplications.GetItem("KeyStdIM").strLocation = pathOfApp;
			
			AppDataHandler.Instance.UpdateStandardApplications();
		}
		#endregion
	}
}
