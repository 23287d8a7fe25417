/*
 * Holds the bindable state of the preview window and starts two threads from the constructor:
 * DecodeRenderLoop and a background loop that reads line commands from a named pipe. The loops
 * share the volatile _Exiting flag. Stop sets it, and so does an Exit command. The pipe loop
 * checks it between lines. A SetVisible command shows the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.IO.Pipes;

namespace VideoLivePreview
{
	internal partial class VideoLivePreviewViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new(name));
		}

		public WriteableBitmap PreviewFrame
		{
			get => _PreviewFrame;
			set
			{
				_PreviewFrame = value;
				OnPropertyChanged("PreviewFrame");
			}
		}

		/// <summary>
		/// Read side for bindings. It shares its backing field with Visibility, so changes go
		/// through Visibility, whose setter raises the notification under this name.
		/// </summary>
		public bool WindowVisibility
		{
			get => windowVisibility;
			set { }
		}

		public bool Visibility
		{
			get => windowVisibility;
			set
			{
				// Skipping equal values means a repeated SetVisible while the window is already
				// shown raises no notification.
				if (windowVisibility == value) return;
				windowVisibility = value;
				OnPropertyChanged("WindowVisibility");
			}
		}

		public TimeSpan ElapsedTime
		{
			get => _ElapsedTime;
			set
			{
				_ElapsedTime = value;
				OnPropertyChanged("ElapsedTime");
			}
		}

		public bool InitVisibility { get; }

		public void Stop()
		{
			_Exiting = true;
		}

		public VideoLivePreviewViewModel(string url, double dpiX, double dpiY,Action afterFirstFrame, bool initVisibility)
		{
			ElapsedTime = TimeSpan.Zero;
			_Url = url;
			this.dpiX = dpiX;
			this.dpiY = dpiY;
			new Thread(DecodeRenderLoop).Start();
			// Marked as a background thread, so a loop still blocked waiting for a pipe client or
			// a line does not keep the process alive.
			new Thread(CommandReceiveLoop) { IsBackground = true }.Start();
			this.afterFirstFrame = afterFirstFrame;
			InitVisibility = initVisibility;
		}

		private void CommandReceiveLoop()
		{
			using (var pipe = new NamedPipeServerStream(@"RainClassroom\VideoLivePreview", PipeDirection.In))
			{
				pipe.WaitForConnection();
				using (StreamReader sr = new(pipe))
				{
					while (!_Exiting)
					{
						// ReadLine blocks until a full line or end of stream arrives. Null means
						// the client closed the pipe, which ends this loop without setting
						// _Exiting.
						var msg = sr.ReadLine();
						if (msg is null) break;
						if (msg == "Exit")
						{
							_Exiting = true;
							break;
						}
						else if (msg == "SetVisible")
							Visibility = true;
					}
				}
			}
		}

		/// <summary>
		/// Volatile because it is written on the UI and pipe threads and read across threads.
		/// </summary>
		private volatile bool _Exiting;
		private WriteableBitmap _PreviewFrame;
		private bool windowVisibility;
		private TimeSpan _ElapsedTime;
		private readonly string _Url;
		private readonly double dpiX;
		private readonly double dpiY;
		private readonly Action afterFirstFrame;
	}
}
