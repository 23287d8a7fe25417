/*
 * Shows a network notice whose close button can count down the seconds left, hiding the host
 * window at zero. SetMessage resets the state and starts the one-second timer only for a positive
 * count. Each tick either refreshes the button label or hides the window. The action button stops
 * the countdown and passes itself to the shared ClickAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Rain
{
    /// <summary>
    /// The content of MsgNetWin, the network notice bar: a message, an action button whose click
    /// goes to ClickAction (App reconnects), and a close button that hides the bar. With a second
    /// count above 0 the close button counts down and the bar hides itself at 0.
    /// </summary>
    public partial class MessageNet : UserControl
    {
        /// <summary>
        /// Static, so one handler serves every instance; while it is null, an action click only
        /// stops the countdown.
        /// </summary>
        public static Action<object> ClickAction;

        private DispatcherTimer _countDownTimer;
        private string _closeText = null;
        private int _secCount = 0;

        public MessageNet()
        {
            InitializeComponent();
            _countDownTimer = new DispatcherTimer();
            _countDownTimer.Interval = TimeSpan.FromSeconds(1);
            _countDownTimer.Tick += CountDownTimer_Tick;
        }

        public void SetMessage(string msg, string btnTxt, string closeText, int secCount)
        {
            // Stops a countdown left from an earlier message so it cannot tick into this one.
            _countDownTimer.Stop();
            msgBlk.Text = msg;
            actionBtn.Content = btnTxt;
            actionBtn.Visibility = string.IsNullOrEmpty(btnTxt) ? Visibility.Collapsed : Visibility.Visible;
            _closeText = closeText;
            _secCount = secCount;
            closeBtn.Visibility = (string.IsNullOrEmpty(closeText) && secCount <= 0) ? Visibility.Collapsed : Visibility.Visible;
            ShowCloseText();
            if (_secCount > 0)
            {
                _countDownTimer.Start();
            }
        }

        private void ShowCloseText()
        {
            // With "Close" and 3 seconds left the label reads "Close (3)"; at 0 or below it is the
            // plain text.
            closeBtn.Content = _secCount > 0 ? string.Format("{0} ({1})", _closeText, _secCount) : _closeText;
        }

        private void CountDownTimer_Tick(object sender, EventArgs e)
        {
            _secCount--;
            // With a start count of 3, the ticks show 2, then 1, and the third tick hides the bar.
            if (_secCount <= 0)
            {
                HideBar();
            }
            else
            {
                ShowCloseText();
            }
        }

        private void HideBar()
        {
            _countDownTimer.Stop();
            // The timer is stopped even when the control is not in a window and nothing is hidden.
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Hide();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            HideBar();
        }

        private void ActionBtn_Click(object sender, RoutedEventArgs e)
        {
            // The bar stays shown after the action; only the countdown ends.
            _countDownTimer.Stop();
            if (ClickAction != null)
            {
                ClickAction(sender);
            }
        }
    }
}
