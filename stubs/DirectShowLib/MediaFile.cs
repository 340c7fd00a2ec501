// Stand-in for DirectShow: what its splitter and renderers learn of a file, read here with
// ffprobe and ffmpeg from Debian's ffmpeg package.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace DirectShowLib
{
	internal class MediaFile
	{
		public readonly string Path;
		public double Duration;
		public bool HasVideo;
		public bool HasAudio;
		// Of the first video stream.
		public int Width;
		public int Height;
		public double FrameRate;

		private MediaFile(string path)
		{
			this.Path = path;
		}

		public bool HasStreams
		{
			get { return this.HasVideo || this.HasAudio; }
		}

		// A file that ffprobe can't read has no streams.
		public static MediaFile Probe(string path)
		{
			MediaFile media = new MediaFile(path);
			string output = Encoding.UTF8.GetString(Run("ffprobe", "-v quiet -show_entries format=duration:stream=codec_type,width,height,avg_frame_rate -of default=noprint_wrappers=1 " + Quote(path)));
			bool firstVideo = false;

			foreach (string line in output.Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq < 0)
					continue;

				string value = line.Substring(eq + 1).Trim();
				switch (line.Substring(0, eq))
				{
					case "codec_type":
						firstVideo = (value == "video") && !media.HasVideo;
						media.HasVideo |= (value == "video");
						media.HasAudio |= (value == "audio");
						break;
					case "width":
						if (firstVideo)
							int.TryParse(value, out media.Width);
						break;
					case "height":
						if (firstVideo)
							int.TryParse(value, out media.Height);
						break;
					case "avg_frame_rate":
						// A fraction such as 25/1 or 30000/1001.
						string[] parts = value.Split('/');
						double num, den;
						if (firstVideo && parts.Length == 2 && ParseDouble(parts[0], out num) && ParseDouble(parts[1], out den) && den != 0.0)
							media.FrameRate = num / den;
						break;
					case "duration":
						ParseDouble(value, out media.Duration);
						break;
				}
			}

			return media;
		}

		// The frame at the position as a packed DIB: a 40-byte header, then bottom-up 24-bit rows.
		// Null when there is no frame there.
		public byte[] Frame(double position)
		{
			string args = string.Format(CultureInfo.InvariantCulture, "-v quiet -ss {0:0.000} -i {1} -frames:v 1 -f image2pipe -vcodec bmp -pix_fmt bgr24 -", position, Quote(this.Path));
			byte[] bmp = Run("ffmpeg", args);

			// ffmpeg writes a BMP file: a 14-byte file header before the DIB.
			const int FILE_HEADER = 14;
			if (bmp.Length <= FILE_HEADER)
				return null;

			byte[] dib = new byte[bmp.Length - FILE_HEADER];
			Array.Copy(bmp, FILE_HEADER, dib, 0, dib.Length);
			return dib;
		}

		private static bool ParseDouble(string s, out double value)
		{
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		private static string Quote(string path)
		{
			return "\"" + path.Replace("\"", "\\\"") + "\"";
		}

		private static byte[] Run(string program, string arguments)
		{
			using (Process ps = new Process())
			{
				ps.StartInfo.FileName = program;
				ps.StartInfo.Arguments = arguments;
				ps.StartInfo.UseShellExecute = false;
				ps.StartInfo.RedirectStandardOutput = true;
				ps.Start();

				using (MemoryStream ms = new MemoryStream())
				{
					ps.StandardOutput.BaseStream.CopyTo(ms);
					ps.WaitForExit();
					return ms.ToArray();
				}
			}
		}
	}
}
