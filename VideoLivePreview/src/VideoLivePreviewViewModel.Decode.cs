using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FFmpeg.AutoGen;

namespace VideoLivePreview
{
	internal partial class VideoLivePreviewViewModel
	{
		/// <summary>
		/// Kept in a field so the delegate native code calls is not collected. Returning nonzero
		/// makes a blocking open or read give up, so Stop and "Exit" are noticed there too.
		/// </summary>
		private AVIOInterruptCB_callback _InterruptCallback;

		/// <summary>
		/// Opens the stream with FFmpeg, whose libraries are in the folder of the first argument,
		/// and shows each decoded video frame as BGRA until exit, end of stream or an error; then
		/// frees what it opened and shuts the program down. The first frame shows the window when
		/// it was asked to start visible, and otherwise leaves it as it is.
		/// </summary>
		private unsafe void DecodeRenderLoop()
		{
			var app = Application.Current;
			AVFormatContext* format = null;
			AVCodecContext* codec = null;
			AVFrame* frame = null;
			AVPacket* packet = null;
			SwsContext* sws = null;
			try
			{
				ffmpeg.RootPath = Environment.GetCommandLineArgs()[1];
				_InterruptCallback = _ => _Exiting ? 1 : 0;
				format = ffmpeg.avformat_alloc_context();
				format->interrupt_callback.callback = _InterruptCallback;
				// On failure avformat_open_input frees the context and sets it to null.
				if (ffmpeg.avformat_open_input(&format, _Url, null, null) < 0) return;
				if (ffmpeg.avformat_find_stream_info(format, null) < 0) return;
				AVCodec* decoder = null;
				int streamIndex = ffmpeg.av_find_best_stream(format, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &decoder, 0);
				if (streamIndex < 0) return;
				codec = ffmpeg.avcodec_alloc_context3(decoder);
				if (ffmpeg.avcodec_parameters_to_context(codec, format->streams[streamIndex]->codecpar) < 0) return;
				if (ffmpeg.avcodec_open2(codec, decoder, null) < 0) return;
				frame = ffmpeg.av_frame_alloc();
				packet = ffmpeg.av_packet_alloc();
				byte[] pixels = null;
				Stopwatch watch = null;
				while (!_Exiting && ffmpeg.av_read_frame(format, packet) >= 0)
				{
					if (packet->stream_index == streamIndex && ffmpeg.avcodec_send_packet(codec, packet) >= 0)
					{
						while (!_Exiting && ffmpeg.avcodec_receive_frame(codec, frame) >= 0)
						{
							int width = frame->width, height = frame->height;
							sws = ffmpeg.sws_getCachedContext(sws, width, height, (AVPixelFormat)frame->format, width, height, AVPixelFormat.AV_PIX_FMT_BGRA, ffmpeg.SWS_BILINEAR, null, null, null);
							if (sws == null) return;
							if (pixels is null || pixels.Length != width * height * 4)
								pixels = new byte[width * height * 4];
							fixed (byte* dst = pixels)
								ffmpeg.sws_scale(sws, frame->data, frame->linesize, 0, height, new[] { dst }, new[] { width * 4 });
							bool first = watch is null;
							if (first) watch = Stopwatch.StartNew();
							ElapsedTime = TimeSpan.FromSeconds(Math.Floor(watch.Elapsed.TotalSeconds));
							// Synchronous, so pixels is not overwritten while it is being copied.
							app.Dispatcher.Invoke(() =>
							{
								if (PreviewFrame is null || PreviewFrame.PixelWidth != width || PreviewFrame.PixelHeight != height)
									PreviewFrame = new WriteableBitmap(width, height, dpiX, dpiY, PixelFormats.Bgra32, null);
								PreviewFrame.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
								if (first)
								{
									// Runs after the constructor has returned, so both are assigned by now.
									afterFirstFrame?.Invoke();
									if (InitVisibility) Visibility = true;
								}
							});
						}
					}
					ffmpeg.av_packet_unref(packet);
				}
			}
			catch (Exception)
			{
				// FFmpeg libraries missing or of another version, or a window already closed, end
				// the loop like a stream that cannot be opened.
			}
			finally
			{
				if (sws != null) ffmpeg.sws_freeContext(sws);
				if (packet != null) ffmpeg.av_packet_free(&packet);
				if (frame != null) ffmpeg.av_frame_free(&frame);
				if (codec != null) ffmpeg.avcodec_free_context(&codec);
				if (format != null) ffmpeg.avformat_close_input(&format);
				app.Dispatcher.BeginInvoke(new Action(app.Shutdown));
			}
		}
	}
}
