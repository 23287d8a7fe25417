/*
 * Holds the signed-in user's profile and session for JSON exchange with the server. The
 * constructor builds the version and config objects and then calls Logout, which resets the fields
 * to a signed-out state. update merges a JSON payload into this object, logging out first when
 * that payload names a different user than the current one. Setting Cookie also derives Auth from
 * its sid entry, and IsLogined depends on the user id plus one of those two credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rain.Data.Conf;
using RainData.Properties;
using RainUtils;

namespace Rain.Data
{
    public class RainUserBase
    {
        private string _auth;
        private string _cookie;

        [JsonIgnore]
        public bool IsLogined
        {
            get
            {
                // Needs an id plus either credential, so an id with both Auth and Cookie null
                // reads as signed out.
                return !String.IsNullOrEmpty(UserId) && (_auth != null || _cookie != null);
            }
        }
        [JsonIgnore]
        public System.Drawing.Image avatarImage { set; get; }
        [JsonIgnore]
        public string avatarLocalPath { set; get; }
        [JsonIgnore]
        public bool ProductVersion_UpToDate;
        /// <summary>
        /// SessionID "sid" for PPTalk_Plus Account or Weixin
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "auth")]
        public string Auth
        {
            get { return _auth; }
            set
            {
                _auth = value;
            }
        }
        [JsonProperty(PropertyName = "cookie")]
        public string Cookie
        {
            // Every assignment clears Auth first, so Auth ends up null unless the new cookie has a
            // usable sid entry. Entries are split on ';' and compared as written, without
            // trimming; the first that starts with sid= and is longer than four characters
            // supplies Auth, so "sid=abc;lang=zh" gives "abc" and a bare "sid=" is skipped.
            set
            {
                _cookie = value;
                _auth = null;
                if (_cookie != null && _cookie.Contains("sid="))
                {
                    try
                    {
                        string[] strs = _cookie.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (strs != null && strs.Length > 0)
                        {
                            foreach (string str in strs)
                            {
                                if (str != null && str.Length > 4 && str.StartsWith("sid="))
                                {
                                    _auth = str.Substring(4);
                                    break;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            get
            {
                return _cookie;
            }
        }
        //微信openId
        public string AppOpenID { set; get; }
        public string WeixinUnionID { set; get; }

        [JsonProperty(PropertyName = "school")]
        public string School { set; get; }
        public string Department { set; get; }
        public string Position { set; get; }

        [JsonProperty(PropertyName = "id")]
        public string UserId { set; get; }
        // 用于数据库检索  若没有int的id 则返回-1
        [JsonIgnore]
        public long UserIdInt
        {
            // Parses UserId as a 32-bit int: "42" gives 42, while a non-numeric id or one beyond
            // int range gives -1.
            get
            {
                int id = -1;
                if (!string.IsNullOrEmpty(UserId) && (int.TryParse(UserId, out id))) 
                {
                    return id;
                }
                else
                {
                    return -1;
                }
            }
        }
        [JsonProperty(PropertyName = "name")]
        public string Name { set; get; }
        //昵称
        [JsonProperty(PropertyName = "nickname")]
        public string Nickname { set; get; }
        public int Gender { get; set; }
        public DateTime? YearOfBirth { get; set; }
        //账号注册时间 utc格林时间
        [JsonProperty(PropertyName = "dateJoined")]
        public DateTime DateJoined { get; set; }
        public string LastLoginIP { get; set; }
        public DateTime? LastLogin { get; set; }

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { set; get; }

        [JsonProperty(PropertyName = "role")]
        public string Role { set; get; }

        /// <summary>
        /// Assigned only in the constructor within this class; Logout resets its contents and
        /// update clears its IsModified flag.
        /// </summary>
        public RainUserConfig PPT_Config_Data { private set; get; }

        public ProductVersion Stable;
        public ProductVersion Beta;

        /// <summary>
        /// 老师创建的当前可用课堂列表
        /// 返回课堂列表
        /// </summary>
        public List<UserOnLesson> User_On_Lessons { private set; get; }

        /// <summary>
        /// Stable, Beta and the config object are created before Logout so its null-guarded resets
        /// reach them; Logout also creates the lesson list that update later clears.
        /// </summary>
        public RainUserBase()
        {
            Stable = new ProductVersion();
            Beta = new ProductVersion();
            PPT_Config_Data = new RainUserConfig();
            Logout();
        }

        public virtual void update(String json)
        {
            // The id check only runs when a user is already set; deserializing the payload
            // separately lets a change of account wipe the old session before the new values are
            // merged in.
            if (!String.IsNullOrEmpty(UserId))
            {
                RainUserBase newUser = JsonConvert.DeserializeObject<RainUserBase>(json);
                if (newUser != null && newUser.UserId != UserId)
                {
                    Logout();
                }
            }

            // Json.NET adds to an existing list when populating, so emptying it here makes the
            // payload supply the full lesson list rather than appending to old entries.
            User_On_Lessons.Clear();
            // The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss.
            JsonConvert.PopulateObject(json, this, new JsonSerializerSettings { DateFormatString = "s" });
            // Values just loaded from the server are treated as unchanged.
            if (PPT_Config_Data != null) PPT_Config_Data.IsModified = false;

        }

        /// <summary>
        /// Cookie is assigned before Auth, and its setter already nulls Auth. ApplyResources runs
        /// after UserId is cleared, so it always writes the signed-out placeholder into Name and
        /// Nickname; Role reverts to teacher and the lesson list is replaced with a new empty one.
        /// </summary>
        public virtual void Logout()
        {
            UserId = null;
            Cookie = null;
            Auth = null;
            ProductVersion_UpToDate = false;
            if (Stable != null) Stable.Clear();
            if (Beta != null) Beta.Clear();
            ApplyResources();
            Gender = 0;
            Role = "teacher";
            Avatar = "http://profile.example/defaultuser.png";
            avatarImage = null;
            avatarLocalPath = null;
            if (PPT_Config_Data != null) PPT_Config_Data.Reset();
            User_On_Lessons = new List<UserOnLesson>();
        }

        /// <summary>
        /// Only fills placeholders when no user id is set, so a signed-in user's names are left
        /// alone.
        /// </summary>
        internal virtual void ApplyResources()
        {
            if (String.IsNullOrEmpty(UserId))
            {
                Name = Nickname = Resources.String_LOGIN_USERNAMEWHENLOGOUT;
            }
        }
        /// <summary>
        /// One lesson entry in User_On_Lessons, filled from JSON; every field is text except the
        /// Clone count and the list of cloned classroom ids.
        /// </summary>
        public class UserOnLesson
        {
            public string Title { set; get; }
            public string ID { set; get; }
            public string Classroom_ID { set; get; }
            public string Token { set; get; }
            public string QR_Code { set; get; }
            public string QR_Code_Text { set; get; }
            public string Invite_Code { set; get; }
            public string User_ID { set; get; }
            public string Start { set; get; }
            public int Clone = 0;
            public List<string> CloneClassrooms = new List<string>();
        }
    }
}
