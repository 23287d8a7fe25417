using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using RainClassroom;
using Rain.Conf;
using Rain.Data;
using Rain.Data.Lesson;

namespace Rain
{
    /// <summary>
    /// The results of a quiz (a paper sent to the class), as score ranges for the pie chart, and
    /// its state: sent when, collected or not, handed in by anyone. Polling goes on until the quiz
    /// is collected or the server refuses with 401 (RequestStatus).
    /// </summary>
    public class PieCResManager
    {
        public const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private int _quizId;
        /// <summary>
        /// The quiz shown; another quiz starts from no results.
        /// </summary>
        public int QuizID
        {
            get { return _quizId; }
            set
            {
                if (_quizId != value)
                {
                    _quizId = value;
                    IsQuizFinished = false;
                    HasScore = false;
                    NoTurnin = false;
                    PublishTime = null;
                    Deadline = null;
                    LocalPublishTime = DateTime.Now;
                    Collection = new List<QuizShowData>();
                }
            }
        }

        /// <summary>
        /// -1, or the HTTP status of the last request that failed.
        /// </summary>
        public int RequestStatus { get; private set; } = -1;

        /// <summary>
        /// Whether the last request failed.
        /// </summary>
        public bool Failed { get; private set; }

        /// <summary>
        /// Whether there are scores to chart (not a poll-only quiz, and some ranges).
        /// </summary>
        public bool HasScore { get; private set; }

        /// <summary>
        /// Whether nobody has handed in yet.
        /// </summary>
        public bool NoTurnin { get; private set; }

        public bool IsQuizFinished { get; private set; }

        /// <summary>
        /// When the quiz was sent, as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string PublishTime { get; private set; }

        /// <summary>
        /// When answering ended, as "yyyy-MM-dd HH:mm:ss"; empty while the quiz is open.
        /// </summary>
        public string Deadline { get; private set; }

        public DateTime LocalPublishTime { get; private set; } = DateTime.Now;

        public List<QuizShowData> Collection { get; private set; } = new List<QuizShowData>();

        /// <summary>
        /// Forgets the last failure, for a chart opened again.
        /// </summary>
        public void ResumeErrorRecord()
        {
            RequestStatus = -1;
            Failed = false;
        }

        /// <summary>
        /// Fetches the quiz's results, a QuizResultsRetBase. The times are given in the chart's
        /// format; once collected, a missing deadline is the time it was seen collected.
        /// </summary>
        public void GetQuizResult()
        {
            RainUser user = Globals.ThisAddIn.ActiveUser;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/quiz/quiz_result_pc", new
            {
                uid = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lng = ResourcesManager.CurrentUsedCultureName,
                quiz_id = QuizID
            }, 15000);
            QuizResultsRetBase result = null;
            if (ret.OK)
            {
                try
                {
                    result = JsonConvert.DeserializeObject<QuizResultsRetBase>(ret.Response);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Read quiz result failed. " + ex.Message, Config.LogLevel.WARN);
                }
            }
            if (result == null || !result.OK)
            {
                Failed = true;
                RequestStatus = (int)ret.StatusCode;
                Globals.ThisAddIn.log("Get quiz result failed. " + ret.StatusCode, Config.LogLevel.WARN);
                return;
            }
            Failed = false;
            RequestStatus = -1;
            IsQuizFinished = result.QuizFinished;
            NoTurnin = result.Member == 0;
            HasScore = !result.IsAllPoll && result.Data != null && result.Data.Count > 0;
            Collection = result.Data != null ? result.QuizShowList : new List<QuizShowData>();
            DateTime publish;
            if (DateTime.TryParse(result.AnswerTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out publish))
            {
                LocalPublishTime = publish;
            }
            PublishTime = LocalPublishTime.ToString(TIME_FORMAT);
            DateTime deadline;
            if (DateTime.TryParse(result.Deadline, CultureInfo.InvariantCulture, DateTimeStyles.None, out deadline))
            {
                Deadline = deadline.ToString(TIME_FORMAT);
            }
            else if (IsQuizFinished && string.IsNullOrEmpty(Deadline))
            {
                Deadline = DateTime.Now.ToString(TIME_FORMAT);
            }
        }
    }
}
