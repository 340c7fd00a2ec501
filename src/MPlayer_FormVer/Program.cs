/*
 * Runs the main form on an STA thread, passing it the command-line paths.
 */
using System;
using System.Windows.Forms;

namespace MPlayer_FormVer
{
    static class Program
    {
        // 引数の動画ファイルを順に再生する
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args));
        }
    }
}
