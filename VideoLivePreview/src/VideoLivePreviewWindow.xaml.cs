/*
 * Builds the preview window from the command-line arguments and hands playback to a
 * VideoLivePreviewViewModel, passing the UI's drag, close and hide actions to it.
 */
using System;
using System.Windows;

namespace VideoLivePreview
{
	/// <summary>
	/// VideoLivePreviewWindow.xaml 的交互逻辑
	/// </summary>
	public partial class VideoLivePreviewWindow : System.Windows.Window
	{
		public VideoLivePreviewWindow()
		{
            // No presentation source exists yet; GetDpi gives the DPI the window will be drawn at.
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            double dpiX = dpi.PixelsPerInchX, dpiY = dpi.PixelsPerInchY;
			InitializeComponent();
			// The first argument is a directory appended to PATH, so later library lookups in this
			// process can search it.
			Environment.SetEnvironmentVariable("PATH", (Environment.GetEnvironmentVariable("PATH") ?? string.Empty) + ";" + Environment.GetCommandLineArgs()[1]);
			// Argument 2 is the url, and argument 3 is an integer where nonzero means start
			// visible. The callback places the window 20 units in from the work area's
			// bottom-right corner; for example, a right edge of 1920 and a width of 320 give Left
			// 1580.
			DataContext = new VideoLivePreviewViewModel(Environment.GetCommandLineArgs()[2],dpiX,dpiY,() => { Left = SystemParameters.WorkArea.Right - Width - 20; Top = SystemParameters.WorkArea.Bottom - Height - 20; }, int.Parse(Environment.GetCommandLineArgs()[3]) != 0);
		}

		private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}

		/// <summary>
		/// This only sets the exit flag, so the pipe loop notices it after its next line.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			((VideoLivePreviewViewModel)DataContext).Stop();
		}

		/// <summary>
		/// Hides through Visibility instead of closing, so a later SetVisible command can show the
		/// window again.
		/// </summary>
		private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			((VideoLivePreviewViewModel)DataContext).Visibility = false;
		}
	}
}
