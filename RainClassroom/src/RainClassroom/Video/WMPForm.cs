using System;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace RainClassroom.Video
{
    /// <summary>
    /// The player for a slide's MOOC video, placed over the video on the slide show. It plays the
    /// video's URL with WPF's MediaElement hosted in the form. Closing the form only hides it, so
    /// App can show it again; hiding it pauses the video.
    /// </summary>
    public class WMPForm : Form
    {
        private ElementHost host;
        private MediaElement player;
        private Rain.Video.MOOCVideo _video = null;

        public bool IsPlaying { get; private set; }

        public WMPForm()
        {
            player = new MediaElement();
            player.LoadedBehavior = MediaState.Manual;
            player.UnloadedBehavior = MediaState.Manual;
            player.Stretch = System.Windows.Media.Stretch.Uniform;
            player.MediaEnded += Player_MediaEnded;
            player.MediaFailed += Player_MediaFailed;
            host = new ElementHost();
            host.Dock = DockStyle.Fill;
            host.BackColor = System.Drawing.Color.Black;
            host.Child = player;
            this.Controls.Add(host);
            this.BackColor = System.Drawing.Color.Black;
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.VisibleChanged += WMPForm_VisibleChanged;
            this.FormClosing += WMPForm_FormClosing;
        }

        /// <summary>
        /// Loads the video unless it is the one already loaded. Returns true when the video
        /// changed; the new one then starts from the beginning on PlayPlayer.
        /// </summary>
        public bool SetVideoInfo(Rain.Video.MOOCVideo info)
        {
            if (info == null || string.IsNullOrEmpty(info.URL))
            {
                return false;
            }
            if (_video != null && _video.URL == info.URL)
            {
                return false;
            }
            player.Stop();
            IsPlaying = false;
            _video = info;
            player.Source = new Uri(info.URL, UriKind.RelativeOrAbsolute);
            this.Text = string.IsNullOrEmpty(info.Title) ? info.URL : info.Title;
            return true;
        }

        public void PlayPlayer()
        {
            if (_video != null)
            {
                player.Play();
                IsPlaying = true;
            }
        }

        public void PausePlayer()
        {
            player.Pause();
            IsPlaying = false;
        }

        private void Player_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            player.Stop();
            IsPlaying = false;
        }

        private void Player_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            IsPlaying = false;
            Globals.ThisAddIn.log("Play MOOC video failed. " + (_video != null ? _video.URL : "") + " " + e.ErrorException, Rain.Conf.Config.LogLevel.ERROR);
            // A failed source is loaded again on the next SetVideoInfo.
            _video = null;
        }

        private void WMPForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible && IsPlaying)
            {
                PausePlayer();
            }
        }

        private void WMPForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    player.Close();
                }
                catch
                {
                }
                host.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
