/*
 * Hosts video playback inside a caller's control through a borderless child form that forwards its
 * playback properties and methods to one of two nested backend forms: DSNP, built on
 * DirectShowLib, when DirectShowLib-2005.dll sits beside the executable, and QTLP, built on
 * QuartzTypeLib, otherwise. Each backend owns a play list and a filter graph that is rebuilt for
 * each file. Each also runs a 30 ms timer that raises MediaChanged and StatusChanged, moves on or
 * repeats at the end of a file, and imitates fast playback by seeking. A FullWindow form handles
 * full screen for each backend. VideoPlayer re-raises the backend events with itself as sender.
 * Positions and lengths are seconds as doubles, volume is a 0 to 100 percentage stored as
 * decibels, and zoom crops the source image by Multi around CenterRateX/Y.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Media;

namespace DsPlayer
{
	public class VideoPlayer : Form
    {
		/// <summary>
		/// PlayState converts the backend values to this enum by integer cast, so the member order
		/// must stay the same as in QTLP.PLAYSTATE and DSNP.PLAYSTATE.
		/// </summary>
		public enum PLAYSTATE
		{
			STOPPED,		// 停止中
			PAUSED,			// 一時停止中
			PLAYING,		// 再生中
			UNLOAD,			// アンロード
		}

		/// <summary>
		/// Repeat converts to and from the backends' REPEATMODE enums by integer cast, so the order
		/// must match theirs. Backend timers act on them this way: ALL moves to the next file and
		/// stops after the last, ALL_REPEAT goes back to index 0 after the last, ONE pauses at the
		/// end of a file and stops after the last, and ONE_REPEAT replays the current file.
		/// </summary>
		public enum REPEATMODE : int
		{
			ALL,            // 全曲繰り返し
			ALL_REPEAT,     // 全曲+繰返し
			ONE,            // 単曲繰り返し
			ONE_REPEAT,     // 単曲+繰返し
		}

		// ユーザー メッセージ
		public enum WM : uint
		{
			WM_SETREDRAW = 0x000B,
			WM_KEYDOWN = 0x0100,
			WM_LBUTTONDOWN = 0x0201,
			WM_LBUTTONUP = 0x0202,
			WM_LBUTTONDBLCLK = 0x0203,
			WM_APP = 0x8000,
			WM_GRAPHNOTIFY = WM_APP + 1, // 独自定義メッセージ
			WM_MEDIASTOP = WM_APP + 2, // 独自定義メッセージ
			WM_MEDIACHANGE = WM_APP + 3, // 独自定義メッセージ
			WM_STATUSCHANGE = WM_APP + 4, // 独自定義メッセージ
		}

		/// <summary>
		/// Used by MoveEnd to switch parent redrawing off and on, and by WndProc to pass double
		/// clicks up to the parent window.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int SendMessage(IntPtr hwnd, int msg, int wParam, int lParam);

		/// <summary>
		/// The backend form is added to this panel. VideoPlayer_SizeChanged keeps the panel at the
		/// largest 16:9 rectangle centred in this form's client area.
		/// </summary>
		private Panel playerPanel;
		/// <summary>
		/// The constructor creates exactly one of these two backends, chosen by dllExist. Every
		/// forwarding member tests dllExist rather than checking for null.
		/// </summary>
		private QTLP qtlPlayer;
		private DSNP dsnPlayer;

		string dllname = "DirectShowLib-2005.dll";
		/// <summary>
		/// Fixed in the constructor and never changed afterwards; true selects DSNP and false
		/// selects QTLP.
		/// </summary>
		private bool dllExist;
		/// <summary>
		/// Static, so every VideoPlayer and every nested class writes through the same LogWriter.
		/// Constructing another VideoPlayer replaces the writer for all existing ones.
		/// </summary>
		private static LogWriter log;

		/// <summary>
		/// Set by the Suspended setter. The resume branch reads it before it is overwritten, so
		/// playback restarts only after an earlier suspend.
		/// </summary>
		private bool suspended;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Each event is re-raised from the active backend by the matching Player* handler, with
		/// this VideoPlayer as sender and the backend's EventArgs passed through unchanged.
		/// </summary>
		public event EventHandler MediaChanged;
		public event EventHandler StatusChanged;
		public event EventHandler MediaErrorOccured;
		public event EventHandler DoubleClicked;

		/// <summary>
		/// Creates the log, the form and the panel, picks the backend by looking for the
		/// DirectShowLib assembly in Application.StartupPath, then embeds this form in control.
		/// vrender_ reaches only DSNP, where it selects the video renderer. The backend must exist
		/// before the form is docked and shown, because the SizeChanged handler wired in
		/// InitializeComponent calls SetDrawPosition on it.
		/// </summary>
		public VideoPlayer(Control control, LogWriter.OUTPUT_DEST DebugOut, string FilesPath, int vrender_ = 0)
		{
			log = new LogWriter(DebugOut, FilesPath);

			this.InitializeComponent();

			this.BackColor = System.Drawing.Color.Black;

			this.playerPanel = new Panel();
			this.Controls.Add(this.playerPanel);

			// Only checks that the file exists; nothing is loaded here, so a damaged assembly
			// still selects DSNP.
			this.dllExist = File.Exists(Path.Combine(Application.StartupPath, dllname));			
			if (this.dllExist)
            {
				Log.Write("VideoPlayer :  [DirectShow.net] player 選択");
				this.dsnPlayer = new DSNP(this.playerPanel, vrender_);
				this.dsnPlayer.MediaChanged += new EventHandler(PlayerMediaChanged);
				this.dsnPlayer.StatusChanged += new EventHandler(PlayerStatusChanged);
				this.dsnPlayer.MediaErrorOccured += new EventHandler(PlayerMediaErrorOccured);
				this.dsnPlayer.DoubleClicked += new EventHandler(PlayerDoubleClicked);
			}
			else
			{
				Log.Write("VideoPlayer :  [QuartzTypeLib] player 選択");
				this.qtlPlayer = new QTLP(this.playerPanel);
				this.qtlPlayer.MediaChanged += new EventHandler(PlayerMediaChanged);
				this.qtlPlayer.StatusChanged += new EventHandler(PlayerStatusChanged);
				this.qtlPlayer.MediaErrorOccured += new EventHandler(PlayerMediaErrorOccured);
				this.qtlPlayer.DoubleClicked += new EventHandler(PlayerDoubleClicked);					
			}

			// A form can only be added to another control's Controls collection once TopLevel is
			// false.
			this.TopLevel = false;
			this.FormBorderStyle = FormBorderStyle.None;
			control.Controls.Add(this);
			// Size is redeclared with new below, so this assignment sets the backend form's size,
			// not this form's. This form gets its own size from Dock Fill on the next line.
			this.Size = control.Size;
			this.Dock = DockStyle.Fill;
			Show();  // VideoPlayer の表示領域確保
			Log.Write("VideoPlayer :  Constructor 完了" + Environment.NewLine);
		}

		/// <summary>
		/// Free runs on every call, whatever disposing is, so the backend form and its timer and
		/// graph are released before the base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Log.Write("VideoPlayer Dispose");
			Free();   // 再生フリー

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Static: setting it swaps the writer used by every player instance and by the nested
		/// backend classes.
		/// </summary>
		public static LogWriter Log
		{
			get { return VideoPlayer.log; }
			set { VideoPlayer.log = value; }
		}

		/// <summary>
		/// Hides Form.Size and reads or writes the active backend form's size. While a video is
		/// shown, the backend's SizeChanged handler runs SetDrawPosition, which sizes the backend
		/// again from its drawing control.
		/// </summary>
		public new Size Size
		{
			get
			{
				if (this.dllExist == false)
                {
					return this.qtlPlayer.Size;
                }

				return this.dsnPlayer.Size;
			}
			set
			{
				if (this.dllExist == true)
                {
					this.dsnPlayer.Size = value;
					return;
                }

				this.qtlPlayer.Size = value;				
			}
		}

        /// <summary>
        /// Hides Form.Location and forwards it to the backend form. The backend's SetDrawPosition
        /// also moves that form when it centres the video inside its control.
        /// </summary>
        public new Point Location
        {
            get
            {
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Location;
				}

				return this.dsnPlayer.Location;
			}
            set
            {
				if (this.dllExist == true)
				{
					this.dsnPlayer.Location = value;
					return;
				}

				this.qtlPlayer.Location = value;
			}
        }

		/// <summary>
		/// Length of the loaded file in seconds; the backends return 0.0 while no graph is loaded.
		/// </summary>
		public double MediaLength
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.MediaLength;
				}

				return this.dsnPlayer.MediaLength;
			}			
		}

		/// <summary>
		/// The backend setters clamp the value to the range from 0 to MediaLength minus 0.05 s. For
		/// example, 70 on a 60 s file seeks to 59.95, and -3 seeks to 0.
		/// </summary>
		public double PlayPosition
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.PlayPosition;
				}

				return this.dsnPlayer.PlayPosition;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.PlayPosition = value;
					return;
				}

				this.qtlPlayer.PlayPosition = value;				
			}
		}

		/// <summary>
		/// Speed multiplier. Below SkipForwardSpeed the backend asks the graph for that native
		/// rate. At or above it, the backend's timer imitates the speed by seeking, and audio is
		/// muted.
		/// </summary>
		public double Rate
        {
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Rate;
				}

				return this.dsnPlayer.Rate;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.Rate = value;
					return;
				}

				this.qtlPlayer.Rate = value;				
			}
        }
		/// <summary>
		/// Percentage from 0 to 100. Backends store it as 20·log10(percent/100) dB, so 50 becomes
		/// about -6.02 dB and 0 becomes -100 dB. Values outside the range are ignored.
		/// </summary>
		public double Volume
        {
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Volume;
				}

				return this.dsnPlayer.Volume;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.Volume = value;
					return;
				}

				this.qtlPlayer.Volume = value;				
			}		
		}

		/// <summary>
		/// The getter returns the backend's own list object, so edits made through it change the
		/// playback order at once.
		/// </summary>
		public List<string> PlayList
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.PlayList;
				}

				return this.dsnPlayer.PlayList;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.PlayList = value;
					return;
				}

				this.qtlPlayer.PlayList = value;				
			}
		}
		/// <summary>
		/// Read-only here. QTLP starts at 0, while DSNP starts at -1 and returns to -1 after
		/// ClearPlayList.
		/// </summary>
		public int CurrentIndex
		{
			get
			{
				if (this.dllExist==false)
                {
					return this.qtlPlayer.CurrentIndex;
                }

				return this.dsnPlayer.CurrentIndex;
			}
		}
		/// <summary>
		/// Number of play list entries, counting empty ones.
		/// </summary>
		public int Count
		{
			get 
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Count;
				}

				return this.dsnPlayer.Count;
			}
		}
		/// <summary>
		/// Zoom centre as a fraction of the source width, with 0.5 for the middle. It affects the
		/// picture only when SetDrawPosition or GetPicture next runs.
		/// </summary>
		public double CenterRateX
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.CenterRateX;
				}

				return this.dsnPlayer.CenterRateX;
			}
			set 
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.CenterRateX = value;
					return;
				}

				this.qtlPlayer.CenterRateX = value;				
			}
		}
		public double CenterRateY
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.CenterRateY;
				}

				return this.dsnPlayer.CenterRateY;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.CenterRateY = value;
					return;
				}

				this.qtlPlayer.CenterRateY = value;				
			}
		}
		/// <summary>
		/// Integer zoom factor: the source is cropped to 1/Multi of its width and height. It must
		/// be a positive integer, because both video dimensions are divided by it.
		/// </summary>
		public int Multi
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Multi;
				}

				return this.dsnPlayer.Multi;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.Multi = value;
					return;
				}

				this.qtlPlayer.Multi = value;				
			}
		}
		/// <summary>
		/// Average frame duration in seconds, reported by the video interface; 24 fps gives about
		/// 0.0417. Returns 0.0 when no video interface is held.
		/// </summary>
		public double TimePerFrame
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.TimePerFrame;
				}

				return this.dsnPlayer.TimePerFrame;
			}
		}

		/// <summary>
		/// Speed threshold at which backends stop using native rate changes and switch to timed
		/// seeking instead.
		/// </summary>
		public double SkipForwardSpeed
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.SkipForwardSpeed;
				}

				return this.dsnPlayer.SkipForwardSpeed;
			}
			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.SkipForwardSpeed = value;
					return;
				}

				this.qtlPlayer.SkipForwardSpeed = value;				
			}
		}
		/// <summary>
		/// Empty string when the list is empty. DSNP also returns an empty string when CurrentIndex
		/// is outside the list.
		/// </summary>
		public string FilePath
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.FilePath;
				}

				return dsnPlayer.FilePath;
			}
		}
		/// <summary>
		/// Returns the backend's cached state, which only GetState refreshes (the timer calls it
		/// about every 30 ms, and WaitState calls it). Call GetState when an up-to-date value is
		/// needed.
		/// </summary>
		public PLAYSTATE PlayState			
		{
			get
            {
				if (this.dllExist == false)
				{
					return (PLAYSTATE)this.qtlPlayer.PlayState;
				}

				return (PLAYSTATE)this.dsnPlayer.PlayState;
            }
		}
		/// <summary>
		/// True when either the backend form or this form has the input focus.
		/// </summary>
		public new bool IsFocused
		{
			get
			{
				if (this.dllExist == false)
				{
					return this.qtlPlayer.Focused || this.Focused;
				}
				else
                {
					return this.dsnPlayer.Focused || this.Focused;
                }
			}
		}
        /// <summary>
        /// Turning full screen on is refused while stopped or unloaded, and turning it off always
        /// passes through. With true, the backend shows its full window through ShowDialog, so this
        /// setter returns only after full screen has been left.
        /// </summary>
        public bool FullScreen
		{
			get
            {
				if (this.dllExist==false)
                {
					return this.qtlPlayer.FullScreen;
                }
				else
                {
					return this.dsnPlayer.FullScreen;
                }
            }
			set
			{
				if (value == true)
				{
					if (this.PlayState == PLAYSTATE.STOPPED || this.PlayState == PLAYSTATE.UNLOAD)
						return;
				}

				if (this.dllExist == true)
				{
					this.dsnPlayer.FullScreen = value;
				}
                else
                {
					this.qtlPlayer.FullScreen = value;					
                }
			}
		}
		/// <summary>
		/// The integer casts rely on all three REPEATMODE enums declaring the same members in the
		/// same order.
		/// </summary>
		public REPEATMODE Repeat
        {
			get
            {
				if (this.dllExist == false)
				{
					return (REPEATMODE)this.qtlPlayer.Repeat;
				}

				return (REPEATMODE)this.dsnPlayer.Repeat;
            }

			set
            {
				if (dllExist == true)
				{
					dsnPlayer.Repeat = (DSNP.REPEATMODE)value;
				}
				else
                {
					qtlPlayer.Repeat = (VideoPlayer.QTLP.REPEATMODE)value;
				}
				
            }

		}
		/// <summary>
		/// QTLP has no renderer choice, so the getter reports 0 and the setter does nothing. For
		/// DSNP the setter stops playback, and the new mode takes effect when the next file builds
		/// its graph.
		/// </summary>
		public int VRenderMode
		{
			get
			{
				if (this.dllExist == false)
				{
					return 0;
				}

				return this.dsnPlayer.VRenderMode;
			}

			set
			{
				if (this.dllExist == true)
				{
					this.dsnPlayer.VRenderMode = value;
				}
			}
		}

		/// <summary>
		/// MoveBegin and MoveEnd use this flag around window drags. True pauses only when playing.
		/// False resumes only if an earlier true was recorded.
		/// </summary>
		public bool Suspended
        {
			get { return suspended; }
            set 
			{
				// Pausing waits up to 1 s for the graph to report PAUSED, so the caller continues
				// with the video actually held.
				if (value == true)
				{
					if(this.dllExist==true)
					{
						// 一時停止
						if (this.dsnPlayer.PlayState == DSNP.PLAYSTATE.PLAYING)
						{
							this.dsnPlayer.Pause();
							this.dsnPlayer.WaitState(DSNP.PLAYSTATE.PAUSED, 1000);
						}
					}
                    else
                    {
						// 一時停止
						if (this.qtlPlayer.PlayState == QTLP.PLAYSTATE.PLAYING)
						{
							this.qtlPlayer.Pause();
							this.qtlPlayer.WaitState(QTLP.PLAYSTATE.PAUSED, 1000);
						}
					}
					
				}
				else
				{
					// 再開
					if(this.dllExist==true)
                    {
						// The backend Play() resumes a paused graph by toggling it through
						// Pause(). This branch then waits up to 2 s for PLAYING.
						if (this.suspended == true)
						{
							dsnPlayer.Play();
							dsnPlayer.WaitState(DSNP.PLAYSTATE.PLAYING, 2000);
						}
					}
                    else
                    {						
                        if (this.suspended == true)
                        {
							this.qtlPlayer.Play();
							this.qtlPlayer.WaitState(QTLP.PLAYSTATE.PLAYING, 2000);
						}
					}										
				}
				
				// Stored after the state change so that the resume branch above tests the value
				// from the previous call.
				suspended = value;
			}
        }

		/// <summary>
		/// Disposes whichever backend exists and clears the reference. The null checks make
		/// repeated calls harmless, for example Dispose after an explicit Free.
		/// </summary>
		public void Free()
        {
			Log.Write("VideoPlayer Free() called.");
			if (this.dsnPlayer != null)
			{
				this.dsnPlayer.Dispose();
				this.dsnPlayer = null;
			}

			if (this.qtlPlayer!=null)
            {
				this.qtlPlayer.Dispose();
				this.qtlPlayer = null;
			}
		}

		// 窓 Move (ドラッグ時)
		public void MoveBegin(Form parent_)
		{
			// Called when the parent window starts being dragged. It suspends only while playing,
			// so MoveEnd resumes only what was paused here. parent_ is used only for the log line.
			Log.Write("VideoPlayer MoveBegin : Location X:{0} Y:{1}", parent_.Location.X, parent_.Location.Y);

			if (this.PlayState == PLAYSTATE.PLAYING)
			{
				Log.Write("Player Ssuspended");
				this.Suspended = true;
			}
		}

		// 窓 Move (ドラッグのリリース時)
		public void MoveEnd(Form parent_)
		{
			// Called when the drag ends. The resume happens while the parent's redrawing is
			// switched off, then the parent is repainted once and the video rectangle is laid out
			// again.
			Log.Write("VideoPlayer MoveEnd : Location X:{0} Y:{1}", parent_.Location.X, parent_.Location.Y);

			if (this.Suspended == true)
			{
				Log.Write("Player restarted");

				// With WM_SETREDRAW, wParam 0 stops the parent redrawing while playback resumes and
				// 1 turns it back on, so the Refresh below repaints once.
				SendMessage(parent_.Handle, (int)WM.WM_SETREDRAW, 0, 0);
				this.Suspended = false;
				SendMessage(parent_.Handle, (int)WM.WM_SETREDRAW, 1, 0);

				parent_.Refresh();

				this.SetDrawPosition();
			}			
		}

		// 現在のステータスを取得 (各 player のメソッドを呼ぶことを想定)
		public PLAYSTATE GetState()
		{
			// Unlike PlayState, this asks the backend to query its graph now, and it updates the
			// cached state as a side effect.
			if (this.dllExist==true)
			{
				return (PLAYSTATE)this.dsnPlayer.GetState();
			}
			else
			{
				return (PLAYSTATE)this.qtlPlayer.GetState();
			}
		}	

		// 映像の位置とサイズを再算出 (各 player のメソッドを呼ぶことを想定)
		public void SetDrawPosition()
		{
			// Recomputes the crop and output rectangles from Multi, CenterRateX/Y and the current
			// drawing control.
			if (this.dllExist == true)
			{
				this.dsnPlayer.SetDrawPosition();
			}
			else
			{
				this.qtlPlayer.SetDrawPosition();
			}

		}

		// 映像のサイズを取得 (各 player のメソッドを呼ぶことを想定)
		public Size VideoSize()
		{
			// Native video size in pixels. It is Size.Empty while stopped, while unloaded, or when
			// no video interface exists.
			if (this.dllExist == true)
			{
				return this.dsnPlayer.VideoSize();
			}
			else
			{
				return this.qtlPlayer.VideoSize();
			}
		}

		// スクリーンショット取得 (VMR)(各 player のメソッドを呼ぶことを想定)
		public Image GetPicture()
		{
			// Returns a new Bitmap cropped the same way as the display, or null if capture fails.
			// The caller owns the image and must dispose it.
			if (this.dllExist == true)
			{
				return this.dsnPlayer.GetPicture();
			}
			else
			{
				return this.qtlPlayer.GetPicture();
			}
		}

		// 再生 (各 player のメソッドを呼ぶことを想定)
		public void Play()
		{
			// Starts the first list entry when nothing is loaded, restarts the current file when
			// stopped, resumes when paused, and does nothing while playing.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Play();
			}
			else
			{
				this.qtlPlayer.Play();
			}
		}
		// 一時停止 (各 player のメソッドを呼ぶことを想定)
		public void Pause()
		{
			// Works as a toggle in both backends: pauses when playing, resumes when paused, and
			// does nothing in other states.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Pause();
			}
			else
			{
				this.qtlPlayer.Pause();
			}
		}
		// 指定番号のファイルを再生 (各 player のメソッドを呼ぶことを想定)
		public void Play(int index, double pos = 0.0)
		{
			// Loads list entry index and seeks to pos seconds after it starts. An index past the
			// end of the list does nothing.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Play(index, pos);
			}
			else
			{
				this.qtlPlayer.Play(index, pos);
			}
		}
		// 停止 (各 player のメソッドを呼ぶことを想定)
		public void Stop()
		{
			// Stops the graph and rewinds to 0. Both backends drop their video and audio
			// interfaces here, so the next Play builds a fresh graph.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Stop();
			}
			else
			{
				this.qtlPlayer.Stop();
			}
		}
		// 早送り (各 player のメソッドを呼ぶことを想定)
		public void Fwd()
		{
			// Steps one frame forward. The backend pauses first if it was playing, and the step
			// does nothing while stopped or unloaded.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Fwd();
			}
			else
			{
				this.qtlPlayer.Fwd();
			}
		}
		// 巻き戻し (各 player のメソッドを呼ぶことを想定)
		public void Bwd()
		{
			if (this.dllExist == true)
			{
				this.dsnPlayer.Bwd();
			}
			else
			{
				this.qtlPlayer.Bwd();
			}
		}
		// 次のファイルを再生 (各 player のメソッドを呼ぶことを想定)
		public void Next()
		{
			// Moves to the next non-empty list entry and plays it.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Next();
			}
			else
			{
				this.qtlPlayer.Next();
			}
		}
		// 前のファイルを再生 (各 player のメソッドを呼ぶことを想定)
		public void Prev()
		{
			// Within the first second of a file this goes to the previous entry; later it restarts
			// the current one.
			if (this.dllExist == true)
			{
				this.dsnPlayer.Prev();
			}
			else
			{
				this.qtlPlayer.Prev();
			}
		}
		// プレイリストにファイルを追加 (各 player のメソッドを呼ぶことを想定)
		public void AddPlaylist(string filePath, bool clear = false)
		{
			// With clear true the list is emptied first, which also stops playback and unloads the
			// graph. Duplicates are accepted.
			if (this.dllExist == true)
			{
				this.dsnPlayer.AddPlaylist(filePath, clear);
			}
			else
			{
				this.qtlPlayer.AddPlaylist(filePath, clear);
			}
		}
		// プレイリストにファイル複数を追加 (各 player のメソッドを呼ぶことを想定)
		public void AddPlaylist(List<string> filePaths, bool clear = false)
		{
			if (this.dllExist == true)
			{
				this.dsnPlayer.AddPlaylist(filePaths, clear);
			}
			else
			{
				this.qtlPlayer.AddPlaylist(filePaths, clear);
			}
		}
		/// <summary>
		/// プレイリストクリア (各 player のメソッドを呼ぶことを想定)
		/// </summary>
		public void ClearPlayList()
		{
			// Stops and unloads as well as emptying the list.
			if (this.dllExist == true)
			{
				this.dsnPlayer.ClearPlayList();
			}
			else
			{
				this.qtlPlayer.ClearPlayList();
			}
		}

		// Double click したことを親へ通知する
        protected override void WndProc(ref Message m)
        {
            // A double click is passed up to Parent with fixed 9999 arguments and does not reach
            // base.WndProc. Parent is always set, because the constructor adds this form to
            // control.
            if (m.Msg == (int)DSNP.WM.WM_LBUTTONDBLCLK)
            {
				// parentにこの event の target となる呼び出し先の main component が手に入る
				SendMessage(this.Parent.Handle, (int)DSNP.WM.WM_LBUTTONDBLCLK, 9999, 9999);
			}
			else
            {
				base.WndProc(ref m);
            }            
        }

		private void VideoPlayer_SizeChanged(object sender, EventArgs e)
		{
			// Letterboxes a 16:9 panel. For a 1000x500 client area, width = min(1000,
			// 500*16/9=888) = 888 and height = min(500, 1000*9/16=562) = 500, so the panel sits at
			// (56, 0).
			int panel_player_w = Math.Min(this.ClientSize.Width, this.ClientSize.Height * 16 / 9);
			int panel_player_h = Math.Min(this.ClientSize.Height, this.ClientSize.Width * 9 / 16);

			this.playerPanel.Size = new Size(panel_player_w, panel_player_h);
			this.playerPanel.Location = new System.Drawing.Point((this.ClientSize.Width - this.playerPanel.Width) / 2, (this.ClientSize.Height - this.playerPanel.Height) / 2);
			// The panel is the backend's drawing control, so the video must be re-fitted after the
			// panel changes size.
			this.SetDrawPosition();
		}

		/// <summary>
		/// Re-raises with this VideoPlayer as sender, so subscribers never see the backend object.
		/// </summary>
		private void PlayerMediaChanged(object sender, EventArgs e)
		{
			if (this.MediaChanged != null)
			{					
				this.MediaChanged(this, e);
			}
		}
        private void PlayerDoubleClicked(object sender, EventArgs e)
        {
			if (this.DoubleClicked != null)
			{
				this.DoubleClicked(this, e);
			}		
		}
        private void PlayerStatusChanged(object sender, EventArgs e)
		{
			if (this.StatusChanged != null)
			{
				this.StatusChanged(this, e);
			}
		}

		private void PlayerMediaErrorOccured(object sender, EventArgs e)
		{	
			if (this.MediaErrorOccured != null)
			{					
				this.MediaErrorOccured(this, e);
			}
		}

		/// <summary>
		/// SizeChanged is wired after ClientSize is set, so the initial size does not call
		/// VideoPlayer_SizeChanged before a backend exists.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "VideoPlayer";
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(290, 268);
			this.Name = "VideoPlayer";
			this.SizeChanged += new System.EventHandler(this.VideoPlayer_SizeChanged);
			this.ResumeLayout(false);
		}
		
		////////////////////////////

		public class QTLP : Form
		{
			/// <summary>
			/// GetState casts the integer from FilgraphManager.GetState straight to this enum, so
			/// STOPPED, PAUSED and PLAYING must keep the values 0, 1 and 2 of the DirectShow filter
			/// states. UNLOAD is set only by this class, when no graph exists or the state query
			/// throws.
			/// </summary>
			public enum PLAYSTATE : int
			{
				STOPPED,        // 停止中
				PAUSED,         // 一時停止中
				PLAYING,        // 再生中
				UNLOAD,         // アンロード
			}

			public enum REPEATMODE : int
			{
				ALL,				// 全曲繰り返し
				ALL_REPEAT,			// 全曲+繰返し
				ONE,				// 単曲繰り返し
				ONE_REPEAT,			// 単曲+繰返し
			}

			// ユーザー メッセージ
			public enum WM : uint
			{
				WM_LBUTTONDOWN = 0x0201,
				WM_LBUTTONUP = 0x0202,
				WM_LBUTTONDBLCLK = 0x0203,
				WM_APP = 0x8000,
				WM_GRAPHNOTIFY = WM_APP + 1, // 独自定義メッセージ
				WM_MEDIASTOP = WM_APP + 2, // 独自定義メッセージ
				WM_MEDIACHANGE = WM_APP + 3, // 独自定義メッセージ
				WM_STATUSCHANGE = WM_APP + 4, // 独自定義メッセージ
			}

			/// <summary>
			/// Windows Style Constants
			/// </summary>
			public enum WindowStyle : int
			{
				WS_HSCROLL = 0x00100000,
				WS_VSCROLL = 0x00200000,
				WS_DLGFRAME = 0x00400000,
				WS_BORDER = 0x00800000,
				WS_CAPTION = WS_BORDER | WS_DLGFRAME,
				WS_CHILD = 0x40000000
			}

			/// <summary>
			/// lParam values sent with WM_MEDIASTOP to this form's own handle: end of the last list
			/// entry, end of a file with more to follow, and an explicit Stop.
			/// </summary>
			const int LPARAM_LIST_LAST = 0;
			const int LPARAM_FILE_LAST = 1;
			const int LPARAM_USER_STOP = 2;

			/// <summary>
			/// イベントに対する処理を表すユーザー定義値
			/// </summary>
			const int EC_COMPLETE = 1;
			const int EC_USERABORT = 2;

			const int WS_CHILD = 0x40000000;
			const int WS_CLIP_CHILDREN = 0x02000000;

			/// <summary>
			/// Milliseconds. VIDEO_LOAD_TIMEOUT bounds the wait for a newly loaded file to reach
			/// PAUSED. STATE_LOAD_TIMEOUT bounds each FilgraphManager.GetState call and is
			/// WaitState's default.
			/// </summary>
			const int VIDEO_LOAD_TIMEOUT = 5000;
			const int STATE_LOAD_TIMEOUT = 500;
			const int TIMER_INTERVAL = 30;
			/// <summary>
			/// Seconds. Seeks never go closer than SEEK_MARGIN to the end of the file. Timed fast
			/// playback seeks only when its target is more than SEEK_MINIMUM ahead of the current
			/// position, so it does not seek on every tick.
			/// </summary>
			const double SEEK_MARGIN = 0.05;
			const double SEEK_MINIMUM = 0.35;

			/// <summary>
			/// Windows Forms timer, so Timer_Tick runs on the UI thread. Each tick stops it on
			/// entry and restarts it in finally unless btimerStop is set, which keeps ticks from
			/// overlapping.
			/// </summary>
			private Timer timer = new Timer();

			[DllImport("user32.dll", CharSet = CharSet.Ansi)]
			private static extern int SendMessage(int hwnd, int msg, int wParam, int lParam);

			/// <summary>
			/// All of these are casts of the one FilgraphManager created in Play(string).
			/// FreeResource drops them together. Stop drops basicVideo and basicAudio early, after
			/// which Play() sees STOPPED and loads the file again.
			/// </summary>
			private QuartzTypeLib.FilgraphManager filterGraphManager;
			private QuartzTypeLib.IBasicVideo basicVideo;
			private QuartzTypeLib.IBasicAudio basicAudio;
			private QuartzTypeLib.IMediaPosition mediaPosition;
			private QuartzTypeLib.IMediaEventEx mediaEvent;
			private QuartzTypeLib.IMediaControl mediaControl;
			private QuartzTypeLib.IVideoWindow videoWindow;

			/// <summary>
			/// Created in the constructor and recreated by the FullScreen setter if it has been
			/// disposed. Its application message filter is removed in Dispose.
			/// </summary>
			private FullWindow fullWnd;

			/// <summary>
			/// May contain empty entries, which Next skips. Duplicate paths resolve to their first
			/// index, because Play(string) looks up the index with IndexOf.
			/// </summary>
			List<string> playList;
			private int currentIndex;

			public event EventHandler MediaChanged;
			public event EventHandler StatusChanged;
			public event EventHandler MediaErrorOccured;
			public event EventHandler DoubleClicked;

			/// <summary>
			/// previous is the index last reported through MediaChanged by the timer, and -1 forces
			/// a report once a file loads. previousState plays the same role for StatusChanged.
			/// </summary>
			private int previous = -1;
			private PLAYSTATE previousState = PLAYSTATE.UNLOAD;
			/// <summary>
			/// Returned by PlayState. GetState updates it, and Play(string) sets it to PLAYING
			/// directly after Run, while the timer is stopped.
			/// </summary>
			private PLAYSTATE nowState = PLAYSTATE.UNLOAD;
			/// <summary>
			/// Fractions of the source frame that give the zoom centre, plus the integer crop
			/// factor. SetDrawPosition and GetPicture read them.
			/// </summary>
			private double centerX = 0.50;
			private double centerY = 0.50;
			private int multi = 1;

			/// <summary>
			/// control is the current drawing target: the player panel, or the full-screen panel.
			/// The normal* fields hold the windowed target and zoom while in full screen, and
			/// SetFullScreen(false) puts them back.
			/// </summary>
			Control control;
			Control normalScrnControl;
			double normalRateX;
			double normalRateY;
			int normalMulti;

			/// <summary>
			/// speed is the requested multiplier; the Rate setter lowers it to 1.0 when the graph
			/// rejects the native rate. audioVolume is in decibels, and its default of -6.0 dB is
			/// about 50 percent.
			/// </summary>
			private double speed;
			private double audioVolume;

			/// <summary>
			/// Measures the time since dLastTime was recorded. The timer's fast-playback target is
			/// dLastTime + elapsed seconds × speed.
			/// </summary>
			TimeCounter sw = new TimeCounter();

			private bool fullScreen;

			private double dLastTime;

			/// <summary>
			/// Set while a file is loading and during Dispose, so that Timer_Tick's finally block
			/// leaves the timer stopped.
			/// </summary>
			bool btimerStop;

			REPEATMODE repeat;
			/// <summary>
			/// At or above this value the Rate setter stops changing the native rate, the timer
			/// seeks instead, and audio is set to -10000.
			/// </summary>
			private double skipForwardSpeed = 8.0;  // 8倍速以上にしたら特殊なことが行われ通常早見したことにはならないので それ以上のスピードでは早見機能を使用しない。

			// コンストラクタ
			public QTLP(Control cnt_)
			{
				// Adds itself as a borderless child of cnt_ and starts the timer before any file
				// is loaded; ticks find no graph and return early. It also creates the full-screen
				// window, which registers an application message filter. SizeChanged is hooked
				// after the initial size is set, so the handler does not run for it.
				InitializeComponent();

				this.FormBorderStyle = FormBorderStyle.None;
				this.TopLevel = false;
				this.BringToFront();

				this.BackColor = System.Drawing.Color.Black;

				cnt_.Controls.Add(this);
				this.playList = new List<string>();
				// タイマー初期化
				this.timer.Interval = TIMER_INTERVAL;
				this.timer.Tick += new EventHandler(Timer_Tick);
				btimerStop = false;
				this.timer.Start();

				fullWnd = new FullWindow(this);

				control = cnt_;

				// コントロールにフィットさせるためのおまじない
				this.Dock = DockStyle.None;
				this.Anchor = AnchorStyles.None;
				this.Location = Point.Empty;
				this.Size = control.Size;

				speed = 1.0;
				audioVolume = -6.0;

				// 窓サイズ変更時は描画位置の再計算
				this.SizeChanged += new EventHandler(DSPlayer_Resize);
				this.Visible = true;
				Log.Write("QTLP :  [QuartzTypeLib] player constructor 完了");
			}
			// デストラクタ
			~QTLP()
			{
				Dispose(false);
			}
			/// <summary>
			/// Also called from the finalizer with false, as in DSNP.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// btimerStop is set before the timer is stopped and disposed, so a tick already
				// running does not restart it. The graph is then released, and the list is
				// cleared.
				btimerStop = true;
				timer.Stop();
				timer.Dispose();
				FreeResource();
				playList.Clear();
				// The full-screen window's message filter would keep this player alive.
				Application.RemoveMessageFilter(fullWnd);
				fullWnd.Dispose();

				base.Dispose(disposing);
			}
			public double MediaLength
			{
				get
				{
					// Duration in seconds, taken from the media position interface of the current
					// graph.
					if (this.mediaPosition == null)
						return 0.0;
					return this.mediaPosition.Duration;
				}
			}
			public double PlayPosition
			{
				get
				{
					if (this.mediaPosition == null)
						return 0.0;
					return this.mediaPosition.CurrentPosition;
				}
				set
				{
					if (this.mediaPosition != null)
					{
						// Example: on a 60 s file, 59.99 becomes 59.95. Setting the position also
						// moves the fast-playback baseline to sec_ and restarts sw, so timed
						// seeking continues from here.
						double sec_ = Math.Max(0.0, Math.Min(MediaLength - SEEK_MARGIN, value));	// 0<=sec<=MediaLength
						this.mediaPosition.CurrentPosition = sec_;									// 再生指定
						dLastTime = sec_;
						sw.Start();
					}
				}
			}
			public double Rate
			{
				get
				{
					return speed;		// 再生速度(倍)
				}
				set
				{
					speed = value;

					// Below skipForwardSpeed this asks the graph for the rate. If that throws,
					// speed drops to 1.0 and the loop tries again, and it gives up if speed is
					// already 1.0 or less. For example, 4.0 rejected becomes 1.0. At or above the
					// threshold the loop is skipped, and the graph keeps whatever native rate it
					// had.
					if (this.mediaPosition != null)
					{
						while (value < skipForwardSpeed)
						{
							try
							{
								this.mediaPosition.Rate = speed;
								break;
							}
							catch (Exception ex_)
							{
								Console.WriteLine(ex_);
								// 早送りそのものが出来ない可能性があるので、通常早送りにして駄目な場合は中断する。
								if (speed <= 1.0)
									return;

								speed = 1.0;
							}
						}
					}
                    // Starts the baseline for timed seeking. For example, at 16x from 10.0 s, the
                    // timer's target after 0.5 s is 10.0 + 0.5×16 = 18.0 s.
                    if (skipForwardSpeed <= value)
                    {
						speed = value;
						dLastTime = this.PlayPosition;
						sw.Start();
					}

					// 倍速再生にしたら音が鳴らないので通常時はミュートにする。
					if (basicAudio != null)
					{
						// The audio volume is in hundredths of a decibel, so -6.0 dB becomes -600.
						// At or above the threshold it is set to -10000, while audioVolume itself
						// keeps the user's level.
						try
						{
							// 2013/09/01 8倍速以下では音を再生してみる
							if (speed < skipForwardSpeed)
							{
								basicAudio.Volume = (int)(audioVolume * 100);
							}
							else
							{
								basicAudio.Volume = -10000;
							}
						}
						catch (NotImplementedException ne_)
						{
							Log.Write(ne_.Message);

						}
					}
				}
			}
			public double Volume
			{
				get { return GetVolumePercentage(); }			// 音量(%)
				set { SetVolumePercentage(value); }
			}
			/// <summary>
			/// The setter replaces the list without adjusting currentIndex or the loaded graph.
			/// </summary>
			public List<string> PlayList
			{
				get { return playList; }
				set { playList = value; }
			}
			public int CurrentIndex
			{
				get { return currentIndex; }
				set { currentIndex = value; }
			}
			public int Count
			{
				get { return playList.Count; }
			}
			public double CenterRateX
			{
				get { return centerX; }
				set { centerX = value; }
			}
			public double CenterRateY
			{
				get { return centerY; }
				set { centerY = value; }
			}
			public int Multi
			{
				get { return multi; }
				set { multi = value; }
			}
			public double SkipForwardSpeed
			{
				get { return this.skipForwardSpeed; }
				set { this.skipForwardSpeed = value; }
			}
			/// <summary>
			/// When the list is non-empty, currentIndex must lie inside it, because the getter
			/// indexes the list without a range check.
			/// </summary>
			public string FilePath
			{
				get
				{
					if (this.playList.Count == 0)
						return string.Empty;

					return this.playList[currentIndex];
				}
			}
			/// <summary>
			/// Returns UNLOAD without a graph. Otherwise it returns the cached value and does not
			/// query the graph.
			/// </summary>
			public PLAYSTATE PlayState
			{
				get
				{
					if (filterGraphManager == null || mediaControl == null)
						return PLAYSTATE.UNLOAD;

					return nowState;
				}
			}
			public QuartzTypeLib.IMediaEventEx MediaEvent
			{
				get
				{
					return mediaEvent;
				}
			}
			/// <summary>
			/// True saves the windowed target and zoom, then shows the full window with ShowDialog.
			/// The call blocks until that window closes, and its Shown handler moves the video into
			/// it. False only hides the window; restoring the windowed target happens in
			/// FullWindow's FormClosing handler.
			/// </summary>
			public bool FullScreen
			{
				get
				{
					return fullScreen;
				}

				set
				{
					fullScreen = value;
					if (fullScreen)
					{
						normalScrnControl = control;
						normalMulti = multi;
						normalRateX = centerX;
						normalRateY = centerY;
						if ((fullWnd == null) || fullWnd.IsDisposed)
							fullWnd = new FullWindow(this);

						fullWnd.Visible = false;
						fullWnd.ShowDialog();
					}
					else
					{
						fullWnd.Visible = false;
					}
				}
			}
			public REPEATMODE Repeat
			{
				get
				{
					return repeat;
				}
				set
				{
					repeat = value;
				}
			}

			/// <summary>
			/// AvgTimePerFrame is in seconds, so the frame rate is 1 / TimePerFrame.
			/// </summary>
			public double TimePerFrame
			{
				get
				{
					if (this.basicVideo == null)
						return 0.0;
					return this.basicVideo.AvgTimePerFrame;
				}
			}

			// 現在のステータスを取得
			public PLAYSTATE GetState()
			{
				// FilgraphManager.GetState waits up to STATE_LOAD_TIMEOUT ms for a state change in
				// progress. Any exception, including from a graph that is being torn down, is
				// reported as UNLOAD.
				if ((filterGraphManager == null) || (mediaControl == null))
				{
					this.nowState = PLAYSTATE.UNLOAD;
				}
				else
				{
					try
					{
						int state;
						filterGraphManager.GetState(STATE_LOAD_TIMEOUT, out state);
						this.nowState = (PLAYSTATE)state;
					}
					catch
					{
						this.nowState = PLAYSTATE.UNLOAD;
					}
				}

				return this.nowState;
			}

			// 描画先指定
			public void SetDrawTarget(Control ctrl)
			{
				// Makes the graph's video window a child of ctrl. Its mouse and keyboard messages
				// are routed to this form, which is how WndProc sees double clicks. control is
				// updated first, so it changes even if videoWindow is still null and the rest
				// throws into the catch.
				try
				{
					control = ctrl;
					videoWindow.Owner = (int)ctrl.Handle;
					videoWindow.WindowStyle = WS_CHILD;
					videoWindow.MessageDrain = (int)Handle;
					videoWindow.SetWindowForeground(0);
				}
				catch (Exception e)
				{
					Log.Write("SetDrawTarget :  描画ターゲットを指定できない : {0}", e);
				}
			}

			/// <summary>
			/// Needs a loaded, paused or playing video, because VideoSize returns Size.Empty
			/// otherwise. The source rectangle sets the zoom, and the window and destination
			/// rectangles fit that crop into the control or the screen.
			/// </summary>
			public void SetDrawPosition()
			{
				if (this.basicVideo == null)
					return;

				Size sz = VideoSize();

				if (sz == Size.Empty)
					return;

				// Example: 1920x1080 with multi 2 and centre 0.5 gives a 960x540 crop. Left is 960
				// - 480 = 480 and top is 540 - 270 = 270.
				int cropW = sz.Width / multi;
				int cropH = sz.Height / multi;
				int centerX_ = (int)(sz.Width * centerX);
				int centerY_ = (int)(sz.Height * centerY);
				// Left and top are clamped at 0 only, so centres near the right or bottom edge
				// rely on the renderer to accept the rectangle.
				int srcLeft = Math.Max(centerX_ - cropW / 2, 0);
				int srcTop = Math.Max(centerY_ - cropH / 2, 0);

				try
				{
					if (this.basicVideo == null)
						return;

					// まず切り出すサイズを決定する
					basicVideo.SetSourcePosition(srcLeft, srcTop,	// これは捕捉元画像の座標なので元の解像度で考える
												 cropW, cropH);


					// 以下は出力するサイズなので枠のサイズから適切な値を考える
					if (!fullScreen)
					{
						// 描画する窓の大きさは	クロップする画像の大きさを縦横比をそのままに
						//						最大表示にするようにする
						// つまりどちらかは目いっぱいな表示になるようにする
						double zw = (double)control.Width / (double)sz.Width;
						// Scale uses the full video size. Example: a 800x600 control with
						// 1920x1080 video gives zw = 0.417 and zh = 0.556, so the video is drawn
						// at 800x450 and placed at (0, 75).
						double zh = (double)control.Height / (double)sz.Height;

						int drawW = (int)(Math.Min(zw, zh) * sz.Width);
						int drawH = (int)(Math.Min(zw, zh) * sz.Height);

						// 目いっぱい表示位置は
						this.Location = new Point((control.Width - drawW) / 2, (control.Height - drawH) / 2);
						this.Size = new Size(drawW, drawH);
						basicVideo.SetDestinationPosition(0, 0, this.Size.Width, this.Size.Height);
						videoWindow.SetWindowPosition(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height);
					}
					else
					{
						// In full screen the video window covers the whole screen that holds
						// fullWnd, and the picture is letterboxed inside it. A 1920x1200 screen
						// with 1280x720 video gives scale 1.5, so the picture is 1920x1080 at y =
						// 60.
						Rectangle r = Screen.GetBounds(fullWnd.Location);
						Size s = r.Size;

						// 描画する窓の大きさは	クロップする画像の大きさを縦横比をそのままに
						//						最大表示にするようにする
						// つまりどちらかは目いっぱいな表示になるようにする
						double zw = (double)s.Width / (double)sz.Width;
						double zh = (double)s.Height / (double)sz.Height;

						int drawW = (int)(Math.Min(zw, zh) * sz.Width);
						int drawH = (int)(Math.Min(zw, zh) * sz.Height);

						basicVideo.SetDestinationPosition((s.Width - drawW) / 2, (s.Height - drawH) / 2, drawW, drawH);
						videoWindow.SetWindowPosition(0, 0, s.Width, s.Height);
					}
				}
				catch (Exception e)
				{
					Log.Write("SetDrawPosition :  Error catch exception : {0}", e);
				}
			}
			/// <summary>
			/// Returns Size.Empty while stopped; this is why Play(string) waits for PAUSED before
			/// laying out the video. The size is read through a cast of filterGraphManager, the
			/// same object that basicVideo came from.
			/// </summary>
			public Size VideoSize()
			{
				if (this.basicVideo == null)
					return Size.Empty;

				PLAYSTATE state_ = this.PlayState;

				if (state_ == PLAYSTATE.STOPPED || state_ == PLAYSTATE.UNLOAD)
					return Size.Empty;

				try
				{
					int width, height;
					QuartzTypeLib.IBasicVideo bv = (QuartzTypeLib.IBasicVideo)filterGraphManager;
					bv.GetVideoSize(out width, out height);
					return new Size(width, height);
				}
				catch
				{
					return Size.Empty;
				}
			}
			/// <summary>
			/// Only works when ffmpeg.exe is in the startup folder; otherwise it returns null. The
			/// frame is cropped with the same Multi and centre arithmetic as SetDrawPosition, so
			/// the capture matches what is shown.
			/// </summary>
			public Image GetPicture()
			{
				Image img = null;
				try
				{
					string ffmpegPath = Path.Combine(Application.StartupPath, "ffmpeg.exe");
					img = (File.Exists(ffmpegPath) == false) ? null : GetPictureFfmpeg(ffmpegPath, false, this.FilePath, this.PlayPosition);

					if (img == null)
						return null;

					int cropW = img.Width / multi;
					int cropH = img.Height / multi;
					int centerX_ = (int)(img.Width * centerX);
					int centerY_ = (int)(img.Height * centerY);
					int srcLeft = Math.Max(centerX_ - cropW / 2, 0);
					int srcTop = Math.Max(centerY_ - cropH / 2, 0);
					Rectangle rect = new Rectangle(srcLeft, srcTop, cropW, cropH);

					// 戻り値はクロップ後
					Bitmap cropped = new Bitmap(cropW, cropH);
					using (Graphics g = Graphics.FromImage(cropped))
					{
						g.DrawImage(img, new Rectangle(0, 0, cropped.Width, cropped.Height), rect, GraphicsUnit.Pixel);
					}
					img.Dispose();
					return cropped;
				}
				catch (Exception e)
				{
					Console.WriteLine("キャプチャ失敗 : {0}", e);
					return null;
				}
				finally
				{
					if (img != null)
					{
						img.Dispose();
					}
				}

			}
			/// <summary>
			/// With no graph loaded, this starts entry 0 if the list is non-empty. With a graph,
			/// STOPPED reloads the current file from its start and PAUSED resumes through the Pause
			/// toggle. PLAYING, or any other state, returns true without doing anything.
			/// </summary>
			public bool Play()
			{
				if (this.filterGraphManager == null)
				{
					// ファイルリストに登録されたファイルが一つでもある場合は、一番目のファイルをロードして再生
					if (playList.Count > 0)
					{
						currentIndex = 0;
						return Play(playList[currentIndex]);
					}

					return false;
				}

				// 動作中は状態を切り替える
				PLAYSTATE state = this.PlayState;

				switch (state)
				{
					case PLAYSTATE.STOPPED:	// 停止の場合は現在のファイルを頭から再生する
						return Play(this.currentIndex);
					case PLAYSTATE.PAUSED:  // 一時停止中の場合は再生を再開
						return Pause();
					default:
						return true;
				}
			}
			/// <summary>
			/// Works as a toggle: the graph is paused when playing and run again when paused.
			/// Either way, the fast-playback baseline is reset to the current position.
			/// </summary>
			public bool Pause()
			{
				// フィルターグラフ生成前は一時停止できない。
				if (filterGraphManager == null)
					return false;

				PLAYSTATE state = this.PlayState;

				switch (state)
				{
					case PLAYSTATE.PLAYING:
						filterGraphManager.Pause();
						break;
					case PLAYSTATE.PAUSED:
						filterGraphManager.Run();
						break;
				}

				this.dLastTime = this.PlayPosition;
				sw.Start();

				return true;
			}
			/// <summary>
			/// Only the upper bound is checked. The file is played by path, so when a path appears
			/// twice, currentIndex becomes its first occurrence.
			/// </summary>
			public bool Play(int index, double pos = 0.0)
			{
				// 指定したファイル番号のファイルを再生する。
				if (playList.Count <= index)
				{
					return false;
				}

				return Play(playList[index], pos);
			}
			/// <summary>
			/// Stops the graph, rewinds, hides the video window and drops the video and audio
			/// interfaces. After this, Timer_Tick returns early, and Fwd, Bwd and SetDrawPosition
			/// do nothing until Play rebuilds the graph.
			/// </summary>
			public bool Stop()
			{
				if ((filterGraphManager == null) || (mediaPosition == null))
					return false;

				filterGraphManager.Stop();
				this.PlayPosition = 0.0;
				if (videoWindow != null)
					videoWindow.Visible = 0;

				this.basicAudio = null;
				this.basicVideo = null;

				// Sent to this form's own handle; WndProc consumes WM_MEDIASTOP without acting on
				// it.
				SendMessage(this.Handle.ToInt32(), (int)QTLP.WM.WM_MEDIASTOP, 9999, LPARAM_USER_STOP);

				return true;
			}
			/// <summary>
			/// A single-frame step. At 24 fps, 10.000 s becomes 10.0417 s, and the PlayPosition
			/// setter clamps the result near the end of the file.
			/// </summary>
			public bool Fwd()
			{
				if (mediaPosition == null)
					return false;

				// フレームレート取得のため初期化を確認
				if ((mediaControl == null) || (basicVideo == null))
					return false;

				// フィルターグラフ生成前は一時停止できない。
				PLAYSTATE state = this.PlayState;
				if ((state == PLAYSTATE.STOPPED) || (state == PLAYSTATE.UNLOAD))
					return false;

				// 一時停止中はフレーム送りのみ可能。再生中なら一時停止して送る。
				if (state == PLAYSTATE.PLAYING)
					Pause();

				double pos = PlayPosition;
				PlayPosition = pos + basicVideo.AvgTimePerFrame * 1;
				return true;
			}
			/// <summary>
			/// A single-frame step back. A result below zero is clamped to 0 by the PlayPosition
			/// setter, for example 0.02 - 0.0417.
			/// </summary>
			public bool Bwd()
			{
				if (mediaPosition == null)
					return false;

				// フレームレート取得のため初期化を確認
				if ((mediaControl == null) || (basicVideo == null))
					return false;

				// フィルターグラフ生成前は一時停止できない。
				PLAYSTATE state = this.PlayState;
				if ((state == PLAYSTATE.STOPPED) || (state == PLAYSTATE.UNLOAD))
					return false;

				// 一時停止中はフレーム送りのみ可能。再生中なら一時停止して送る。
				if (state == PLAYSTATE.PLAYING)
					Pause();

				double pos = PlayPosition;
				PlayPosition = pos - basicVideo.AvgTimePerFrame * 1;
				return true;
			}
			/// <summary>
			/// Requires a loaded graph. Empty entries are skipped. If currentIndex is already the
			/// last index, the loop does nothing and the current file plays again. Returns true
			/// whatever Play returns.
			/// </summary>
			public bool Next()
			{
				if (mediaPosition == null)
					return false;

				// 空のエントリを飛ばして次のファイルを探す
				while (currentIndex < playList.Count - 1)
				{
					currentIndex++;
					if (string.IsNullOrEmpty(playList[currentIndex]) == false)
						break;
				}

				Play(currentIndex);
				Log.Write("Next :  次ファイルt: Index {0} に移動", this.currentIndex);

				return true;
			}
			/// <summary>
			/// Example: at 0.5 s into entry 3 this plays entry 2, while at 12 s it restarts entry
			/// 3. At index 0 it restarts the current file.
			/// </summary>
			public bool Prev()
			{
				if (mediaPosition == null)
				{
					if (this.currentIndex > 0)
					{
						this.currentIndex--;
					}
					Play(currentIndex);
				}
				else
				{
					if ((this.currentIndex < 0) || (mediaPosition == null))
						return false;

					if ((this.currentIndex > 0) && (this.PlayPosition < 1.0))
					{
						this.currentIndex--;
					}
					Play(currentIndex);
				}
				return true;
			}
			/// <summary>
			/// Appends without checking for duplicates or empty paths. Empty entries are skipped
			/// later by Next.
			/// </summary>
			public void AddPlaylist(string filePath, bool clear = false)
			{
				if (clear)
					ClearPlayList();

				this.playList.Add(filePath);
			}
			public void AddPlaylist(List<string> filePath, bool clear = false)
			{
				if (clear)
					ClearPlayList();

				this.playList.AddRange(filePath);
			}
			/// <summary>
			/// Stops, empties the list and frees the graph. Because previousState is set to UNLOAD
			/// here and the graph is gone, the next tick sees no change and raises neither
			/// MediaChanged nor StatusChanged. The two messages sent at the end are consumed by
			/// WndProc without action.
			/// </summary>
			public void ClearPlayList()
			{
				this.Stop();

				this.playList.Clear();
				this.previous = -1;
				this.previousState = PLAYSTATE.UNLOAD;

				currentIndex = 0;
				FreeResource();

				SendMessage(this.Handle.ToInt32(), (int)WM.WM_MEDIACHANGE, 9999, 0);
				SendMessage(this.Handle.ToInt32(), (int)WM.WM_STATUSCHANGE, 9999, 0);
			}

			// ----------------------------------

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				// Messages routed here by the video window arrive through MessageDrain. A double
				// click raises DoubleClicked, and the custom WM_APP messages are consumed without
				// doing anything.
				switch (m.Msg)
				{
					case ((int)WM.WM_LBUTTONDBLCLK):
						{
							// ダブルクリックの検出
							if (DoubleClicked != null)
							{
								DoubleClicked(this, new EventArgs());
							}
							break;
						}
					case ((int)WM.WM_GRAPHNOTIFY):
						break;
					case ((int)WM.WM_MEDIASTOP):
						break;
					case ((int)WM.WM_MEDIACHANGE):
						break;
					case ((int)WM.WM_STATUSCHANGE):
						break;
					default:
						base.WndProc(ref m);
						break;

				}
			}

			/// <summary>
			/// If a graph exists, Stop runs first, while mediaPosition is still set, because Stop
			/// needs it. SetNotifyWindow(0, 0, 0) detaches this form from graph events before the
			/// references are dropped.
			/// </summary>
			private void FreeResource()
			{
				if (this.filterGraphManager != null)
				{
					this.Stop();
					this.filterGraphManager = null;
				}

				this.basicVideo = null;
				this.basicAudio = null;
				this.videoWindow = null;
				if (this.mediaEvent != null)
				{
					this.mediaEvent.SetNotifyWindow(0, 0, 0);
				}

				this.mediaEvent = null;
				this.mediaPosition = null;

				// 再生中のグラフを破棄
				GC.Collect();
			}
			/// <summary>
			/// Polls GetState until it matches or the time runs out. It returns silently on
			/// timeout. DoEvents lets UI messages and timer ticks run during the wait. Each
			/// GetState can block up to 500 ms, so the total wait can exceed timeOut by that much.
			/// </summary>
			public void WaitState(PLAYSTATE state, int timeOut = STATE_LOAD_TIMEOUT)
			{
				TimeCounter sw = new TimeCounter();
				sw.Start();
				// Milliseconds to seconds; for example, 5000 becomes 5.0.
				double dtimeout = timeOut * 0.001;
				while (sw.ElapsedSec() < dtimeout)
				{
					if (this.GetState() == state)
						break;

					Application.DoEvents();
				}
			}


			/// <summary>
			/// FullWindow calls this with true from its Shown handler and with false from
			/// FormClosing. True draws into the full-screen panel with the zoom reset to the whole
			/// frame. False returns to the saved control and zoom. The target control is shown only
			/// while a file is paused or playing.
			/// </summary>
			private void SetFullScreen(bool full)
			{
				if (full == true)
				{
					SetDrawTarget(fullWnd.PanelPlayer);
					this.multi = 1;
					centerX = centerY = 0.5;
					SetDrawPosition();
				}
				else
				{
					SetDrawTarget(normalScrnControl);
					multi = normalMulti;
					centerX = normalRateX;
					centerY = normalRateY;
					SetDrawPosition();
				}

				PLAYSTATE state = this.PlayState;
				control.Visible = (state == PLAYSTATE.PAUSED || state == PLAYSTATE.PLAYING);
			}

			/// <summary>
			/// Values outside 0 to 100 are ignored. Example: 25 percent gives 20·log10(0.25) =
			/// -12.04 dB, which becomes -1204 in the audio interface, and 0 gives -100 dB, which
			/// becomes -10000.
			/// </summary>
			private void SetVolumePercentage(double percent)
			{
				if (percent < 0.0 || percent > 100.0)
					return;

				double db = ((percent <= 0.0) ? -100.0 : (20 * Math.Log(percent / 100, 10)));
				audioVolume = db;
				SetVolumeDecibel(audioVolume);
			}
			/// <summary>
			/// Stores db before applying it. At fast speeds the stored level is kept while the
			/// output is muted, and the Rate setter applies it again when speed drops below the
			/// threshold.
			/// </summary>
			private void SetVolumeDecibel(double db)
			{
				this.audioVolume = db;

				if (basicAudio != null)
				{
					try
					{
						// 2013/09/01 8倍速以下では音を再生してみる
						if (speed < skipForwardSpeed)
						{
							basicAudio.Volume = (int)(audioVolume * 100);
						}
						else
						{
							basicAudio.Volume = -10000;
						}
					}
					catch (NotImplementedException ne_)
					{
						Log.Write(ne_.Message);

					}
				}

			}
			/// <summary>
			/// Inverse of SetVolumePercentage: -6.0 dB gives 100×10^(-0.3) ≈ 50.1 percent, and
			/// anything at or below -100 dB reports 0.
			/// </summary>
			private double GetVolumePercentage()
			{
				double db = this.audioVolume;
				if (db <= -100.0)
					return 0;

				return (100.0 * Math.Pow(10, db / 20.0));
			}
			/// <summary>
			/// Runs about every 30 ms. In order, it reports a change of file, reports a change of
			/// state, handles the end of a file according to repeat, and finally performs timed
			/// seeking for fast playback.
			/// </summary>
			private void Timer_Tick(object sender, EventArgs e)
			{
				timer.Stop();

				try
				{
					// 映像のリサイズ用
					PLAYSTATE state = this.GetState();
					// Reports a new index once the graph is loaded. Play(string) also raises
					// MediaChanged itself, so one load can produce two notifications.
					if (previous != currentIndex && state != QTLP.PLAYSTATE.UNLOAD)
					{
						Log.Write("Timer_Tick :  QTLP send MediaChanged message");
						previous = currentIndex;

						if (this.MediaChanged != null)	// ファイル変更イベント通知
							this.MediaChanged(this, new EventArgs());
					}

					// FullScreen用
					if (state != this.previousState)
					{
						// The video size only becomes available once the graph is paused or
						// playing, so the layout is recomputed on each state change before
						// StatusChanged is raised.
						this.previousState = state;
						Log.Write("Timer_Tick :  QTLP send StatusChanged message");
						this.SetDrawPosition();

						if (this.StatusChanged != null)
						{
							this.StatusChanged(this, new EventArgs());
						}
					}

					// No graph, or a graph that has been stopped (basicVideo dropped). The
					// fast-playback baseline returns to 0 and the tick ends here.
					if ((filterGraphManager == null) || (this.mediaPosition == null) || (this.basicVideo == null))
					{
						dLastTime = 0.0;
						return;
					}

					double targetPos;
					double duration = mediaPosition.Duration;
					// A duration of zero or less gives no usable end point, so end handling and
					// timed seeking are both skipped.
					if (duration <= 0.0)
						return;

					double now = PlayPosition;
					// Seeks stop 0.05 s short of the duration because of the clamp in the setter,
					// so this branch is normally reached by playback running past that point.
					if (duration <= now)
					{
						// The last entry of the list ended. The current index is compared with
						// Count - 1, so an empty list never matches.
						if (currentIndex == playList.Count - 1)
						{
							// 再生するリストにメディアが存在しない場合
							SendMessage(Handle.ToInt32(), (int)QTLP.WM.WM_MEDIASTOP, 9999, LPARAM_LIST_LAST);
							Log.Write("Timer_Tick :  QTLP send MediaStop message (last file)");
							switch (repeat)
							{
								case REPEATMODE.ALL_REPEAT:
									Play(0, 0.0);
									break;
								case REPEATMODE.ONE_REPEAT:
									Play(currentIndex, 0.0);
									break;
								case REPEATMODE.ALL:
								case REPEATMODE.ONE:
									Stop();
									break;
							}
						}
						else
						{
							// 再生するメディアファイルを取得する前に再生を終了する。
							SendMessage(Handle.ToInt32(), (int)QTLP.WM.WM_MEDIASTOP, 9999, LPARAM_FILE_LAST);
							Log.Write("Timer_Tick :  QTLP send MediaStop message (next file)");
							switch (repeat)
							{
								case REPEATMODE.ALL:
								case REPEATMODE.ALL_REPEAT:
									Next();
									break;
								case REPEATMODE.ONE_REPEAT:
									Play(currentIndex, 0.0);
									break;
								// Pausing leaves the position at the end. Later ticks enter this
								// branch again, find PAUSED and do nothing more.
								case REPEATMODE.ONE:         // 一時停止する
									if (PlayState == QTLP.PLAYSTATE.PLAYING)
									{
										Pause();
									}
									break;
							}
						}

						return;
					}

					// 再生速度が skipForwardSpeed(デフォルトは8倍)以上で再生中の時だけ、シークで早送りする。
					if ((skipForwardSpeed > speed) || (state != PLAYSTATE.PLAYING))
						return;

					// Example at 8x: after a seek, the next tick (0.03 s) targets dLastTime +
					// 0.24. The position has reached about dLastTime + 0.03, and 0.03 + 0.35 is
					// beyond 0.24, so there is no seek. About one tick later the target passes the
					// 0.35 s gap and a seek happens.
					targetPos = dLastTime + (sw.ElapsedSec() * speed);
					// Once dLastTime has been set within SEEK_MARGIN of the end, timed seeking
					// stops, and normal playback carries the file to its end.
					if (dLastTime < (duration - SEEK_MARGIN))
					{
						if (targetPos < (duration - SEEK_MARGIN))
						{
							// Just seek
							if ((now + SEEK_MINIMUM) < targetPos)
								PlayPosition = targetPos;
						}
						else
						{
							// Don't seek
							PlayPosition = duration - SEEK_MARGIN;
						}
					}
				}
				finally
				{
					// クラス変数で制御しているが、終了処理のタイミングによっては finally 内で timer が start されてしまう。
					// ブレーク条件で timer を止めてアプリが正しく終了することを確認した。
					if (!btimerStop)
						timer.Start();
				}
			}

			/// <summary>
			/// Keeps the video fitted when this form is resized. SetDrawPosition itself changes
			/// Size, which raises this handler again.
			/// </summary>
			private void DSPlayer_Resize(object sender, EventArgs e)
			{
				SetDrawPosition();
			}

			// 動画ファイルの時間をGetする関数(再生はしない)
			// 修正 2012/03/15
			private double GetVideoLength(string path_)
			{
				// Builds a separate graph only to read a file's duration in seconds, leaving the
				// player's fields untouched. Any failure, such as a file that cannot be rendered,
				// returns 0.0.
				try
				{
					QuartzTypeLib.FilgraphManager graph_wk;

					// FilgraphManageのインスタンスを作る
					graph_wk = (QuartzTypeLib.FilgraphManager)Activator.CreateInstance
					(Type.GetTypeFromCLSID(new Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")));

					// 動画ファイルの読み込み
					graph_wk.RenderFile(path_);

					double dPlayingTime = ((QuartzTypeLib.IMediaPosition)graph_wk).Duration;

					// FilgraphManager を解放する
					graph_wk = null;

					// 不要となったオブジェクトを解放
					GC.Collect();

					return dPlayingTime;
				}
				catch
				{
					return 0.0;
				}
			}


			// 動画ファイルの再生関数
			private bool Play(string path_, double pos = 0.0)
			{
				// Loads path_ into a new graph. The order is: free the old graph, render the file,
				// pick up the interfaces, run and then pause, wait for PAUSED so the video size is
				// known, lay out, run, and seek to pos. Any exception frees the graph and raises
				// MediaErrorOccured. A path that is not in the list only frees the graph.
				if (playList.IndexOf(path_) >= 0)
				{
					// IndexOf returns the first match, so a path listed twice always plays as its
					// first occurrence.
					currentIndex = playList.IndexOf(path_);
					try
					{
						// Control が表示されてると再生処理が失敗するので、処理中は Visible を false にする
						// 呼ばれた時のみ表示させる。
						control.Visible = false;

						// 古いグラフは再生停止
						FreeResource();

						// FilgraphManageのインスタンスを作る
						this.filterGraphManager = (QuartzTypeLib.FilgraphManager)Activator.CreateInstance
						(Type.GetTypeFromCLSID(new Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")));

						// 動画ファイルの読み込み
						filterGraphManager.RenderFile(path_);

						// These casts are only logged when they fail. A null mediaEvent or
						// mediaControl makes a later call throw into the catch below.
						this.mediaControl = filterGraphManager as QuartzTypeLib.IMediaControl;
						if (this.mediaControl == null)
						{
							Log.Write("Play :  mediaControlの生成に失敗");
						}

						// 必要なインターフェイスの入手
						mediaEvent = filterGraphManager as QuartzTypeLib.IMediaEventEx;
						if (mediaEvent == null)
						{
							Log.Write("Play :  mediaEventの生成に失敗");
						}

						mediaPosition = filterGraphManager as QuartzTypeLib.IMediaPosition;
						if (mediaPosition == null)
						{
							Log.Write("Play :  mediaPositionの生成に失敗");
						}

						videoWindow = filterGraphManager as QuartzTypeLib.IVideoWindow;
						basicVideo = filterGraphManager as QuartzTypeLib.IBasicVideo;
						basicAudio = filterGraphManager as QuartzTypeLib.IBasicAudio;

						// The timer is held for the whole load, so ticks never see the half-built
						// graph. The finally block restarts it on success and on failure.
						btimerStop = true;
						timer.Stop();

						// 描画先を指定
						SetDrawTarget(control);

						// メッセージを受け取るハンドルを指定
						// ここに指定したハンドルにグラフイベントが送られてくる
						mediaEvent.SetNotifyWindow((int)Handle, (int)WM.WM_GRAPHNOTIFY, 0);

						// !!!!! ボリュームの値が小さすぎると Exception 例 -100.0001 → .Volume with value `-10000' is either less than -10,000 or more than zero. が出る。

						SetVolumeDecibel(audioVolume);

						// Applies the saved speed and volume to the new graph through the Rate
						// setter, including the mute for speeds at or above the threshold.
						Rate = speed;

						// 再生開始
						filterGraphManager.Run();

						// 映像を一時停止して
						mediaControl.Pause();

						// ファイル変更イベント通知
						if (this.MediaChanged != null)
							this.MediaChanged(this, new EventArgs());

						// 一時停止状態になるまで待つ
						WaitState(QTLP.PLAYSTATE.PAUSED, VIDEO_LOAD_TIMEOUT);

						// クロップとリサイズ
						SetDrawPosition();

						// Layout happens while paused, before this Run, so the first frames shown
						// already use the final position and crop.
						mediaControl.Run();

						// Set directly because PlayState returns the cached value and no tick runs
						// while the timer is held.
						nowState = QTLP.PLAYSTATE.PLAYING;

						sw.Start();

						// The seek comes after Run. pos is clamped by the setter, which also sets
						// the fast-playback baseline.
						PlayPosition = pos;

						dLastTime = this.PlayPosition;

						return true;
					}
					catch
					{
						// The handler frees whatever was built, raises MediaErrorOccured and
						// reports failure. The finally block still restarts the timer and shows
						// the control.
						FreeResource();

						if (MediaErrorOccured != null)
							MediaErrorOccured(this, new EventArgs());

						return false;
					}
					finally
					{
						btimerStop = false;
						timer.Start();

						control.Visible = true;
					}
				}
				else
				{
					// プレイリストに無いファイルを指定
					FreeResource();
					return false;

				}

			}

			/// <summary>
			/// このコードはデザイナによって変更されるので、内容を変更しないでください。
			/// </summary>
			private void InitializeComponent()
			{
				this.SuspendLayout();
				this.ClientSize = new System.Drawing.Size(284, 236);
				this.FormBorderStyle = FormBorderStyle.None;
				this.Name = "DshowNetPlayer";
				this.ResumeLayout(false);
			}

			// ffmpeg で指定位置のスクリーンショットを取得する
			private Image GetPictureFfmpeg(string ffmpegPath_, bool reversed_, string filePath_, double position_)
			{
				// Asks ffmpeg for one frame at position_ seconds, written to a temporary BMP. The
				// Bitmap is copied into memory, optionally mirrored left to right, and the file is
				// deleted. It returns null without ffmpeg or a path, or when the output cannot be
				// read.
				if (File.Exists(ffmpegPath_) == false)
					return null;

				if (string.IsNullOrEmpty(filePath_))
					return null;

				// Converts seconds to ticks at 10^7 per second. For example, 83.5 s is formatted
				// as "0:01:23.500000".
				TimeSpan ts = TimeSpan.FromTicks((long)(position_ * 1000.0 * 1000.0 * 10.0));
				string strTimeFormattedOrg = ts.ToString("h\\:mm\\:ss\\.ffffff");

				string strFile = Path.GetFullPath(filePath_);
				string strTempPath = Path.GetTempPath();
				// The temporary name comes from the current time to hundredths of a second.
				string strOutPath = Path.Combine(strTempPath, "temp_" + DateTime.Now.ToString("HHmmssff") + ".BMP");

				// ffmpegで	画像ファイルを取得する。
				// ffmpegのオプションは-ss 45.0 で45秒の場所を指定し -vframes 1 でフレーム1個を -i で入力を指定する。
				// -q は画質の指定で、1~31の間で小さいほど綺麗になるらしい。
				// -qmin 最小クォンタイザ -qmax 最大クォンタイザ 出力を最高画質にするため。
				using (Process ps = new Process())
				{
					ps.StartInfo.FileName = ffmpegPath_;
					ps.StartInfo.CreateNoWindow = true;
					ps.StartInfo.UseShellExecute = false;
					ps.StartInfo.Arguments = string.Format("-ss {1} -i \"{0}\" -vframes 1 -q:v 1 -qmin 1 -qmax 1 -f image2 \"{2}\"", strFile, strTimeFormattedOrg, strOutPath);
					Console.WriteLine("argument: {0}", ps.StartInfo.Arguments);
					ps.Start();
					// Blocks the calling thread, here the UI thread, until ffmpeg exits. No
					// timeout is set.
					ps.WaitForExit();
				}

				Image img = null;
				// ファイルを読んでイメージで返す。
				try
				{
					// A copy: an image read from a stream needs that stream open as long as it lives.
					using (FileStream fs = File.OpenRead(strOutPath))
					using (Image read = Image.FromStream(fs))
					{
						// reversed_ mirrors horizontally. GetPicture passes false.
						img = new Bitmap(read);
						if (reversed_)
							img.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}
				}
				catch (Exception e)
				{
					VideoPlayer.Log.Write("GetPictureFfmpeg: {0}", e);
					img = null;
				}

				// どこに保存されてるのか分かりにくいので一時ファイルは消しておく
				try
				{
					// Deletion runs whether or not reading succeeded, and failures are only
					// logged.
					File.Delete(strOutPath);
				}
				catch (Exception e)
				{
					VideoPlayer.Log.Write("GetPictureFfmpeg: {0}", e);
				}

				return img;
			}

			///////////////////////////////

			private class FullWindow : Form, IMessageFilter
			{
				/// <summary>
				/// PreFilterMessage tests only WM_LBUTTONDOWN and WM_KEYDOWN from this list.
				/// </summary>
				private enum WM : int
				{
					WM_KEYDOWN = 0x0100,
					WM_KEYUP = 0x0101,
					WM_LBUTTONDOWN = 0x0201,
					WM_LBUTTONUP = 0x0202,
					WM_LBUTTONDBLCLK = 0x0203,
					WM_RBUTTONDOWN = 0x0204,
					WM_RBUTTONUP = 0x0205,
					WM_RBUTTONDBLCLK = 0x0206,
					WM_MBUTTONDOWN = 0x0207,
					WM_MBUTTONUP = 0x0208,
					WM_MBUTTONDBLCLK = 0x0209,
					WM_MOUSEWHEEL = 0x020A,
					WM_MOUSEHWHEEL = 0x020E,
					WM_PARENTNOTIFY = 0x0210,
				}
				/// <summary>
				/// Back-reference used to call the player's private SetFullScreen and its
				/// SetDrawPosition.
				/// </summary>
				QTLP parent;
				private Panel pnlFull = new Panel();

				/// <summary>
				/// Registers an application-wide message filter that stays in place until the
				/// owning player's Dispose removes it.
				/// </summary>
				public FullWindow(QTLP parent)
				{
					this.BackColor = System.Drawing.Color.Black;
					this.FormBorderStyle = FormBorderStyle.None;
					this.StartPosition = FormStartPosition.Manual;
					this.ShowInTaskbar = false;
					this.ShowIcon = false;
					this.parent = parent;
					this.Controls.Add(pnlFull);
					this.pnlFull.Dock = DockStyle.Fill;
					this.FormClosing += FullWindow_FormClosing;
					this.SizeChanged += FullWindow_Resized;
					this.Click += FullWindow_Click;
					this.Shown += FullWindow_Shown;
					Application.AddMessageFilter(this);
				}

				public Panel PanelPlayer
				{
					get { return pnlFull; }
					set { pnlFull = value; }
				}

				// これを実装して動画再生中のフルスクリーンから動画画面クリックで脱出できるようにする。
				public bool PreFilterMessage(ref Message m)
				{
					// Sees every message in the application's message loop. While this window is
					// visible, any left button press or key press anywhere closes it and is
					// swallowed. While hidden it returns false and lets everything pass.
					if (!this.Visible)
						return false;

					int cmd = m.Msg;
					if ((cmd == (int)WM.WM_LBUTTONDOWN) || (cmd == (int)WM.WM_KEYDOWN))
					{
						Close();
						return true;
					}

					return false;
				}

				/// <summary>
				/// Covers the monitor that holds the player form each time visibility changes, so
				/// the modal window opens full screen on that screen.
				/// </summary>
				protected override void OnVisibleChanged(EventArgs e)
				{
					base.OnVisibleChanged(e);

					Rectangle scn = Screen.FromControl(parent).Bounds;
					this.Location = scn.Location;
					this.Size = scn.Size;
				}

				/// <summary>
				/// The video is moved into the panel only after the window exists on screen,
				/// because SetDrawTarget needs the panel's handle.
				/// </summary>
				private void FullWindow_Shown(object sender, EventArgs e)
				{
					parent.SetFullScreen(true);
				}
				/// <summary>
				/// Hides the window, clears the player's flag and restores the windowed target and
				/// zoom, in that order. Clearing the flag first lets SetDrawPosition take its
				/// windowed branch.
				/// </summary>
				private void FullWindow_FormClosing(Object sender, FormClosingEventArgs e)
				{
					Visible = false;

					parent.FullScreen = false;
					parent.SetFullScreen(false);
				}
				private void FullWindow_Resized(Object sender, EventArgs e)
				{
					parent.SetDrawPosition();
				}
				/// <summary>
				/// A click on the form's own surface also closes full screen; the message filter
				/// already closes it on a left button press.
				/// </summary>
				private void FullWindow_Click(Object sender, EventArgs e)
				{
					this.Close();
				}

			};	// FullWindow

			///////////////////////////////

			private class TimeCounter
			{
				/// <summary>
				/// Stopwatch based on the high-resolution performance counter. Start records the
				/// counter, and ElapsedSec divides the difference by the counter frequency.
				/// </summary>
				[DllImport("kernel32.dll")]
				public static extern bool QueryPerformanceCounter(ref long lpPerformanceCount);

				[DllImport("kernel32.dll")]
				public static extern bool QueryPerformanceFrequency(ref long lpFrequency);

				private long startCounter;

				public void Start()
				{
					QueryPerformanceCounter(ref startCounter);
				}
				public double ElapsedSec()
				{
					try
					{
						long stop_timestamp = 0;
						QueryPerformanceCounter(ref stop_timestamp);

						long nFreq = 0;
						QueryPerformanceFrequency(ref nFreq);

						// Example: a difference of 300,000 counts at a frequency of 10,000,000 per
						// second gives 0.03 s.
						return (double)(stop_timestamp - startCounter) / (double)nFreq;
					}
					catch
					{
						// Falls back to one timer interval, 30 ms, if the counter calls throw.
						return 0.03;
					}
				}
			}

		}	// QTLP

		///////////////////////////////////////////////

		public class DSNP : Form
		{
			/// <summary>
			/// GetState casts DirectShowLib's FilterState (Stopped, Paused, Running, numbered 0, 1
			/// and 2) straight to this enum, so the order must not change.
			/// </summary>
			public enum PLAYSTATE : int
			{
				STOPPED,        // 停止中
				PAUSED,         // 一時停止中
				PLAYING,        // 再生中
				UNLOAD,         // アンロード
			}

			public enum REPEATMODE : int
			{
				ALL,            // 全曲繰り返し
				ALL_REPEAT,     // 全曲+繰返し
				ONE,            // 単曲繰り返し
				ONE_REPEAT,     // 単曲+繰返し
			}

			// ユーザー メッセージ
			public enum WM : uint
			{
				WM_LBUTTONDOWN = 0x0201,
				WM_LBUTTONUP = 0x0202,
				WM_LBUTTONDBLCLK = 0x0203,
				WM_APP = 0x8000,
				WM_GRAPHNOTIFY = WM_APP + 1, // 独自定義メッセージ
				WM_MEDIASTOP = WM_APP + 2, // 独自定義メッセージ
				WM_MEDIACHANGE = WM_APP + 3, // 独自定義メッセージ
				WM_STATUSCHANGE = WM_APP + 4, // 独自定義メッセージ
			}

			/// <summary>
			/// lParam values sent with WM_MEDIASTOP to this form's own handle; Stop uses
			/// LPARAM_USER_STOP.
			/// </summary>
			const int LPARAM_LIST_LAST = 0;
			const int LPARAM_FILE_LAST = 1;
			const int LPARAM_USER_STOP = 2;

			/// <summary>
			/// イベントに対する処理を表すユーザー定義値
			/// </summary>
			const int EC_COMPLETE = 1;
			const int EC_USERABORT = 2;

			/// <summary>
			/// Milliseconds. VIDEO_LOAD_TIMEOUT bounds the wait for PAUSED after a load.
			/// STATE_LOAD_FIRST is the first GetState wait, and STATE_LOAD_PITCH each retry.
			/// PIN_LOOP_LIMIT caps the pin and media type loops in DshowUtil.
			/// </summary>
			const int VIDEO_LOAD_TIMEOUT = 3000;
			const int STATE_LOAD_TIMEOUT = 500;
			const int STATE_LOAD_FIRST = 20;
			const int STATE_LOAD_PITCH = 5;
			const int TIMER_INTERVAL = 30;
			const int PIN_LOOP_LIMIT = 20;
			const double SEEK_MARGIN = 0.05;
			const double SEEK_MINIMUM = 0.35;

			/// <summary>
			/// Filter names matched by DshowUtil.CreateFilter within dshow_filter_guid. The audio
			/// renderer names are only the names given when adding those renderers. V_RENDERER is
			/// looked up only when vrender is 1.
			/// </summary>
			const string SOURCE = "File Source (Async.)";
			const string LAV_SPLITTER = "LAV Splitter";
			const string LAV_VIDEO = "LAV Video Decoder";
			const string LAV_AUDIO = "LAV Audio Decoder";
			const string V_RENDERER = "Video Renderer";
			const string A_RENDERER = "DirectSound Device";
			const string A_SUB_RENDERER = "WaveOut Device";

			private Timer timer = new Timer();

			[DllImport("user32.dll")]
			private extern static int SendMessage(int hwnd, int msg, int wParam, int lParam);

			/// <summary>
			/// Category GUID passed to DsDevice.GetDevicesOfCat for every filter lookup by name.
			/// </summary>
			Guid dshow_filter_guid = new Guid("{083863F1-70DE-11D0-BD40-00A0C911CE86}");

			/// <summary>
			/// graph, build, mediaControl, mediaPosition and mediaEvent are all casts of one
			/// FilterGraph object created in Play(string).
			/// </summary>
			private IFilterGraph graph;
			private IGraphBuilder build;
			private IBasicVideo basicVideo;
			private IBasicAudio basicAudio;

			/// <summary>
			/// Set only when the LAV filter chain is built by hand. The RenderFile fallback clears
			/// them, and FreeResource removes and releases those still set.
			/// </summary>
			private IBaseFilter source; // ファイルソース
			private IBaseFilter splitter; // 分離
			private IBaseFilter vCodec; // 映像デコーダ
			private IBaseFilter aCodec; // 音声デコーダ
			private IBaseFilter vRender; // 映像レンダラ
			private IBaseFilter aRender; // 音声レンダラ

			/// <summary>
			/// Unconnected audio output of the splitter. When none exists, the file is treated as
			/// having no sound and no audio renderer is built.
			/// </summary>
			private IPin splitterAudioOutPin; // スプリッター音声出力ピン

			private IMediaControl mediaControl;
			private IMediaPosition mediaPosition;
			private IMediaEventEx mediaEvent;
			private IVideoWindow videoWindow;

			private FullWindow fullWnd;

			/// <summary>
			/// Renderer selector read by Play(string): 0 is VMR9, 1 is the filter named Video
			/// Renderer, 2 is the default renderer, 3 is the legacy renderer, 4 is VMR7. Other
			/// values fall back to VMR9.
			/// </summary>
			private int vrender = 0;

			List<string> playList;
			/// <summary>
			/// -1 means no entry chosen. Next, Prev and FilePath all handle -1.
			/// </summary>
			private int currentIndex = -1;

			public event EventHandler MediaChanged;
			public event EventHandler StatusChanged;
			public event EventHandler MediaErrorOccured;
			public event EventHandler DoubleClicked;

			/// <summary>
			/// previous and previousState hold what the timer last reported, so MediaChanged and
			/// StatusChanged fire once per change.
			/// </summary>
			private int previous = -1;
			private PLAYSTATE previousState = PLAYSTATE.UNLOAD;
			private PLAYSTATE nowState = PLAYSTATE.UNLOAD;
			private double centerX = 0.50;
			private double centerY = 0.50;
			private int multi = 1;

			Control control;
			Control normalScrnControl;
			double normalRateX;
			double normalRateY;
			int normalMulti;

			/// <summary>
			/// Only the Volume setter changes audioVolume. SetVolumeDecibel here does not store its
			/// argument, so the temporary -100 dB mute during a load leaves the user's level
			/// intact.
			/// </summary>
			private double speed;
			private double audioVolume;

			TimeCounter sw = new TimeCounter();

			private bool fullScreen;

			private double dLastTime;

			bool btimerStop;

			REPEATMODE repeat;
			private double skipForwardSpeed = 8.0;  // 8倍速以上にしたら特殊なことが行われ通常早見したことにはならないので それ以上のスピードでは早見機能を使用しない。

			// コンストラクタ
			public DSNP(Control cnt_, int vrender_ = 0)
			{
				// Same setup as the other backend, plus storing vrender_. The timer starts before
				// any file exists, and ticks return early until a graph is loaded.
				InitializeComponent();

				this.vrender = vrender_;

				this.FormBorderStyle = FormBorderStyle.None;
				this.TopLevel = false;
				this.BringToFront();

				this.BackColor = System.Drawing.Color.Black;

				cnt_.Controls.Add(this);
				this.playList = new List<string>();
				// タイマー初期化
				this.timer.Interval = TIMER_INTERVAL;
				this.timer.Tick += new EventHandler(Timer_Tick);
				btimerStop = false;
				this.timer.Start();

				this.fullWnd = new FullWindow(this);

				control = cnt_;

				// コントロールにフィットさせるためのおまじない
				this.Dock = DockStyle.None;
				this.Anchor = AnchorStyles.None;
				this.Location = Point.Empty;
				this.Size = control.Size;

				speed = 1.0;
				audioVolume = -6.0;

				// 窓サイズ変更時は描画位置の再計算
				this.SizeChanged += new EventHandler(DshowNetPlayer_Resize);
				this.Visible = true;

				Log.Write("DSNP :  [DirectShow.net] player constructor 完了");
			}
			// デストラクタ
			~DSNP()
			{
				Dispose(false);
			}
			protected override void Dispose(bool disposing)
			{
				// btimerStop is set before the timer is stopped, so a running tick does not
				// restart it. The graph and filters are released before the list is cleared.
				btimerStop = true;
				timer.Stop();
				timer.Dispose();
				FreeResource();

				playList.Clear();
				// The full-screen window's message filter would keep this player alive.
				Application.RemoveMessageFilter(fullWnd);
				fullWnd.Dispose();

				base.Dispose(disposing);
			}

			public double MediaLength
			{
				get
				{
					if (mediaPosition == null)
						return 0.0;
					double length;
					// The HRESULT is ignored, so a failed call returns whatever the out parameter
					// holds.
					mediaPosition.get_Duration(out length);
					return length;
				}
			}
			public double PlayPosition
			{
				get
				{
					if (mediaPosition == null)
						return 0.0;
					double ret;
					mediaPosition.get_CurrentPosition(out ret);
					return ret;
				}
				set
				{
					if (mediaPosition != null)
					{
						// Example: -1 seeks to 0. On a 30 s file, 31 seeks to 29.95. The
						// fast-playback baseline follows the new position.
						double sec_ = Math.Max(0.0, Math.Min(MediaLength - SEEK_MARGIN, value));    // 0<=sec<=MediaLength
						mediaPosition.put_CurrentPosition(sec_);
						dLastTime = sec_;
						sw.Start();
					}
				}
			}
			/// <summary>
			/// Same threshold rule as the timer's seeking. Here a rejected rate is detected by a
			/// non-zero HRESULT from put_Rate rather than an exception. Speed falls back to 1.0,
			/// and the setter gives up if 1.0 is also rejected.
			/// </summary>
			public double Rate
			{
				get
				{
					return speed;		// 再生速度(倍)
				}
				set
				{
					speed = value;

					if (this.mediaPosition != null)
					{
						while ((value) < skipForwardSpeed)
						{
							// プロパティをセットする．
							int hr = mediaPosition.put_Rate(speed);

							if (hr != 0)
							{
								Log.Write("Rate :  put_Rateでエラー x{0} コード:{1}", speed, hr);

								// 早送りそのものが出来ない可能性があるので、通常早送りにして駄目な場合は中断する。
								if (speed <= 1.0)
									return;

								speed = 1.0;
							}
							else
							{
								break;
							}
						}
					}
                    if (skipForwardSpeed <= value)
                    {
						speed = value;
						dLastTime = this.PlayPosition;
						sw.Start();
					}

					// 倍速再生にしたら音が鳴らないので通常時はミュートにする。
					if (basicAudio != null)
					{
						// 2013/09/01 8倍速以下では音を再生してみる
						if (speed < skipForwardSpeed)
						{
							basicAudio.put_Volume((int)(audioVolume * 100));
						}
						else
						{
							basicAudio.put_Volume(-10000);
						}
					}
				}
			}
			public double Volume
			{
				get
				{
					double db = audioVolume;
                    Console.WriteLine(db);
					if (db <= -100.0)
						return 0;

					return (100.0 * Math.Pow(10, db / 20.0));
				}
				set
				{
					if (value < 0.0 || value > 100.00)
						return;

					// Only 0 takes the -100 dB branch. Example: 50 gives about -6.02 dB, which
					// SetVolumeDecibel applies as -602.
					double db = ((Math.Abs(value) <= 0.0) ? -100.0 : (20 * Math.Log(value / 100, 10)));
					audioVolume = db;
					SetVolumeDecibel(db);
				}
			}
			public List<string> PlayList
			{
				get { return playList; }
				set { playList = value; }
			}
			/// <summary>
			/// There is no setter; the index changes only through Play, Next, Prev and
			/// ClearPlayList.
			/// </summary>
			public int CurrentIndex
			{
				get { return currentIndex; }
			}
			public int Count
			{
				get { return playList.Count; }
			}
			public double CenterRateX
			{
				get { return centerX; }
				set { centerX = value; }
			}
			public double CenterRateY
			{
				get { return centerY; }
				set { centerY = value; }
			}
			public int Multi
			{
				get { return multi; }
				set { multi = value; }
			}
			public double SkipForwardSpeed
			{
				get { return this.skipForwardSpeed; }
				set { this.skipForwardSpeed = value; }
			}
			public string FilePath
			{
				get
				{
					// Empty for an empty list and for -1 or any other index outside the list.
					if ((playList.Count == 0) || (currentIndex < 0) || (currentIndex > playList.Count - 1))
						return string.Empty;

					return playList[currentIndex];
				}
			}
			public PLAYSTATE PlayState
			{
				get
				{
					// Without a graph or control interface the state is UNLOAD. Otherwise this
					// returns the cached value that GetState last stored.
					if ((graph == null) || (mediaControl == null))
						return PLAYSTATE.UNLOAD;

					return nowState;
				}
			}
			public IMediaEventEx MediaEvent
			{
				get
				{
					return this.mediaEvent;
				}
			}
			public bool FullScreen
			{
				get
				{
					return this.fullScreen;
				}

				// True blocks in ShowDialog until the full window closes. False only hides it,
				// while FullWindow's FormClosing restores the windowed target and zoom.
				set
				{
					fullScreen = value;
					if (fullScreen)
					{
						normalScrnControl = control;
						normalMulti = this.multi;
						normalRateX = this.centerX;
						normalRateY = this.centerY;
						if ((fullWnd == null) || fullWnd.IsDisposed)
							fullWnd = new FullWindow(this);

						fullWnd.Visible = false;
						fullWnd.ShowDialog();
					}
					else
					{
						fullWnd.Visible = false;
					}
				}
			}
			public REPEATMODE Repeat
			{
				get
				{
					return this.repeat;
				}
				set
				{
					this.repeat = value;
				}
			}

			public int VRenderMode
			{
				get
				{
					return this.vrender;
				}
				set
				{
					// Stopping drops basicVideo, so the next Play() sees STOPPED and rebuilds the
					// graph with the new renderer.
					this.Stop();

					this.vrender = value;
				}
			}

			public double TimePerFrame
			{
				get
				{
					if (this.basicVideo == null)
						return 0.0;

					double dTimePerFrame;
					// AvgTimePerFrame is in seconds. A failing HRESULT reports 0.0 rather than
					// throwing.
					int hr = this.basicVideo.get_AvgTimePerFrame(out dTimePerFrame);

					if (hr == 0)
					{
						return dTimePerFrame;
					}
					else
					{
						return 0.0;
					}
				}
			}
		
			/// <summary>
			/// The first query waits 20 ms. Any non-zero result starts a poll with 5 ms waits that
			/// lasts until success or 0.5 s. The last reported state is cached even if no query
			/// succeeded.
			/// </summary>
			public PLAYSTATE GetState()
			{
				if ((graph == null) || (mediaControl == null))
				{
					this.nowState = PLAYSTATE.UNLOAD;
				}
				else
				{
					TimeCounter sw = new TimeCounter();
					sw.Start();
					double dTimeOut = 0.5;
					FilterState tmp;
					int hr;

					hr = mediaControl.GetState(STATE_LOAD_FIRST, out tmp);
					if (hr != 0)
					{
						while (sw.ElapsedSec() < dTimeOut)
						{
							hr = mediaControl.GetState(STATE_LOAD_PITCH, out tmp);
							if (hr == 0)
								break;
						}
					}
					this.nowState = (PLAYSTATE)tmp;

				}

				return this.nowState;
			}
			/// <summary>
			/// ClipChildren keeps the video window from painting over child windows. MessageDrain
			/// sends the video window's mouse and keyboard messages to this form, where WndProc
			/// turns double clicks into DoubleClicked.
			/// </summary>
			public void SetDrawTarget(Control ctrl)
			{
				try
				{
					control = ctrl;
					videoWindow.put_Owner(ctrl.Handle);
					videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren);
					videoWindow.SetWindowForeground(OABool.True);
					videoWindow.put_MessageDrain(this.Handle);
				}
				catch (Exception e)
				{
					Log.Write("SetDrawTarget :  描画ターゲットを指定できない : {0}", e);
				}
			}

			/// <summary>
			/// Crop example: 1280x720 with multi 3 and centreX 0.25 gives a 426x240 crop. Left is
			/// 320 - 213 = 107 and top is 360 - 120 = 240.
			/// </summary>
			public void SetDrawPosition()
			{
				if (basicVideo == null)
					return;

				Size sz = VideoSize();

				if (sz == Size.Empty)
					return;

				int cropW = sz.Width / multi;
				int cropH = sz.Height / multi;
				int centerX_ = (int)(sz.Width * centerX);
				int centerY_ = (int)(sz.Height * centerY);
				int srcLeft = Math.Max(centerX_ - cropW / 2, 0);
				int srcTop = Math.Max(centerY_ - cropH / 2, 0);

				try
				{
					if (basicVideo == null)
						return;

					// まず切り出すサイズを決定する
					basicVideo.SetSourcePosition(srcLeft, srcTop,	// これは捕捉元画像の座標なので元の解像度で考える
												 cropW, cropH);


					// 以下は出力するサイズなので枠のサイズから適切な値を考える
					if (!fullScreen)
					{
						// 描画する窓の大きさは	クロップする画像の大きさを縦横比をそのままに
						//						最大表示にするようにする
						// つまりどちらかは目いっぱいな表示になるようにする
						double zw = (double)control.Width / (double)sz.Width;
						// Example: a 640x480 control with 1280x720 video gives zw = 0.5 and zh =
						// 0.667, so the video is drawn at 640x360 and placed at (0, 60).
						double zh = (double)control.Height / (double)sz.Height;

						int drawW = (int)(Math.Min(zw, zh) * sz.Width);
						int drawH = (int)(Math.Min(zw, zh) * sz.Height);

						// 目いっぱい表示位置は
						this.Location = new Point((control.Width - drawW) / 2, (control.Height - drawH) / 2);
						this.Size = new Size(drawW, drawH);
						basicVideo.SetDestinationPosition(0, 0, this.Size.Width, this.Size.Height);
						videoWindow.SetWindowPosition(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height);
					}
					else
					{
						// Full screen: the video window covers the monitor that holds fullWnd, and
						// the picture is centred inside it at the largest scale that keeps the
						// aspect ratio.
						Rectangle r = Screen.GetBounds(fullWnd.Location);
						Size s = r.Size;

						// 描画する窓の大きさは	クロップする画像の大きさを縦横比をそのままに
						//						最大表示にするようにする
						// つまりどちらかは目いっぱいな表示になるようにする
						double zw = (double)s.Width / (double)sz.Width;
						double zh = (double)s.Height / (double)sz.Height;

						int drawW = (int)(Math.Min(zw, zh) * sz.Width);
						int drawH = (int)(Math.Min(zw, zh) * sz.Height);

						basicVideo.SetDestinationPosition((s.Width - drawW) / 2, (s.Height - drawH) / 2, drawW, drawH);
						videoWindow.SetWindowPosition(0, 0, s.Width, s.Height);
					}
				}
				catch (Exception e)
				{
					Log.Write("SetDrawPosition :  Error catch exception : {0}", e);
				}
			}

			/// <summary>
			/// Returns Size.Empty while stopped or unloaded. Play(string) therefore waits for
			/// PAUSED before calling SetDrawPosition.
			/// </summary>
			public Size VideoSize()
			{
				if (this.basicVideo == null)
					return Size.Empty;

				PLAYSTATE state = this.PlayState;

				if (state == PLAYSTATE.STOPPED || state == PLAYSTATE.UNLOAD)
					return Size.Empty;

				int width, height;

				// 動画ファイルサイズを取得する

				this.basicVideo.GetVideoSize(out width, out height);

				return new Size(width, height);
			}
			public Image GetPicture()
			{
				Image img = null;

				try
				{
					string ffmpegPath = Path.Combine(Application.StartupPath, "ffmpeg.exe");
					// ffmpeg is preferred when ffmpeg.exe is in the startup folder. Otherwise the
					// renderer's current frame is read through GetPictureDshowNet. Either source
					// is then cropped by Multi and the centre fractions.
					img = (File.Exists(ffmpegPath) == false) ? GetPictureDshowNet(basicVideo) : GetPictureFfmpeg(ffmpegPath, false, this.FilePath, this.PlayPosition);
                    if (img == null)
                    {
						return null;
                    }

                    int cropW = img.Width / multi;
                    int cropH = img.Height / multi;
                    int centerX_ = (int)(img.Width * centerX);
                    int centerY_ = (int)(img.Height * centerY);
                    int srcLeft = Math.Max(centerX_ - cropW / 2, 0);
                    int srcTop = Math.Max(centerY_ - cropH / 2, 0);
                    Rectangle rect = new Rectangle(srcLeft, srcTop, cropW, cropH);

                    // 戻り値はクロップ後
                    Bitmap cropped = new Bitmap(cropW, cropH);
                    using (Graphics g = Graphics.FromImage(cropped))
                    {
                        g.DrawImage(img, new Rectangle(0, 0, cropped.Width, cropped.Height), rect, GraphicsUnit.Pixel);
                    }
                    img.Dispose();
                    return cropped;
            }
                catch (Exception e)
                {
                    Console.WriteLine("キャプチャ失敗 : {0}", e);
                    return null;
                }
                finally
                {
                    if (img != null)
                    {
                        img.Dispose();
                    }
                }

            }

            /// <summary>
            /// With no graph, this starts entry 0 and returns true even if loading fails. Otherwise
            /// STOPPED reloads the current entry, PAUSED resumes through Pause, and other states
            /// return true.
            /// </summary>
            public bool Play()
			{
				if (this.graph == null)
				{
					// ファイルリストに登録されたファイルが一つでもある場合は、一番目のファイルをロードして再生
					if (playList.Count > 0)
					{
						currentIndex = 0;
						Play(currentIndex);
						return true;
					}

					return false;
				}

				// 動作中は状態を切り替える
				PLAYSTATE state = PlayState;

				switch (state)
				{
					case PLAYSTATE.STOPPED:	// 停止の場合は現在のファイルを頭から再生する
						return Play(currentIndex);
					case PLAYSTATE.PAUSED:  // 一時停止中の場合は再生を再開
						return Pause();
					default:
						return true;
				}
			}
			public bool Pause()
			{
				// フィルターグラフ生成前は一時停止できない。
				if ((mediaControl == null))
					return false;

				PLAYSTATE state = PlayState;

				switch (state)
				{
					case PLAYSTATE.PLAYING:
						mediaControl.Pause();
						// Seeks to the position just read. The setter clamps it and restarts the
						// fast-playback baseline from the paused frame.
						PlayPosition = PlayPosition;
						break;
					case PLAYSTATE.PAUSED:
						mediaControl.Run();
						break;
				}

				dLastTime = this.PlayPosition;
				sw.Start();

				return true;
			}
			/// <summary>
			/// Rejects negative indices and indices past the end. It returns true even when
			/// Play(string) fails, and the index ends up as the path's first occurrence in the
			/// list.
			/// </summary>
			public bool Play(int index, double sec_ = 0.0)
			{
				// 指定したファイル番号のファイルを再生する。
				if ((index < 0) || (index > playList.Count - 1))
				{
					return false;
				}

				string path_ = playList[index];
				Play(path_, sec_);			// index は playList.IndexOf(path_) にて取得される

				return true;
			}
			public bool Stop()
			{
				// Needs only mediaControl. The rewind does nothing when mediaPosition is missing,
				// because the setter checks for it.
				if (mediaControl == null)
					return false;

				mediaControl.Stop();
				this.PlayPosition = 0.0;
				if (videoWindow != null)
					videoWindow.put_Visible(OABool.False);

				this.basicAudio = null;
				this.basicVideo = null;

				SendMessage(this.Handle.ToInt32(), (int)DSNP.WM.WM_MEDIASTOP, 9999, LPARAM_USER_STOP);

				return true;
			}
			public bool Fwd()
			{
				if (mediaPosition == null)
					return false;

				// フレームレート取得のため初期化を確認
				if ((mediaControl == null) || (this.basicVideo == null))
					return false;

				// フィルターグラフ生成前は一時停止できない。
				PLAYSTATE state = PlayState;
				if ((state == PLAYSTATE.STOPPED) || (state == PLAYSTATE.UNLOAD))
					return false;

				// 一時停止中はフレーム送りのみ可能。再生中なら一時停止して送る。
				if (state == PLAYSTATE.PLAYING)
					Pause();

				double dTimePerFrame;
				int hr;
				if ((hr = this.basicVideo.get_AvgTimePerFrame(out dTimePerFrame)) == 0)
				{
					double d = PlayPosition + dTimePerFrame;
					// Snaps to a whole second when within 0.0001. Example: 1.95833 + 0.04167 =
					// 1.99999 + rounding; the ceiling 2 is that close, so the new position is
					// exactly 2.0.
					PlayPosition = (Math.Abs(Math.Ceiling(d) - d) <= 0.0001) ? Math.Ceiling(d) : d;

					return true;
				}
				else
				{
					Log.Write("Fwd :  フレームレート取得失敗 : コード {0}", hr);
					return false;
				}
			}
			public bool Bwd()
			{
				if (mediaPosition == null)
					return false;

				// フレームレート取得のため初期化を確認
				if ((mediaControl == null) || (this.basicVideo == null))
					return false;

				// フィルターグラフ生成前は一時停止できない。
				PLAYSTATE state = PlayState;
				if ((state == PLAYSTATE.STOPPED) || (state == PLAYSTATE.UNLOAD))
					return false;

				// 一時停止中はフレーム送りのみ可能。再生中なら一時停止して送る。
				if (state == PLAYSTATE.PLAYING)
					Pause();

				double dTimePerFrame;
				int hr;
				if ((hr = this.basicVideo.get_AvgTimePerFrame(out dTimePerFrame)) == 0)
				{
					double d = PlayPosition - dTimePerFrame;
					// Snaps down with Truncate. Example: 2.04167 - 0.04166 = 2.00001 becomes 2.0,
					// while 1.99997 stays as it is, because its truncation to 1 is too far away.
					PlayPosition = (Math.Abs(Math.Truncate(d) - d) <= 0.0001) ? Math.Truncate(d) : d;

					return true;
				}
				else
				{
					Log.Write("Bwd :  フレームレート取得失敗 : コード {0}", hr);
					return false;
				}

			}
			public bool Next()
			{
				// Returns false at the last index, and also on an empty list, where -1 equals
				// Count - 1. Unlike the other backend, this does not need a loaded graph.
				if (currentIndex == playList.Count - 1)
					return false;

				// ファイルリストには空のエントリが入っている場合があるので飛ばす
				while (currentIndex < playList.Count - 1)
				{
					currentIndex++;
					if (string.IsNullOrEmpty(playList[currentIndex]) == false)
						break;
				}
				Play(currentIndex);
                
                Log.Write("Next :  次ファイル : Index {0} に移動", this.currentIndex);
				return true;
			}
			public bool Prev()
			{
				// With no graph loaded, this steps back once if it can and plays. An index of -1
				// makes Play(int) return false without loading anything.
				if (mediaPosition == null)
				{
					if (this.currentIndex > 0)
					{
						this.currentIndex--;
					}
					Play(currentIndex);
				}
				else
				{
					if ((this.currentIndex < 0) || (mediaPosition == null))
						return false;

					// Example: within the first second of entry 2, entry 1 plays; at 40 s, entry 2
					// restarts.
					if ((this.currentIndex > 0) && (this.PlayPosition < 1.0))
					{
						this.currentIndex--;
					}
					Play(currentIndex);
				}
				return true;
			}
			public void AddPlaylist(string filePath, bool clear = false)
			{
				if (clear)
					ClearPlayList();

				this.playList.Add(filePath);
			}
			public void AddPlaylist(List<string> filePath, bool clear = false)
			{
				if (clear)
					ClearPlayList();

				this.playList.AddRange(filePath);
			}
			/// <summary>
			/// Stops, empties the list, sets the index to -1 and releases the graph, then raises
			/// both events directly rather than waiting for the timer.
			/// </summary>
			public void ClearPlayList()
			{
				this.Stop();

				playList.Clear();
				currentIndex = -1;
				// 古いグラフのパーツをはずす
				FreeResource();

				if (MediaChanged != null)
					MediaChanged(this, new EventArgs());

				if (StatusChanged != null)
					StatusChanged(this, new EventArgs());

			}

			// ----------------------------------

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				// Double clicks routed here from the video window raise DoubleClicked. The custom
				// WM_APP messages are consumed without action, and everything else goes to the
				// base form.
				switch (m.Msg)
				{
					case (int)DSNP.WM.WM_LBUTTONDBLCLK:
						{
							// ダブルクリックの検出
							if (DoubleClicked != null)
							{
								DoubleClicked(this, new EventArgs());
							}
							break;
						}
					case ((int)WM.WM_GRAPHNOTIFY):
						break;
					case ((int)WM.WM_MEDIASTOP):
						break;
					case ((int)WM.WM_MEDIACHANGE):
						break;
					case ((int)WM.WM_STATUSCHANGE):
						break;
					default:
						base.WndProc(ref m);
						break;
				}
			}

			/// <summary>
			/// Releases the current graph. It stops playback, hides the video, mutes audio and
			/// detaches event notification before dropping interfaces, then removes and releases
			/// each filter, aborts and releases the graph itself, and forces a collection.
			/// </summary>
			private void FreeResource()
			{
				// 再生中なら停止する
				if (mediaControl != null)
				{
					mediaControl.Stop();
					mediaControl = null;
				}

				if (videoWindow != null)
				{
					videoWindow.put_Visible(OABool.False);
					videoWindow = null;
				}

				if (basicAudio != null)
				{
					// Muted before the reference is dropped, so the old graph makes no sound while
					// it is torn down.
					basicAudio.put_Volume(-10000);
					basicAudio = null;
				}
				if (mediaEvent != null)
				{
					mediaEvent.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
					mediaEvent = null;
				}
				basicVideo = null;
				mediaPosition = null;

				// Filter Source を Remove して Source だけGrahp に登録しなおす。AddFilterだけだとGraphに登録されなくなるので。Remove すると Filter も Graph から消えちゃうみたい。
				if ((source != null) && (this.graph != null))
				{
					// After this block source is null, so the removal loop below never handles a
					// source filter. The newly added source filter is released immediately.
					source.Stop();

					this.graph.RemoveFilter(source);
					DshowUtil.CreateAndAddFilter(graph, dshow_filter_guid, DSNP.SOURCE, out source);
					if (Marshal.IsComObject(source))
						Marshal.ReleaseComObject(source);
					source = null;
				}

				// フィルターのとりはずし
				IBaseFilter[] bfArr = new IBaseFilter[] { vRender, aRender, vCodec, aCodec, splitter, source };
				// Each filter gets up to 1 s to report its state, is stopped if not already
				// stopped, and is then removed and released. A failure is logged and the loop goes
				// on to the next filter.
				for (int i = 0; i < bfArr.Length; i++)
				{
					IBaseFilter filter = bfArr[i];
					if (filter != null && this.graph != null)
					{
						try
						{
							FilterState tmp;
							filter.GetState(1000, out tmp);
							if (tmp != FilterState.Stopped)
							{
								filter.Stop();
							}

							this.graph.RemoveFilter(filter);
							Marshal.ReleaseComObject(filter);
						}
						catch (Exception e)
						{
							Log.Write("FreeResource :  フィルタ解放でエラー : {0}", e);
						}
					}
				}
				vRender = null;
				aRender = null;
				vCodec = null;
				aCodec = null;
				splitter = null;
				source = null;

				// FilterGraph の abort　と 解放
				if (build != null)
				{
					// build and graph are the same COM object, so FinalReleaseComObject ends its
					// use through both references, and graph is cleared just below.
					build.Abort();

					if (Marshal.IsComObject(build))
						Marshal.FinalReleaseComObject(build);
					build = null;
				}

				this.graph = null;
				this.splitterAudioOutPin = null;

				// ガベージコレクション(古いObjectの掃除)を手動で起こす。
				GC.Collect();
			}
			/// <summary>
			/// Polls without pumping messages, so the UI does not respond during the wait. Each
			/// GetState can itself take up to 0.5 s. A timeout is logged and otherwise ignored.
			/// </summary>
			public void WaitState(PLAYSTATE state, int timeOut = STATE_LOAD_TIMEOUT)
			{
				try
				{
					TimeCounter sw = new TimeCounter();
					sw.Start();
					double dtimeout = timeOut * 0.001;
					while (sw.ElapsedSec() < dtimeout)
					{
						if (this.GetState() == state)
							return;
					}

					Log.Write("WaitStete :  Error overtime : {0} [sec]", sw.ElapsedSec());
				}
				catch (Exception e)
				{
					Log.Write("WaitStete :  Error catch exception : {0}", e);
				}
			}


			/// <summary>
			/// Called by FullWindow: true from its Shown handler, false from FormClosing. The
			/// target control is shown only while a file is paused or playing.
			/// </summary>
			private void SetFullScreen(bool full)
			{
				if (full == true)
				{
					SetDrawTarget(fullWnd.PanelPlayer);
					this.multi = 1;
					centerX = centerY = 0.5;
					SetDrawPosition();
				}
				else
				{
					SetDrawTarget(normalScrnControl);
					multi = normalMulti;
					centerX = normalRateX;
					centerY = normalRateY;
					SetDrawPosition();
				}

				PLAYSTATE state = this.PlayState;
				control.Visible = (state == PLAYSTATE.PAUSED || state == PLAYSTATE.PLAYING);
			}

			/// <summary>
			/// Applies db in hundredths of a decibel (-6.0 becomes -600). At or above the
			/// fast-playback threshold it mutes with -10000 instead.
			/// </summary>
			private void SetVolumeDecibel(double db)
			{
				if (this.basicAudio != null)
				{
					// 2013/09/01 8倍速以下では音を再生してみる
					if (speed < skipForwardSpeed)
					{
						this.basicAudio.put_Volume((int)(db * 100));
					}
					else
					{
						this.basicAudio.put_Volume(-10000);
					}
				}
			}

			/// <summary>
			/// Same per-tick order as the other backend. This version does not re-run the layout on
			/// a state change, sends no WM_MEDIASTOP messages, and hides the video window before
			/// stopping at the end of the last file.
			/// </summary>
			private void Timer_Tick(object sender, EventArgs e)
			{
				timer.Stop();

				try
				{
					// 映像のリサイズ用
					PLAYSTATE state = GetState();
					if (previous != currentIndex && state != DSNP.PLAYSTATE.UNLOAD)
					{
						Log.Write("Timer_Tick :  DSNP send MediaChanged message");
						previous = currentIndex;

						if (MediaChanged != null)	// ファイル変更イベント通知
							MediaChanged(this, new EventArgs());
					}

					// FullScreen用
					if (state != previousState)
					{
						previousState = state;
						Log.Write("Timer_Tick :  DSNP send StatusChanged message");
						if (StatusChanged != null)
							StatusChanged(this, new EventArgs());
					}

					if ((graph == null) || (this.mediaPosition == null) || (this.basicVideo == null))
					{
						dLastTime = 0.0;
						return;
					}

					double targetPos;
					double duration = MediaLength;
					if (duration <= 0.0)
						return;

					double now = PlayPosition;
					if (duration <= now)
					{
						if (currentIndex == playList.Count - 1)
						{
							// 再生するリストにメディアが存在しない場合
							Log.Write("Timer_Tick :  DSNP send MediaStop message (last file)");
							switch (repeat)
							{
								case REPEATMODE.ALL_REPEAT:
									Play(0);
									break;
								case REPEATMODE.ONE_REPEAT:
									Play(currentIndex);
									break;
								case REPEATMODE.ALL:
								case REPEATMODE.ONE:
									// The window is hidden first, so the last frame does not stay
									// on screen after Stop rewinds to 0.
									videoWindow.put_Visible(OABool.False);
									Stop();
									break;
							}
						}
						else
						{
							// 再生するメディアファイルを取得する前に再生を終了する。
							Log.Write("Timer_Tick :  DSNP send MediaStop message (next file)");
							switch (repeat)
							{
								case REPEATMODE.ALL:
								case REPEATMODE.ALL_REPEAT:
									Next();
									break;
								case REPEATMODE.ONE_REPEAT:
									Play(currentIndex);
									break;
								case REPEATMODE.ONE:         // 一時停止する
									if (PlayState == DSNP.PLAYSTATE.PLAYING)
									{
										Pause();
									}
									break;
							}
						}

						return;
					}

					// 再生速度が skipForwardSpeed(デフォルトは8倍)以上で再生中の時だけ、シークで早送りする。
					if ((skipForwardSpeed > speed) || (state != PLAYSTATE.PLAYING))
						return;

					// Target = baseline + elapsed × speed. For example, 20 s + 0.06 s × 16 = 20.96
					// s, which is more than 0.35 s ahead of a position near 20.06, so a seek
					// happens. A target exactly at duration - 0.05 is still reached by an ordinary
					// seek.
					targetPos = dLastTime + (sw.ElapsedSec() * speed);
					if (dLastTime < (duration - SEEK_MARGIN))
					{
						if (targetPos <= (duration - SEEK_MARGIN))
						{
							// Just seek
							if ((now + SEEK_MINIMUM) < targetPos)
								PlayPosition = targetPos;
						}
						else
						{
							// Don't seek
							PlayPosition = duration - SEEK_MARGIN;
						}
					}

				}
				finally
				{
					// クラス変数で制御しているが、終了処理のタイミングによっては finally 内で timer が start されてしまう。
					// ブレーク条件で timer を止めてアプリが正しく終了することを確認した。
					if (!btimerStop)
						timer.Start();
				}


			}

			private void DshowNetPlayer_Resize(object sender, EventArgs e)
			{
				SetDrawPosition();
			}
			// 動画ファイルの再生関数				
			private bool Play(string path_, double sec_ = 0.0)
			{
				// A path that is not in the list frees everything and returns false. A found path
				// plays as its first occurrence in the list.
				if (playList.IndexOf(path_) < 0)
				{
					Log.Write("Play :  プレイリストに無いファイルを指定: {0}", path_ + Environment.NewLine);
					if (this.graph != null)
						Stop();

					FreeResource();
					return false;
				}

				currentIndex = playList.IndexOf(path_);

				try
				{
					// 古いグラフは再生停止
					FreeResource();

					// FilgraphManageのインスタンスを作る
					this.graph = new FilterGraph() as IFilterGraph;
					// All interfaces are casts of the new FilterGraph. The LAV chain is tried
					// first, and the file is rendered automatically when that chain is missing or
					// cannot be connected.
					this.mediaControl = this.graph as IMediaControl;
					this.mediaPosition = this.graph as IMediaPosition;
					this.mediaEvent = mediaControl as IMediaEventEx;
					this.build = this.graph as IGraphBuilder;

					Log.Write("Play :  グラフ 生成完了");

					#region LAV Filter を触るところ
					// LAV Filter : LAV Splitter, LAV Video Decoder, LAV Audio Decoder
					bool bStatus = false;

					// If any of the three lookups throws, bStatus is set and the hand-built chain
					// is skipped.
					try
					{
						DshowUtil.CreateAndAddFilter(this.graph, dshow_filter_guid, DSNP.LAV_SPLITTER, out splitter);
						DshowUtil.CreateAndAddFilter(this.graph, dshow_filter_guid, DSNP.LAV_VIDEO, out this.vCodec);
						DshowUtil.CreateAndAddFilter(this.graph, dshow_filter_guid, DSNP.LAV_AUDIO, out this.aCodec);
					}
					catch (Exception e)
					{
						Log.Write("フィルタの生成に失敗" + e);
						bStatus = true;
					}
					// 見つかった?
					if ((splitter != null) && (this.vCodec != null) && (this.aCodec != null))
					{
						// All three LAV filters were found, so the source is added, the file is
						// loaded into it, and a renderer is picked by vrender.
						Log.Write("Play :  [LAV Splitter/Video/Audio] の登録を確認");
						int hr;

						// Source/Graph の 関係づけ
						if ((hr = DshowUtil.CreateAndAddFilter(this.graph, this.dshow_filter_guid, DSNP.SOURCE, out source)) != 0)
						{
							bStatus = true;
						}
						// The throw lands in the outer catch, which raises MediaErrorOccured,
						// frees the graph and returns false.
						if (source == null)
							throw new Exception("Play :  ファイルソースの生成に失敗");

						((IFileSourceFilter)source).Load(path_, null);	// 再生するファイルを指定

						// Renderer 設定		
						// VMR7(Video Renderer) or VMR9(Video Mixing Renderer 9) などを切り替え可能にする。
						switch (this.vrender)
						{
							case 0:
							default:
								//VMR9(Video Mixing Renderer9)
								Log.Write("Video Renderer VMR9");
								this.vRender = new VideoMixingRenderer9() as IBaseFilter;
								break;
							case 1:
								//Video Renderer (直接指定)
								Log.Write(V_RENDERER + " (直接指定)");
								this.vRender = DshowUtil.CreateFilter(dshow_filter_guid, DSNP.V_RENDERER);
								break;
							case 2:
								//Video Renderer Default
								Log.Write("Video Renderer Default");
								this.vRender = new VideoRendererDefault() as IBaseFilter;
								break;
							case 3:
								//	Video Renderer
								Log.Write("Video Renderer Legacy");
								this.vRender = new DirectShowLib.VideoRenderer() as IBaseFilter;
								break;
							case 4:
								//VMR7(Video Mixing Renderer)
								Log.Write("Video Renderer VMR7");
								this.vRender = new VideoMixingRenderer() as IBaseFilter;
								break;
						}

						if (this.vRender != null)
						{
							hr = this.graph.AddFilter(this.vRender, null);
							Log.Write("Play :  [{0}] グラフ登録 : {1:X8}", V_RENDERER, hr);
							Log.Write("Play :  ビデオレンダラ 生成完了");
						}
						else
						{
							Log.Write("ビデオレンダラ生成失敗");
						}


						// ****** 各フィルタの接続を試みる
						// source -> splitter
						Log.Write("Play :  source -> splitter 接続");
						// Each failed link only sets bStatus. The remaining links are still
						// attempted, and the graph is rebuilt afterwards if any failed.
						if ((hr = DshowUtil.ConnectFilter(this.build, this.source, this.splitter)) != 0)
						{
							bStatus = true;
						}

						// splitter -> Video Codec(映像デコーダ)
						Log.Write("Play :  splitter -> vCodec 接続");
						if ((hr = DshowUtil.ConnectFilter(this.build, this.splitter, this.vCodec)) != 0)
						{
							bStatus = true;
						}

						// Video Codec -> Video Renderer(映像レンダラ)
						Log.Write("Play :  vCodec -> vRender 接続");
						if ((hr = DshowUtil.ConnectFilter(this.build, this.vCodec, this.vRender)) != 0)
						{
							bStatus = true;
						}
						// ビデオインターフェイスの入手
						if (bStatus == false)
						{
							// The video interfaces come from the renderer filter itself on this
							// path, and from the graph on the RenderFile path.
							this.videoWindow = this.vRender as IVideoWindow;
							this.basicVideo = this.vRender as IBasicVideo;


							// 音声レンダラー生成(Graph に登録 & 音声なし動画ファイルの対策)
							// Audio Codec(音声コーデック)をSplitterの音声出力に繋ぐ
							this.splitterAudioOutPin = DshowUtil.GetVideoAudioPin(this.splitter, MediaType.Audio, PinDirection.Output, false);
							// DirectSound is tried first and WaveOut second. When neither can be
							// created, basicAudio is cleared so volume calls do not reach a
							// previous file's renderer.
							if (this.splitterAudioOutPin != null)
							{
								try
								{
									this.aRender = new DSoundRender() as IBaseFilter;
									hr = this.graph.AddFilter(this.aRender, A_RENDERER);
									Log.Write("Play :  [{0}] グラフ登録 : {1:X8}", A_RENDERER, hr);
									Log.Write("Play :  主オーディオレンダラ 生成完了");
								}
								catch (Exception e)
								{
									Log.Write("Play :  主オーディオレンダラ 生成失敗 : ", e);
									// 生成に失敗したら WaveOut のレンダラを使う
									try
									{
										this.aRender = new AudioRender() as IBaseFilter;
										hr = this.graph.AddFilter(this.aRender, A_SUB_RENDERER);
										Log.Write("Play :  [{0}] グラフ登録 : {1:X8}", A_SUB_RENDERER, hr);
										Log.Write("Play :  副オーディオレンダラ 生成完了");
									}
									catch (Exception e2)
									{
										aRender = null;
										Log.Write("Play :  副オーディオレンダラ 生成失敗 : ", e2);
									}
								}

								// 音声レンダラー生成に成功したら接続を試行する
								if (aRender != null)
								{
									Log.Write("Play :  splitter -> aCodec 接続");
									// The results of the audio links are not checked, so
									// basicAudio is set even if the sound chain did not connect.
									hr = DshowUtil.ConnectFilter(build, splitter, aCodec);		// splitter -> Audio Codec
									Log.Write("Play :  aCodec -> aRenderer 接続");
									hr = DshowUtil.ConnectFilter(build, aCodec, aRender);

									// 音声インターフェイスの入手
									this.basicAudio = aRender as IBasicAudio;
								}
								else
								{
									Log.Write("オーディオレンダラーが取得できないため音声の接続をスキップ");
									// 失敗している場合はbasicAudioが前回の動画のインスタンスを持っているといけないので解放する。
									basicAudio = null;
								}
							}
							else
							{
								Log.Write("Play :  音声なしのため splitter -> aCodec 接続をスキップ");
								// 失敗している場合はbasicAudioが前回の動画のインスタンスを持っているといけないので解放する。
								basicAudio = null;
							}

							Log.Write("Play :  接続完了");
						}
						else
						{
							// 接続失敗(フィルタ接続できなかったため、一旦フィルタをすべてはずしておく)
							this.FreeResource();

							// フィルターグラフを再生成する。
							this.graph = new FilterGraph() as IFilterGraph;
							// The empty graph created here is what the RenderFile fallback below
							// builds on.
							this.mediaControl = graph as IMediaControl;
							this.mediaPosition = graph as IMediaPosition;
							this.mediaEvent = mediaControl as IMediaEventEx;
							this.build = graph as IGraphBuilder;
							Log.Write("Play :  接続失敗のため一旦フィルタ破棄");
						}

					}
					else
					{
						Log.Write("Play :  [LAV Splitter/Video/Audio] が見つからないため、DirectShowの規定の動作に任せる");

						// 見つからないのでDirectShowの規定の動作に任せる。
						bStatus = true;
					}

					// RenderFile で動画ファイルを再生
					if (bStatus == true)
					{
						// 再生たフィルター interface の全てをクリアー
						this.source = this.splitter = this.vCodec = this.aCodec = this.vRender = this.aRender = null;

						// RenderFile で処理
						// RenderFile でエラーな時
						if (build.RenderFile(path_, path_) != 0)
						{
							// codec 等の取得失敗
							Log.Write("Play :  RenderFile構築失敗: {0}", path_ + Environment.NewLine);
							// Automatic rendering failed: the error event fires and the graph is
							// freed. The finally block still raises MediaChanged, restarts the
							// timer and shows the control.
							if (MediaErrorOccured != null)
								MediaErrorOccured(this, new EventArgs());

							FreeResource();

							return false;
						}
						else
						{
							// On the fallback path the graph itself provides the video and audio
							// interfaces.
							this.videoWindow = this.build as IVideoWindow;
							this.basicVideo = this.build as IBasicVideo;
							this.basicAudio = this.build as IBasicAudio;
							Log.Write("Play :  RenderFileで再生");
						}
					}
					#endregion

					//==========================================================================================

					// 再生開始前には表示さないでおく。
					control.Visible = false;
					// The timer is held from here until finally, so no tick sees the graph while
					// it is being set up.
					btimerStop = true;
					timer.Stop();

					// 再生開始前には表示ウィンドウを描画しない。
					if (this.videoWindow != null)
					{
						// The video window stays hidden and minimised until SetDrawTarget and
						// SetDrawPosition have placed it.
						this.videoWindow.put_Visible(OABool.False);
						this.videoWindow.put_WindowState(DirectShowLib.WindowState.ForceMinimize);
						this.videoWindow.put_WindowState(DirectShowLib.WindowState.ShowMinNoActive);
					}

					// メッセージを受け取るHandle指定
					// ここに指定したハンドルにグラフイベントが送られてくる
					mediaEvent.SetNotifyWindow(this.Handle, (int)DSNP.WM.WM_GRAPHNOTIFY, IntPtr.Zero);

					// Mutes during the load without changing audioVolume. The saved level is
					// applied again before Run.
					SetVolumeDecibel(-100.0);

					Rate = speed;

					Log.Write("Play :  レンダリング開始");

					// 再生を一時停止する。
					mediaControl.Pause();


					// 一時停止状態になるまで(VIDEO_LOAD_TIMEOUT まで)待つ。
					Log.Write("Play :  再生状態待ち");
					// Continues after at most 3 s even if PAUSED was never reached, so the layout
					// below may then find no video size.
					WaitState(PLAYSTATE.PAUSED, VIDEO_LOAD_TIMEOUT);
					if (MediaChanged != null)
						MediaChanged(this, new EventArgs());	// ファイル変更イベント通知

					// 指定位置から再生する
					if (sec_ > 0.0)
						mediaPosition.put_CurrentPosition(sec_);

					{
						// The layout happens while paused, because VideoSize returns Size.Empty
						// while stopped, and before Run so the first frames appear in place.
						Log.Write("Play :  再生状態開始");
						//描画等の初期化処理
						//（この関数でSetDrawPosition呼ばれるので中に入っている画面描画処理は再生前に行わなければ効果がない）
						{
							SetDrawTarget(control);
							Log.Write("Play : SetDrawTarget 完了");
						}
						{
							SetDrawPosition();
							Log.Write("Play :  SetDrawPosition 完了");
						}

						{
							//音量と再生速度設定
							{
								//	倍速再生にしたら音が鳴らないので通常時はミュートにする。
								SetVolumeDecibel(audioVolume);
								Log.Write("Play :  音量/再生速度 設定");
							}

							{
								// 再生を開始する。
								mediaControl.Run();
								// Set directly because the timer is held and PlayState returns the
								// cached value.
								nowState = PLAYSTATE.PLAYING;

								sw.Start();

								dLastTime = this.PlayPosition;
								Log.Write("Play :  再生シーケンス 完了: {0}", Path.GetFileName(path_) + Environment.NewLine);
							}
						}

					}

				}
				catch (Exception e)
				{
					// Any exception during building or startup frees the graph and reports
					// failure. The finally block still runs.
					Log.Write("Play :  レンダリングエラー: {0} : {1}", e + Environment.NewLine, path_ + Environment.NewLine);
					if (MediaErrorOccured != null)
						MediaErrorOccured(this, new EventArgs());

					FreeResource();

					return false;
				}
				finally
				{
					// Runs after every attempt, successful or not. A successful load therefore
					// raises MediaChanged here, again earlier after the pause, and again from the
					// timer when the index differs from the last report.
					if (MediaChanged != null)
						MediaChanged(this, new EventArgs());	// ファイル変更イベント通知

					btimerStop = false;
					timer.Start();

					control.Visible = true;
				}

				return true;
			}

			/// <summary>
			/// Sets only the initial size and name; SizeChanged is wired in the constructor
			/// afterwards.
			/// </summary>
			private void InitializeComponent()
			{
				this.SuspendLayout();
				this.ClientSize = new System.Drawing.Size(284, 236);
				this.FormBorderStyle = FormBorderStyle.None;
				this.Name = "DshowNetPlayer";
				this.ResumeLayout(false);
			}

			// IBasicVideo.GetCurrentImage で現在の画像を取得する
			private Image GetPictureDshowNet(IBasicVideo basicVideo_)
			{
				// GetCurrentImage is called twice: once with a null buffer to learn the size, then
				// with an unmanaged buffer of that size. The bytes are copied into managed memory
				// and the buffer is freed before the Bitmap is built. Any failure returns null.
				try
				{
					int bufferSize = 0;
					IntPtr bmpPointer = IntPtr.Zero;

					// バッファサイズを取得するために画像データのポインタを NULL にして取得
					basicVideo_.GetCurrentImage(ref bufferSize, IntPtr.Zero);

					bmpPointer = Marshal.AllocCoTaskMem(bufferSize);

					basicVideo_.GetCurrentImage(ref bufferSize, bmpPointer);

					byte[] src = new byte[bufferSize];

					// ビットマップデータへのポインタを、ビットマップデータ格納用の byte 配列へコピー
					Marshal.Copy(bmpPointer, src, 0, bufferSize);
					Marshal.FreeCoTaskMem(bmpPointer);

					// byte 配列を Image にキャストする前にビットマップヘッダを配列に加える
					// Buffer の構造体は  (ファイルヘッダ:14) + (ビットマップヘッダ:40) なので、
					// 14+40=54個の byte をあとで付け足す。
					byte[] dst = new byte[14];

					dst[0] = 0x42;           // 識別子(0x42)
					dst[1] = 0x4d;           // 識別子(0x4d)
					// The stored file size is 14 header bytes plus the bitmap data copied from the
					// renderer.
					Array.Copy(BitConverter.GetBytes(dst.Length + src.Length), 0, dst, 2, 4); // BMP ファイルサイズ
					Array.Copy(BitConverter.GetBytes(54), 0, dst, 10, 4);                      // 画像データ開始位置

					// byte 配列を結合して Image にキャストする
					using (System.IO.MemoryStream ms = new MemoryStream())
					{
						ms.Write(dst, 0, dst.Length);
						ms.Write(src, 0, src.Length);
						ms.Seek(0, SeekOrigin.Begin);
						// A copy: an image read from a stream needs that stream open as long as it lives.
						using (Image read = Image.FromStream(ms))
						{
							// Copying into a new Bitmap lets the MemoryStream be disposed while
							// the returned image stays usable.
							return new Bitmap(read);
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("GetPictureDshowNet : {0}", e);

					return null;
				}
			}

			// 動画ファイル描画時のスクリーンショット取得
			// 方針：
			// ・ffmpeg でまず取りに行く、ないなら dshow 保険
			private Image GetPictureFfmpeg(string ffmpegPath_, bool reversed_, string filePath_, double position_)
			{
				// Same capture as the other backend's version, but the time text is built from a
				// DateTime offset by position_. For example, 3725.25 s gives "1:02:05.250000".
				if (File.Exists(ffmpegPath_) == false)
					return null;

				if (string.IsNullOrEmpty(filePath_))
					return null;

				DateTime d1970 = new DateTime(1970, 1, 1, 0, 0, 0);
				DateTime timeDate = d1970.AddTicks((long)(position_ * 1000.0 * 1000.0 * 10.0));
				string strTimeFormattedOrg = timeDate.ToString("H:mm:ss.ffffff");

				string strFile = Path.GetFullPath(filePath_);
				string strTempPath = Path.GetTempPath();
				// The temporary file name is taken from the current time to hundredths of a
				// second, in the system temp folder.
				string strOutPath = Path.Combine(strTempPath, "temp_" + DateTime.Now.ToString("HHmmssff") + ".BMP");

				// ffmpegで	画像ファイルを取得する。
				// ffmpegのオプションは-ss 45.0 で45秒の場所を指定し -vframes 1 でフレーム1個を -i で入力を指定する。
				// -q は画質の指定で、1~31 の間で小さいほど綺麗になる
				// -qmin 最小クォンタイザ -qmax 最大クォンタイザ 出力を最高画質にするため。
				using (Process ps = new Process())
				{
					ps.StartInfo.FileName = ffmpegPath_;
					ps.StartInfo.CreateNoWindow = true;
					ps.StartInfo.UseShellExecute = false;
					ps.StartInfo.Arguments = string.Format("-ss {1} -i \"{0}\" -vframes 1 -q:v 1 -qmin 1 -qmax 1 -f image2 \"{2}\"", strFile, strTimeFormattedOrg, strOutPath);
					Console.WriteLine("argument: {0}", ps.StartInfo.Arguments);
					ps.Start();
					// Blocks the UI thread until ffmpeg exits. The frame is then read back from
					// strOutPath.
					ps.WaitForExit();
				}

				Image img = null;
				// ファイルを読んでイメージで返す。
				try
				{
					// A copy: an image read from a stream needs that stream open as long as it lives.
					using (FileStream fs = File.OpenRead(strOutPath))
					using (Image read = Image.FromStream(fs))
					{
						img = new Bitmap(read);
						if (reversed_)
							img.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}
				}
				catch (Exception e)
				{
					VideoPlayer.Log.Write("GetPictureFfmpeg: {0}", e);
					img = null;
				}

				// どこに保存されてるのか分かりにくいので一時ファイルは消しておく
				try
				{
					// Runs even when reading failed, and failures are only logged.
					File.Delete(strOutPath);
				}
				catch (Exception e)
				{
					VideoPlayer.Log.Write("GetPictureFfmpeg: {0}", e);
				}

				return img;
			}

			/////////////////////////////////////////////

			public class DshowUtil
			{
				// graph にフィルタを追加.
				public static int CreateAndAddFilter(IFilterGraph graph_, Guid filter_guid_, string filter_name_, out IBaseFilter filter_)
				{
					// Returns the AddFilter HRESULT, or -1 when no filter with that name exists,
					// in which case filter_ is null and the graph is unchanged.
					filter_ = CreateFilter(filter_guid_, filter_name_);
					if (filter_ != null)
					{
						int hr = graph_.AddFilter(filter_, filter_name_);
						VideoPlayer.Log.Write("CreateAndAddFilter :  [{0}] の生成と登録 : {1:X8}", filter_name_, hr);
						return hr;
					}
					else
					{
						VideoPlayer.Log.Write("CreateAndAddFilter :  フィルタ[{0}] が見つからない", filter_name_);
						return -1;
					}
				}

				// create filter of target.
				public static IBaseFilter CreateFilter(Guid category_, string friendlyname_)
				{
					// Walks the devices in category_ and binds the first whose name equals
					// friendlyname_ and whose moniker binds. A match that fails to bind is skipped
					// for a later device with the same name. Returns null when none binds.
					object source = null;
					Guid iid = typeof(IBaseFilter).GUID;

					foreach (DsDevice device in DsDevice.GetDevicesOfCat(category_))
					{
						if (device != null && device.Name != null && device.Name.CompareTo(friendlyname_) == 0)
						{
							try
							{
								device.Mon.BindToObject(null, null, ref iid, out source);
								VideoPlayer.Log.Write("CreateFilter :  [{0}] Found.", device.Name);
							}
							catch (Exception)
							{
								VideoPlayer.Log.Write("CreateFilter :  [{0}] Found. But File Not Found.", device.Name);
								continue;
							}
							break;
						}
					}
					if (source == null)
					{
						VideoPlayer.Log.Write(string.Format("CreateFilter :  [{0}] Not Found.", friendlyname_));
						return null;
					}
					return (IBaseFilter)source;
				}

				// throw exception.
				public static void ThrowException(int hresult_)
				{
					// Turns any non-zero HRESULT into an exception that contains the value in hex.
					if (hresult_ != 0)
					{
						throw new Exception(string.Format("ThrowException :  hResultが0以外の値 0x{0:X} を返しました: ", hresult_));
					}
				}

				// load filters on graph.
				public static string GetLoadedFilters(IFilterGraph graph_)
				{
					// Lists every filter in the graph, one line per filter in the form "class id :
					// name".
					StringBuilder ret = new StringBuilder();
					IEnumFilters enumFilters;
					graph_.EnumFilters(out enumFilters);
					IBaseFilter[] filters = new IBaseFilter[1];
					while (enumFilters.Next(filters.Length, filters, IntPtr.Zero) == 0)
					{
						FilterInfo filterInfo;
						filters[0].QueryFilterInfo(out filterInfo);
						Guid filterGuid;
						filters[0].GetClassID(out filterGuid);
						ret.AppendLine(string.Format("{0} : {1}", filterGuid, filterInfo.achName));

						filters[0] = null;
					}
					filters = null;
					return ret.ToString();
				}

				//Get Draw Audio/Video Pin
				public static IPin GetVideoAudioPin(IBaseFilter filter_, Guid mType_, PinDirection pinDirection_, bool connected_ = false)
				{
					// Looks only at pins in the given direction that are unconnected (or all of
					// them when connected_ is true). With no early exit, the last pin whose media
					// type has major type mType_ is returned. Returns null when none matches.
					IPin retPin = null;
					IPin[] pins = GetPins(filter_, pinDirection_, connected_);
					for (int i = 0; i < pins.Length; i++)
					{
						AMMediaType ammType = GetPinMediaType(pins[i]);
						if (ammType != null && ammType.majorType == mType_)
						{
							retPin = pins[i];
						}

						DsUtils.FreeAMMediaType(ammType);
						pins[i] = null;
					}
					return retPin;
				}

				// Get IPin
				public static IPin GetPin(IBaseFilter filter_, PinDirection pinDirection_, bool connected_ = false)
				{
					// Returns the first pin with the requested direction: with connected_ false,
					// only one with nothing connected; with true, the first one found. Returns
					// null after PIN_LOOP_LIMIT pins or the end of the enumeration.
					IPin[] pins = new IPin[1];
					int count = 0;
					IEnumPins enumPins;
					filter_.EnumPins(out enumPins);

					while (enumPins.Next(pins.Length, pins, IntPtr.Zero) == 0 && count < DSNP.PIN_LOOP_LIMIT)
					{
						count++;
						PinDirection pd;
						pins[0].QueryDirection(out pd);
						if (pd == pinDirection_)
						{
							if (connected_)
							{
								break;
							}
							else
							{
								IPin tempPin;
								pins[0].ConnectedTo(out tempPin);
								if (tempPin == null)
								{
									break;
								}
								tempPin = null;
							}
						}
						pins[0] = null;
					}
					enumPins = null;

					return pins[0];
				}

				// IPin Object's Check
				public static AMMediaType GetPinMediaType(IPin pin_)
				{
					// Enumerates up to PIN_LOOP_LIMIT media types and returns the last one seen.
					// Returns null when the pin offers none.
					AMMediaType type = null;

					IEnumMediaTypes enumMedia;
					pin_.EnumMediaTypes(out enumMedia);
					int count = 0;

					AMMediaType[] mediaTypes = new AMMediaType[1];
					while (enumMedia.Next(1, mediaTypes, IntPtr.Zero) == 0 && count < DSNP.PIN_LOOP_LIMIT)
					{
						type = mediaTypes[0];

						DsUtils.FreeAMMediaType(mediaTypes[0]);

						mediaTypes[0] = null;
						count++;
					}

					return type;
				}

				//Get list of IPin object of by PinDirection
				public static IPin[] GetPins(IBaseFilter filter_, PinDirection pinDirection_, bool connected_)
				{
					// Only pins in the requested direction count toward PIN_LOOP_LIMIT. With
					// connected_ false, pins that are already connected are left out.
					IEnumPins enumPins;
					filter_.EnumPins(out enumPins);
					IPin[] pins = new IPin[1];

					// List<IPin> Applied
					List<IPin> pinList = new List<IPin>();
					int count = 0;

					while (enumPins.Next(pins.Length, pins, IntPtr.Zero) == 0 && count < DSNP.PIN_LOOP_LIMIT)
					{
						PinDirection pd_check;
						pins[0].QueryDirection(out pd_check);
						if (pd_check == pinDirection_)
						{
							IPin tempPin;
							pins[0].ConnectedTo(out tempPin);
							if (connected_ || tempPin == null)
							{
								// all pin include
								pinList.Add(pins[0]);
							}
							tempPin = null;
							count++;
						}
						pins[0] = null;
					}
					enumPins = null;
					pins = null;

					// List IPin Applied
					pins = pinList.ToArray();
					pinList.Clear();
					pinList = null;

					return pins;
				}

				// filter ball connection
				public static int ConnectFilter(IGraphBuilder builder_, IBaseFilter output_, IBaseFilter input_)
				{
					// Links the first free output pin of output_ to the first free input pin of
					// input_. Returns -1 when either pin is missing, otherwise the HRESULT from
					// ConnectPins.
					int hr = -1;
					IPin outPin = DshowUtil.GetPin(output_, PinDirection.Output);
					IPin inPin = DshowUtil.GetPin(input_, PinDirection.Input);
					if (inPin != null && outPin != null)
					{
						hr = ConnectPins(builder_, outPin, inPin);
					}
					inPin = null;
					outPin = null;

					return hr;
				}

				// pin of ball connection
				public static int ConnectPins(IGraphBuilder builder_, IPin outPin_, IPin inPin_)
				{
					// Tries a direct connection with no media type first. On failure it
					// disconnects the input pin and uses Connect, which may insert intermediate
					// filters. The HRESULT of the last attempt is returned.
					int hr = builder_.ConnectDirect(outPin_, inPin_, null);
					if (hr != 0)
					{
						VideoPlayer.Log.Write("ConnectPins :  ConnectDirect失敗(0x{0:X8})、Connectで試行", hr);
						builder_.Disconnect(inPin_);
						hr = builder_.Connect(outPin_, inPin_);
					}
					return hr;
				}
			}   // DshowUtil

			// FullWindow : Form, IMessageFilter
			private class FullWindow : Form, IMessageFilter
			{
				private enum WM : int
				{
					WM_KEYDOWN = 0x0100,
					WM_KEYUP = 0x0101,
					WM_LBUTTONDOWN = 0x0201,
					WM_LBUTTONUP = 0x0202,
					WM_LBUTTONDBLCLK = 0x0203,
					WM_RBUTTONDOWN = 0x0204,
					WM_RBUTTONUP = 0x0205,
					WM_RBUTTONDBLCLK = 0x0206,
					WM_MBUTTONDOWN = 0x0207,
					WM_MBUTTONUP = 0x0208,
					WM_MBUTTONDBLCLK = 0x0209,
					WM_MOUSEWHEEL = 0x020A,
					WM_MOUSEHWHEEL = 0x020E,
					WM_PARENTNOTIFY = 0x0210,
				}
				/// <summary>
				/// Back-reference used to call the player's private SetFullScreen and its
				/// SetDrawPosition.
				/// </summary>
				DSNP parent;
				private Panel pnlFull = new Panel();

				/// <summary>
				/// Registers an application-wide message filter, which the owning player's Dispose
				/// removes.
				/// </summary>
				public FullWindow(DSNP parent)
				{
					this.BackColor = System.Drawing.Color.Black;
					this.FormBorderStyle = FormBorderStyle.None;
					this.StartPosition = FormStartPosition.Manual;
					this.ShowInTaskbar = false;
					this.ShowIcon = false;
					this.parent = parent;
					this.Controls.Add(pnlFull);
					this.pnlFull.Dock = DockStyle.Fill;
					this.FormClosing += FullWindow_FormClosing;
					this.SizeChanged += FullWindow_Resized;
					this.Click += FullWindow_Click;
					this.Shown += FullWindow_Shown;
					Application.AddMessageFilter(this);
				}

				public Panel PanelPlayer
				{
					get { return pnlFull; }
					set { pnlFull = value; }
				}

				// これを実装して動画再生中のフルスクリーンから動画画面クリックで脱出できるようにする。
				public bool PreFilterMessage(ref Message m)
				{
					// While visible, a left button press or key press anywhere in the application
					// closes the window, and the message is swallowed. While hidden, messages
					// pass.
					if (!this.Visible)
						return false;

					int cmd = m.Msg;
					if ((cmd == (int)WM.WM_LBUTTONDOWN) || (cmd == (int)WM.WM_KEYDOWN))
					{
						Close();
						return true;
					}

					return false;
				}

				/// <summary>
				/// Moves and sizes the window over the monitor that holds the player form each time
				/// visibility changes.
				/// </summary>
				protected override void OnVisibleChanged(EventArgs e)
				{
					base.OnVisibleChanged(e);

					Rectangle scn = Screen.FromControl(parent).Bounds;
					this.Location = scn.Location;
					this.Size = scn.Size;
				}

				/// <summary>
				/// The video is moved into the panel once the window is on screen.
				/// </summary>
				private void FullWindow_Shown(object sender, EventArgs e)
				{
					parent.SetFullScreen(true);
				}
				/// <summary>
				/// Hides the window, clears the player's flag so SetDrawPosition takes its windowed
				/// branch, and then restores the windowed target and zoom.
				/// </summary>
				private void FullWindow_FormClosing(Object sender, FormClosingEventArgs e)
				{
					Visible = false;

					parent.FullScreen = false;
					parent.SetFullScreen(false);
				}
				private void FullWindow_Resized(Object sender, EventArgs e)
				{
					parent.SetDrawPosition();
				}
				private void FullWindow_Click(Object sender, EventArgs e)
				{
					this.Close();
				}
			}	//FullWindow

			/// <summary>
			/// Performance-counter stopwatch. Start records the counter, and ElapsedSec returns
			/// seconds since that call.
			/// </summary>
			private class TimeCounter
			{
				[DllImport("kernel32.dll")]
				public static extern bool QueryPerformanceCounter(ref long lpPerformanceCount);

				[DllImport("kernel32.dll")]
				public static extern bool QueryPerformanceFrequency(ref long lpFrequency);

				private long startCounter;

				public void Start()
				{
					QueryPerformanceCounter(ref startCounter);
				}
				public double ElapsedSec()
				{
					try
					{
						long stop_timestamp = 0;
						QueryPerformanceCounter(ref stop_timestamp);

						long nFreq = 0;
						QueryPerformanceFrequency(ref nFreq);

						// Example: a difference of 150,000 counts at 10,000,000 per second gives
						// 0.015 s.
						return (double)(stop_timestamp - startCounter) / (double)nFreq;
					}
					catch
					{
						return 0.030;   // 30.0 msec
					}
				}
			}

		}	// DSNP
	}

}   // DsPlayer
