// Stand-in for DirectShow's filters on a machine with the LAV filters installed: a file source,
// the splitter, the decoders and the renderers, with their pins. Nothing is decoded or shown; each
// filter knows the file whose data would reach it, and the renderers answer from that file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public abstract class BaseFilter : IBaseFilter
	{
		internal string Name;
		internal readonly List<Pin> Pins = new List<Pin>();
		internal FilterGraph Graph;
		internal FilterState State;
		// The file whose data reaches this filter, handed downstream on each connection.
		internal MediaFile Media;

		internal BaseFilter(string name)
		{
			this.Name = name;
		}

		public int Stop()
		{
			this.State = FilterState.Stopped;
			return HResult.S_OK;
		}

		public int GetState(int dwMilliSecsTimeout, out FilterState filtState)
		{
			filtState = this.State;
			return HResult.S_OK;
		}

		/// <summary>
		/// The stub reports the .NET type's GUID, not the registered CLSID that a DirectShow filter
		/// returns.
		/// </summary>
		public int GetClassID(out Guid pClassID)
		{
			pClassID = this.GetType().GUID;
			return HResult.S_OK;
		}

		public int EnumPins(out IEnumPins ppEnum)
		{
			ppEnum = new PinEnum(this.Pins.ToArray());
			return HResult.S_OK;
		}

		public int QueryFilterInfo(out FilterInfo pInfo)
		{
			pInfo.achName = this.Name;
			return HResult.S_OK;
		}

		// Called before an input pin of this filter is joined to the upstream output; non-zero refuses.
		internal virtual int Accept(Pin input, Pin upstream)
		{
			this.Media = upstream.Owner.Media;
			return HResult.S_OK;
		}

		internal void AddPin(PinDirection direction, Guid kind)
		{
			this.Pins.Add(new Pin(this, direction, kind));
		}
	}

	internal class Pin : IPin
	{
		const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

		internal readonly BaseFilter Owner;
		internal readonly PinDirection Direction;
		internal readonly Guid Kind;
		internal Pin Partner;

		internal Pin(BaseFilter owner, PinDirection direction, Guid kind)
		{
			this.Owner = owner;
			this.Direction = direction;
			this.Kind = kind;
		}

		public int ConnectedTo(out IPin ppPin)
		{
			ppPin = this.Partner;
			return (this.Partner != null) ? HResult.S_OK : VFW_E_NOT_CONNECTED;
		}

		public int QueryDirection(out PinDirection pPinDir)
		{
			pPinDir = this.Direction;
			return HResult.S_OK;
		}

		/// <summary>
		/// Only the major type is filled in here, with no subtype or format, unlike the full media
		/// types a DirectShow pin offers.
		/// </summary>
		public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
		{
			AMMediaType type = new AMMediaType();
			type.majorType = this.Kind;
			ppEnum = new MediaTypeEnum(new AMMediaType[] { type });
			return HResult.S_OK;
		}
	}

	internal class AsyncFileSource : BaseFilter, IFileSourceFilter
	{
		public AsyncFileSource() : base("File Source (Async.)")
		{
			this.AddPin(PinDirection.Output, MediaType.Stream);
		}

		public int Load(string pszFileName, AMMediaType pmt)
		{
			if (!File.Exists(pszFileName))
				return HResult.E_FAIL;

			this.Media = MediaFile.Probe(pszFileName);
			return HResult.S_OK;
		}
	}

	internal class Splitter : BaseFilter
	{
		public Splitter() : base("LAV Splitter")
		{
			this.AddPin(PinDirection.Input, MediaType.Stream);
		}

		// Takes only a loaded file with streams, and then offers an output for each kind of stream.
		internal override int Accept(Pin input, Pin upstream)
		{
			MediaFile media = upstream.Owner.Media;
			if (media == null || !media.HasStreams)
				return HResult.E_FAIL;

			this.Media = media;
			if (this.Pins.Count == 1)
			{
				if (media.HasVideo)
					this.AddPin(PinDirection.Output, MediaType.Video);
				if (media.HasAudio)
					this.AddPin(PinDirection.Output, MediaType.Audio);
			}
			return HResult.S_OK;
		}
	}

	internal class Decoder : BaseFilter
	{
		public Decoder(string name, Guid kind) : base(name)
		{
			this.AddPin(PinDirection.Input, kind);
			this.AddPin(PinDirection.Output, kind);
		}
	}

	public abstract class BaseVideoRenderer : BaseFilter, IVideoWindow, IBasicVideo
	{
		// The window and position calls only keep their values: nothing is drawn.
		internal bool Visible;
		internal WindowStyle Style;
		internal WindowState ShowState;
		internal IntPtr Owner;
		internal IntPtr MessageDrain;
		internal bool Foreground;
		internal int[] WindowPosition;
		internal int[] SourcePosition;
		internal int[] DestinationPosition;

		internal BaseVideoRenderer(string name) : base(name)
		{
			this.AddPin(PinDirection.Input, MediaType.Video);
		}

		public int put_Visible(OABool Visible)
		{
			this.Visible = (Visible != OABool.False);
			return HResult.S_OK;
		}

		public int put_WindowStyle(WindowStyle WindowStyle)
		{
			this.Style = WindowStyle;
			return HResult.S_OK;
		}

		public int put_WindowState(WindowState WindowState)
		{
			this.ShowState = WindowState;
			return HResult.S_OK;
		}

		public int put_Owner(IntPtr Owner)
		{
			this.Owner = Owner;
			return HResult.S_OK;
		}

		public int put_MessageDrain(IntPtr Drain)
		{
			this.MessageDrain = Drain;
			return HResult.S_OK;
		}

		public int SetWindowForeground(OABool Focus)
		{
			this.Foreground = (Focus != OABool.False);
			return HResult.S_OK;
		}

		public int SetWindowPosition(int Left, int Top, int Width, int Height)
		{
			this.WindowPosition = new int[] { Left, Top, Width, Height };
			return HResult.S_OK;
		}

		public int SetSourcePosition(int Left, int Top, int Width, int Height)
		{
			this.SourcePosition = new int[] { Left, Top, Width, Height };
			return HResult.S_OK;
		}

		public int SetDestinationPosition(int Left, int Top, int Width, int Height)
		{
			this.DestinationPosition = new int[] { Left, Top, Width, Height };
			return HResult.S_OK;
		}

		public int GetVideoSize(out int pWidth, out int pHeight)
		{
			bool video = (this.Media != null) && this.Media.HasVideo;
			pWidth = video ? this.Media.Width : 0;
			pHeight = video ? this.Media.Height : 0;
			return video ? HResult.S_OK : HResult.E_FAIL;
		}

		// Seconds per frame.
		public int get_AvgTimePerFrame(out double pAvgTimePerFrame)
		{
			bool known = (this.Media != null) && (this.Media.FrameRate > 0.0);
			pAvgTimePerFrame = known ? 1.0 / this.Media.FrameRate : 0.0;
			return known ? HResult.S_OK : HResult.E_FAIL;
		}

		// The frame at the graph's position; with a zero pointer only the size it needs.
		public int GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage)
		{
			if ((this.Media == null) || !this.Media.HasVideo)
				return HResult.E_FAIL;

			if (pDIBImage == IntPtr.Zero)
			{
				int stride = (this.Media.Width * 3 + 3) & ~3;
				pBufferSize = 40 + stride * this.Media.Height;
				return HResult.S_OK;
			}

			byte[] dib = this.Media.Frame((this.Graph != null) ? this.Graph.Position : 0.0);
			if (dib == null)
				return HResult.E_FAIL;
			if (dib.Length > pBufferSize)
				return HResult.E_INVALIDARG;

			Marshal.Copy(dib, 0, pDIBImage, dib.Length);
			pBufferSize = dib.Length;
			return HResult.S_OK;
		}
	}

	public class VideoMixingRenderer9 : BaseVideoRenderer
	{
		public VideoMixingRenderer9() : base("Video Mixing Renderer 9")
		{
		}
	}

	public class VideoMixingRenderer : BaseVideoRenderer
	{
		public VideoMixingRenderer() : base("Video Mixing Renderer")
		{
		}
	}

	public class VideoRendererDefault : BaseVideoRenderer
	{
		public VideoRendererDefault() : base("Default Video Renderer")
		{
		}
	}

	public class VideoRenderer : BaseVideoRenderer
	{
		public VideoRenderer() : base("Video Renderer")
		{
		}
	}

	public abstract class BaseAudioRenderer : BaseFilter, IBasicAudio
	{
		// Hundredths of a decibel, from -10000 (silence) to 0.
		internal int Volume;

		internal BaseAudioRenderer(string name) : base(name)
		{
			this.AddPin(PinDirection.Input, MediaType.Audio);
		}

		public int put_Volume(int lVolume)
		{
			if (lVolume < -10000 || lVolume > 0)
				return HResult.E_INVALIDARG;

			this.Volume = lVolume;
			return HResult.S_OK;
		}
	}

	public class DSoundRender : BaseAudioRenderer
	{
		public DSoundRender() : base("Default DirectSound Device")
		{
		}
	}

	public class AudioRender : BaseAudioRenderer
	{
		public AudioRender() : base("Default WaveOut Device")
		{
		}
	}

	// The registered filters of a category, by friendly name.
	public class DsDevice
	{
		static readonly Guid LegacyFilterCategory = new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86");

		private DsDevice(string name, Func<BaseFilter> create)
		{
			this.Name = name;
			this.Mon = new DsMoniker(create);
		}

		public string Name { get; private set; }
		public DsMoniker Mon { get; private set; }

		/// <summary>
		/// Unlike DirectShowLib, which lists the filters registered on the machine, this stub gives
		/// a fixed list of five only for the legacy filter category and an empty array for any
		/// other category.
		/// </summary>
		public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
		{
			if (FilterCategory != LegacyFilterCategory)
				return new DsDevice[0];

			return new DsDevice[]
			{
				new DsDevice("File Source (Async.)", () => new AsyncFileSource()),
				new DsDevice("LAV Splitter", () => new Splitter()),
				new DsDevice("LAV Video Decoder", () => new Decoder("LAV Video Decoder", MediaType.Video)),
				new DsDevice("LAV Audio Decoder", () => new Decoder("LAV Audio Decoder", MediaType.Audio)),
				new DsDevice("Video Renderer", () => new VideoRenderer()),
			};
		}
	}

	// A device's moniker: binding it makes a new filter.
	public class DsMoniker
	{
		private readonly Func<BaseFilter> create;

		internal DsMoniker(Func<BaseFilter> create)
		{
			this.create = create;
		}

		/// <summary>
		/// riidResult is ignored and the new filter is returned as is, where a COM moniker hands
		/// back the interface that was asked for.
		/// </summary>
		public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
		{
			ppvResult = this.create();
		}
	}

	internal class Enumerator<T>
	{
		private readonly T[] items;
		private int next;

		internal Enumerator(T[] items)
		{
			this.items = items;
		}

		// S_OK when all that were asked for were given, S_FALSE when fewer were left.
		protected int Take(int count, T[] into, IntPtr fetched)
		{
			int n = 0;
			while (n < count && this.next < this.items.Length)
			{
				into[n++] = this.items[this.next++];
			}
			if (fetched != IntPtr.Zero)
				Marshal.WriteInt32(fetched, n);
			return (n == count) ? HResult.S_OK : HResult.S_FALSE;
		}
	}

	internal class PinEnum : Enumerator<IPin>, IEnumPins
	{
		internal PinEnum(IPin[] items) : base(items)
		{
		}

		public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
		{
			return this.Take(cPins, ppPins, pcFetched);
		}
	}

	internal class FilterEnum : Enumerator<IBaseFilter>, IEnumFilters
	{
		internal FilterEnum(IBaseFilter[] items) : base(items)
		{
		}

		public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
		{
			return this.Take(cFilters, ppFilter, pcFetched);
		}
	}

	internal class MediaTypeEnum : Enumerator<AMMediaType>, IEnumMediaTypes
	{
		internal MediaTypeEnum(AMMediaType[] items) : base(items)
		{
		}

		public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
		{
			return this.Take(cMediaTypes, ppMediaTypes, pcFetched);
		}
	}
}
