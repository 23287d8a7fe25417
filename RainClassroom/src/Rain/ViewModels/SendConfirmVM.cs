namespace Rain
{
    /// <summary>
    /// The send confirmation overlay: one of four states (confirm, sending, failed, success)
    /// is visible at a time.
    /// </summary>
    public class SendConfirmVM : ViewModelBase
    {
        private string _confirmText = "", _confirmTip = "", _sendingText = "", _sendingTip = "";
        private bool _confirmVisible, _sendingVisible, _failedVisible, _successVisible;
        private int _secondCount = 2;

        public string ConfirmText { get => _confirmText; set => Set(ref _confirmText, value); }
        public string ConfirmTip { get => _confirmTip; set => Set(ref _confirmTip, value); }
        public string SendingText { get => _sendingText; set => Set(ref _sendingText, value); }
        public string SendingTip { get => _sendingTip; set => Set(ref _sendingTip, value); }
        public bool ConfirmVisible { get => _confirmVisible; set => Set(ref _confirmVisible, value); }
        public bool SendingVisible { get => _sendingVisible; set => Set(ref _sendingVisible, value); }
        public bool FailedVisible { get => _failedVisible; set => Set(ref _failedVisible, value); }
        public bool SuccessVisible { get => _successVisible; set => Set(ref _successVisible, value); }
        public int SecondCount { get => _secondCount; set => Set(ref _secondCount, value); }

        /// <summary>
        /// Hides every state and empties the texts, ready for the next prompt.
        /// </summary>
        public void StatusClear()
        {
            ConfirmVisible = false;
            SendingVisible = false;
            FailedVisible = false;
            SuccessVisible = false;
            ConfirmText = "";
            ConfirmTip = "";
            SendingText = "";
            SendingTip = "";
            SecondCount = 2;
        }
    }
}
