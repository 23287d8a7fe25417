using System;
using System.Windows;
using System.Windows.Threading;

namespace Rain
{
    /// <summary>
    /// The message shown over the slide show area (App sets its bounds to that area). It stays
    /// until App hides it, or for closeCountDown milliseconds when that is above 0.
    /// </summary>
    public partial class MessageWin : Window
    {
        private DispatcherTimer _closeTimer;

        public MessageWin()
        {
            InitializeComponent();
            _closeTimer = new DispatcherTimer();
            _closeTimer.Tick += CloseTimer_Tick;
        }

        public void SetMessage(string msg, string btnText, bool showOK, int closeCountDown)
        {
            _closeTimer.Stop();
            content.SetMessage(msg, btnText, showOK);
            this.Show();
            this.Activate();
            content.FocusButton();
            if (closeCountDown > 0)
            {
                _closeTimer.Interval = TimeSpan.FromMilliseconds(closeCountDown);
                _closeTimer.Start();
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            _closeTimer.Stop();
            this.Hide();
        }
    }
}
