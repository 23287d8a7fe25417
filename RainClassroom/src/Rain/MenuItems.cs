using System.Windows;
using System.Windows.Media;
using Rain.Extensions;

namespace Rain
{
    /// <summary>
    /// Text of a language key in the program's selected language (the key itself when no
    /// language helper is loaded yet).
    /// </summary>
    internal static class ItemText
    {
        internal static string Of(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }
            var helper = RainClassroom.Globals.ThisAddIn?.LanguageHelperObj;
            return helper?.GetMsgLableValue(key) ?? key;
        }
    }

    /// <summary>
    /// An item of the menu or of a tool list. TKey is the language key of its text and PKey the
    /// key of its picture; assigning a key again re-reads the text in the current language.
    /// </summary>
    public abstract class KeyItem : ViewModelBase
    {
        private string _tKey, _pKey;

        protected KeyItem(string tKey, string pKey)
        {
            _tKey = tKey;
            _pKey = pKey;
        }

        public string TKey
        {
            get => _tKey;
            set { _tKey = value; OnPropertyChanged(); OnPropertyChanged(nameof(Text)); }
        }

        public string PKey
        {
            get => _pKey;
            set { _pKey = value; OnPropertyChanged(); }
        }

        public string Text => ItemText.Of(_tKey);
    }

    /// <summary>
    /// An entry of the classroom menu; Command names what it does.
    /// </summary>
    public class MenuItem : KeyItem
    {
        private string _command;
        private int _unreadNum;

        public MenuItem(string tKey, string pKey, UIElement target, string command, bool flag) : base(tKey, pKey)
        {
            _command = command;
        }

        public string Command { get => _command; set => Set(ref _command, value); }

        /// <summary>
        /// Count shown as a badge on the entry (unread posts); 0 shows none.
        /// </summary>
        public int UnreadNum { get => _unreadNum; set => Set(ref _unreadNum, value); }

        public void SetSwitch(string tKey, string pKey, string command, object target)
        {
            TKey = tKey;
            PKey = pKey;
            Command = command;
        }
    }

    /// <summary>
    /// Kind of the items of the post tool list (ToolItem is one).
    /// </summary>
    public interface PostTool
    {
    }

    /// <summary>
    /// Kind of the items of the reply tool list (ToolItem is one).
    /// </summary>
    public interface SubjTool
    {
    }

    /// <summary>
    /// A tool of the post and reply viewers; TKey also names the command.
    /// </summary>
    public class ToolItem : KeyItem, PostTool, SubjTool
    {
        private bool _isEnabled = true;

        public ToolItem(string tKey, string pKey) : base(tKey, pKey)
        {
        }

        public bool IsEnabled { get => _isEnabled; set => Set(ref _isEnabled, value); }
    }

    public enum TimeScale
    {
        UNDEFINE,
        SECOND,
        MINUTE
    }

    /// <summary>
    /// A time limit offered when a problem is sent: Num in NumScale units, or no limit.
    /// Assigning a language key to Unit stores its text in the current language.
    /// </summary>
    public class ProblemTimerItem : ViewModelBase
    {
        private string _unit;

        public ProblemTimerItem(string num, string unitKey, TimeScale numScale, System.Drawing.Bitmap icon, bool sendable)
        {
            Num = num;
            UnitKey = unitKey;
            NumScale = numScale;
            Icon = icon?.BitmapToImageSource();
            Sendable = sendable;
            Unit = unitKey;
        }

        public string Num { get; }
        public string UnitKey { get; }
        public TimeScale NumScale { get; }
        public ImageSource Icon { get; }
        public bool Sendable { get; }

        public string Unit
        {
            get => _unit;
            set => Set(ref _unit, ItemText.Of(value));
        }
    }
}
