// Stand-in for the QuartzTypeLib COM interop (the type library import of Windows' quartz.dll).
// It only declares the members that DsPlayer.VideoPlayer.QTLP calls, with the types it calls them
// with, so that QTLP compiles. Nothing implements them: QTLP gets its graph by CLSID through COM,
// which exists only on Windows.
namespace QuartzTypeLib
{
	// As in a type library import, the coclass is an interface that carries the graph's calls.
	public interface FilgraphManager : IMediaControl
	{
	}

	public interface IMediaControl
	{
		void Run();
		void Pause();
		void Stop();
		void GetState(int msTimeout, out int pfs);
		void RenderFile(string strFilename);
	}

	public interface IMediaPosition
	{
		double Duration { get; }
		double CurrentPosition { get; set; }
		double Rate { set; }
	}

	public interface IMediaEventEx
	{
		void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData);
	}

	public interface IBasicVideo
	{
		double AvgTimePerFrame { get; }
		void SetSourcePosition(int Left, int Top, int Width, int Height);
		void SetDestinationPosition(int Left, int Top, int Width, int Height);
		void GetVideoSize(out int pWidth, out int pHeight);
	}

	public interface IBasicAudio
	{
		int Volume { set; }
	}

	public interface IVideoWindow
	{
		int Owner { set; }
		int WindowStyle { set; }
		int MessageDrain { set; }
		int Visible { set; }
		void SetWindowForeground(int Focus);
		void SetWindowPosition(int Left, int Top, int Width, int Height);
	}
}
