using System;
using System.IO;

namespace CyreZo
{
	public enum LogInfoLevel
	{
		Debug
	}

	/// <summary>
	/// Singleton log handler: each line is appended to LogFilePath with a time stamp while
	/// LogEnabled is set. Debug lines are written only while DebugTrace is set.
	/// </summary>
	public class BugsHandler
	{
		private static readonly BugsHandler instance = new BugsHandler();

		public static bool DebugTrace;
		public static bool EncryptLogs;
		public static bool LogEnabled;
		public static string LogFilePath;

		private BugsHandler()
		{
		}

		public static BugsHandler getHandler()
		{
			return instance;
		}

		public void Log(string message)
		{
			if (!LogEnabled)
				return;
			try
			{
				File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
			}
			catch (Exception)
			{
				// A log that cannot be written must not break the caller's own error handling.
			}
		}

		public void Log(Exception e, bool showMessage)
		{
			Log(e.ToString());
		}

		public void Log(LogInfoLevel level, string message)
		{
			if (level != LogInfoLevel.Debug || DebugTrace)
				Log(level + ": " + message);
		}

		public void Throw(Exception e)
		{
			throw e;
		}
	}
}
