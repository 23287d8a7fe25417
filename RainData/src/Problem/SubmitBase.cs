/*
 * Holds the text and placement of a problem's submit element. Only width, height, left and top are
 * mapped to JSON, while Text is kept in memory only. Each placement value sits in a nullable
 * backing field whose getter reports 0 when unset.
 */
using Newtonsoft.Json;
using System;

namespace Rain.Problem
{
    public class SubmitBase
    {
        [JsonIgnore]
        public virtual string Text { get; set; }

        /// <summary>
        /// Protected nullable fields let derived types tell unset from 0, which the public getters
        /// cannot.
        /// </summary>
        protected Nullable<float> _width;
        [JsonProperty(PropertyName = "width")]
        public virtual float Width
        {
            get
            {
                if (!_width.HasValue) return 0f;
                return _width.Value;
            }
            set
            {
                _width = value;
            }
        }

        protected Nullable<float> _height;
        [JsonProperty(PropertyName = "height")]
        public virtual float Height
        {
            get
            {
                if (!_height.HasValue) return 0f;
                return _height.Value;
            }
            set
            {
                _height = value;
            }
        }

        protected Nullable<float> _left;
        [JsonProperty(PropertyName = "left")]
        public virtual float Left
        {
            get
            {
                if (!_left.HasValue) return 0f;
                return _left.Value;
            }
            set
            {
                _left = value;
            }
        }

        protected Nullable<float> _top;
        [JsonProperty(PropertyName = "top")]
        public virtual float Top
        {
            get
            {
                if (!_top.HasValue) return 0f;
                return _top.Value;
            }
            set
            {
                _top = value;
            }
        }

        /// <summary>
        /// Does nothing here; derived types can override it to prepare values before serialization,
        /// with clear false by default.
        /// </summary>
        public virtual void SetPropertiesForJsonSerialize(bool clear = false)
        { }
    }
}
