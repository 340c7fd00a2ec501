// Stand-in for DirectShow (through DirectShowLib): the types and interfaces that DsPlayer's DSNP
// back end calls, with only the members it calls. Methods answer HRESULTs as DirectShow does:
// 0 on success, non-zero otherwise.
using System;

namespace DirectShowLib
{
	public enum FilterState
	{
		Stopped,
		Paused,
		Running,
	}

	public enum PinDirection
	{
		Input,
		Output,
	}

	public enum OABool
	{
		False = 0,
		True = -1,
	}

	[Flags]
	public enum WindowStyle
	{
		ClipChildren = 0x02000000,
		Child = 0x40000000,
	}

	// The window's show states, as Win32's SW_ values.
	public enum WindowState
	{
		ShowMinNoActive = 7,
		ForceMinimize = 11,
	}

	// Major types of a pin's media: a byte stream from a file, or a decoded kind.
	public static class MediaType
	{
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");	// 'vids'
		public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");	// 'auds'
		public static readonly Guid Stream = new Guid("6d727473-0000-0010-8000-00aa00389b71");	// 'strm'
	}

	public class AMMediaType
	{
		/// <summary>
		/// DirectShowLib's AMMediaType also carries the subtype, the format type and a pointer to a
		/// format block; this one has only the major type, so media can be told apart only as
		/// video, audio or stream.
		/// </summary>
		public Guid majorType;
	}

	public struct FilterInfo
	{
		/// <summary>
		/// DirectShowLib's FilterInfo also holds the graph that the filter belongs to; here only
		/// the name can be read from it.
		/// </summary>
		public string achName;
	}

	public static class DsUtils
	{
		// The stand-in's media types hold no unmanaged format block, so there is nothing to free.
		public static void FreeAMMediaType(AMMediaType mt)
		{
		}
	}

	internal static class HResult
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int E_INVALIDARG = unchecked((int)0x80070057);
	}

	public interface IBaseFilter
	{
		int Stop();
		int GetState(int dwMilliSecsTimeout, out FilterState filtState);
		int GetClassID(out Guid pClassID);
		int EnumPins(out IEnumPins ppEnum);
		int QueryFilterInfo(out FilterInfo pInfo);
	}

	public interface IFileSourceFilter
	{
		int Load(string pszFileName, AMMediaType pmt);
	}

	public interface IPin
	{
		int ConnectedTo(out IPin ppPin);
		int QueryDirection(out PinDirection pPinDir);
		int EnumMediaTypes(out IEnumMediaTypes ppEnum);
	}

	public interface IEnumPins
	{
		int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
	}

	public interface IEnumFilters
	{
		int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
	}

	public interface IEnumMediaTypes
	{
		int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
	}

	public interface IFilterGraph
	{
		int AddFilter(IBaseFilter pFilter, string pName);
		int RemoveFilter(IBaseFilter pFilter);
		int EnumFilters(out IEnumFilters ppEnum);
	}

	public interface IGraphBuilder : IFilterGraph
	{
		int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt);
		int Connect(IPin ppinOut, IPin ppinIn);
		int Disconnect(IPin ppin);
		int RenderFile(string lpcwstrFile, string lpcwstrPlayList);
		int Abort();
	}

	public interface IMediaControl
	{
		int Run();
		int Pause();
		int Stop();
		int GetState(int msTimeout, out FilterState pfs);
	}

	public interface IMediaPosition
	{
		int get_Duration(out double pLength);
		int get_CurrentPosition(out double pllTime);
		int put_CurrentPosition(double llTime);
		int put_Rate(double dRate);
	}

	public interface IMediaEventEx
	{
		int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
	}

	public interface IVideoWindow
	{
		int put_Visible(OABool Visible);
		int put_WindowStyle(WindowStyle WindowStyle);
		int put_WindowState(WindowState WindowState);
		int put_Owner(IntPtr Owner);
		int put_MessageDrain(IntPtr Drain);
		int SetWindowForeground(OABool Focus);
		int SetWindowPosition(int Left, int Top, int Width, int Height);
	}

	public interface IBasicVideo
	{
		int get_AvgTimePerFrame(out double pAvgTimePerFrame);
		int SetSourcePosition(int Left, int Top, int Width, int Height);
		int SetDestinationPosition(int Left, int Top, int Width, int Height);
		int GetVideoSize(out int pWidth, out int pHeight);
		int GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage);
	}

	public interface IBasicAudio
	{
		int put_Volume(int lVolume);
	}
}
