using System;
using Rain.PPTalk;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 图形信息本地对象。
    /// </summary>
    /// 说明：
    ///   （1）该对象没有进行保存，仅作为本地转换协议对象使用。
    public class ShapeLocalInfo
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public ShapeLocalInfo()
        {
            // Owner starts null, so every mirrored property below reads null, and
            // NullValueHandling.Ignore leaves it out of the JSON until an owner shape is assigned.
            Owner = null;
        }
    
        /// <summary>
        /// 类型。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type
        {
            // Each property here only mirrors Owner. With no Owner it returns null, so the key is
            // dropped from the output.
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Type;
                }
                return null;
            }
            // Values written here are discarded, including values Json.NET sets while
            // deserializing. A deserialized instance therefore has no Owner and reads null
            // everywhere.
            set
            {
            }
        }
        
        /// <summary>
        /// 宽度。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Width
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Width;
                }
                return null;
            }
            set
            {

            }
        }

        /// <summary>
        /// 高度。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Height
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Height;
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// left。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Left
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Left;
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// top。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Top
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Top;
                }
                return null;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// 图形网格层次上线位置。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ZOrderPosition
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.ZOrderPosition;
                }
                return null;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// 图形旋转。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Rotation
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Rotation;
                }
                return null;
            }
            set
            {

            }
        }
        
        /// <summary>
        /// URL。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string URL
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.URL;
                }
                return null;
            }
            set
            {
                
            }
        }
        
        /// <summary>
        /// 本地路径。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LocalPath
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.LocalPath;
                }
                return null;
            }
            set
            {

            }
        }

        /// <summary>
        /// 图像文本。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Text
        {
            get
            {
                if (this.Owner != null)
                {
                    return this.Owner.Text;
                }
                return null;
            }
            set
            {

            }
        }

        /// <summary>
        /// 拥有者。
        /// </summary>
        [JsonIgnore]
        public ShapeBase Owner
        {
            // Owner is the only source of values. It is excluded from JSON, so only the mirrored
            // properties above are written.
            get;
            set;
        }
    }
}
