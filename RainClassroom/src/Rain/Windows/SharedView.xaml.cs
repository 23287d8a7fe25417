using System.Windows.Controls;

namespace Rain
{
    /// <summary>
    /// The NTWin page (RainPage.SHARED) shown over the slide show on a shared computer. It covers
    /// the slide show area and draws nothing, so the slide show stays visible and takes the clicks.
    /// </summary>
    public partial class SharedView : UserControl
    {
        public SharedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sizes the view to the slide show area.
        /// </summary>
        public void Init(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
