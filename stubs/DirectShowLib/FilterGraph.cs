// Stand-in for DirectShow's filter graph manager. It holds the filters and their connections,
// builds the LAV chain for RenderFile, keeps the play state and a real clock for the position,
// and answers the window, video and audio calls through the renderers in the graph.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DirectShowLib
{
	public class FilterGraph : IGraphBuilder, IMediaControl, IMediaPosition, IMediaEventEx, IVideoWindow, IBasicVideo, IBasicAudio
	{
		private readonly List<BaseFilter> filters = new List<BaseFilter>();
		private FilterState state = FilterState.Stopped;
		private readonly Stopwatch clock = new Stopwatch();
		// The position when the clock last started; while running it moves by rate.
		private double start;
		private double rate = 1.0;

		// Kept as set: the stand-in raises no graph events.
		internal IntPtr NotifyWindow;
		internal int NotifyMessage;
		internal IntPtr NotifyInstance;

		// The length of the file that the graph's filters were loaded with.
		internal double Duration
		{
			get
			{
				foreach (BaseFilter f in this.filters)
				{
					if (f.Media != null)
						return f.Media.Duration;
				}
				return 0.0;
			}
		}

		internal double Position
		{
			get
			{
				double position = this.start;
				if (this.state == FilterState.Running)
					position += this.clock.Elapsed.TotalSeconds * this.rate;
				return Math.Min(position, this.Duration);
			}
		}

		private void Restart(double position)
		{
			this.start = position;
			this.clock.Restart();
		}

		private int SetState(FilterState state)
		{
			this.Restart(this.Position);
			this.state = state;
			foreach (BaseFilter f in this.filters)
			{
				f.State = state;
			}
			return HResult.S_OK;
		}

		// IFilterGraph

		public int AddFilter(IBaseFilter pFilter, string pName)
		{
			BaseFilter filter = pFilter as BaseFilter;
			if (filter == null || this.filters.Contains(filter))
				return HResult.E_INVALIDARG;

			if (pName != null)
				filter.Name = pName;
			filter.Graph = this;
			filter.State = this.state;
			this.filters.Add(filter);
			return HResult.S_OK;
		}

		public int RemoveFilter(IBaseFilter pFilter)
		{
			BaseFilter filter = pFilter as BaseFilter;
			if (filter == null || !this.filters.Remove(filter))
				return HResult.E_INVALIDARG;

			foreach (Pin pin in filter.Pins)
			{
				this.Disconnect(pin);
			}
			filter.Graph = null;
			return HResult.S_OK;
		}

		public int EnumFilters(out IEnumFilters ppEnum)
		{
			ppEnum = new FilterEnum(this.filters.ToArray());
			return HResult.S_OK;
		}

		// IGraphBuilder

		// Joins a free output to a free input of the same kind, if the input's filter takes it.
		public int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt)
		{
			Pin output = ppinOut as Pin;
			Pin input = ppinIn as Pin;
			if (output == null || input == null || output.Direction != PinDirection.Output || input.Direction != PinDirection.Input)
				return HResult.E_INVALIDARG;
			if (output.Partner != null || input.Partner != null || output.Kind != input.Kind)
				return HResult.E_FAIL;

			int hr = input.Owner.Accept(input, output);
			if (hr == HResult.S_OK)
			{
				output.Partner = input;
				input.Partner = output;
			}
			return hr;
		}

		// There are no other filters to put between the two pins.
		public int Connect(IPin ppinOut, IPin ppinIn)
		{
			return this.ConnectDirect(ppinOut, ppinIn, null);
		}

		// Breaks the pin's connection at both ends.
		public int Disconnect(IPin ppin)
		{
			Pin pin = ppin as Pin;
			if (pin == null || pin.Partner == null)
				return HResult.S_FALSE;

			pin.Partner.Partner = null;
			pin.Partner = null;
			return HResult.S_OK;
		}

		// Source, LAV Splitter, then a decoder and a renderer for each of the file's streams.
		public int RenderFile(string lpcwstrFile, string lpcwstrPlayList)
		{
			AsyncFileSource source = new AsyncFileSource();
			Splitter splitter = new Splitter();
			this.AddFilter(source, lpcwstrFile);
			this.AddFilter(splitter, null);

			int hr = source.Load(lpcwstrFile, null);
			if (hr != HResult.S_OK || (hr = this.Connect(source.Pins[0], splitter.Pins[0])) != HResult.S_OK)
				return hr;

			foreach (Pin output in splitter.Pins.ToArray())
			{
				if (output.Direction != PinDirection.Output)
					continue;

				bool video = (output.Kind == MediaType.Video);
				BaseFilter decoder = new Decoder(video ? "LAV Video Decoder" : "LAV Audio Decoder", output.Kind);
				BaseFilter renderer = video ? (BaseFilter)new VideoRendererDefault() : new DSoundRender();
				this.AddFilter(decoder, null);
				this.AddFilter(renderer, null);
				this.Connect(output, decoder.Pins[0]);
				this.Connect(decoder.Pins[1], renderer.Pins[0]);
			}
			return HResult.S_OK;
		}

		// Nothing runs on another thread, so there is nothing to cancel.
		public int Abort()
		{
			return HResult.S_OK;
		}

		// IMediaControl: states change at once.

		public int Run()
		{
			return this.SetState(FilterState.Running);
		}

		public int Pause()
		{
			return this.SetState(FilterState.Paused);
		}

		public int Stop()
		{
			return this.SetState(FilterState.Stopped);
		}

		public int GetState(int msTimeout, out FilterState pfs)
		{
			pfs = this.state;
			return HResult.S_OK;
		}

		// IMediaPosition: in seconds.

		public int get_Duration(out double pLength)
		{
			pLength = this.Duration;
			return HResult.S_OK;
		}

		public int get_CurrentPosition(out double pllTime)
		{
			pllTime = this.Position;
			return HResult.S_OK;
		}

		public int put_CurrentPosition(double llTime)
		{
			this.Restart(Math.Max(0.0, Math.Min(llTime, this.Duration)));
			return HResult.S_OK;
		}

		public int put_Rate(double dRate)
		{
			if (dRate <= 0.0)
				return HResult.E_INVALIDARG;

			this.Restart(this.Position);
			this.rate = dRate;
			return HResult.S_OK;
		}

		// IMediaEventEx

		public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
		{
			this.NotifyWindow = hwnd;
			this.NotifyMessage = lMsg;
			this.NotifyInstance = lInstanceData;
			return HResult.S_OK;
		}

		// IVideoWindow, IBasicVideo and IBasicAudio, through the graph's renderers.

		private T Renderer<T>() where T : class
		{
			foreach (BaseFilter f in this.filters)
			{
				T renderer = f as T;
				if (renderer != null)
					return renderer;
			}
			return null;
		}

		// Calls the graph's first renderer of that kind; E_NOINTERFACE without one.
		private int Forward<T>(Func<T, int> call) where T : class
		{
			T renderer = this.Renderer<T>();
			return (renderer == null) ? HResult.E_NOINTERFACE : call(renderer);
		}

		public int put_Visible(OABool Visible)
		{
			return this.Forward<IVideoWindow>(w => w.put_Visible(Visible));
		}

		public int put_WindowStyle(WindowStyle WindowStyle)
		{
			return this.Forward<IVideoWindow>(w => w.put_WindowStyle(WindowStyle));
		}

		public int put_WindowState(WindowState WindowState)
		{
			return this.Forward<IVideoWindow>(w => w.put_WindowState(WindowState));
		}

		public int put_Owner(IntPtr Owner)
		{
			return this.Forward<IVideoWindow>(w => w.put_Owner(Owner));
		}

		public int put_MessageDrain(IntPtr Drain)
		{
			return this.Forward<IVideoWindow>(w => w.put_MessageDrain(Drain));
		}

		public int SetWindowForeground(OABool Focus)
		{
			return this.Forward<IVideoWindow>(w => w.SetWindowForeground(Focus));
		}

		public int SetWindowPosition(int Left, int Top, int Width, int Height)
		{
			return this.Forward<IVideoWindow>(w => w.SetWindowPosition(Left, Top, Width, Height));
		}

		public int get_AvgTimePerFrame(out double pAvgTimePerFrame)
		{
			pAvgTimePerFrame = 0.0;
			IBasicVideo v = this.Renderer<IBasicVideo>();
			return (v == null) ? HResult.E_NOINTERFACE : v.get_AvgTimePerFrame(out pAvgTimePerFrame);
		}

		public int SetSourcePosition(int Left, int Top, int Width, int Height)
		{
			return this.Forward<IBasicVideo>(v => v.SetSourcePosition(Left, Top, Width, Height));
		}

		public int SetDestinationPosition(int Left, int Top, int Width, int Height)
		{
			return this.Forward<IBasicVideo>(v => v.SetDestinationPosition(Left, Top, Width, Height));
		}

		public int GetVideoSize(out int pWidth, out int pHeight)
		{
			pWidth = pHeight = 0;
			IBasicVideo v = this.Renderer<IBasicVideo>();
			return (v == null) ? HResult.E_NOINTERFACE : v.GetVideoSize(out pWidth, out pHeight);
		}

		public int GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage)
		{
			IBasicVideo v = this.Renderer<IBasicVideo>();
			return (v == null) ? HResult.E_NOINTERFACE : v.GetCurrentImage(ref pBufferSize, pDIBImage);
		}

		public int put_Volume(int lVolume)
		{
			return this.Forward<IBasicAudio>(a => a.put_Volume(lVolume));
		}
	}
}
