using System.Windows;

namespace RainClassroom
{
    /// <summary>
    /// The way into the running program from every class and thread.
    /// </summary>
    public static class Globals
    {
        public static App ThisAddIn
        {
            get { return (App)Application.Current; }
        }
    }

    /// <summary>
    /// The pages NTWin shows (ActivePageIndex).
    /// </summary>
    public static class RainPage
    {
        /// <summary>
        /// The overlay over the running slide show (DanmakuCurtain).
        /// </summary>
        public const int PAD = 0;
        /// <summary>
        /// The lesson pad with the lesson's QR code.
        /// </summary>
        public const int QRCODE = 1;
        /// <summary>
        /// The shared view of a public computer.
        /// </summary>
        public const int SHARED = 2;
    }
}
