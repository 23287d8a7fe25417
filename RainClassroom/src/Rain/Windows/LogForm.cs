using System.Drawing;
using System.Windows.Forms;

namespace Rain.Debug
{
    /// <summary>
    /// The debug log window, shown when Config.IS_DEBUG. App's log timer hands it the buffered
    /// lines through appendLogs on the form's thread.
    /// </summary>
    public class LogForm : Form
    {
        private TextBox logBox;

        public LogForm()
        {
            logBox = new TextBox();
            logBox.Multiline = true;
            logBox.ReadOnly = true;
            logBox.ScrollBars = ScrollBars.Both;
            logBox.WordWrap = false;
            logBox.Dock = DockStyle.Fill;
            logBox.Font = new Font(FontFamily.GenericMonospace, 9f);
            logBox.MaxLength = 0;
            this.Controls.Add(logBox);
            this.Text = "Debug log";
            this.ClientSize = new Size(800, 480);
            this.StartPosition = FormStartPosition.WindowsDefaultLocation;
        }

        /// <summary>
        /// Appends the lines at the end and scrolls to them.
        /// </summary>
        public void appendLogs(string logs)
        {
            logBox.AppendText(logs);
        }
    }
}
