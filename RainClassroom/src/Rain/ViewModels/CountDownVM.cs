/*
 * Holds the countdown's display state for binding: each setter goes through ViewModelBase.Set, so
 * PropertyChanged fires only on a real change, and CDTime starts empty rather than null.
 */
namespace Rain
{
    /// <summary>
    /// State of the problem countdown shown beside the send button.
    /// </summary>
    public class CountDownVM : ViewModelBase
    {
        private bool _almostEnd, _ended, _hasLimit, _isSend;
        private string _cdTime = "";

        public bool AlmostEnd { get => _almostEnd; set => Set(ref _almostEnd, value); }
        public bool Ended { get => _ended; set => Set(ref _ended, value); }
        public bool HasLimit { get => _hasLimit; set => Set(ref _hasLimit, value); }
        public bool IsSend { get => _isSend; set => Set(ref _isSend, value); }
        public string CDTime { get => _cdTime; set => Set(ref _cdTime, value); }
    }
}
