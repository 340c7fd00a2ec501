/*
 * Saves and loads application settings as XML in settings.xml under
 * MainForm.Instance.AppFilesPath, using DataContractSerializer. ReadXml replaces the caller's
 * Settings reference with the deserialized object. If opening or parsing fails, it uses a new
 * default instance instead. WriteXml creates the folder if needed and overwrites the whole file,
 * logging failures to the console instead of throwing. Settings holds the stored values and their
 * read-only defaults. Its deserialization hook seeds every field from a new instance, so a partial
 * file still yields complete settings.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.IO.Compression;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace MPlayer_FormVer
{
    public class XmlParser
    {

        private string xmlFilePath;
        private string xmlFileName = "settings.xml";

        public XmlParser()
        {
            // The path is fixed here, so MainForm.Instance must already exist when the parser is
            // built, and a later change to AppFilesPath is not picked up.
            this.xmlFilePath = Path.Combine(MainForm.Instance.AppFilesPath, xmlFileName);
        }

        public void ReadXml(ref Settings sp)
        {
            //===========================================================
            // XMLからアプリケーション設定を読み込む
            //===========================================================
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Settings));
                using (FileStream fs = File.OpenRead(xmlFilePath))
                {
                    // DataContractSerializer does not run the Settings constructor; Settings takes
                    // its defaults in OnDeserializing, so a member missing from the file keeps them.
                    sp = (Settings)serializer.ReadObject(fs);
                }
            }
            catch
            {
                Console.WriteLine("アプリケーション設定の読み取りに失敗");
                // A missing file, an unreadable stream and malformed XML all end here, so the
                // caller always gets a usable object rather than null or a half-read one.
                sp = new Settings();
                return;
            }
        }

        public void WriteXml(Settings sp)
        {
            //===========================================================
            // アプリケーション設定をXMLに書き込む
            //===========================================================
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Settings));

                // ディレクトリが存在しない場合は作成する
                if (!Directory.Exists(Path.GetDirectoryName(xmlFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlFilePath));
                }
                // FileMode.Create truncates an existing file, so a shorter document leaves no
                // trailing bytes from the previous save.
                using (FileStream fs = new FileStream(xmlFilePath, FileMode.Create, FileAccess.Write))
                {
                    serializer.WriteObject(fs, sp);
                }
            }
            catch
            {
                // The error is swallowed, so the caller cannot tell whether the save succeeded.
                Console.WriteLine("アプリケーション設定の保存に失敗");
            }
        }


        public struct XmlSettings
        {
            public string KeyName;  //設定名
            public string KeyValue; //値
        }

        [DataContractAttribute]
        public class Settings
        {
            /// <summary>
            /// These readonly defaults are set when the constructor runs, and copied in by
            /// OnDeserializing before a read.
            /// </summary>
            public readonly int DefaultDebugOut;
            /// <summary>
            /// DefaultDebugOut and DefaultVRender have no initializer, so both defaults are 0.
            /// </summary>
            public readonly int DefaultVRender;
            public readonly int DefaultMapZoomLV = 13;
            public readonly int DefaultMaxThumbCache = 5000;
            /// <summary>
            /// Convert.ToBoolean(1) is true, so the default is mile/h by the note beside it.
            /// </summary>
            public readonly bool DefaultSpeedUnit = Convert.ToBoolean(1);     //0:km/h 1:mile/h
            public readonly int DefaultVolume = 50;

            //デフォルト値を設定
            public Settings()
            {
                // The chained assignment sets all three URLs to the empty string.
                MapURL = OpenLayersTileURL = IndirectFileURL = string.Empty;
                MapZoomLv = DefaultMapZoomLV;
                MaxThumbCache = DefaultMaxThumbCache;
                BackupPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                // en-US with user overrides turned off gives LCID 1033.
                LCID = new CultureInfo("en-US", false).LCID;
                SpeedUnit = DefaultSpeedUnit;
                Volume = DefaultVolume;
                DebugOut = DefaultDebugOut;
                VRender = DefaultVRender;
            }

            // DataContractSerializer makes the object without the constructor: take every field
            // of a new Settings first, so what the file lacks keeps its default.
            [OnDeserializing]
            private void OnDeserializing(StreamingContext context)
            {
                Settings defaults = new Settings();
                // Public and non-public instance fields include the compiler backing fields of the
                // properties below, so every property value comes from the constructor as well.
                // Members read from the file are assigned after this hook. For example, a file
                // holding only Volume 80 yields MapZoomLv 13 and Volume 80.
                foreach (FieldInfo field in typeof(Settings).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    field.SetValue(this, field.GetValue(defaults));
                }
            }

            [DataMember]
            public string IndirectFileURL { get; set; }     // mp4にエンコードする直リンクファイルのURLアドレス
            [DataMember]
            public string MapURL { get; set; }              // Googleマップの緯度経度
            [DataMember]
            public string OpenLayersTileURL { get; set; }   // OpenLayersタイル画像のURLアドレス
            [DataMember]
            public int MapZoomLv { get; set; }             // Googleマップのズーム値を保存する
            [DataMember]
            public int MaxThumbCache { get; set; }         // サムネイルキャッシュの保存の最大数
            [DataMember]
            public string BackupPath { get; set; }         // サムネイル画像のバックアップパス
            [DataMember]
            public int LCID { get; set; }                  // UIロケールID
            [DataMember]
            public bool SpeedUnit { get; set; }            // 速度単位の切り替え
            [DataMember]
            public int Volume { get; set; }                // スライダーの音量を保存する
            [DataMember]
            public int DebugOut { get; set; }              // デバッグ画面出力を保存する
            [DataMember]
            public int VRender { get; set; }
            /// <summary>
            /// The constructor does not set UpdUrl, so it stays null unless the file supplies it.
            /// </summary>
            [DataMember]
            public string UpdUrl { get; set; }             // Update check URL
        }
    }
}
