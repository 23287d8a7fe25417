/*
 * Holds the user preferences exchanged with the server: danmaku and slide sub-settings plus three
 * flags. Equals compares them field by field, Reset restores the constructor defaults in place,
 * and SetProperties copies another object's values into the existing sub-objects. IsModified is
 * JSON-ignored; the constructor and Reset clear it, but it is neither compared nor copied.
 */
using System;
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 用户偏好设置
    /// </summary>
    public class RainUserConfig
    {
        /// <summary>
        /// 是否相等
        /// </summary>
        public static bool Equals(RainUserConfig a, RainUserConfig b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            if (a == b)
                return true;

            // Delegates to the sub-configs' static Equals, which accept null sub-objects.
            return DanmuConfig.Equals(a.DanmakuConfig, b.DanmakuConfig)
                && LessonSlidesConfig.Equals(a.LectureSlidesConfig, b.LectureSlidesConfig)
                && a.problem_show_answer == b.problem_show_answer
                && a.show_user_profile == b.show_user_profile
                && a.show_emoji == b.show_emoji
                ;
        }
        /// <summary>
        /// Public field, so it is serialized like the properties; -1 is its value after
        /// construction and Reset.
        /// </summary>
        public int show_emoji = -1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RainUserConfig()
        {
            this.DanmakuConfig = new DanmuConfig();
            this.LectureSlidesConfig = new LessonSlidesConfig();
            this.problem_show_answer = true;
            this.show_user_profile = true;
            this.show_emoji = -1;
            this.IsModified = false;
        }

        /// <summary>
        /// 重置为初始值
        /// </summary>
        public void Reset()
        {
            // Sub-objects are reset in place rather than replaced.
            this.DanmakuConfig.Reset();
            this.LectureSlidesConfig.Reset();
            this.problem_show_answer = true;
            this.show_user_profile = true;
            this.show_emoji = -1;
            this.IsModified = false;
        }

        /// <summary>
        /// 从其他对象拷贝属性值
        /// </summary>
        /// <param name="value"></param>
        public void SetProperties(RainUserConfig value)
        {
            if (value != null)
            {
                // The sub-configs copy through their preset setters, so only preset speed,
                // interval and width values arrive here.
                this.DanmakuConfig.SetProperties(value.DanmakuConfig);
                this.LectureSlidesConfig.SetProperties(value.LectureSlidesConfig);
                this.show_user_profile = value.show_user_profile;
                this.problem_show_answer = value.problem_show_answer;
                this.show_emoji = value.show_emoji;
            }
        }

        /// <summary>
        /// 属性是否被修改
        /// </summary>
        [JsonIgnore]
        public bool IsModified { get; set; }

        /// <summary>
        /// 弹幕的偏好设置
        /// </summary>
        public DanmuConfig DanmakuConfig { get; private set; }

        /// <summary>
        /// 课堂上的ppt相关设置
        /// </summary>
        public LessonSlidesConfig LectureSlidesConfig { get; private set; }

        /// <summary>
        /// 学生端在测验作答页面显示正确答案
        /// </summary>
        public bool problem_show_answer { get; set; }

        /// <summary>
        /// 是否开启学生昵称
        /// </summary>
        public bool show_user_profile { get; set; }
    }
}
