using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// Where the paper list stands: FolderLevel 0 is the root, UpperID the folder last entered.
    /// </summary>
    public class QuizVM : ViewModelBase
    {
        private int _folderLevel, _upperID;

        public int FolderLevel { get => _folderLevel; set => Set(ref _folderLevel, value); }
        public int UpperID { get => _upperID; set => Set(ref _upperID, value); }
    }

    /// <summary>
    /// Whether details (answers, or the profiles of the students) are shown.
    /// </summary>
    public class ShowVM : ViewModelBase
    {
        private bool _showDetail;

        public bool ShowDetail { get => _showDetail; set => Set(ref _showDetail, value); }
    }

    /// <summary>
    /// Text of a tooltip.
    /// </summary>
    public class TooltipVM : ViewModelBase
    {
        private string _tipText = "";

        public string TipText { get => _tipText; set => Set(ref _tipText, value); }
    }

    /// <summary>
    /// The floating app button and its menu box: open or closed, and the live status it shows.
    /// </summary>
    public class MagicBoxVM : ViewModelBase
    {
        private bool _boxOpen, _showContent;
        private ImageSource _iconImage;
        private string _content = "";

        public bool BoxOpen { get => _boxOpen; set => Set(ref _boxOpen, value); }
        public bool ShowContent { get => _showContent; set => Set(ref _showContent, value); }
        public ImageSource IconImage { get => _iconImage; set => Set(ref _iconImage, value); }
        public string Content { get => _content; set => Set(ref _content, value); }
    }

    /// <summary>
    /// The single danmu shown on its own.
    /// </summary>
    public class DanmuVM : ViewModelBase
    {
        private string _danmu = "";
        private int _id;

        public string Danmu { get => _danmu; set => Set(ref _danmu, value); }
        public int ID { get => _id; set => Set(ref _id, value); }
    }

    /// <summary>
    /// Zoom and offset of the column chart; Zoomed while it is shrunk to a corner.
    /// </summary>
    public class ColumnVM : ViewModelBase
    {
        private double _zoomScale = 1, _translateX, _translateY;
        private bool _zoomed;

        public double ZoomScale { get => _zoomScale; set => Set(ref _zoomScale, value); }
        public double TranslateX { get => _translateX; set => Set(ref _translateX, value); }
        public double TranslateY { get => _translateY; set => Set(ref _translateY, value); }
        public bool Zoomed { get => _zoomed; set => Set(ref _zoomed, value); }
    }

    /// <summary>
    /// Resource of the pen popups; the pen state itself is kept by the control.
    /// </summary>
    public class PenVM : ViewModelBase
    {
    }

    /// <summary>
    /// Whether the app button is being dragged (holds the mouse capture).
    /// </summary>
    public class AppBtnVM : ViewModelBase
    {
        private bool _mouseCapture;

        public bool MouseCapture { get => _mouseCapture; set => Set(ref _mouseCapture, value); }
    }

    /// <summary>
    /// Whether the whiteboard switch is on (set by the pen device server when it is ready).
    /// </summary>
    public class BoardStatusVM : ViewModelBase
    {
        private bool _boardChecked;

        public bool BoardChecked { get => _boardChecked; set => Set(ref _boardChecked, value); }
    }

    /// <summary>
    /// A short notice shown at the top, the centre or the bottom.
    /// </summary>
    public class ToastVM : ViewModelBase
    {
        private string _tipText = "";
        private bool _topTip, _centerTip, _bottomTip;

        public string TipText { get => _tipText; set => Set(ref _tipText, value); }
        public bool TopTip { get => _topTip; set => Set(ref _topTip, value); }
        public bool CenterTip { get => _centerTip; set => Set(ref _centerTip, value); }
        public bool BottomTip { get => _bottomTip; set => Set(ref _bottomTip, value); }
    }

    /// <summary>
    /// Offset of the roll call card; Zoomed while it is shown as a small card.
    /// </summary>
    public class TransformVM : ViewModelBase
    {
        private bool _zoomed;
        private double _translateX, _translateY;

        public bool Zoomed { get => _zoomed; set => Set(ref _zoomed, value); }
        public double TranslateX { get => _translateX; set => Set(ref _translateX, value); }
        public double TranslateY { get => _translateY; set => Set(ref _translateY, value); }
    }
}
