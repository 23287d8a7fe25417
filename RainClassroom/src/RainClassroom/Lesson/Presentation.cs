using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Rain.Data.Lesson;
using Rain.Problem;

namespace RainClassroom.Lesson
{
    /// <summary>
    /// The presentation the add-in shows in the lesson, as the add-in sends it. The ids are the
    /// server's numbers.
    /// </summary>
    public class Presentation
    {
        public int? PresentationID { get; set; }

        /// <summary>
        /// The slide size in points, which problem buttons and video buttons are placed against.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Whether every slide picture has been uploaded.
        /// </summary>
        public bool DataCompleted { get; set; }

        public List<Slide> Slides { get; set; } = new List<Slide>();
    }

    /// <summary>
    /// One slide. It does not derive from RainData's SlideBase: that one's Problem field is the
    /// add-in's authoring problem (string id, read-only type and answer) and its SlideInfo_Ignored
    /// reads through that field, while the program sets the lesson problem below.
    /// </summary>
    public class Slide : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int? SlideID { get; set; }

        /// <summary>
        /// 1-based position in the slide show.
        /// </summary>
        public int SlideIndex { get; set; }

        public string Cover { get; set; }

        public string Thumbnail { get; set; }

        public string CoverLocalPath { get; set; }

        public string ThumbnailLocalPath { get; set; }

        public RainClassroom.Problem.RainProblem Problem { get; set; }

        public List<ShapeBase> Shapes { get; set; } = new List<ShapeBase>();

        private int _doubtCount;
        /// <summary>
        /// How many students marked the slide as unclear.
        /// </summary>
        [JsonIgnore]
        public int Doubt_Count
        {
            get { return _doubtCount; }
            set
            {
                if (_doubtCount != value)
                {
                    _doubtCount = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Doubt_Count)));
                }
            }
        }
    }
}
