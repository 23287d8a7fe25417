using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Rain
{
    /// <summary>
    /// One entry of the teacher's paper directory: a folder, a paper, or a quiz (a paper sent to
    /// the class, whose time since sending counts up until it is collected).
    /// </summary>
    public class PaperQuizInfo : INotifyPropertyChanged
    {
        public const string TYPE_FOLDER = "folder";
        public const string TYPE_PAPER = "paper";
        public const string TYPE_QUIZ = "quiz";

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// "folder", "paper" or "quiz".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonIgnore]
        public bool IsFolder
        {
            get { return Type == TYPE_FOLDER; }
        }

        [JsonIgnore]
        public bool IsPaper
        {
            get { return Type == TYPE_PAPER; }
        }

        private bool _isCollected;
        /// <summary>
        /// For a quiz: the teacher has collected the papers and answering has ended.
        /// </summary>
        [JsonProperty("is_collected")]
        public bool IsCollected
        {
            get { return _isCollected; }
            set
            {
                if (_isCollected != value)
                {
                    _isCollected = value;
                    OnPropertyChanged(nameof(IsCollected));
                }
            }
        }

        /// <summary>
        /// The folder's id; for a paper or quiz, the folder it is in.
        /// </summary>
        public int Direct_id { get; set; }

        public int Paper_id { get; set; }

        public int Quiz_id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// When the quiz was sent, in local time.
        /// </summary>
        [JsonProperty("publish_time")]
        public DateTime LocalPublishTime { get; set; }

        private string _cdTime;
        /// <summary>
        /// The time since the quiz was sent, as the list shows it.
        /// </summary>
        [JsonIgnore]
        public string CDTime
        {
            get { return _cdTime; }
            set
            {
                if (_cdTime != value)
                {
                    _cdTime = value;
                    OnPropertyChanged(nameof(CDTime));
                }
            }
        }
    }

    /// <summary>
    /// A quiz the server reports as sent to the class.
    /// </summary>
    public class QuizNew
    {
        [JsonProperty("quiz_id")]
        public int QuizID { get; set; }

        [JsonProperty("paper_id")]
        public int PaperID { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("publish_time")]
        public DateTime? PublishTime { get; set; }
    }
}
