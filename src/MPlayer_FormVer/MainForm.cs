/*
 * Builds the main window, reads the saved settings into the settings object, and hands them to a
 * VideoPlayer together with the command-line files as its playlist. The constructor only sets
 * things up and wires the handlers. Playback starts from Shown, a resize is wrapped in MoveBegin
 * and MoveEnd calls, and a double click on the player sets full screen. On closing, the player's
 * volume is stored back into the same settings object and written out, so the settings are read
 * once and written once per run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DsPlayer;

namespace MPlayer_FormVer
{
    public class MainForm : Form
    {
        public static MainForm Instance;

        private XmlParser.Settings settings;
        private VideoPlayer player;

        public MainForm(string[] files)
        {
            // Set before anything else in the constructor, so a later MainForm would replace this
            // one as Instance.
            MainForm.Instance = this;
            // settings.xml とログの置き場所 (ユーザーごと)
            this.AppFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MPlayer_FormVer");

            this.Text = "MPlayer_FormVer";
            this.ClientSize = new Size(640, 360);

            // Missing or malformed settings give the defaults.
            new XmlParser().ReadXml(ref this.settings);

            // The stored DebugOut number is cast straight to the enum, and AppFilesPath is the
            // folder the log writer is given.
            this.player = new VideoPlayer(this, (LogWriter.OUTPUT_DEST)this.settings.DebugOut, this.AppFilesPath, this.settings.VRender);
            this.player.Volume = this.settings.Volume;
            foreach (string file in files)
            {
                // Each argument is queued in the order given; an empty array leaves the playlist
                // untouched.
                this.player.AddPlaylist(file);
            }

            this.player.DoubleClicked += new EventHandler(this.Player_DoubleClicked);
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.ResizeBegin += new EventHandler(this.MainForm_ResizeBegin);
            this.ResizeEnd += new EventHandler(this.MainForm_ResizeEnd);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
        }

        public string AppFilesPath { get; private set; }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Play is called here rather than in the constructor, so the form has been created and
            // displayed by the time playback starts.
            this.player.Play();
        }

        // ドラッグ中は再生を止める
        private void MainForm_ResizeBegin(object sender, EventArgs e)
        {
            this.player.MoveBegin(this);
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
            this.player.MoveEnd(this);
        }

        // The full-screen window closes itself on a click or a key.
        private void Player_DoubleClicked(object sender, EventArgs e)
        {
            this.player.FullScreen = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Rounded, so 50 stays 50 across runs.
            this.settings.Volume = (int)Math.Round(this.player.Volume);
            new XmlParser().WriteXml(this.settings);
        }
    }
}
