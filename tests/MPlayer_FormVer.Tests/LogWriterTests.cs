/*
 * Checks each LogWriter destination. NONE creates nothing, FILE appends time-stamped lines, and
 * CONSOLE writes to standard output without touching the file.
 */
using System;
using System.IO;
using DsPlayer;
using Xunit;

namespace MPlayer_FormVer.Tests
{
	public class LogWriterTests
	{
		[Fact]
		public void LinesGoWhereTheDestinationSays()
		{
			string folder = Path.Combine(Clips.NewFolder(), "logs");
			string file = Path.Combine(folder, "DsPlayer.log");

			// NONE returns before any write, and its constructor creates no folder, so no file
			// appears.
			new LogWriter(LogWriter.OUTPUT_DEST.NONE, folder).Write("nothing {0}", 1);
			Assert.False(File.Exists(file));

			LogWriter log = new LogWriter(LogWriter.OUTPUT_DEST.FILE, folder);
			log.Write("index {0} of {1}", 2, 3);
			// With no arguments, the text is not passed to string.Format, so the braces reach the
			// file unchanged.
			log.Write("plain {text} stays");
			string[] lines = File.ReadAllLines(file);
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(" index 2 of 3", lines[0]);
			Assert.EndsWith(" plain {text} stays", lines[1]);
			Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d", lines[0]);

			TextWriter console = Console.Out;
			StringWriter captured = new StringWriter();
			Console.SetOut(captured);
			try
			{
				new LogWriter(LogWriter.OUTPUT_DEST.CONSOLE, folder).Write("on the console");
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.EndsWith(" on the console" + Environment.NewLine, captured.ToString());
			// The console writer added nothing to the file.
			Assert.Equal(2, File.ReadAllLines(file).Length);
		}
	}
}
