/*
 * Looks up each text key in a fixed table of Chinese and English strings and returns the column
 * for the language picked by SetLanguage. The constructor starts from the current UI culture.
 * SetLanguage only ever switches between two shared LanguageItem instances, so comparing
 * references tells whether anything changed. On a change it raises PropertyChanged for the
 * indexer, which makes every binding to [key] read its text again. Unknown keys come back
 * unchanged, and the two-character escape \n in a text becomes either a line break or a space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Rain
{
    /// <summary>
    /// The texts of the overlay's labels, menus and prompts in the program's two languages
    /// (Chinese and English). The program keeps one (App.LanguageHelperObj) and the overlay one
    /// as the XAML resource "LanguageHelper", which bindings read through the indexer: it
    /// announces every text anew when the language changes.
    /// </summary>
    public class LanguageHelper : INotifyPropertyChanged
    {
        public const string ZH_CN = "zh-CN";
        public const string EN_US = "en-US";

        /// <summary>
        /// A language the helper has texts for.
        /// </summary>
        public class LanguageItem
        {
            public string CultureName { get; private set; }

            public LanguageItem(string cultureName)
            {
                CultureName = cultureName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These two instances are the only values SelectedLanguage is given, so the != test in
        /// SetLanguage works by reference and needs no Equals override.
        /// </summary>
        private static readonly LanguageItem Chinese = new LanguageItem(ZH_CN);
        private static readonly LanguageItem English = new LanguageItem(EN_US);

        /// <summary>
        /// Chinese and English text of each key.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            // menu
            { "qrcode", new[] { "二维码", "QR code" } },
            { "thumbnail", new[] { "缩略图", "Thumbnails" } },
            { "sendpaper", new[] { "发送试卷", "Send paper" } },
            { "ondanmu", new[] { "开启弹幕", "Danmu on" } },
            { "offdanmu", new[] { "关闭弹幕", "Danmu off" } },
            { "showdanmu", new[] { "查看弹幕", "Danmu" } },
            { "showpost", new[] { "投稿", "Posts" } },
            { "rollcall", new[] { "随机点名", "Roll call" } },
            { "endshow", new[] { "结束放映", "End show" } },
            { "sendproblem", new[] { "发布题目", "Send problem" } },
            { "answerdetail", new[] { "查看答题", "Answers" } },
            { "prolongtime", new[] { "延长时间", "Extend time" } },
            { "endproblem", new[] { "结束作答", "End answering" } },
            // tools
            { "toolnext", new[] { "下一个", "Next" } },
            { "toolprevious", new[] { "上一个", "Previous" } },
            { "toolenlarge", new[] { "放大", "Zoom in" } },
            { "toolnarrow", new[] { "缩小", "Zoom out" } },
            { "toolrotate", new[] { "旋转", "Rotate" } },
            { "toolsendtoall", new[] { "发送给全班", "Send to class" } },
            { "toolshowtext", new[] { "看文字", "Text" } },
            { "toolshowpic", new[] { "看图片", "Picture" } },
            // time limits and units
            { "selecttime", new[] { "选择作答时间", "Answer time" } },
            { "unlimit", new[] { "不限时", "No limit" } },
            { "unit_s", new[] { "秒", "seconds" } },
            { "unit_m", new[] { "分钟", "minutes" } },
            { "unit_hh", new[] { "小时", "h " } },
            { "unit_mm", new[] { "分", "min " } },
            { "unit_ss", new[] { "秒", "s" } },
            { "problemended", new[] { "作答已结束", "Answering ended" } },
            // sending
            { "sending", new[] { "正在发送", "Sending" } },
            { "sendsuccesstip1", new[] { "题目发出后学生即可作答", "Students can answer once it is sent" } },
            { "pending", new[] { "正在延时", "Extending" } },
            { "pendingsuccess", new[] { "延时后学生可继续作答", "Students can answer longer once it is extended" } },
            { "failedtip1", new[] { "发送失败，请重试", "Sending failed. Please try again." } },
            { "failedtip2", new[] { "网络连接失败，请检查网络后重试", "No connection. Please check the network and try again." } },
            { "sendconfirm", new[] { "确定发送", "Send" } },
            { "sendpostconfirm", new[] { "确定将此投稿发送给全班？", "Send this post to the whole class?" } },
            { "sendsubjreplyconfirm", new[] { "确定将此回答发送给全班？", "Send this answer to the whole class?" } },
            { "confirmcollect", new[] { "确定收卷？", "Collect the papers?" } },
            { "confirmcollecttip", new[] { "收卷后学生将不能继续作答", "Students can no longer answer\\nonce the papers are collected." } },
            // danmu
            { "danmutip1", new[] { "还没有弹幕\\n学生发送的弹幕会显示在这里", "No danmu yet.\\nDanmu students send show here." } },
            { "danmutip2", new[] { "弹幕已关闭\\n开启弹幕后学生即可发送", "Danmu are off.\\nStudents can send them once they are on." } },
            // roll call
            { "rolling", new[] { "开始点名", "Roll" } },
            { "pause", new[] { "暂停", "Pause" } },
            { "rollcalling", new[] { "正在点名…", "Rolling…" } },
            { "theone", new[] { "就是你了", "It's you!" } },
            // lesson pad and messages
            { "invitecode", new[] { "邀请码", "Invite code" } },
            { "startlesson", new[] { "开始上课", "Start lesson" } },
            { "resumelesson", new[] { "继续上课", "Resume lesson" } },
            { "renewpresconfirm", new[] { "课件已修改，是否继续上次的课？", "The slides have changed. Go on with the last lesson?" } },
            { "confirm", new[] { "确定", "OK" } },
            { "cancel", new[] { "取消", "Cancel" } },
            // connection
            { "netbroken", new[] { "与服务器的连接已断开", "The connection to the server was lost." } },
            { "reconnect", new[] { "重新连接", "Reconnect" } },
            { "close", new[] { "关闭", "Close" } },
            // live
            { "liveconnecting", new[] { "正在开启直播…", "Starting live…" } },
            { "livenolesson", new[] { "请先登录并开始上课，再开启直播", "Sign in and start a lesson before going live." } },
            { "livenosdk", new[] { "本机未安装直播组件，无法开启直播", "Live is not available: the live component is not installed on this computer." } },
            { "livefailed", new[] { "开启直播失败，请重试", "Live could not start. Please try again." } },
            // overlay panels
            { "collect", new[] { "收卷", "Collect" } },
            { "showanswer", new[] { "显示答案", "Show answer" } },
            { "nopost", new[] { "还没有投稿", "No posts yet" } },
            { "noreply", new[] { "还没有回答", "No answers yet" } },
            { "noresult", new[] { "暂无结果", "No results yet" } },
            { "noturnin", new[] { "还没有学生交卷", "No one has handed in" } },
            { "nostudent", new[] { "还没有学生加入课堂", "No students have joined" } },
            { "rootempty", new[] { "还没有试卷", "No papers yet" } },
            { "folderempty", new[] { "文件夹是空的", "This folder is empty" } },
            { "publishtime", new[] { "发布时间", "Published" } },
            { "quiztime", new[] { "已发布", "Since sent" } },
            { "quizduration", new[] { "答题时长", "Duration" } },
            { "studentnum", new[] { "课堂人数", "Students" } },
            { "recentcalled", new[] { "最近点到", "Recently called" } },
            { "rollcalltimeout", new[] { "点名没有响应，请重试", "No answer. Please try again" } },
            { "lasertip", new[] { "激光笔已开启", "Laser pointer on" } },
        };

        /// <summary>
        /// Null until the constructor runs SetLanguage, so that first call always sets it, since
        /// null differs from both instances. No handler can be attached yet, so the
        /// null-conditional invoke does nothing.
        /// </summary>
        public LanguageItem SelectedLanguage { get; private set; }

        public LanguageHelper()
        {
            // For the invariant culture the name is empty, which SetLanguage treats as English.
            SetLanguage(CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Chinese for any Chinese culture, English for every other.
        /// </summary>
        public void SetLanguage(string cultureName)
        {
            // Any culture name starting with "zh", in any case, gives Chinese. For example "zh-TW"
            // and "ZH-cn" give Chinese, while "en-GB", "fr-FR", null and "" give English.
            LanguageItem language = !string.IsNullOrEmpty(cultureName) && cultureName.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? Chinese : English;
            // Asking again for the language already selected raises nothing, so bindings are not
            // refreshed for it.
            if (language != SelectedLanguage)
            {
                SelectedLanguage = language;
                // "Item[]" is the property name WPF uses for an indexer, so this one event
                // refreshes every Path=[key] binding at once. SelectedLanguage itself is not
                // announced.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// The text of the key in the selected language; the key itself when there is none.
        /// </summary>
        public string GetMsgLableValue(string key)
        {
            // Single-line form: each \n becomes a space. For example, English "danmutip1" reads
            // "No danmu yet. Danmu students send show here."
            return GetMsgLableValue(key, false);
        }

        /// <summary>
        /// As above; with multiLine, a "\n" in the text becomes a line break, for texts shown in
        /// one label or block of several lines.
        /// </summary>
        public string GetMsgLableValue(string key, bool multiLine)
        {
            string[] texts;
            // A null key returns null. A key missing from the table is returned as it is, so it
            // shows up in the interface instead of causing an exception.
            if (key == null || !Texts.TryGetValue(key, out texts))
            {
                return key;
            }
            // Index 0 is Chinese and 1 is English. Every entry in the table has exactly these two
            // strings, so both indexes are in range.
            string text = texts[SelectedLanguage == Chinese ? 0 : 1];
            // The table holds a backslash followed by n (written "\\n"), not a newline character.
            // For example, English "confirmcollecttip" with multiLine becomes "Students can no
            // longer answer", a line break, then "once the papers are collected."
            return multiLine ? text.Replace("\\n", Environment.NewLine) : text.Replace("\\n", " ");
        }

        /// <summary>
        /// The text of the key, for XAML bindings: Path=[key].
        /// </summary>
        public string this[string key]
        {
            // The indexer always uses the multi-line form, so XAML labels bound to it get real
            // line breaks.
            get { return GetMsgLableValue(key, true); }
        }
    }
}
