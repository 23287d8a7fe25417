using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using RainClassroom;
using Rain.Conf;
using Rain.Data;

namespace Rain
{
    /// <summary>
    /// The students' replies to one short-answer problem of the lesson. ReplyList is bound to the
    /// reply list box before it is reloaded, so it is one collection changed in place, on the UI
    /// thread.
    /// </summary>
    public class SubjQuesManager
    {
        private readonly int _lessonId;
        private readonly int _problemId;
        private readonly ObservableCollection<SubjQuesReplyInfo> _replyList = new ObservableCollection<SubjQuesReplyInfo>();

        public IList<SubjQuesReplyInfo> ReplyList
        {
            get { return _replyList; }
        }

        /// <summary>
        /// The reply last asked for by GetReplyInfo; null when the server does not have it.
        /// </summary>
        public SubjQuesReplyInfo ReplyItem { get; private set; }

        /// <summary>
        /// Whether the students' names and avatars show, as the server says with the last list,
        /// else as the teacher's setting says.
        /// </summary>
        public bool ShowProfile { get; private set; }

        public SubjQuesManager(int lessonId, int problemId)
        {
            _lessonId = lessonId;
            _problemId = problemId;
        }

        public void GetReplyList()
        {
            List<SubjQuesReplyInfo> replies = Fetch();
            if (replies == null)
            {
                return;
            }
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                _replyList.Clear();
                foreach (SubjQuesReplyInfo reply in replies)
                {
                    _replyList.Add(reply);
                }
            }));
        }

        /// <summary>
        /// Reloads the replies and picks the one with this id as ReplyItem.
        /// </summary>
        public void GetReplyInfo(int spid)
        {
            GetReplyList();
            ReplyItem = null;
            foreach (SubjQuesReplyInfo reply in _replyList)
            {
                if (reply.ID == spid)
                {
                    ReplyItem = reply;
                    break;
                }
            }
        }

        /// <summary>
        /// The server reports a reply sent on to the class, or taken back.
        /// </summary>
        public void SubjReplySend(int spid, bool issend)
        {
            foreach (SubjQuesReplyInfo reply in _replyList)
            {
                if (reply.ID == spid)
                {
                    reply.IsSend = issend;
                }
            }
            if (ReplyItem != null && ReplyItem.ID == spid)
            {
                ReplyItem.IsSend = issend;
            }
        }

        /// <summary>
        /// The problem's replies from the server (data: {list: [reply], show_profile}), or null.
        /// </summary>
        private List<SubjQuesReplyInfo> Fetch()
        {
            RainUser user = Globals.ThisAddIn.ActiveUser;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/subjective_reply_list", new
            {
                uid = user.UserID,
                auth = user.Auth,
                version = "1.3",
                lang = ResourcesManager.CurrentUsedCultureName,
                lessonid = _lessonId,
                problemid = _problemId
            }, 15000);
            bool showProfile;
            List<SubjQuesReplyInfo> replies = RainClassroom.Utils.GetRetList<SubjQuesReplyInfo>(ret, user, "subjective replies", out showProfile);
            if (replies != null)
            {
                ShowProfile = showProfile;
            }
            return replies;
        }
    }
}
