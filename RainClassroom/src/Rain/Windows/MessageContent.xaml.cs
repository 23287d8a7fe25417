using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The content of MessageWin: a message with an optional action button and an optional OK
    /// button. A click on a button, or anywhere on the message when no button is shown, goes to
    /// ClickAction with the button (or this control) as its argument.
    /// </summary>
    public partial class MessageContent : UserControl
    {
        public static Action<object> ClickAction;

        public MessageContent()
        {
            InitializeComponent();
        }

        public void SetMessage(string msg, string btnText, bool showOK)
        {
            msgBlk.Text = msg;
            actionBtn.Content = btnText;
            actionBtn.Visibility = string.IsNullOrEmpty(btnText) ? Visibility.Collapsed : Visibility.Visible;
            okBtn.Content = Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue("confirm");
            okBtn.Visibility = showOK ? Visibility.Visible : Visibility.Collapsed;
            btnPanel.Visibility = (actionBtn.Visibility == Visibility.Visible || showOK) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Focuses the first button shown, so Enter answers the message.
        /// </summary>
        public void FocusButton()
        {
            if (actionBtn.Visibility == Visibility.Visible)
            {
                actionBtn.Focus();
            }
            else if (okBtn.Visibility == Visibility.Visible)
            {
                okBtn.Focus();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ClickAction != null)
            {
                ClickAction(sender);
            }
        }

        private void MessageContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (btnPanel.Visibility != Visibility.Visible && ClickAction != null)
            {
                ClickAction(this);
            }
        }
    }
}
