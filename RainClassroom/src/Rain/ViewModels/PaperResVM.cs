/*
 * Holds a quiz result's display state for binding; every setter goes through ViewModelBase.Set, so
 * PropertyChanged is raised only when a value actually changes. The text fields start as empty
 * strings rather than null. LocalPublishTime sits beside the PublishTime string, and nothing in
 * this class derives one from the other.
 */
using System;

namespace Rain
{
    /// <summary>
    /// Result state of a quiz shown in the pie chart panel.
    /// </summary>
    public class PaperResVM : ViewModelBase
    {
        private string _cdTime = "", _duration = "", _deadline = "", _publishTime = "";
        private bool _failed, _hasResult, _noTurnin, _isCollected;
        /// <summary>
        /// Stays DateTime.MinValue until it is set.
        /// </summary>
        private DateTime _localPublishTime;

        public string CDTime { get => _cdTime; set => Set(ref _cdTime, value); }
        public string Duration { get => _duration; set => Set(ref _duration, value); }
        /// <summary>"yyyy-MM-dd HH:mm:ss"</summary>
        public string Deadline { get => _deadline; set => Set(ref _deadline, value); }
        /// <summary>"yyyy-MM-dd HH:mm:ss"</summary>
        public string PublishTime { get => _publishTime; set => Set(ref _publishTime, value); }
        public bool Failed { get => _failed; set => Set(ref _failed, value); }
        public bool HasResult { get => _hasResult; set => Set(ref _hasResult, value); }
        public bool NoTurnin { get => _noTurnin; set => Set(ref _noTurnin, value); }
        public bool IsCollected { get => _isCollected; set => Set(ref _isCollected, value); }
        public DateTime LocalPublishTime { get => _localPublishTime; set => Set(ref _localPublishTime, value); }
    }
}
