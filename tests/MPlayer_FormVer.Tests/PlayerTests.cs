/*
 * Exercises the VideoPlayer control end to end against real clips. Each test builds a Host form on
 * the shared UI thread through Ui.Run, loads the Clips files and drives the player through its
 * public members. It then checks state, position, layout and events, pumping messages with
 * Ui.Until or Ui.Pump wherever playback has to advance. The clips are two seconds long at 25 fps,
 * so lengths, frame steps and end-of-file cases come out as fixed numbers. Some tests change the
 * program folder, by linking ffmpeg.exe into it or moving DirectShowLib-2005.dll aside, and
 * restore it in a finally block so later tests see the usual folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DsPlayer;
using Xunit;

namespace MPlayer_FormVer.Tests
{
	public class PlayerTests
	{
		/// <summary>
		/// Imported from libc to create a symbolic link, used to put the system ffmpeg beside the
		/// program as ffmpeg.exe.
		/// </summary>
		[DllImport("libc")]
		static extern int symlink(string target, string linkpath);

		[Fact]
		public void PlaylistPlaysWithRealLengthAndEvents()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host())
				{
					VideoPlayer p = h.Player;
					List<object> senders = new List<object>();
					p.MediaChanged += (s, e) => senders.Add(s);
					p.StatusChanged += (s, e) => senders.Add(s);

					// One path and then a list are appended in order, the unreadable file
					// included; nothing loads until Play, so the state stays UNLOAD.
					p.AddPlaylist(Clips.A);
					p.AddPlaylist(new List<string> { Clips.B, Clips.Bad });
					Assert.Equal(new List<string> { Clips.A, Clips.B, Clips.Bad }, p.PlayList);
					Assert.Equal(VideoPlayer.PLAYSTATE.UNLOAD, p.PlayState);

					p.Play();
					Assert.Equal(0, p.CurrentIndex);
					Assert.Equal(Clips.A, p.FilePath);
					// The length is the clip's real duration, two seconds, to two decimal places.
					Assert.Equal(2.0, p.MediaLength, 2);
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.GetState());
					Assert.True(Ui.Until(() => p.PlayPosition > 0.2));
					Assert.NotEmpty(senders);
					// Every MediaChanged and StatusChanged raised so far must carry the player
					// itself as sender.
					Assert.All(senders, s => Assert.Same(p, s));

					// A second load, at a position.
					p.Play(1, 1.0);
					Assert.Equal(1, p.CurrentIndex);
					Assert.Equal(Clips.B, p.FilePath);
					// Loaded at 1.0 s and then played briefly, the position lands between 1.0 and
					// 1.5.
					Assert.InRange(p.PlayPosition, 1.0, 1.5);
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.PlayState);

					// With true the whole list is replaced by this one entry, which also unloads
					// the playing clip.
					p.AddPlaylist(Clips.B, true);
					Assert.Equal(1, p.Count);
					Assert.Equal(VideoPlayer.PLAYSTATE.UNLOAD, p.PlayState);
				}
			});
		}

		[Fact]
		public void PauseTogglesStopRewindsClearUnloads()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					p.Pause();
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());
					double paused = p.PlayPosition;
					// While paused, 0.2 s of pumping must not move the position at all.
					Ui.Pump(0.2);
					Assert.Equal(paused, p.PlayPosition);

					// A second Pause resumes playback.
					p.Pause();
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.GetState());

					p.Stop();
					Assert.Equal(VideoPlayer.PLAYSTATE.STOPPED, p.GetState());
					Assert.Equal(0.0, p.PlayPosition);

					// Play from STOPPED loads the current entry again.
					p.Play();
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.GetState());

					// Clearing the list also empties FilePath and unloads the graph.
					p.ClearPlayList();
					Assert.Equal(0, p.Count);
					Assert.Equal(string.Empty, p.FilePath);
					Assert.Equal(VideoPlayer.PLAYSTATE.UNLOAD, p.GetState());
				}
			});
		}

		[Fact]
		public void SeekClampsToTheClip()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					p.Pause();
					// Past the end the position is held at 1.95, short of the 2.0 s length; below
					// zero it is held at 0; a value inside the clip is kept as given.
					p.PlayPosition = 100.0;
					Assert.Equal(1.95, p.PlayPosition, 6);
					p.PlayPosition = -2.0;
					Assert.Equal(0.0, p.PlayPosition);
					p.PlayPosition = 0.7;
					Assert.Equal(0.7, p.PlayPosition, 6);
				}
			});
		}

		[Fact]
		public void FrameStepPausesAndSnapsToWholeSeconds()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					// At 25 fps one frame lasts 1 / 25 = 0.04 s.
					Assert.Equal(0.04, p.TimePerFrame, 6);

					// A frame step taken while playing pauses the player.
					p.Fwd();
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());

					p.PlayPosition = 0.5;
					// One step from 0.5 lands on 0.54, and a step back returns to 0.5.
					p.Fwd();
					Assert.Equal(0.54, p.PlayPosition, 6);
					p.Bwd();
					Assert.Equal(0.5, p.PlayPosition, 6);

					// Just below a whole second goes up onto it, just above comes down onto it.
					p.PlayPosition = 0.95995;
					// 0.95995 + 0.04 = 0.99995, which is pulled onto exactly 1.0; below, 1.04005 −
					// 0.04 = 1.00005 likewise ends on 1.0.
					p.Fwd();
					Assert.Equal(1.0, p.PlayPosition);
					p.PlayPosition = 1.04005;
					p.Bwd();
					Assert.Equal(1.0, p.PlayPosition);
				}
			});
		}

		[Fact]
		public void NextSkipsEmptyEntriesAndPrevRestartsAfterOneSecond()
		{
			Ui.Run(() =>
			{
				// The middle entry is an empty path.
				using (Host h = new Host(Clips.A, "", Clips.B))
				{
					VideoPlayer p = h.Player;
					p.Play(0);
					// Next from entry 0 passes over the empty entry 1 and starts entry 2.
					p.Next();
					Assert.Equal(2, p.CurrentIndex);
					Assert.Equal(Clips.B, p.FilePath);
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.PlayState);

					// On the last entry Next does nothing.
					p.Pause();
					p.PlayPosition = 1.5;
					p.Next();
					Assert.Equal(2, p.CurrentIndex);
					Assert.Equal(1.5, p.PlayPosition, 6);

					// At 1.5 s into the clip, Prev restarts the current entry instead of moving
					// back.
					p.Prev();
					Assert.Equal(2, p.CurrentIndex);
					Assert.InRange(p.PlayPosition, 0.0, 0.5);

					p.Play(2);
					// Right after a fresh load the position is under a second, so Prev moves back
					// to index 1, the empty entry.
					p.Prev();
					Assert.Equal(1, p.CurrentIndex);
				}
			});
		}

		[Fact]
		public void RateSetsTheGraphBelowSkimmingAndSeeksAbove()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();

					p.Rate = 2.0;
					p.PlayPosition = 0.0;
					// At double rate, more than 0.8 s of clip must pass within 0.6 s of waiting,
					// which normal speed could not reach.
					Assert.True(Ui.Until(() => p.PlayPosition > 0.8, 0.6));

					// At or above SkipForwardSpeed the timer skims by seeking.
					p.Rate = 1.0;
					p.PlayPosition = 0.0;
					// The rate reads back as set, and skimming carries the position past 1.0 s
					// within 0.5 s.
					p.Rate = 16.0;
					Assert.Equal(16.0, p.Rate);
					Assert.True(Ui.Until(() => p.PlayPosition > 1.0, 0.5));
				}
			});
		}

		[Fact]
		public void VolumeIsPercentOverDecibels()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					// Before anything loads, the volume reads about 50.1.
					Assert.Equal(50.1, p.Volume, 1);
					p.Play();

					p.Volume = 10.0;
					Assert.Equal(10.0, p.Volume, 6);
					p.Volume = 0.0;
					Assert.Equal(0.0, p.Volume);
					// Values above 100 or below 0 are not taken; the volume then reads 0.
					p.Volume = 101.0;
					Assert.Equal(0.0, p.Volume);
					p.Volume = -1.0;
					Assert.Equal(0.0, p.Volume);
					p.Volume = 100.0;
					Assert.Equal(100.0, p.Volume, 6);
				}
			});
		}

		[Fact]
		public void VideoIsLetterboxedInTheSixteenByNinePanel()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					// The player's first child is the 16:9 panel that holds the back end.
					Control panel = p.Controls[0];
					p.Play();
					Assert.Equal(new Size(320, 240), p.VideoSize());

					// 600x300 gives a 533x300 panel at (33, 0), and 4:3 video 400x300 in it.
					Assert.Equal(new Rectangle(33, 0, 533, 300), panel.Bounds);
					// 300 × 16 / 9 = 533 wide, centred at (600 − 533) / 2 = 33; 4:3 video 300 high
					// is 400 wide, placed (533 − 400) / 2 = 66 across.
					Assert.Equal(new Size(400, 300), p.Size);
					Assert.Equal(new Point(66, 0), p.Location);

					h.ClientSize = new Size(400, 400);
					Ui.Pump(0.1);
					// At 400x400 the panel keeps the full width and is 400 × 9 / 16 = 225 high,
					// centred at (400 − 225) / 2 = 87; 4:3 video 225 high is 300 wide, at (400 −
					// 300) / 2 = 50.
					Assert.Equal(new Rectangle(0, 87, 400, 225), panel.Bounds);
					Assert.Equal(new Size(300, 225), p.Size);
					Assert.Equal(new Point(50, 0), p.Location);

					// Zoom crops the source; the drawn size keeps the frame's shape.
					p.Multi = 2;
					p.CenterRateX = 0.25;
					p.SetDrawPosition();
					Assert.Equal(new Size(300, 225), p.Size);
				}
			});
		}

		[Fact]
		public void FullScreenOpensAtZoomOneAndAClickRestores()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					// Zoom and centre are set before going full screen, so the test can check they
					// come back afterwards.
					p.Multi = 3;
					p.CenterRateX = 0.2;

					int multiInside = 0;
					System.Windows.Forms.Timer look = new System.Windows.Forms.Timer();
					look.Interval = 200;
					// The timer fires inside the modal loop the FullScreen setter runs, and
					// records Multi while full screen, or -1 if the player is not full screen by
					// then.
					look.Tick += (s, e) => { look.Dispose(); multiInside = p.FullScreen ? p.Multi : -1; };
					look.Start();
					// The click at 400 ms closes the full-screen window, which lets the setter
					// below return.
					Ui.ClickLater(400, h);

					p.FullScreen = true;	// returns when the window closes
					// Full screen opened at zoom 1, and leaving it restored zoom 3 and centre 0.2.
					Assert.Equal(1, multiInside);
					Assert.False(p.FullScreen);
					Assert.Equal(3, p.Multi);
					Assert.Equal(0.2, p.CenterRateX);

					// Not entered while stopped.
					p.Stop();
					Assert.Equal(VideoPlayer.PLAYSTATE.STOPPED, p.GetState());
					p.FullScreen = true;
					Assert.False(p.FullScreen);
				}
			});
		}

		[Fact]
		public void RepeatModesAtTheEndOfAFile()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A, Clips.B))
				{
					VideoPlayer p = h.Player;

					p.Repeat = VideoPlayer.REPEATMODE.ALL;
					// Starting 0.1 s before the end lets each clip run out quickly; ALL moves on
					// to the next entry and stops after the last one.
					p.Play(0, 1.9);
					Assert.True(Ui.Until(() => p.CurrentIndex == 1 && p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));
					p.Play(1, 1.9);
					Assert.True(Ui.Until(() => p.PlayState == VideoPlayer.PLAYSTATE.STOPPED));

					p.Repeat = VideoPlayer.REPEATMODE.ALL_REPEAT;
					p.Play(1, 1.9);
					// ALL_REPEAT wraps from the last entry back to entry 0.
					Assert.True(Ui.Until(() => p.CurrentIndex == 0 && p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));

					p.Repeat = VideoPlayer.REPEATMODE.ONE;
					p.Play(0, 1.9);
					// ONE pauses at the end without moving on.
					Assert.True(Ui.Until(() => p.PlayState == VideoPlayer.PLAYSTATE.PAUSED));
					Assert.Equal(0, p.CurrentIndex);

					p.Repeat = VideoPlayer.REPEATMODE.ONE_REPEAT;
					p.Play(1, 1.9);
					// ONE_REPEAT restarts the same entry, so the position falls back below 1.0.
					Assert.True(Ui.Until(() => p.PlayPosition < 1.0 && p.PlayState == VideoPlayer.PLAYSTATE.PLAYING));
					Assert.Equal(1, p.CurrentIndex);
				}
			});
		}

		[Fact]
		public void PictureIsTheFrameCroppedAsDisplayed()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					p.Pause();
					p.PlayPosition = 1.0;

					using (Bitmap whole = (Bitmap)p.GetPicture())
					{
						p.Multi = 2;
						using (Bitmap zoomed = (Bitmap)p.GetPicture())
						{
							Assert.Equal(new Size(320, 240), whole.Size);
							// At zoom 2 the picture is 320 / 2 by 240 / 2 = 160x120, cut from the
							// centre at ((320 − 160) / 2, (240 − 120) / 2) = (80, 60).
							Assert.Equal(new Size(160, 120), zoomed.Size);
							// The zoomed picture is the middle of the whole one.
							foreach (Point pt in new[] { new Point(10, 10), new Point(100, 30), new Point(150, 110) })
							{
								Assert.Equal(whole.GetPixel(80 + pt.X, 60 + pt.Y), zoomed.GetPixel(pt.X, pt.Y));
							}
						}

						// With ffmpeg.exe beside the program it takes the frame itself.
						string ffmpeg = Path.Combine(Application.StartupPath, "ffmpeg.exe");
						// Any file already at that path is deleted first, since symlink fails when
						// the link path exists.
						File.Delete(ffmpeg);
						Assert.Equal(0, symlink("/usr/bin/ffmpeg", ffmpeg));
						try
						{
							using (Bitmap taken = (Bitmap)p.GetPicture())
							{
								Assert.Equal(new Size(160, 120), taken.Size);
								// Point (100, 30) in the crop maps to (80 + 100, 60 + 30) = (180,
								// 90) in the whole frame.
								Assert.Equal(whole.GetPixel(180, 90), taken.GetPixel(100, 30));
							}
						}
						finally
						{
							// Removed in finally so other tests do not take the ffmpeg path.
							File.Delete(ffmpeg);
						}
					}
				}
			});
		}

		[Fact]
		public void MovingSuspendsAndResumesPlayback()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					p.Play();
					// MoveBegin on a playing player pauses it and marks it Suspended; MoveEnd
					// resumes it.
					p.MoveBegin(h);
					Assert.True(p.Suspended);
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());
					p.MoveEnd(h);
					Assert.False(p.Suspended);
					Assert.Equal(VideoPlayer.PLAYSTATE.PLAYING, p.GetState());

					// Paused by the user, a move leaves it paused.
					p.Pause();
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());
					p.MoveBegin(h);
					// A pause made by the user is not marked Suspended, so MoveEnd leaves it
					// paused.
					Assert.False(p.Suspended);
					p.MoveEnd(h);
					Assert.Equal(VideoPlayer.PLAYSTATE.PAUSED, p.GetState());
				}
			});
		}

		[Fact]
		public void RendererChoiceStopsAndAppliesOnTheNextLoad()
		{
			Ui.Run(() =>
			{
				// The expected log text for each renderer mode, indexed by mode number.
				string[] logged = { "Video Renderer VMR9", "[Video Renderer] Found.", "Video Renderer Default", "Video Renderer Legacy", "Video Renderer VMR7" };
				using (Host h = new Host(1, Clips.A))
				{
					VideoPlayer p = h.Player;
					Assert.Equal(1, p.VRenderMode);
					for (int mode = 0; mode < logged.Length; mode++)
					{
						p.Play();
						// Changing the mode while playing stops the player; the new mode applies
						// on the next Play.
						p.VRenderMode = mode;
						Assert.Equal(VideoPlayer.PLAYSTATE.STOPPED, p.GetState());
						// Deleting the log leaves only the entries of the next load to check.
						File.Delete(Path.Combine(h.LogFolder, "DsPlayer.log"));

						p.Play();
						Assert.Equal(new Size(320, 240), p.VideoSize());
						Assert.Contains(logged[mode], h.Log);
						// In none of the modes is the graph built through RenderFile.
						Assert.DoesNotContain("RenderFile", h.Log);
					}
				}
			});
		}

		[Fact]
		public void AnUnreadableFileRaisesMediaErrorAndFreesTheGraph()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A, Clips.Bad))
				{
					VideoPlayer p = h.Player;
					object sender = null;
					p.MediaErrorOccured += (s, e) => sender = s;
					p.Play(0);
					// A readable clip raises no error.
					Assert.Null(sender);

					p.Play(1);
					// The text file raises MediaErrorOccured with the player as sender, unloads
					// the graph and leaves the length at 0.
					Assert.Same(p, sender);
					Assert.Equal(VideoPlayer.PLAYSTATE.UNLOAD, p.GetState());
					Assert.Equal(0.0, p.MediaLength);
				}
			});
		}

		[Fact]
		public void DoubleClicksReachTheHost()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					VideoPlayer p = h.Player;
					object fromBackend = null;
					int onHost = 0;
					p.DoubleClicked += (s, e) => fromBackend = s;
					h.DoubleClick += (s, e) => onHost++;
					p.Play();

					// On the video: the back end raises DoubleClicked.
					Ui.Click(h.Backend, new Point(20, 20), 2);
					Assert.True(Ui.Until(() => fromBackend != null));
					Assert.Same(p, fromBackend);
					Assert.Equal(0, onHost);

					// On the player's own margin: sent on to the host control.
					Ui.Click(p, new Point(10, 150), 2);
					// A double-click on the player's margin is forwarded to the host's
					// DoubleClick.
					Assert.True(Ui.Until(() => onHost == 1));
				}
			});
		}

		[Fact]
		public void DirectShowLibBesideTheProgramChoosesDsnp()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host())
				{
					Assert.True(File.Exists(Path.Combine(Application.StartupPath, "DirectShowLib-2005.dll")));
					// DSNP is picked when DirectShowLib-2005.dll sits beside the program.
					Assert.IsType<VideoPlayer.DSNP>(h.Backend);
				}
			});
		}

		[Fact]
		public void DisposeReleasesTheBackEnd()
		{
			Ui.Run(() =>
			{
				using (Host h = new Host(Clips.A))
				{
					Control backend = h.Backend;
					h.Player.Play();
					// Disposing the player also disposes the back end it created.
					h.Player.Dispose();
					Assert.True(backend.IsDisposed);
				}

				// Without DirectShowLib beside the program the player takes QTLP, whose Dispose frees it too.
				string dll = Path.Combine(Application.StartupPath, "DirectShowLib-2005.dll");
				// With the dll moved aside the next Host takes QTLP; the finally block moves the
				// dll back.
				File.Move(dll, dll + ".off");
				try
				{
					using (Host h = new Host(Clips.A))
					{
						VideoPlayer.QTLP backend = Assert.IsType<VideoPlayer.QTLP>(h.Backend);
						h.Player.Dispose();
						Assert.True(backend.IsDisposed);
						// QTLP holds no entries once disposed.
						Assert.Equal(0, backend.Count);
					}
				}
				finally
				{
					File.Move(dll + ".off", dll);
				}
			});
		}
	}
}
