/*
 * Drives the DshowUtil helpers against the stub graph, step by step. It creates filters by
 * category and name, links the source to the splitter once a clip is loaded, and checks pin lookup
 * by direction, by media type and by connected state. It then lists the loaded filters and checks
 * the HRESULT-to-exception helper.
 */
using System;
using DirectShowLib;
using DsPlayer;
using Xunit;
using DshowUtil = DsPlayer.VideoPlayer.DSNP.DshowUtil;

namespace MPlayer_FormVer.Tests
{
	public class DshowUtilTests
	{
		static readonly Guid Filters = new Guid("{083863F1-70DE-11D0-BD40-00A0C911CE86}");

		[Fact]
		public void HelpersBuildAndInspectAGraph()
		{
			// Output NONE keeps the test silent; Clips.Dir is just a folder for the writer.
			VideoPlayer.Log = new LogWriter(LogWriter.OUTPUT_DEST.NONE, Clips.Dir);
			IFilterGraph graph = new FilterGraph() as IFilterGraph;
			IGraphBuilder build = (IGraphBuilder)graph;
			IBaseFilter source, splitter, video, missing;

			Assert.Equal(0, DshowUtil.CreateAndAddFilter(graph, Filters, "File Source (Async.)", out source));
			Assert.Equal(0, DshowUtil.CreateAndAddFilter(graph, Filters, "LAV Splitter", out splitter));
			Assert.Equal(0, DshowUtil.CreateAndAddFilter(graph, Filters, "LAV Video Decoder", out video));
			// The name differs only in the case of one letter, so the lookup fails with -1 and a
			// null filter.
			Assert.Equal(-1, DshowUtil.CreateAndAddFilter(graph, Filters, "LAV splitter", out missing));
			Assert.Null(missing);
			// Guid.Empty names no category that has devices, so no filter is made.
			Assert.Null(DshowUtil.CreateFilter(Guid.Empty, "LAV Splitter"));

			// Nothing to split before the file is loaded.
			Assert.NotEqual(0, DshowUtil.ConnectFilter(build, source, splitter));
			((IFileSourceFilter)source).Load(Clips.A, null);
			Assert.Equal(0, DshowUtil.ConnectFilter(build, source, splitter));
			// The source's only output is now connected, so it is found only when the third
			// argument allows connected pins.
			Assert.Null(DshowUtil.GetPin(source, PinDirection.Output));
			Assert.NotNull(DshowUtil.GetPin(source, PinDirection.Output, true));

			IPin[] outputs = DshowUtil.GetPins(splitter, PinDirection.Output, false);
			Assert.Equal(2, outputs.Length);
			Assert.Equal(MediaType.Video, DshowUtil.GetPinMediaType(outputs[0]).majorType);
			IPin audio = DshowUtil.GetVideoAudioPin(splitter, MediaType.Audio, PinDirection.Output);
			Assert.Equal(MediaType.Audio, DshowUtil.GetPinMediaType(audio).majorType);

			// The audio output can't feed the video decoder; the first free output can.
			Assert.NotEqual(0, DshowUtil.ConnectPins(build, audio, DshowUtil.GetPin(video, PinDirection.Input)));
			Assert.Equal(0, DshowUtil.ConnectFilter(build, splitter, video));
			// After the video output is taken, the audio pin is the first free output left.
			Assert.Same(audio, DshowUtil.GetPins(splitter, PinDirection.Output, false)[0]);
			Assert.Equal(2, DshowUtil.GetPins(splitter, PinDirection.Output, true).Length);
			Assert.Null(DshowUtil.GetVideoAudioPin(splitter, MediaType.Video, PinDirection.Output));

			string loaded = DshowUtil.GetLoadedFilters(graph);
			Assert.Contains(" : File Source (Async.)", loaded);
			Assert.Contains(" : LAV Splitter", loaded);
			// One line per filter added: source, splitter and video decoder.
			Assert.Equal(3, loaded.Trim().Split('\n').Length);

			// Zero returns quietly; any non-zero code throws.
			DshowUtil.ThrowException(0);
			Assert.Throws<Exception>(() => DshowUtil.ThrowException(1));
		}
	}
}
