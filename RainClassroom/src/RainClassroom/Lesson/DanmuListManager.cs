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
    /// The danmu students sent in the lesson, newest first, as (id, text) for the danmu list.
    /// The list is changed only on the UI thread, since it is bound to the list box.
    /// </summary>
    public class DanmuListManager
    {
        private readonly RainLesson _lesson;
        private readonly ObservableCollection<KeyValuePair<int, string>> _danmuList = new ObservableCollection<KeyValuePair<int, string>>();

        public IEnumerable<KeyValuePair<int, string>> DanmuList
        {
            get { return _danmuList; }
        }

        public DanmuListManager(RainLesson lesson)
        {
            _lesson = lesson;
        }

        /// <summary>
        /// A danmu that just arrived goes on top, once.
        /// </summary>
        public void AddDanmu(int id, string text)
        {
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var item in _danmuList)
                {
                    if (item.Key == id)
                    {
                        return;
                    }
                }
                _danmuList.Insert(0, new KeyValuePair<int, string>(id, text));
            }));
        }

        /// <summary>
        /// Reloads the lesson's danmu from the server (data: [{id, danmu}], newest first). On a
        /// failure the list stays as it was.
        /// </summary>
        public void GetDanmuList()
        {
            CallRet ret = Utils.PostLesson("/api/lesson/danmu_list", Globals.ThisAddIn.ActiveUser, _lesson.ID);
            JArray data = Utils.GetRetData(ret) as JArray;
            if (data == null)
            {
                Globals.ThisAddIn.log("Get danmu list failed. " + ret.StatusCode, Config.LogLevel.WARN);
                return;
            }
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            try
            {
                foreach (JToken item in data)
                {
                    list.Add(new KeyValuePair<int, string>((int)item["id"], (string)item["danmu"]));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Read danmu list failed. " + ex.Message, Config.LogLevel.WARN);
                return;
            }
            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
            {
                _danmuList.Clear();
                foreach (var item in list)
                {
                    _danmuList.Add(item);
                }
            }));
        }
    }
}
