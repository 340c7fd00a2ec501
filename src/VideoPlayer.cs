/*
 * Hosts one of two playback backends inside a borderless child form: WMPlayer, built on the
 * Windows Media Player ActiveX control, or DSP. It forwards every property and call to whichever
 * backend PlayerMode selects. Backend events come back through private handlers and are raised
 * again with VideoPlayer as the sender. WMPlayer keeps its own path list in step with the
 * control's playlist and polls the current item on a 50 ms timer. It turns item and status changes
 * into custom window messages, which its WndProc converts into events. Zoom works by making the
 * media control larger than its form and shifting it to negative coordinates, and an
 * application-wide message filter ends full screen on a key press or click.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;


public class VideoPlayer : Form
{
    /// <summary>
    /// Decides which backend field every forwarding member below uses; the constructor creates only
    /// the backend for the mode it is given.
    /// </summary>
    private PLAYER_MODE playerMode;
    private Panel playerPanel;
    private DSP dsPlayer;
    private WMPlayer wmPlayer;

    private string dllname = "DirectShowLib-2005.dll";
    /// <summary>
    /// Set once in the constructor to whether dllname exists in the application's startup folder.
    /// </summary>
    private bool dllExist;

    #region EventHandler
    /// <summary>
    /// Backing delegates for the public events. The add and remove accessors below replace them
    /// without taking a lock.
    /// </summary>
    private EventHandler MediaChangedEvent;
    private EventHandler StatusChangedEvent;
    private EventHandler MediaErrorOccuredEvent;
    private EventHandler DoubleClickedEvent;
    public event EventHandler MediaChanged
    {
        add
        {
            // Reads the current delegate, builds a combined copy, and installs it only if the
            // field still holds what was read. If another thread changed the field in between,
            // CompareExchange returns the newer value and the loop retries with it. Delegates are
            // immutable, so a raise that already read the old value is not affected.
            EventHandler handler = this.MediaChangedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaChangedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
        remove
        {
            // Same retry loop using Delegate.Remove; removing a handler that was never added
            // leaves the list as it was.
            EventHandler handler = this.MediaChangedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaChangedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
    }
    public event EventHandler StatusChanged
    {
        add
        {
            EventHandler handler = this.StatusChangedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.StatusChangedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
        remove
        {
            EventHandler handler = this.StatusChangedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.StatusChangedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
    }
    public event EventHandler MediaErrorOccured
    {
        add
        {
            EventHandler handler = this.MediaErrorOccuredEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaErrorOccuredEvent, value2, handler2);
            }
            while (handler != handler2);
        }
        remove
        {
            EventHandler handler = this.MediaErrorOccuredEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaErrorOccuredEvent, value2, handler2);
            }
            while (handler != handler2);
        }
    }
    /// <summary>
    /// DoubleClicked is raised only from PlayerDoubleClicked, which the constructor wires to the
    /// DSP backend alone; in WMP mode a double click reaches the host as a window message instead.
    /// </summary>
    public event EventHandler DoubleClicked
    {
        add
        {
            EventHandler handler = this.DoubleClickedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.DoubleClickedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
        remove
        {
            EventHandler handler = this.DoubleClickedEvent;
            EventHandler handler2;
            do
            {
                handler2 = handler;
                EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                handler = Interlocked.CompareExchange<EventHandler>(ref this.DoubleClickedEvent, value2, handler2);
            }
            while (handler != handler2);
        }
    }
    #endregion

    #region property
    /// <summary>
    /// Setting this changes only which field the forwarding members read; it does not create or
    /// swap a backend.
    /// </summary>
    public PLAYER_MODE PlayerMode
    {
        get { return playerMode; }
        set { playerMode = value; }
    }
    /// <returns>動画の長さ(秒)</returns>
    public double MediaLength
    {
        get
        {
            // Every forwarding member follows this switch: WMP goes to wmPlayer, and any other
            // value falls through to dsPlayer.
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.MediaLength;
                default:
                    return dsPlayer.MediaLength;
            }
        }
    }
    public double PlayPosition
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.PlayPosition;
                default:
                    return dsPlayer.PlayPosition;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.PlayPosition = value;
                    return;
                default:
                    dsPlayer.PlayPosition = value;
                    return;
            }
        }
    }
    /// <summary>
    /// 再生速度倍率を指定する
    /// </summary>
    public double Rate
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.Rate;
                default:
                    return dsPlayer.Rate;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.Rate = value;
                    return;
                default:
                    dsPlayer.Rate = value;
                    return;
            }
        }
    }
    /// <summary>
    /// 0-100まで
    /// </summary>
    public double Volume
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.Volume;
                default:
                    return dsPlayer.Volume;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.Volume = value;
                    return;
                default:
                    dsPlayer.Volume = value;
                    return;
            }
        }
    }
    public int CurrentIndex
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.CurrentIndex;
                default:
                    return dsPlayer.CurrentIndex;
            }
        }
    }
    public int PlayListCount
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.Count;
                default:
                    return dsPlayer.Count;
            }
        }
    }
    /// <summary>
    /// X座標の画面中心の比率
    /// </summary>
    public double CenterRateX
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.CenterRateX;
                default:
                    return dsPlayer.CenterRateX;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.CenterRateX = value;
                    return;
                default:
                    dsPlayer.CenterRateX = value;
                    return;
            }
        }
    }
    /// <summary>
    /// Y座標の画面中心の比率
    /// </summary>
    public double CenterRateY
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.CenterRateY;
                default:
                    return dsPlayer.CenterRateY;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.CenterRateY = value;
                    return;
                default:
                    dsPlayer.CenterRateY = value;
                    return;
            }
        }
    }
    /// <summary>
    /// 動画の拡大率
    /// </summary>
    public int Multi
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.Multi;
                default:
                    return dsPlayer.Multi;
            }
        }
        set
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.Multi = value;
                    return;
                default:
                    dsPlayer.Multi = value;
                    return;
            }
        }
    }
    public string FilePath
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.FilePath;
                default:
                    return dsPlayer.FilePath;
            }
        }
    }
    public PLAYSTATE PlayState
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    // The two PLAYSTATE enums declare their members in the same order, so the cast
                    // maps by value: STOPPED 0, PAUSED 1, PLAYING 2, UNLOAD 3.
                    return (PLAYSTATE)wmPlayer.PlayState;
                default:
                    return (PLAYSTATE)dsPlayer.PlayState;
            }
        }
    }
    public bool IsFocused
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.Focused;
                default:
                    // In DSP mode the outer form's own focus also counts, so focus on either the
                    // backend or this form reports true.
                    return (dsPlayer.Focused || this.Focused);
            }
        }
    }
    public bool FullScreen
    {
        get
        {
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    return wmPlayer.FullScreen;
                default:
                    return dsPlayer.FullScreen;
            }
        }
        set
        {
            // Entering full screen is refused while stopped or unloaded, and the call returns
            // without touching the backend; leaving full screen is always forwarded.
            if (value)
            {
                if (PlayState == PLAYSTATE.STOPPED || PlayState == PLAYSTATE.UNLOAD)
                {
                    return;
                }
            }
            switch (playerMode)
            {
                case PLAYER_MODE.WMP:
                    wmPlayer.FullScreen = value;
                    return;
                default:
                    dsPlayer.FullScreen = value;
                    return;
            }
        }
    }
    #endregion

    #region 関数
    /// <summary>
    /// Recomputes where the backend draws the video inside its area from the current zoom and
    /// centre ratios.
    /// </summary>
    public void SetDrawPosition()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.SetDrawPosition();
                return;
            default:
                dsPlayer.SetDrawPosition();
                return;
        }
    }
    public Size VideoSize()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                return wmPlayer.VideoSize();
            default:
                return dsPlayer.VideoSize();
        }
    }
    public void Play()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Play();
                return;
            default:
                dsPlayer.Play();
                return;
        }
    }
    public void Pause()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Pause();
                return;
            default:
                dsPlayer.Pause();
                return;
        }
    }
    /// <summary>
    /// Starts the playlist item at index and seeks to pos seconds, 0 meaning the start.
    /// </summary>
    public void Play(int index, double pos = 0)
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Play(index, pos);
                return;
            default:
                dsPlayer.Play(index, pos);
                return;
        }
    }
    public void Stop()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Stop();
                return;
            default:
                dsPlayer.Stop();
                return;
        }
    }
    /// <summary>
    /// コマ送り
    /// </summary>
    public void Fwd()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Fwd();
                return;
            default:
                dsPlayer.Fwd();
                return;
        }
    }
    /// <summary>
    /// コマ戻し
    /// </summary>
    public void Bwd()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Bwd();
                return;
            default:
                dsPlayer.Bwd();
                return;
        }
    }
    public void Next()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Next();
                return;
            default:
                dsPlayer.Next();
                return;
        }
    }
    public void Prev()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.Prev();
                return;
            default:
                dsPlayer.Prev();
                return;
        }
    }
    /// <summary>
    /// With clear set to true, the backend's list is emptied before filePath is added.
    /// </summary>
    public void AddPlaylist(string filePath, bool clear = false)
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.AddPlaylist(filePath, clear);
                return;
            default:
                dsPlayer.AddPlaylist(filePath, clear);
                return;
        }
    }
    public void AddPlaylist(List<string> filePaths, bool clear = false)
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.AddPlaylist(filePaths, clear);
                return;
            default:
                dsPlayer.AddPlaylist(filePaths, clear);
                return;
        }
    }
    public void ClearPlayList()
    {
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer.ClearPlayList();
                return;
            default:
                dsPlayer.ClearPlayList();
                return;
        }
    }
    #endregion

    #region Win32API
    /// <summary>
    /// Delivers the message synchronously and returns the target window's result; both handles are
    /// narrowed to int.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageA")]
    private static extern int SendMessage(int hwnd, int msg, int wParam, int lParam);
    #endregion

    #region 非公開関数
    //ダブルクリックをフォワード
    protected override void WndProc(ref Message m)
    {
        // A double click on this form is not handled here. It is sent to Parent, the host control
        // the constructor added this form to, and base.WndProc is skipped for it.
        if (m.Msg == (int)WM.WM_LBUTTONDBLCLK)
        {
            SendMessage((int)this.Parent.Handle, (int)WM.WM_LBUTTONDBLCLK, 9999, 9999);
        }
        else
        {
            base.WndProc(ref m);
        }
    }
    /// <summary>
    /// Fits a 16:9 panel inside the client area and centres it. For a 1000x500 client, w =
    /// min(1000, 500*16/9 = 888) = 888 and h = min(500, 1000*9/16 = 562) = 500, so the panel is
    /// 888x500 at (56, 0).
    /// </summary>
    private void VideoPlayer_SizeChanged(object sender, EventArgs e)
    {
        int w = Math.Min(this.ClientSize.Width, this.ClientSize.Height * 16 / 9);
        int h = Math.Min(this.ClientSize.Height, this.ClientSize.Width * 9 / 16);
        playerPanel.Size = new Size(w, h);
        playerPanel.Location = new Point((this.ClientSize.Width - playerPanel.Width) / 2, (this.ClientSize.Height - playerPanel.Height) / 2);
        // Called after the panel is resized so the backend redraws against the new bounds.
        SetDrawPosition();
    }
    /// <summary>
    /// The four handlers below raise the public events again with this as the sender, so
    /// subscribers see the VideoPlayer rather than the backend that fired.
    /// </summary>
    private void PlayerMediaChanged(object sender, EventArgs e)
    {
        if (MediaChangedEvent != null)
        {
            MediaChangedEvent(this, e);
        }
    }
    private void PlayerDoubleClicked(object sender, EventArgs e)
    {
        if (DoubleClickedEvent != null)
        {
            DoubleClickedEvent(this, e);
        }
    }
    private void PlayerStatusChanged(object sender, EventArgs e)
    {
        if (StatusChangedEvent != null)
        {
            StatusChangedEvent(this, e);
        }
    }
    private void PlayerMediaErrorOccured(object sender, EventArgs e)
    {
        if (MediaErrorOccuredEvent != null)
        {
            MediaErrorOccuredEvent(this, e);
        }
    }
    #endregion

    public enum PLAYER_MODE
    {
        WMP,
        DSP,
    }
    /// <summary>
    /// Member order must stay in step with WMPlayer.PLAYSTATE, because PlayState converts between
    /// the two by numeric cast.
    /// </summary>
    public enum PLAYSTATE
    {
        STOPPED,
        PAUSED,
        PLAYING,
        UNLOAD,
    }
    /// <summary>
    /// Entries after WM_APP count upward from 0x8000: WM_GRAPHNOTIFY is 0x8001, WM_MEDIASTOP
    /// 0x8002, WM_MEDIACHANGE 0x8003 and WM_STATUSCHANGE 0x8004.
    /// </summary>
    public enum WM : uint
    {
        WM_KEYDOWN = 0x100,
        WM_LBUTTONDOWN = 0x201,
        WM_LBUTTONUP = 0x202,
        WM_LBUTTONDBLCLK = 0x203,
        WM_APP = 0x8000,
        WM_GRAPHNOTIFY,
        WM_MEDIASTOP,
        WM_MEDIACHANGE,
        WM_STATUSCHANGE,
    }
    /// <summary>
    /// Backend around the AxWindowsMediaPlayer control, embedded as a borderless child form that
    /// fills the control handed to its constructor. It implements IMessageFilter so that it sees
    /// input messages for the whole application.
    /// </summary>
    public class WMPlayer : Form, IMessageFilter
    {
        #region 定数
        private const int LPARAM_LIST_LAST = 0;
        private const int LPARAM_FILE_LAST = 1;
        private const int LPARAM_USER_STOP = 2;

        private const int EC_COMPLETE = 0x01;
        private const int EC_USERABORT = 0x02;

        private const int WS_CHILD = 0x40000000;

        private const int VIDEO_LOAD_TIMEOUT = 5000;
        /// <summary>
        /// Polling period in milliseconds for Timer_Tick, which detects playlist item changes; a
        /// change is reported at most this long after it happens.
        /// </summary>
        private const int TIMER_INTERVAL = 50;

        private const double SEEK_MARGIN = 0.001;
        #endregion

        #region Win32API
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        private static extern int SendMessage(int hwnd, int msg, int wParam, int lParam);
        #endregion

        #region EventHandler
        private EventHandler MediaChangedEvent;
        private EventHandler StatusChangedEvent;
        private EventHandler MediaErrorOccuredEvent;
        public event EventHandler MediaChanged
        {
            add
            {
                EventHandler handler = this.MediaChangedEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaChangedEvent, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.MediaChangedEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaChangedEvent, value2, handler2);
                }
                while (handler != handler2);
            }
        }
        public event EventHandler StatusChanged
        {
            add
            {
                EventHandler handler = this.StatusChangedEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.StatusChangedEvent, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.StatusChangedEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.StatusChangedEvent, value2, handler2);
                }
                while (handler != handler2);
            }
        }
        public event EventHandler MediaErrorOccured
        {
            add
            {
                EventHandler handler = this.MediaErrorOccuredEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaErrorOccuredEvent, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.MediaErrorOccuredEvent;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.MediaErrorOccuredEvent, value2, handler2);
                }
                while (handler != handler2);
            }
        }
        #endregion

        #region メンバ変数
        /// <summary>
        /// Paths in the order they were added. The list is kept index-aligned with the control's
        /// currentPlaylist, because Play(int, double) checks its bounds against this list and then
        /// indexes currentPlaylist.
        /// </summary>
        private List<string> playList;
        /// <summary>
        /// Host control that this form docks into; double clicks outside full screen are re-sent to
        /// its handle.
        /// </summary>
        private Control control;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Index last reported by Timer_Tick. It starts at -1 and is reset to -1 by ClearPlayList,
        /// so an empty list raises no change, while the first item played afterwards does.
        /// </summary>
        private int previous = -1;
        /// <summary>
        /// Returned by PlayState for player states it does not map. It is only ever set to UNLOAD,
        /// both here and in ClearPlayList.
        /// </summary>
        private PLAYSTATE previousState = PLAYSTATE.UNLOAD;
        /// <summary>
        /// Fraction of the zoomed video width to centre on; 0.5 is the middle. CenterRateY does the
        /// same vertically.
        /// </summary>
        private double centerRateX = 0.5;
        private double centerRateY = 0.5;
        /// <summary>
        /// Integer zoom factor; 1 shows the whole video, and 2 makes the media control twice the
        /// form's size in each direction.
        /// </summary>
        private int multi = 1;

        private Point location;
        private Size size;
        /// <summary>
        /// Requested playback rate. It is kept here because Play and Play(int, double) apply it
        /// again after starting, so a rate set while stopped still takes effect.
        /// </summary>
        private double speed;

        private AxWMPLib.AxWindowsMediaPlayer mediaPlayer;

        /// <summary>
        /// Separate player object used only to read durations, so that probing a file does not
        /// change the on-screen control's playlist or position.
        /// </summary>
        private WMPLib.WindowsMediaPlayer wmp = new WMPLib.WindowsMediaPlayerClass();
        #endregion

        /// <summary>
        /// Same member order as VideoPlayer.PLAYSTATE, which the outer class relies on when it
        /// casts between them.
        /// </summary>
        public enum PLAYSTATE
        {
            STOPPED,
            PAUSED,
            PLAYING,
            UNLOAD,
        }
        public enum WM : uint
        {
            WM_KEYDOWN = 0x100,
            WM_LBUTTONDOWN = 0x201,
            WM_LBUTTONUP = 0x202,
            WM_LBUTTONDBLCLK = 0x203,
            WM_APP = 0x8000,
            WM_GRAPHNOTIFY,
            WM_MEDIASTOP,
            WM_MEDIACHANGE,
            WM_STATUSCHANGE,
        }
        public enum WindowStyle
        {
            WS_HSCROLL = 0x00100000,   //水平スクロール
            WS_VSCROLL = 0x00200000,   //垂直スクロール
            WS_DLGFRAME = 0x00400000,   // 二重枠
            WS_BORDER = 0x00800000,   //単一枠
            WS_CAPTION = (WS_BORDER | WS_DLGFRAME),    //タイトル付き
            WS_CHILD = 0x40000000,   //子ウィンドウ
        }


        /// <summary>
        /// Embeds this form in control before configuring the media control and docks it to fill.
        /// It then starts the polling timer and registers the application-wide message filter.
        /// </summary>
        public WMPlayer(Control control)
        {
            InitializeComponent();

            FormBorderStyle = FormBorderStyle.None;
            TopLevel = false;
            this.BringToFront();
            control.Controls.Add(this);
            this.Visible = true;
            this.Dock = DockStyle.Fill;

            playList = new List<string>();

            // The timer starts running immediately, so Timer_Tick polls even before anything is
            // added to the playlist.
            timer.Interval = TIMER_INTERVAL;
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();

            // uiMode none and the disabled context menu hide the control's own interface.
            // stretchToFit makes the video fill whatever bounds SetDrawPosition gives the control,
            // which the zoom relies on.
            mediaPlayer.settings.autoStart = true;
            mediaPlayer.enableContextMenu = false;
            mediaPlayer.stretchToFit = true;
            mediaPlayer.settings.playCount = 1;
            mediaPlayer.uiMode = "none";
            mediaPlayer.Location = new Point(0, 0);
            mediaPlayer.Size = this.Size;
            // Errors and status changes from the control are routed into this class's handlers;
            // status changes travel on as a window message to WndProc.
            mediaPlayer.MediaError += new AxWMPLib._WMPOCXEvents_MediaErrorEventHandler(Media_Error);
            mediaPlayer.StatusChange += new EventHandler(Status_Change);
            mediaPlayer.Visible = true;
            mediaPlayer.BringToFront();

            // The filter stays registered until the player is disposed, so full-screen exit works
            // from any window.
            Application.AddMessageFilter(this);

            this.control = control;
            this.location = new Point(0, 0);
            this.size = this.control.Size;
            this.speed = 1.0;
        }

        ~WMPlayer()
        {
            Dispose(false);
        }
        /// <summary>
        /// Also called from the finalizer with false. Dispose suppresses the finalizer, so the
        /// timer and the message filter are released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            timer.Stop();
            playList.Clear();
            timer.Dispose();
            Application.RemoveMessageFilter(this);
            base.Dispose(disposing);
        }


        #region property
        /// <returns>動画の長さ(秒)</returns>
        public double MediaLength
        {
            get
            {
                // Returns 0 when no playlist entry matches the current media or when any step
                // throws. When the current media is missing or reports a duration of 0, the length
                // is read by opening the file through the separate wmp object instead.
                try
                {
                    if (this.FilePath == string.Empty)
                    {
                        return 0;
                    }
                    if (mediaPlayer.currentMedia == null || mediaPlayer.currentMedia.duration == 0)
                    {
                        WMPLib.IWMPMedia MediaInfo = wmp.newMedia(this.FilePath);
                        return MediaInfo.duration;
                    }
                    else
                    {
                        return mediaPlayer.currentMedia.duration;
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }
        public double PlayPosition
        {
            get
            {
                // Position in seconds, read directly from the control; the setter goes through
                // Seek.
                return mediaPlayer.Ctlcontrols.currentPosition;
            }
            set
            {
                Seek(value);
            }
        }
        /// <summary>
        /// 再生速度倍率を指定する
        /// </summary>
        public double Rate
        {
            get
            {
                // Returns the stored speed, not the control's live rate setting.
                return speed;
            }
            set
            {
                SetRate(value);
            }
        }
        /// <summary>
        /// 0-100まで
        /// </summary>
        public double Volume
        {
            get
            {
                return this.GetVolumePercentage();
            }
            set
            {
                SetVolumePercentage(value);
            }
        }
        public int CurrentIndex
        {
            get
            {
                // Linear search comparing each stored path with the current media's sourceURL. The
                // first match wins, so a path added twice always resolves to its earlier index,
                // and -1 means nothing matched.
                int result = -1;
                for (int i = 0; i < this.playList.Count; i++)
                {
                    if (playList[i] == mediaPlayer.currentMedia.sourceURL)
                    {
                        result = i;
                        break;
                    }
                }
                return result;
            }
        }
        public int Count
        {
            get
            {
                return this.playList.Count;
            }
        }
        /// <summary>
        /// X座標の画面中心の比率
        /// </summary>
        public double CenterRateX
        {
            get
            {
                return this.centerRateX;
            }
            set
            {
                this.centerRateX = value;
            }
        }
        /// <summary>
        /// Y座標の画面中心の比率
        /// </summary>
        public double CenterRateY
        {
            get
            {
                return this.centerRateY;
            }
            set
            {
                this.centerRateY = value;
            }
        }
        /// <summary>
        /// 動画の拡大率
        /// </summary>
        public int Multi
        {
            get
            {
                return this.multi;
            }
            set
            {
                this.multi = value;
            }
        }
        public string FilePath
        {
            get
            {
                // Returns the stored path at the current index, or an empty string when
                // CurrentIndex is -1.
                int index = this.CurrentIndex;
                if (this.CurrentIndex >= 0)
                {
                    return this.playList[this.CurrentIndex];
                }
                return string.Empty;
            }
        }
        public PLAYSTATE PlayState
        {
            get
            {
                // Scanning forward or backward counts as PLAYING. Any WMP state not listed here,
                // such as buffering or transitioning, reports previousState.
                switch (mediaPlayer.playState)
                {
                    case WMPLib.WMPPlayState.wmppsPaused:
                        return PLAYSTATE.PAUSED;
                    case WMPLib.WMPPlayState.wmppsPlaying:
                    case WMPLib.WMPPlayState.wmppsScanForward:
                    case WMPLib.WMPPlayState.wmppsScanReverse:
                        return PLAYSTATE.PLAYING;
                    case WMPLib.WMPPlayState.wmppsStopped:
                        return PLAYSTATE.STOPPED;
                    case WMPLib.WMPPlayState.wmppsUndefined:
                        return PLAYSTATE.UNLOAD;
                    default:
                        return this.previousState;
                }
            }
        }
        public override bool Focused
        {
            get
            {
                // Reports whether the ActiveX control has focus, rather than this form.
                return this.mediaPlayer.Focused;
            }
        }
        public bool FullScreen
        {
            get
            {
                return mediaPlayer.fullScreen;
            }
            set
            {
                // Refuses full screen while stopped or unloaded. Before entering, it resets the
                // control to zoom 1 centred so it covers the form exactly; on leaving, it restores
                // the current zoom and centre.
                if (value)
                {
                    if (this.PlayState == PLAYSTATE.STOPPED || this.PlayState == PLAYSTATE.UNLOAD)
                    {
                        return;
                    }
                    SetDrawPosition(1, 0.5, 0.5);
                }
                else
                {
                    SetDrawPosition();
                }
                // Saves the position before the switch and sets it again afterwards, so playback
                // resumes from the same point.
                double pos = mediaPlayer.Ctlcontrols.currentPosition;
                mediaPlayer.fullScreen = value;
                mediaPlayer.Ctlcontrols.currentPosition = pos;
            }
        }
        #endregion

        /// <summary>
        /// Runs for messages bound for any window in the application. While full screen is on, any
        /// key press or left button press anywhere leaves full screen, and returning true stops
        /// that message from being dispatched.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == (int)WM.WM_KEYDOWN || m.Msg == (int)WM.WM_LBUTTONDOWN)
            {
                if (mediaPlayer.fullScreen)
                {
                    FullScreen = false;
                    return true;
                }
            }
            // Outside full screen, a double click on the video is swallowed and re-sent to the host
            // control. The 9999 wParam and lParam match what the outer form sends, not a real
            // click position.
            if (m.Msg == (int)WM.WM_LBUTTONDBLCLK && !mediaPlayer.fullScreen && this.Contains(Control.FromChildHandle(m.HWnd)))
            {
                SendMessage((int)control.Handle, (int)WM.WM_LBUTTONDBLCLK, 9999, 9999);
                return true;
            }
            return false;
        }

        #region 関数
        /// <summary>
        /// Makes the control multi times the form size and shifts it so the chosen point sits at
        /// the form's centre. For a 400x300 form, multi 2 and centre 0.5: w=800, h=600,
        /// x=min(400-200, 800-400)=200 and y=150, so SetBounds(-200, -150, 800, 600).
        /// </summary>
        public void SetDrawPosition()
        {
            int w = this.Width * multi;
            int h = this.Height * multi;
            int x = Math.Min((int)(w * centerRateX) - this.Width / 2, w - this.Width);
            int y = Math.Min((int)(h * centerRateY) - this.Height / 2, h - this.Height);
            // The Min above stops at the right or bottom edge, and these lines stop at the left or
            // top. With centre 0 at zoom 2, x = min(-200, 400) = -200, which is raised to 0; at
            // zoom 1 both x and y are always 0.
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            //遅いのでSetBoundsを使う
            mediaPlayer.SetBounds(-x, -y, w, h);
        }
        /// <summary>
        /// Same calculation with explicit arguments, leaving the stored multi and centre ratios
        /// unchanged; FullScreen uses it to draw at zoom 1 without forgetting the user's zoom.
        /// </summary>
        public void SetDrawPosition(int multi_, double rateX_, double rateY_)
        {
            int w = this.Width * multi_;
            int h = this.Height * multi_;
            int x = Math.Min((int)(w * rateX_) - this.Width / 2, w - this.Width);
            int y = Math.Min((int)(h * rateY_) - this.Height / 2, h - this.Height);
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            //遅いのでSetBoundsを使う
            mediaPlayer.SetBounds(-x, -y, w, h);
        }
        public void SetVolumePercentage(double percent)
        {
            // The cast truncates toward zero, so 49.9 becomes 49.
            this.mediaPlayer.settings.volume = (int)percent;
        }
        public double GetVolumePercentage()
        {
            return this.mediaPlayer.settings.volume;
        }
        public Size VideoSize()
        {
            // Native pixel size of the current media's source image, not the size at which it is
            // drawn.
            int width = this.mediaPlayer.currentMedia.imageSourceWidth;
            int height = this.mediaPlayer.currentMedia.imageSourceHeight;
            return new Size(width, height);
        }
        /// <summary>
        /// Shows the control and starts playback, then applies the zoom layout and the stored speed
        /// again.
        /// </summary>
        public void Play()
        {
            mediaPlayer.Visible = true;
            mediaPlayer.Ctlcontrols.play();
            SetDrawPosition();
            SetRate();
        }
        public void Pause()
        {
            // Acts as a toggle: playing becomes paused and paused resumes. Stopped and unloaded
            // states are ignored.
            switch (PlayState)
            {
                case PLAYSTATE.PLAYING:
                    // At a rate above 2, the pause is followed by a one-frame step through Fwd.
                    if (mediaPlayer.settings.rate > 2)
                    {
                        mediaPlayer.Ctlcontrols.pause();
                        Fwd();
                    }
                    else
                    {
                        mediaPlayer.Ctlcontrols.pause();
                    }
                    break;
                case PLAYSTATE.PAUSED:
                    mediaPlayer.Ctlcontrols.play();
                    break;
            }
        }
        public void Play(int index, double pos = 0)
        {
            // Does nothing when index is not below the playlist count; otherwise it plays that
            // item, seeks to pos, and applies the layout and speed again.
            if (playList.Count > index)
            {
                mediaPlayer.Ctlcontrols.playItem(mediaPlayer.currentPlaylist[index]);
                mediaPlayer.Ctlcontrols.currentPosition = pos;
                SetDrawPosition();
                SetRate();
            }
        }
        public void Stop()
        {
            // Any exception from the control is swallowed, so ClearPlayList can call this in any
            // state.
            try
            {
                mediaPlayer.Ctlcontrols.stop();
            }
            catch
            {
            }
        }
        public void Fwd()
        {
            // A frame step is taken from the paused state, so playback is paused first when it is
            // not already paused; either way the result is one frame forward and paused.
            if (mediaPlayer.playState != WMPLib.WMPPlayState.wmppsPaused)
            {
                mediaPlayer.Ctlcontrols.pause();
                ((WMPLib.IWMPControls2)mediaPlayer.Ctlcontrols).step(1);
            }
            else
            {
                ((WMPLib.IWMPControls2)mediaPlayer.Ctlcontrols).step(1);
            }
        }
        public void Bwd()
        {
            if (mediaPlayer.playState != WMPLib.WMPPlayState.wmppsPaused)
            {
                mediaPlayer.Ctlcontrols.pause();
                // step goes only forward, so the step back is a seek, as below.
                mediaPlayer.Ctlcontrols.currentPosition = Math.Max(0, mediaPlayer.Ctlcontrols.currentPosition - 1.0 / mediaPlayer.network.encodedFrameRate);
            }
            else
            {
                // One frame back is one over the encoded frame rate, clamped at 0. At 30 fps the
                // step is about 0.033 s, so from 0.02 s the position becomes 0.
                double time = 1.0 / mediaPlayer.network.encodedFrameRate;
                ((WMPLib.IWMPControls2)mediaPlayer.Ctlcontrols).currentPosition = Math.Max(0, mediaPlayer.Ctlcontrols.currentPosition - time);
            }
        }
        public void Next()
        {
            // Stops at the last item. With an empty list, -1 >= -1 also returns without doing
            // anything.
            if (CurrentIndex >= playList.Count - 1)
            {
                return;
            }
            mediaPlayer.Ctlcontrols.next();
        }
        public void Prev()
        {
            if (CurrentIndex < 0)
            {
                return;
            }
            // Restarts the current item when it is the first one or more than 1 second has played;
            // otherwise it moves to the previous item. At index 2, position 0.5 goes back to item
            // 1, while position 3 restarts item 2.
            if (CurrentIndex == 0 || this.PlayPosition > 1)
            {
                mediaPlayer.Ctlcontrols.stop();
                mediaPlayer.Ctlcontrols.play();
            }
            else
            {
                mediaPlayer.Ctlcontrols.previous();
            }
        }
        public void AddPlaylist(string filePath, bool clear = false)
        {
            if (clear)
            {
                ClearPlayList();
            }

            // The path is recorded before the control's item is appended, so both lists grow by
            // one in the same order.
            playList.Add(filePath);

            // When the duration reads 0, including when probing the file throws, a new empty
            // temporary file renamed with an .mp4 extension is appended in place of the path. Its
            // sourceURL matches no stored path, so CurrentIndex is -1 while it plays.
            if (GetVideoLength(filePath) == 0)
            {
                string f = Path.GetTempFileName();
                File.Move(f, f + ".mp4");
                mediaPlayer.currentPlaylist.appendItem(mediaPlayer.newMedia(f + ".mp4"));
            }
            else
            {
                mediaPlayer.currentPlaylist.appendItem(mediaPlayer.newMedia(filePath));
            }
        }
        public void AddPlaylist(List<string> filePaths, bool clear = false)
        {
            if (clear)
            {
                ClearPlayList();
            }

            // All paths are recorded first, then one control item is appended per path in the same
            // order, using the same duration check as the single-path overload.
            playList.AddRange(filePaths);

            foreach (string path in filePaths)
            {
                if (GetVideoLength(path) == 0)
                {
                    string f = Path.GetTempFileName();
                    File.Move(f, f + ".mp4");
                    mediaPlayer.currentPlaylist.appendItem(mediaPlayer.newMedia(f + ".mp4"));
                }
                else
                {
                    mediaPlayer.currentPlaylist.appendItem(mediaPlayer.newMedia(path));
                }
            }
        }
        public void ClearPlayList()
        {
            // Stops playback and empties both lists. A failure while clearing the control's
            // playlist is swallowed, and the polling state is then reset.
            Stop();
            playList.Clear();

            try
            {
                mediaPlayer.currentPlaylist.clear();
            }
            catch
            {
            }
            this.previous = -1;
            this.previousState = PLAYSTATE.UNLOAD;
        }
        #endregion

        #region 非公開関数
        private void Seek(double sec)
        {
            mediaPlayer.Ctlcontrols.currentPosition = sec;
        }
        /// <summary>
        /// Pushes the stored speed into the control; the overload below stores a new speed first.
        /// </summary>
        private void SetRate()
        {
            mediaPlayer.settings.rate = this.speed;
        }
        private void SetRate(double rate)
        {
            this.speed = rate;
            SetRate();
        }
        #endregion

        #region イベント
        private void Media_Error(object sender, AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
        {
            if (MediaErrorOccuredEvent != null)
            {
                // Raised with the control as sender; VideoPlayer raises it again with itself as
                // sender.
                this.MediaErrorOccuredEvent(sender, new EventArgs());
            }
        }
        private void Status_Change(object sender, EventArgs e)
        {
            // Sends a custom message to this form's own handle; WndProc handles it by redrawing
            // and raising StatusChanged.
            SendMessage((int)this.Handle, (int)VideoPlayer.WMPlayer.WM.WM_STATUSCHANGE, 9999, 0);
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Reports an item change only when the polled index differs from the last one seen.
            // Several changes within one 50 ms tick therefore collapse into a single MediaChanged.
            if (previous != CurrentIndex)
            {
                previous = CurrentIndex;
                SendMessage((int)this.Handle, (int)WM.WM_MEDIACHANGE, 9999, 0);
            }
        }
        #endregion

        protected override void WndProc(ref Message m)
        {
            // Turns the custom messages into public events. WM_GRAPHNOTIFY is accepted but does
            // nothing.
            switch (m.Msg)
            {
                case (int)WM.WM_MEDIACHANGE:
                    if (MediaChangedEvent != null)
                    {
                        this.MediaChangedEvent(this, new EventArgs());
                    }
                    break;
                case (int)WM.WM_STATUSCHANGE:

                    // The layout is applied again before subscribers run, so they see the video
                    // already positioned.
                    this.SetDrawPosition();

                    if (this.StatusChangedEvent != null)
                    {
                        this.StatusChangedEvent(this, new EventArgs());
                    }
                    break;
                case (int)WM.WM_GRAPHNOTIFY:
                    break;
            }
            // Every message, including the custom ones handled above, is still passed to the base
            // procedure.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Opens the file through the separate wmp object; any exception gives 0, the same as a
        /// zero duration.
        /// </summary>
        private double GetVideoLength(string path_)
        {
            try
            {
                WMPLib.IWMPMedia MediaInfo = wmp.newMedia(path_);
                return MediaInfo.duration;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Plays the first playlist entry whose path equals filePath and seeks to pos; an unknown
        /// path does nothing.
        /// </summary>
        private void Play(string filePath, double pos)
        {
            if (playList.IndexOf(filePath) >= 0)
            {
                mediaPlayer.Ctlcontrols.playItem(mediaPlayer.currentPlaylist[playList.IndexOf(filePath)]);
                mediaPlayer.Ctlcontrols.currentPosition = pos;
            }
        }

        /// <summary>
        /// Recomputes the zoom layout when the form resizes.
        /// </summary>
        private void DSPlayer_Resize(object sender, EventArgs e)
        {
            this.SetDrawPosition();
        }

        /// <summary>
        /// Creates the media control and loads its stored ActiveX state from the resources. It adds
        /// the control to this black, borderless form, with a 290x268 starting size that the
        /// constructor's docking replaces.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoPlayer.WMPlayer));
            this.mediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            ((System.ComponentModel.ISupportInitialize)(this.mediaPlayer)).BeginInit();
            this.SuspendLayout();
            // 
            // mediaPlayer
            // 
            this.mediaPlayer.Enabled = true;
            this.mediaPlayer.Location = new System.Drawing.Point(0, 0);
            this.mediaPlayer.Margin = new System.Windows.Forms.Padding(0);
            this.mediaPlayer.Name = "mediaPlayer";
            this.mediaPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("mediaPlayer.OcxState")));
            this.mediaPlayer.Size = new System.Drawing.Size(290, 268);
            this.mediaPlayer.TabIndex = 0;
            // 
            // WMPlayer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(290, 268);
            this.Controls.Add(this.mediaPlayer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "M_VideoPlayer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "M_VideoPlayer";
            ((System.ComponentModel.ISupportInitialize)(this.mediaPlayer)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Hooks SizeChanged only after ClientSize is set, so the 16:9 layout does not run before a
    /// backend exists.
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
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Disposes the components container when disposing is true; the backend forms are children of
    /// the panel, which is in this form's controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the panel first, because either backend docks itself into it. The backend is created
    /// and wired before the form is sized and docked, since those steps raise SizeChanged, which
    /// calls SetDrawPosition on the backend.
    /// </summary>
    public VideoPlayer(Control control, PLAYER_MODE playerMode_)
    {
        InitializeComponent();

        this.BackColor = System.Drawing.Color.Black;

        this.dllExist = System.IO.File.Exists(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, dllname));

        playerPanel = new Panel();
        this.Controls.Add(playerPanel);

        this.playerMode = playerMode_;
        // Exactly one backend is created. Only the DSP branch subscribes to a double-click event;
        // the WMP backend forwards double clicks through window messages.
        switch (playerMode)
        {
            case PLAYER_MODE.WMP:
                wmPlayer = new WMPlayer(playerPanel);
                this.wmPlayer.MediaChanged += new EventHandler(this.PlayerMediaChanged);
                this.wmPlayer.StatusChanged += new EventHandler(this.PlayerStatusChanged);
                this.wmPlayer.MediaErrorOccured += new EventHandler(this.PlayerMediaErrorOccured);
                break;
            default:
                this.dsPlayer = new DSP(playerPanel);
                this.dsPlayer.MediaChanged += new EventHandler(this.PlayerMediaChanged);
                this.dsPlayer.StatusChanged += new EventHandler(this.PlayerStatusChanged);
                this.dsPlayer.MediaErrorOccured += new EventHandler(this.PlayerMediaErrorOccured);
                this.dsPlayer.MouseDoubleClicked += new EventHandler(this.PlayerDoubleClicked);
                break;
        }
        // Made a borderless child, then added to the host and sized to it; Dock Fill keeps it
        // matching the host afterwards.
        this.TopLevel = false;
        this.FormBorderStyle = FormBorderStyle.None;
        control.Controls.Add(this);
        this.Size = control.Size;
        this.Dock = DockStyle.Fill;
        this.Show();
    }
}
