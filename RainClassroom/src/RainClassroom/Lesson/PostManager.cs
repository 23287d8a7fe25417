using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Conf;
using Rain.Data;

namespace RainClassroom.Lesson
{
    /// <summary>
    /// The posts students put up in the lesson, newest first, and which of them the teacher has
    /// seen here. The list is bound to the post list box, so it changes only on the UI thread.
    /// </summary>
    public class PostManager
    {
        private readonly RainLesson _lesson;
        private readonly ObservableCollection<PostInfo> _postList = new ObservableCollection<PostInfo>();
        private readonly HashSet<int> _readIds = new HashSet<int>();

        public IList<PostInfo> PostList
        {
            get { return _postList; }
        }

        /// <summary>
        /// Whether the students' names and avatars show with the posts, as the server says with the
        /// last list, else as the teacher's setting says.
        /// </summary>
        public bool ShowProfile { get; private set; }

        public PostManager(RainLesson lesson)
        {
            _lesson = lesson;
        }

        /// <summary>
        /// Reloads the posts for the post list; every post in it then counts as seen.
        /// </summary>
        public void GetPostList()
        {
            List<PostInfo> posts = Fetch();
            if (posts == null)
            {
                return;
            }
            foreach (PostInfo post in posts)
            {
                _readIds.Add(post.ID);
            }
            SetList(posts);
        }

        /// <summary>
        /// Reloads the posts to show the one with this id; only that one counts as seen.
        /// </summary>
        public void GetPostList(int postid)
        {
            List<PostInfo> posts = Fetch();
            if (posts == null)
            {
                return;
            }
            _readIds.Add(postid);
            SetList(posts);
        }

        /// <summary>
        /// The index of the post in PostList, or -1.
        /// </summary>
        public int GetSelectedIndex(int postid)
        {
            for (int i = 0; i < _postList.Count; i++)
            {
                if (_postList[i].ID == postid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// How many posts on the server the teacher has not seen yet. The shown list is left as
        /// it is.
        /// </summary>
        public int GetUnreadPostNum()
        {
            List<PostInfo> posts = Fetch();
            if (posts == null)
            {
                return 0;
            }
            int num = 0;
            foreach (PostInfo post in posts)
            {
                if (!_readIds.Contains(post.ID))
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// The server reports a post sent on to the class, or taken back.
        /// </summary>
        public void PostSend(int postid, bool issend)
        {
            foreach (PostInfo post in _postList)
            {
                if (post.ID == postid)
                {
                    post.IsSend = issend;
                }
            }
        }

        /// <summary>
        /// The lesson's posts from the server (data: {list: [post], show_profile}), or null.
        /// </summary>
        private List<PostInfo> Fetch()
        {
            RainUser user = Globals.ThisAddIn.ActiveUser;
            bool showProfile;
            List<PostInfo> posts = Utils.GetRetList<PostInfo>(Utils.PostLesson("/api/lesson/post_list", user, _lesson.ID), user, "post list", out showProfile);
            if (posts != null)
            {
                ShowProfile = showProfile;
            }
            return posts;
        }

        private void SetList(List<PostInfo> posts)
        {
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                _postList.Clear();
                foreach (PostInfo post in posts)
                {
                    _postList.Add(post);
                }
            }));
        }
    }
}
