using System.Windows;

namespace RainClassroom
{
    /// <summary>
    /// The application's main window. App shows it minimized at start so the process has a main
    /// window; it has no content, and is hidden as soon as it is loaded so that nothing of it
    /// shows on the desktop or in the taskbar.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
