using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DsPlayer;
using Xunit;

[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

namespace MPlayer_FormVer.Tests
{
	// Runs every WinForms test body on one thread, one at a time, and pumps its messages while waiting.
	static class Ui
	{
		static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		static Ui()
		{
			Thread thread = new Thread(() =>
			{
				foreach (Action action in work.GetConsumingEnumerable())
				{
					action();
				}
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void Run(Action body)
		{
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				work.Add(() =>
				{
					try { body(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		// Pumps until the condition holds or the time is up; returns the condition.
		public static bool Until(Func<bool> condition, double seconds = 5.0)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!condition() && sw.Elapsed.TotalSeconds < seconds)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return condition();
		}

		public static void Pump(double seconds)
		{
			Until(() => false, seconds);
		}

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hwnd, int msg, int wParam, int lParam);

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		static extern int XFlush(IntPtr display);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
		[DllImport("libXtst.so.6")]
		static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

		static IntPtr display;

		// Real left clicks from the X server at a point of the control.
		public static void Click(Control control, Point at, int clicks = 1)
		{
			if (display == IntPtr.Zero)
				display = XOpenDisplay(IntPtr.Zero);

			Point p = control.PointToScreen(at);
			XTestFakeMotionEvent(display, -1, p.X, p.Y, 0);
			for (int i = 0; i < clicks; i++)
			{
				XTestFakeButtonEvent(display, 1, true, 0);
				XTestFakeButtonEvent(display, 1, false, 0);
			}
			XFlush(display);
		}

		// Clicks the screen's middle once the time is up, also inside a modal loop.
		public static void ClickLater(int ms, Control on)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = ms;
			timer.Tick += (s, e) =>
			{
				timer.Dispose();
				Click(on, new Point(on.Width / 2, on.Height / 2));
			};
			timer.Start();
		}
	}

	// Clips made with ffmpeg: two seconds of 320x240 at 25 fps, with and without sound, and a text file.
	static class Clips
	{
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "MPlayer_FormVer.Tests." + Process.GetCurrentProcess().Id);
		public static readonly string A = Path.Combine(Dir, "a.mp4");
		public static readonly string B = Path.Combine(Dir, "b.mp4");
		public static readonly string Bad = Path.Combine(Dir, "bad.mp4");

		static Clips()
		{
			Directory.CreateDirectory(Dir);
			Ffmpeg("-f lavfi -i testsrc=duration=2:size=320x240:rate=25 -f lavfi -i sine=duration=2 -shortest -pix_fmt yuv420p \"" + A + "\"");
			Ffmpeg("-f lavfi -i testsrc=duration=2:size=320x240:rate=25 -pix_fmt yuv420p \"" + B + "\"");
			File.WriteAllText(Bad, "not a video");
		}

		static void Ffmpeg(string args)
		{
			using (Process ps = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + args) { UseShellExecute = false }))
			{
				ps.WaitForExit();
			}
		}

		public static string NewFolder()
		{
			string path = Path.Combine(Dir, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}

	// A shown form that hosts the player, as a program does.
	class Host : Form
	{
		public readonly VideoPlayer Player;
		public readonly string LogFolder = Clips.NewFolder();

		public Host(int vrender = 0, params string[] files)
		{
			this.StartPosition = FormStartPosition.Manual;
			this.Location = Point.Empty;
			this.ClientSize = new Size(600, 300);
			this.Show();
			this.Player = new VideoPlayer(this, LogWriter.OUTPUT_DEST.FILE, this.LogFolder, vrender);
			foreach (string file in files)
			{
				this.Player.AddPlaylist(file);
			}
			Ui.Pump(0.05);
		}

		public Host(params string[] files) : this(0, files)
		{
		}

		public string Log
		{
			get { return File.ReadAllText(Path.Combine(this.LogFolder, "DsPlayer.log")); }
		}

		// The back end that the player chose, in its panel.
		public Control Backend
		{
			get { return this.Player.Controls[0].Controls[0]; }
		}
	}
}
