using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RainClassroom;
using Rain.Conf;
using Rain.Data;

namespace Rain
{
    /// <summary>
    /// The students signed in to the active lesson and the ones roll call picked, latest first.
    /// While a lesson is set, one thread asks the server for the sign-in list over the lesson
    /// channel every few seconds and another downloads the students' avatars; the server's
    /// answers come back as pushes (RainMessager: "signinlist", "calledlist"). The roll-call
    /// steps are reported to the server with the static Call* methods.
    /// </summary>
    public class SignInList
    {
        /// <summary>
        /// Students asked for per "calledlist" request.
        /// </summary>
        public static int CalledListPageSize = 50;

        private const int REFRESH_INTERVAL = 10000;
        private const int AVATAR_INTERVAL = 1000;

        private readonly object _locker = new object();
        private List<StudentInfo> _students = new List<StudentInfo>();
        private readonly List<StudentInfo> _called = new List<StudentInfo>();
        private readonly HashSet<string> _avatarTried = new HashSet<string>();
        private readonly Random _random = new Random();
        private StudentInfo _lastCard;
        private int _lessonID;
        private Thread _refreshThread;
        private Thread _avatarThread;

        /// <summary>
        /// The lesson the list belongs to; another lesson starts from an empty list, and 0 stops
        /// the threads.
        /// </summary>
        public int LessonID
        {
            get { return _lessonID; }
            set
            {
                if (_lessonID == value)
                {
                    return;
                }
                AbortThreads();
                lock (_locker)
                {
                    _lessonID = value;
                    _students = new List<StudentInfo>();
                    _called.Clear();
                    _avatarTried.Clear();
                    _lastCard = null;
                }
                if (value > 0)
                {
                    _refreshThread = new Thread(RefreshLoop) { IsBackground = true };
                    _refreshThread.Start(value);
                    _avatarThread = new Thread(AvatarLoop) { IsBackground = true };
                    _avatarThread.Start(value);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_locker)
                {
                    return _students.Count;
                }
            }
        }

        /// <summary>
        /// The last n students called, latest first.
        /// </summary>
        public List<StudentInfo> GetCalledListTop(int n)
        {
            lock (_locker)
            {
                return _called.Take(n).ToList();
            }
        }

        /// <summary>
        /// The student with this id, among the signed-in or the called ones. A student the list
        /// does not have yet is returned with only the id, and the list is asked for again.
        /// </summary>
        public StudentInfo GetCardByUID(int uid)
        {
            string id = uid.ToString();
            lock (_locker)
            {
                StudentInfo si = _students.FirstOrDefault(s => s.UID == id) ?? _called.FirstOrDefault(s => s.UID == id);
                if (si != null)
                {
                    return si;
                }
            }
            RequestSignInList(_lessonID);
            return new StudentInfo { UID = id };
        }

        /// <summary>
        /// A student drawn at random for the rolling cards, not the one shown just before when
        /// there are two or more; while nobody has signed in, the last card, else an empty one.
        /// </summary>
        public StudentInfo GetNextCard()
        {
            lock (_locker)
            {
                if (_students.Count == 0)
                {
                    return _lastCard ?? new StudentInfo();
                }
                StudentInfo card = _students[_random.Next(_students.Count)];
                if (card == _lastCard && _students.Count > 1)
                {
                    card = _students[(_students.IndexOf(card) + 1 + _random.Next(_students.Count - 1)) % _students.Count];
                }
                _lastCard = card;
                return card;
            }
        }

        /// <summary>
        /// The student roll call stopped at goes on top of the called list.
        /// </summary>
        public void RollCall(string uid)
        {
            lock (_locker)
            {
                StudentInfo si = _students.FirstOrDefault(s => s.UID == uid) ?? _called.FirstOrDefault(s => s.UID == uid);
                if (si == null)
                {
                    si = new StudentInfo { UID = uid };
                }
                _called.Remove(si);
                _called.Insert(0, si);
            }
        }

        public void AbortThreads()
        {
            foreach (Thread thread in new[] { _refreshThread, _avatarThread })
            {
                if (thread != null && thread.IsAlive)
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch { }
                }
            }
            _refreshThread = null;
            _avatarThread = null;
        }

