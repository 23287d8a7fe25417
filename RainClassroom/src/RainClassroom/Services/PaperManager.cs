using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Conf;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// The teacher's papers as a directory of two levels: PathList is the top (folders, papers
    /// and quizzes sent from them), PaperQuizList the folder last opened. Both are bound to the
    /// paper list box, so they change only on the UI thread.
    /// </summary>
    public class PaperManager
    {
        private readonly RainUser _user;
        private readonly ObservableCollection<PaperQuizInfo> _pathList = new ObservableCollection<PaperQuizInfo>();
        private readonly ObservableCollection<PaperQuizInfo> _paperQuizList = new ObservableCollection<PaperQuizInfo>();

        public IList<PaperQuizInfo> PathList
        {
            get { return _pathList; }
        }

        public IList<PaperQuizInfo> PaperQuizList
        {
            get { return _paperQuizList; }
        }

        public PaperManager(RainUser user)
        {
            _user = user;
        }

        public void GetPaperQuizDirectory()
        {
            Load(0, _pathList);
        }

        public void UpdatePaperQuizDirectory(int directId)
        {
            Load(directId, _paperQuizList);
        }

        /// <summary>
        /// Sends the paper to the lesson's class. The quiz it becomes arrives later from the
        /// server (App.QuizSended).
        /// </summary>
        public bool SendQuiz(ref PaperQuizInfo paper)
        {
            CallRet ret = Utils.PostJSON("/api/quiz/send_paper_pc", new
            {
                uid = _user.UserID,
                auth = _user.Auth,
                version = "1.3",
                lng = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson != null ? Globals.ThisAddIn.ActiveLesson.ID : 0,
                paper_id = paper.Paper_id
            }, 15000);
            bool ok = Utils.GetRetData(ret) != null;
            if (!ok)
            {
                Globals.ThisAddIn.log("Send paper failed. " + ret.StatusCode, Config.LogLevel.WARN);
            }
            return ok;
        }

        /// <summary>
        /// A quiz sent from one of the papers: it goes on top of the directory and, in the open
        /// folder, just before its paper.
        /// </summary>
        public void QuizSended(QuizNew item)
        {
            PaperQuizInfo quiz = new PaperQuizInfo
            {
                Type = PaperQuizInfo.TYPE_QUIZ,
                Quiz_id = item.QuizID,
                Paper_id = item.PaperID,
                Title = item.Title,
                LocalPublishTime = item.PublishTime ?? DateTime.Now
            };
            if (IndexOfQuiz(_pathList, item.QuizID) < 0)
            {
                _pathList.Insert(0, quiz);
            }
            if (IndexOfQuiz(_paperQuizList, item.QuizID) < 0)
            {
                for (int i = 0; i < _paperQuizList.Count; i++)
                {
                    if (_paperQuizList[i].IsPaper && _paperQuizList[i].Paper_id == item.PaperID)
                    {
                        quiz.Direct_id = _paperQuizList[i].Direct_id;
                        _paperQuizList.Insert(i, quiz);
                        break;
                    }
                }
            }
        }

        public void QuizCollected(int quizid)
        {
            foreach (var list in new[] { _pathList, _paperQuizList })
            {
                int i = IndexOfQuiz(list, quizid);
                if (i >= 0)
                {
                    list[i].IsCollected = true;
                }
            }
        }

        internal void Clear()
        {
            Globals.ThisAddIn?.Dispatcher.Invoke(new Action(() =>
            {
                _pathList.Clear();
                _paperQuizList.Clear();
            }));
        }

        private static int IndexOfQuiz(IList<PaperQuizInfo> list, int quizid)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].IsPaper && !list[i].IsFolder && list[i].Quiz_id == quizid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// One folder of the directory (0 is the top) from the server: data is the list of
        /// entries. On a failure the list is emptied, so an empty folder shows.
        /// </summary>
        private void Load(int directId, ObservableCollection<PaperQuizInfo> target)
        {
            CallRet ret = Utils.PostJSON(Config.OWN_PAPERS, new
            {
                uid = _user.UserID,
                auth = _user.Auth,
                version = "1.3",
                lng = ResourcesManager.CurrentUsedCultureName,
                directory_id = directId
            }, 15000);
            JArray data = Utils.GetRetData(ret) as JArray;
            List<PaperQuizInfo> entries = new List<PaperQuizInfo>();
            try
            {
                if (data != null)
                {
                    entries = data.ToObject<List<PaperQuizInfo>>();
                }
                else
                {
                    Globals.ThisAddIn.log("Get paper directory failed. " + ret.StatusCode, Config.LogLevel.WARN);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read paper directory failed. " + ex.Message, Config.LogLevel.WARN);
            }
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                target.Clear();
                foreach (PaperQuizInfo entry in entries)
                {
                    target.Add(entry);
                }
            }));
        }
    }
}
