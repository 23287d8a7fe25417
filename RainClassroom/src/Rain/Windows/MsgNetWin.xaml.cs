using System.Windows;

namespace Rain
{
    /// <summary>
    /// The network notice bar across the top of the primary screen (App sets its Top). It is shown
    /// without taking the focus from the slide show.
    /// </summary>
    public partial class MsgNetWin : Window
    {
        public MsgNetWin()
        {
            InitializeComponent();
            this.Left = 0;
            this.Width = SystemParameters.PrimaryScreenWidth;
        }

        public void SetMessage(string msg, string btnTxt, string closeText, int secCount)
        {
            content.SetMessage(msg, btnTxt, closeText, secCount);
            this.Show();
        }
    }
}
