using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RainClassroom;
using Rain.Conf;
using Rain.Data;
using Rain.Lesson;

namespace Rain
{
    /// <summary>
    /// The answers to one problem, counted per option (or per blank answer), for the column
    /// chart. For a multiple-answer problem the server also gives a second set shown beside it
    /// (CompareCol). Polling goes on until the server refuses with 401 (RequestStatus).
    /// </summary>
    public class ColCResManager
    {
        public const string MULTIPLE_ANSWER = "MultipleChoiceMA";

        /// <summary>
        /// The problem last asked for; 0 before the first request.
        /// </summary>
        public int ProblemID { get; private set; }

        /// <summary>
        /// Whether the chart shows the correct answer; sent with the request, so the server marks
        /// it in the labels.
        /// </summary>
        public bool ShowAnswer { get; set; }

        /// <summary>
        /// Whether the last request gave a result.
        /// </summary>
        public bool RetOK { get; private set; }

        /// <summary>
        /// -1, or the HTTP status of the last request that failed.
        /// </summary>
        public int RequestStatus { get; private set; } = -1;

        public bool MultiAnswer { get; private set; }

        public List<ProblemRusultData> Collection { get; private set; } = new List<ProblemRusultData>();

        public List<ProblemRusultData> CompareCol { get; private set; } = new List<ProblemRusultData>();

        /// <summary>
        /// Forgets the last failure, for a chart opened again.
        /// </summary>
        public void ResumeErrorRecord()
        {
            RequestStatus = -1;
            RetOK = false;
        }

        /// <summary>
        /// Fetches the counts (data: {results: [{label, value}], compare: [{label, value}]}). On a
        /// failure the last counts stay and RequestStatus keeps the status.
        /// </summary>
        public void GetProblemResult(int problemId, string type)
        {
            ProblemID = problemId;
            RainUser user = Globals.ThisAddIn.ActiveUser;
            var lesson = Globals.ThisAddIn.ActiveLesson;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/problem_result", new
            {
                uid = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lessonid = lesson != null ? lesson.ID : 0,
                problemid = problemId,
                type = type,
                show_answer = ShowAnswer
            }, 15000);
            JObject data = RainClassroom.Utils.GetRetData(ret) as JObject;
            List<ProblemRusultData> results = null;
            List<ProblemRusultData> compare = new List<ProblemRusultData>();
            try
            {
                if (data != null && data["results"] is JArray)
                {
                    results = data["results"].ToObject<List<ProblemRusultData>>();
                    if (type == MULTIPLE_ANSWER && data["compare"] is JArray)
                    {
                        compare = data["compare"].ToObject<List<ProblemRusultData>>();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read problem result failed. " + ex.Message, Config.LogLevel.WARN);
                results = null;
            }
            if (results == null)
            {
                RetOK = false;
                RequestStatus = (int)ret.StatusCode;
                Globals.ThisAddIn.log("Get problem result failed. " + ret.StatusCode, Config.LogLevel.WARN);
                return;
            }
            MultiAnswer = type == MULTIPLE_ANSWER;
            Collection = results;
            CompareCol = compare;
            RetOK = true;
            RequestStatus = -1;
        }
    }
}
