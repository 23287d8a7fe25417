/*
 * Student record used for data binding and JSON. SID, Name and the two avatar image properties
 * raise PropertyChanged when set; the other properties change without notice. Name falls back to
 * NickName, and AvatarImage falls back to a default picture. Update merges a newer copy of the
 * same student into this one and flags the avatar for reloading when the Avatar string changes.
 */
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using Newtonsoft.Json;

namespace Rain.Data
{
    public class StudentInfo : INotifyPropertyChanged
    {
        #region =========属性=========
        [JsonProperty(NullValueHandling =NullValueHandling.Ignore)]
        public string UID { get; set; }

        private string _sid;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SID { get => _sid; set { if (value != _sid) {
                    _sid = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SID)));
                } }
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Avatar { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LessonID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NickName { get; set; }

        [JsonIgnore]
        public bool Modified_Avatar { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public long DT { get; set; } = 0;
        private string _name;
        /// <summary>
        /// The getter returns NickName whenever _name is null or empty, so that is also what gets
        /// serialised. The setter compares against _name itself, not against the fallback.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get => string.IsNullOrEmpty(_name) ? NickName : _name;
            set
            {
                if(value != _name)
                {
                    _name = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }

        private ImageSource _avatarImage;
        [JsonIgnore]
        public ImageSource AvatarImage
        {
            get
            {
                // With no image held, each read converts the default_64x resource anew, so callers
                // get a new ImageSource each time rather than null.
                return _avatarImage == null ? ImageUtils.BitmapToImageSource(RainData.Properties.Resources.default_64x) : _avatarImage;
            }
            set
            {
                _avatarImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AvatarImage)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AvatarImageDN)));
            }
        }
        /// <summary>
        /// Shares _avatarImage with AvatarImage but returns null when no image is held. Both
        /// setters raise events for both names, so bindings to either one refresh.
        /// </summary>
        [JsonIgnore]
        public ImageSource AvatarImageDN
        {
            get
            {
                return _avatarImage;
            }
            set
            {
                _avatarImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AvatarImageDN)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AvatarImage)));
            }
        }
        /// <summary>
        /// 学生排序
        /// </summary>
        public int Order { get; set; } = -1;
        #endregion

        #region =========构造=========
        public StudentInfo() { }
        /// <summary>
        /// The name is stored in _name directly, so no PropertyChanged event is raised for it here.
        /// </summary>
        public StudentInfo(string uid, string sid, string name, string nickName, string avatar, string lessonid, int order, long dt)
        {
            UID = uid;
            SID = sid;
            _name = name;
            NickName = nickName;
            Avatar = avatar;
            LessonID = lessonid;
            Order = order;
            DT = dt;
            _avatarImage = null;
        }
        #endregion

        /// <summary>
        /// Merges another record for the same student. An empty UID is first taken from student,
        /// and nothing else is copied when the UIDs differ.
        /// </summary>
        public void Update(StudentInfo student)
        {
            if(string.IsNullOrEmpty(this.UID))
                this.UID = student.UID;
            if(this.UID == student.UID)
            {
                this.SID = student.SID;
                this.NickName = student.NickName;
                // Because Name falls back to NickName, a student with no name of its own reads as
                // equal to its nickname, and the local name is kept. Example: an empty name with
                // NickName "A" gives "A" == "A", so this.Name is unchanged.
                if (student.Name != student.NickName)
                    this.Name = student.Name;
                this.LessonID = student.LessonID;
                this.Order = student.Order;
                this.DT = student.DT;

                if (this.Avatar != student.Avatar)
                {
                    this.Avatar = student.Avatar;
                    // Clearing the image makes AvatarImage return the default picture.
                    // Modified_Avatar is set to true and is not reset anywhere in this class.
                    this.AvatarImage = null;
                    this.Modified_Avatar = true;
                }
            }
        }

        #region ========事件========
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region ========方法========
        public void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
    }
}
