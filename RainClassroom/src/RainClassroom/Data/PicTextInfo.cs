using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Rain
{
    /// <summary>
    /// What a student hands in during the lesson, as text, a picture or both: a post, or a reply
    /// to a short-answer problem. The picture and the avatar are downloaded in the background the
    /// first time they are read and announced when they arrive.
    /// </summary>
    public abstract class PicTextInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int ID { get; set; }

        /// <summary>
        /// The text; empty for a picture only.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// The URL of the picture; empty for text only.
        /// </summary>
        [JsonProperty("pic")]
        public string Pic { get; set; }

        /// <summary>
        /// The student's name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The URL of the student's avatar.
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        private bool _isSend;
        /// <summary>
        /// Whether the teacher has sent it on to the whole class.
        /// </summary>
        [JsonProperty("is_send")]
        public bool IsSend
        {
            get { return _isSend; }
            set
            {
                if (_isSend != value)
                {
                    _isSend = value;
                    OnPropertyChanged(nameof(IsSend));
                }
            }
        }

        [JsonIgnore]
        public bool HasPic
        {
            get { return !string.IsNullOrEmpty(Pic); }
        }

        [JsonIgnore]
        public bool HasText
        {
            get { return !string.IsNullOrEmpty(Content); }
        }

        private ImageSource _picImage;
        private int _picLoading;
        [JsonIgnore]
        public ImageSource PicImage
        {
            get
            {
                if (_picImage == null && HasPic && Interlocked.Exchange(ref _picLoading, 1) == 0)
                {
                    new Thread(() =>
                    {
                        _picImage = RainClassroom.Utils.LoadImage(Pic);
                        OnPropertyChanged(nameof(PicImage));
                    }) { IsBackground = true }.Start();
                }
                return _picImage;
            }
        }

        private ImageSource _avatarImage;
        private int _avatarLoading;
        [JsonIgnore]
        public ImageSource AvatarImage
        {
            get
            {
                if (_avatarImage == null && !string.IsNullOrEmpty(Avatar) && Interlocked.Exchange(ref _avatarLoading, 1) == 0)
                {
                    new Thread(() =>
                    {
                        _avatarImage = RainClassroom.Utils.LoadImage(Avatar);
                        OnPropertyChanged(nameof(AvatarImage));
                    }) { IsBackground = true }.Start();
                }
                return _avatarImage;
            }
        }
    }

    /// <summary>
    /// A post a student put up during the lesson.
    /// </summary>
    public class PostInfo : PicTextInfo
    {
    }

    /// <summary>
    /// A student's reply to a short-answer problem.
    /// </summary>
    public class SubjQuesReplyInfo : PicTextInfo
    {
    }
}
