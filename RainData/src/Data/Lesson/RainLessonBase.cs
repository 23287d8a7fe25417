/*
 * Maps lesson information from the server to JSON names through JsonProperty, with one constructor
 * that fills every member except DanmuOn. The string properties start as empty strings; with
 * DefaultValue("") and Ignore handling they are left out of serialized output when null or empty.
 * CloneClassrooms starts as an empty list and is extended from the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 来自服务器的课堂信息，包括最近上的课的信息和课堂信息
    /// </summary>
    public class RainLessonBase
    {
        /// <summary>
        /// 是否是克隆课堂
        /// </summary>
        [JsonProperty(PropertyName = "clone")]
        public int Clone;

        /// <summary>
        /// 本课堂id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// 所属班级
        /// </summary>
        [JsonProperty(PropertyName = "classroomId", NullValueHandling = NullValueHandling.Ignore)]
        public string ClassroomID { get; set; }

        /// <summary>
        /// 演示课件用的id
        /// </summary>
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        /// <summary>
        /// 是否开启弹幕
        /// </summary>
        [JsonProperty(PropertyName = "danmuOn")]
        public bool DanmuOn { get; set; }

        /// <summary>
        /// 课程标题
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Title { get; set; } = "";

        /// <summary>
        /// 二维码地址
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(PropertyName = "qrCodeUrl", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string QRCodeURL { get; set; } = "";

        /// <summary>
        /// 二维码对应的文本
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(PropertyName = "qrCodText", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string QRCodeText { get; set; } = "";

        /// <summary>
        /// 未加入本课堂的学生加入本课堂时的邀请码
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(PropertyName = "inviteCode", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string InviteCode { get; set; } = "";

        /// <summary>
        /// 克隆了此课堂的班级Id列表
        /// </summary>
        [JsonProperty(PropertyName = "cloneClassrooms")]
        public List<string> CloneClassrooms = new List<string>();

        /// <summary>
        /// /构造方法
        /// </summary>
        public RainLessonBase(string title, string id, string classroomID, string token, string qrCodeUrl, string inviteCode,
                              string qrCodeText, int clone, IList<string> cloneClasses)
        {
            // These assignments can put null into Title and the other strings, replacing the
            // empty-string initial values.
            Title = title;
            Id = id;
            ClassroomID = classroomID;
            Token = token;
            QRCodeURL = qrCodeUrl;
            InviteCode = inviteCode;
            QRCodeText = qrCodeText;
            Clone = clone;

            // A null or empty list leaves CloneClassrooms empty; otherwise entries are appended to
            // the list created by the field initializer, not held by reference.
            if (cloneClasses != null && cloneClasses.Count > 0)
            {
                this.CloneClassrooms.AddRange(cloneClasses);
            }
        }
    }
}
