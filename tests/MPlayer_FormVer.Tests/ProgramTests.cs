/*
 * Checks the program's start-up and settings handling. UseSettings points XDG_DATA_HOME at a new
 * folder and may write settings.xml there; MainForm takes it when built, and XmlParser reads and
 * writes the same file. Tests compare settings through SameMembers, which checks every public
 * property by reflection, and reach the player as the form's first control.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DsPlayer;
using Xunit;

namespace MPlayer_FormVer.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// Window messages sent when a window enters and leaves its move or size loop.
		/// </summary>
		const int WM_ENTERSIZEMOVE = 0x0231;
		const int WM_EXITSIZEMOVE = 0x0232;

		// Points the per-user folder at a new one through the environment; returns the program's folder in it.
		static string UseSettings(string members, bool wellFormed = true)
		{
			string home = Clips.NewFolder();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
			string folder = Path.Combine(home, "MPlayer_FormVer");
			// With null no file is written, so the program finds an empty folder; with wellFormed
			// false the closing tag is left off.
			if (members != null)
			{
				Directory.CreateDirectory(folder);
				string xml = "<XmlParser.Settings xmlns=\"http://schemas.datacontract.org/2004/07/MPlayer_FormVer\">" + members;
				File.WriteAllText(Path.Combine(folder, "settings.xml"), wellFormed ? xml + "</XmlParser.Settings>" : xml);
			}
			return folder;
		}

		static void SameMembers(XmlParser.Settings expected, XmlParser.Settings actual)
		{
			foreach (PropertyInfo member in typeof(XmlParser.Settings).GetProperties())
			{
				// Compared property by property, so every public member of Settings must match,
				// including ones added later.
				Assert.Equal(member.GetValue(expected), member.GetValue(actual));
			}
		}

		static VideoPlayer PlayerOf(MainForm form)
		{
			// Relies on MainForm adding the player as its first control.
			return (VideoPlayer)form.Controls[0];
		}

		[Fact]
		public void StartTakesTheSettingsAndPlaysTheFilesInOrder()
		{
			Ui.Run(() =>
			{
				// DebugOut 2 shows up as a log file in this folder, and VRender 1 as render mode
				// 1.
				string folder = UseSettings("<DebugOut>2</DebugOut><VRender>1</VRender><Volume>30</Volume>");
				using (MainForm form = new MainForm(new[] { Clips.A, Clips.B }))
				{
					VideoPlayer p = PlayerOf(form);
					Assert.Equal(folder, form.AppFilesPath);
					Assert.Equal(30.0, p.Volume, 6);
					Assert.Equal(1, p.VRenderMode);

					form.Show();
					Assert.True(Ui.Until(() => p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));
					Assert.Equal(Clips.A, p.FilePath);
					Assert.Contains("[Video Renderer] Found.", File.ReadAllText(Path.Combine(folder, "DsPlayer.log")));

					// Seeking near the end of A lets it run out, and playback goes on to B.
					p.PlayPosition = 1.9;
					Assert.True(Ui.Until(() => p.FilePath == Clips.B && p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));
				}

				// A file without its closing tag gives the defaults: volume 50, mode 0 and no log.
				folder = UseSettings("<DebugOut>2</DebugOut><Volume>30", false);
				using (MainForm form = new MainForm(new string[0]))
				{
					Assert.Equal(50.0, PlayerOf(form).Volume, 6);
					Assert.Equal(0, PlayerOf(form).VRenderMode);
					Assert.False(File.Exists(Path.Combine(folder, "DsPlayer.log")));
				}
			});
		}

		[Fact]
		public void CloseWritesTheVolumeAndKeepsTheRest()
		{
			Ui.Run(() =>
			{
				UseSettings("<MapZoomLv>7</MapZoomLv><UpdUrl>http://localhost/update</UpdUrl><Volume>50</Volume>");
				MainForm form = new MainForm(new string[0]);
				form.Show();
				XmlParser.Settings before = null;
				// Reads what the file holds before the change, for the comparison below.
				new XmlParser().ReadXml(ref before);

				PlayerOf(form).Volume = 42.6;
				// Closing writes the volume back, rounded: 42.6 is stored as 43.
				form.Close();

				XmlParser.Settings after = null;
				new XmlParser().ReadXml(ref after);
				Assert.Equal(43, after.Volume);
				// With the volume put back, every other member must match what was there before.
				after.Volume = before.Volume;
				SameMembers(before, after);
				Assert.Equal(7, after.MapZoomLv);
			});
		}

		[Fact]
		public void DraggingSuspendsAndADoubleClickGoesFullScreen()
		{
			Ui.Run(() =>
			{
				UseSettings(null);
				using (MainForm form = new MainForm(new[] { Clips.A }))
				{
					VideoPlayer p = PlayerOf(form);
					form.Show();
					Assert.True(Ui.Until(() => p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));

					// Sent straight to the form's handle, as a drag of the window would send them.
					Ui.SendMessage(form.Handle, WM_ENTERSIZEMOVE, 0, 0);
					Assert.True(p.Suspended);
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());
					Ui.SendMessage(form.Handle, WM_EXITSIZEMOVE, 0, 0);
					Assert.False(p.Suspended);
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.GetState());

					bool wasFull = false;
					System.Windows.Forms.Timer look = new System.Windows.Forms.Timer();
					look.Interval = 300;
					// Records FullScreen from inside the full-screen modal loop; the later click
					// closes it.
					look.Tick += (s, e) => { look.Dispose(); wasFull = p.FullScreen; };
					look.Start();
					Ui.ClickLater(600, form);
					// A double-click on the back end inside the panel.
					Ui.Click(p.Controls[0].Controls[0], new Point(20, 20), 2);
					Assert.True(Ui.Until(() => wasFull && !p.FullScreen));
				}
			});
		}

		[Fact]
		public void SettingsRoundTripAndFallBackToTheDefaults()
		{
			Ui.Run(() =>
			{
				string folder = UseSettings(null);
				using (new MainForm(new string[0]))
				{
					XmlParser parser = new XmlParser();
					XmlParser.Settings written = new XmlParser.Settings
					{
						IndirectFileURL = "i", MapURL = "m", OpenLayersTileURL = "o", MapZoomLv = 3, MaxThumbCache = 4,
						BackupPath = "/b", LCID = 1041, SpeedUnit = false, Volume = 5, DebugOut = 1, VRender = 2, UpdUrl = "u",
					};
					// Every member written with a non-default value must read back the same.
					parser.WriteXml(written);
					XmlParser.Settings read = null;
					parser.ReadXml(ref read);
					SameMembers(written, read);

					// A file from an older version: what it lacks keeps the defaults.
					File.WriteAllText(Path.Combine(folder, "settings.xml"), "<XmlParser.Settings xmlns=\"http://schemas.datacontract.org/2004/07/MPlayer_FormVer\"><Volume>30</Volume></XmlParser.Settings>");
					parser.ReadXml(ref read);
					// Members the file lacks keep their defaults; only Volume becomes 30.
					SameMembers(new XmlParser.Settings { Volume = 30 }, read);
					Assert.Equal(13, read.DefaultMapZoomLV);

					// A truncated file falls back to all defaults, volume 50 among them.
					File.WriteAllText(Path.Combine(folder, "settings.xml"), "<XmlParser.Settings");
					parser.ReadXml(ref read);
					SameMembers(new XmlParser.Settings(), read);
					Assert.Equal(50, read.Volume);

					// A missing file also gives the defaults.
					File.Delete(Path.Combine(folder, "settings.xml"));
					parser.ReadXml(ref read);
					SameMembers(new XmlParser.Settings(), read);
				}
			});
		}
	}
}
