namespace Rain
{
    /// <summary>
    /// The post or reply on screen (Model) and how it is shown: picture or text, zoom, rotation
    /// and the offset it was dragged to. SendEnable while it has not been sent to the class.
    /// </summary>
    public class PicTextVM : ViewModelBase
    {
        private PicTextInfo _model;
        private int _id;
        private bool _sendEnable, _hasPic, _hasText, _showPic, _maxScaleEnable = true, _minScaleEnable;
        private double _zoomScale = 1, _rotateAngle, _translateX, _translateY;

        public PicTextInfo Model { get => _model; private set => Set(ref _model, value); }
        public int ID { get => _id; set => Set(ref _id, value); }
        public bool SendEnable { get => _sendEnable; set => Set(ref _sendEnable, value); }
        public bool HasPic { get => _hasPic; set => Set(ref _hasPic, value); }
        public bool HasText { get => _hasText; set => Set(ref _hasText, value); }
        public bool ShowPic { get => _showPic; set => Set(ref _showPic, value); }
        public bool MaxScaleEnable { get => _maxScaleEnable; set => Set(ref _maxScaleEnable, value); }
        public bool MinScaleEnable { get => _minScaleEnable; set => Set(ref _minScaleEnable, value); }
        public double ZoomScale { get => _zoomScale; set => Set(ref _zoomScale, value); }
        public double RotateAngle { get => _rotateAngle; set => Set(ref _rotateAngle, value); }
        public double TranslateX { get => _translateX; set => Set(ref _translateX, value); }
        public double TranslateY { get => _translateY; set => Set(ref _translateY, value); }

        /// <summary>
        /// Back to the unzoomed, unturned, centred view.
        /// </summary>
        public void ClearStatus()
        {
            ZoomScale = 1;
            RotateAngle = 0;
            TranslateX = 0;
            TranslateY = 0;
            MaxScaleEnable = true;
            MinScaleEnable = false;
        }

        /// <summary>
        /// Shows the item: its picture when it has one, else its text.
        /// </summary>
        protected void Load(PicTextInfo item)
        {
            Model = item;
            ID = item != null ? item.ID : 0;
            HasPic = item != null && item.HasPic;
            HasText = item != null && item.HasText;
            ShowPic = HasPic;
            SendEnable = item != null && !item.IsSend;
            ClearStatus();
        }
    }

    /// <summary>
    /// The post on screen.
    /// </summary>
    public class PostVM : PicTextVM
    {
        public void SetModel(PostInfo item)
        {
            Load(item);
        }
    }

    /// <summary>
    /// The reply to a short-answer problem on screen.
    /// </summary>
    public class SubjReplyVM : PicTextVM
    {
        public void SetModel(SubjQuesReplyInfo item)
        {
            Load(item);
        }
    }
}
