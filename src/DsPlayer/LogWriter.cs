using System;
using System.IO;

namespace DsPlayer
{
	/// <summary>
	/// Writes the player's debug lines, each with the time, to the destination chosen at
	/// construction.
	/// </summary>
	public class LogWriter
	{
		// The int values are what the settings' DebugOut stores.
		public enum OUTPUT_DEST : int
		{
			NONE = 0,		// 出力しない
			CONSOLE = 1,	// コンソール出力
			FILE = 2,		// ファイル出力
		}

		const string LOG_FILE_NAME = "DsPlayer.log";

		private OUTPUT_DEST dest;
		private string logFilePath;

		public LogWriter(OUTPUT_DEST DebugOut, string FilesPath)
		{
			this.dest = DebugOut;
			this.logFilePath = Path.Combine(FilesPath, LOG_FILE_NAME);

			if (this.dest == OUTPUT_DEST.FILE)
			{
				Directory.CreateDirectory(FilesPath);
			}
		}

		public void Write(string format, params object[] args)
		{
			if (this.dest == OUTPUT_DEST.NONE)
				return;

			// Plain text may hold braces (exception messages), so it is formatted only with arguments.
			string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
			string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + text;

			if (this.dest == OUTPUT_DEST.CONSOLE)
			{
				Console.WriteLine(line);
			}
			else
			{
				File.AppendAllText(this.logFilePath, line + Environment.NewLine);
			}
		}
	}
}
