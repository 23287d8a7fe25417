/*
 * Describes a slide shape that can stand alone or mirror a live ShapeBase. Each property reads
 * from Owner when one is attached and from its own backing field otherwise, while setters always
 * write the backing field. Owner is JSON-ignored, so serializing an attached instance writes the
 * owner's current values, and setting a property while attached has no visible effect until Owner
 * is cleared.
 */
using Newtonsoft.Json;
using Rain.PPTalk;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// PPT中shape的本地信息
    /// </summary>
    public class ShapeLocalInfo
    {
        /// <summary>
        /// Backing field read only while Owner is null.
        /// </summary>
        private int _id;
        /// <summary>
        /// Id
        /// </summary>
        public int ID
        {
            get
            {
                // The owner's value wins over _id; e.g. after ID = 5, an attached owner with ID 9
                // makes ID read 9.
                if (Owner != null)
                    return Owner.ID;
                return _id;
            }
            // The setter writes the backing field even when Owner is attached, so the value shows
            // only after Owner becomes null.
            set { _id = value; }
        }

        /// <summary>
        /// Type alone is left out of JSON when null; URL, LocalPath and Text are written as null
        /// when detached and unset.
        /// </summary>
        private string _type;
        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type
        {
            get
            {
                if (Owner != null)
                    return Owner.Type;
                return _type;
            }
            set { _type = value; }
        }

        private float _width;
        /// <summary>
        /// 宽度
        /// </summary>
        public float Width
        {
            get
            {
                if (Owner != null)
                    return Owner.Width;
                return _width;
            }
            set { _width = value; }
        }

        private float _height;
        /// <summary>
        /// 高度
        /// </summary>
        public float Height
        {
            get
            {
                if (Owner != null)
                    return Owner.Height;
                return _height;
            }
            set { _height = value; }
        }

        private float _left;
        /// <summary>
        /// 左边界
        /// </summary>
        public float Left
        {
            get
            {
                if (Owner != null)
                    return Owner.Left;
                return _left;
            }
            set { _left = value; }
        }

        private float _top;
        /// <summary>
        /// 上边界
        /// </summary>
        public float Top
        {
            get
            {
                if (Owner != null)
                    return Owner.Top;
                return _top;
            }
            set { _top = value; }
        }

        private int _zorder;
        /// <summary>
        /// Z坐标
        /// </summary>
        public int ZOrderPosition
        {
            get
            {
                if (Owner != null)
                    return Owner.ZOrderPosition;
                return _zorder;
            }
            set { _zorder = value; }
        }

        private float _rotation;
        /// <summary>
        /// 旋转角度
        /// </summary>
        public float Rotation
        {
            get
            {
                if (Owner != null)
                    return Owner.Rotation;
                return _rotation;
            }
            set { _rotation = value; }
        }
        private string _url;
        /// <summary>
        /// 媒体文件链接
        /// </summary>
        public string URL
        {
            get
            {
                if (Owner != null)
                    return Owner.URL;
                return _url;
            }
            set { _url = value; }
        }

        private string _localpath;
        /// <summary>
        /// 媒体文件的本地缓存地址
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (Owner != null)
                    return Owner.LocalPath;
                return _localpath;
            }
            set { _localpath = value; }
        }

        private string _text;
        /// <summary>
        /// 如果是文本类型，文本内容
        /// </summary>
        public string Text
        {
            get
            {
                if (Owner != null)
                    return Owner.Text;
                return _text;
            }
            set { _text = value; }
        }

        /// <summary>
        /// shape在Slide和Layout上的位置信息
        /// </summary>
        [JsonIgnore]
        public ShapeBase Owner { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public ShapeLocalInfo()
        {
            // Starts detached, so every property reads its backing field until Owner is assigned.
            this.Owner = null;
        }
    }
}