        /// <summary>
        /// A page of the sign-in list from the server. Students already known keep their object
        /// (and avatar) and take the new values; the first page starts the list anew, and the next
        /// page is asked for while there are more.
        /// </summary>
        internal void SetSignInList(int lessonid, int start, int total, List<StudentInfo> page)
        {
            lock (_locker)
            {
                if (lessonid != _lessonID)
                {
                    return;
                }
                List<StudentInfo> students = start == 0 ? new List<StudentInfo>() : new List<StudentInfo>(_students);
                foreach (StudentInfo student in page)
                {
                    StudentInfo known = _students.FirstOrDefault(s => s.UID == student.UID) ?? _called.FirstOrDefault(s => s.UID == student.UID);
                    if (known != null)
                    {
                        known.Update(student);
                        if (known.Modified_Avatar)
                        {
                            _avatarTried.Remove(known.UID);
                        }
                    }
                    StudentInfo entry = known ?? student;
                    if (!students.Contains(entry))
                    {
                        students.Add(entry);
                    }
                }
                _students = students;
            }
            if (start + page.Count < total && page.Count > 0)
            {
                RequestSignInList(lessonid, start + page.Count);
            }
        }

        /// <summary>
        /// A page of the called list from the server, latest first, as asked for by CalledList
        /// when a lesson resumes; the next page is asked for while there are more.
        /// </summary>
        internal void SetCalledList(int lessonid, int start, int total, List<StudentInfo> page)
        {
            lock (_locker)
            {
                if (lessonid != _lessonID)
                {
                    return;
                }
                if (start == 0)
                {
                    _called.Clear();
                }
                foreach (StudentInfo student in page)
                {
                    StudentInfo known = _students.FirstOrDefault(s => s.UID == student.UID) ?? _called.FirstOrDefault(s => s.UID == student.UID);
                    if (known == null)
                    {
                        _called.Add(student);
                    }
                    else if (!_called.Contains(known))
                    {
                        _called.Add(known);
                    }
                }
            }
            if (start + page.Count < total && page.Count > 0)
            {
                CalledList(lessonid, RainProtocol.NewMsgID(), start + page.Count, CalledListPageSize);
            }
        }

        private void RefreshLoop(object lessonid)
        {
            try
            {
                while (_lessonID == (int)lessonid)
                {
                    try
                    {
                        RequestSignInList((int)lessonid);
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        Globals.ThisAddIn.log("Ask for sign-in list failed. " + ex.Message, Config.LogLevel.WARN);
                    }
                    Thread.Sleep(REFRESH_INTERVAL);
                }
            }
            catch (ThreadAbortException) { }
        }

        /// <summary>
        /// Downloads, one at a time, the avatars of students that have none yet or changed it.
        /// </summary>
        private void AvatarLoop(object lessonid)
        {
            try
            {
                while (_lessonID == (int)lessonid)
                {
                    StudentInfo next;
                    lock (_locker)
                    {
                        next = _students.Concat(_called).FirstOrDefault(s => !string.IsNullOrEmpty(s.Avatar)
                            && (s.AvatarImageDN == null || s.Modified_Avatar) && !_avatarTried.Contains(s.UID));
                        if (next != null)
                        {
                            _avatarTried.Add(next.UID);
                        }
                    }
                    if (next == null)
                    {
                        Thread.Sleep(AVATAR_INTERVAL);
                        continue;
                    }
                    try
                    {
                        var image = RainClassroom.Utils.LoadImage(next.Avatar);
                        if (image != null)
                        {
                            next.Modified_Avatar = false;
                            next.AvatarImage = image;
                        }
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        Globals.ThisAddIn.log("Set avatar failed. " + ex.Message, Config.LogLevel.WARN);
                    }
                }
            }
            catch (ThreadAbortException) { }
        }

        private static void RequestSignInList(int lessonid, int start = 0)
        {
            if (lessonid <= 0 || Globals.ThisAddIn.RainMessager == null)
            {
                return;
            }
            Globals.ThisAddIn.RainMessager.Send(new { op = "signinlist", lessonid = lessonid, msgid = RainProtocol.NewMsgID(), start = start, pagesize = CalledListPageSize });
        }

        /// <summary>
        /// Asks the server for a page of the students called so far in the lesson.
        /// </summary>
        public static void CalledList(int lessonid, int msgid, int start, int pageSize)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "calledlist", lessonid = lessonid, msgid = msgid, start = start, pagesize = pageSize });
        }

        /// <summary>
        /// Roll call started rolling.
        /// </summary>
        public static void CallStarted(int lessonid)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "callstarted", lessonid = lessonid });
        }

        public static void CallStarted(int lessonid, int msgid)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "callstarted", lessonid = lessonid, msgid = msgid });
        }

        /// <summary>
        /// The teacher asked to stop; the server picks the student and answers with "rollstop".
        /// </summary>
        public static void CallPause(int lessonid, int msgid)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "callpause", lessonid = lessonid, msgid = msgid });
        }

        /// <summary>
        /// Rolling stopped at the student the server picked.
        /// </summary>
        public static void CallPaused(int lessonid, int? msgid, string uid, long dt)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "callpaused", lessonid = lessonid, msgid = msgid, uid = uid, dt = dt });
        }
    }
}
