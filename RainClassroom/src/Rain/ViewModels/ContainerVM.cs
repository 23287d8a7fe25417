namespace Rain
{
    /// <summary>
    /// Size of the overlay window (WidthScale, HeightScale) and of the slide area inside it
    /// (PPT*), as the program measures them; the whole control and the pad page bind to it.
    /// </summary>
    public class ContainerVM : ViewModelBase
    {
        private double _widthScale, _heightScale;
        private double _pptWidth, _pptHeight, _pptLeft, _pptTop, _pptRight, _pptBottom;
        private bool _navigateBtnVisible, _noticeBarVisible;

        public double WidthScale { get => _widthScale; set => Set(ref _widthScale, value); }
        public double HeightScale { get => _heightScale; set => Set(ref _heightScale, value); }
        public double PPTWidth { get => _pptWidth; set => Set(ref _pptWidth, value); }
        public double PPTHeight { get => _pptHeight; set => Set(ref _pptHeight, value); }
        public double PPTLeft { get => _pptLeft; set => Set(ref _pptLeft, value); }
        public double PPTTop { get => _pptTop; set => Set(ref _pptTop, value); }
        public double PPTRight { get => _pptRight; set => Set(ref _pptRight, value); }
        public double PPTBottom { get => _pptBottom; set => Set(ref _pptBottom, value); }
        public bool NavigateBtnVisible { get => _navigateBtnVisible; set => Set(ref _navigateBtnVisible, value); }
        public bool NoticeBarVisible { get => _noticeBarVisible; set => Set(ref _noticeBarVisible, value); }
    }
}
