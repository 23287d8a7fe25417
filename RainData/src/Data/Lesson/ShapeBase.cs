/*
 * ShapeBase describes one slide shape: its geometry, text, type and an optional media URL,
 * serialized with Json.NET. LocalPath is never written to JSON. URL and ShapeEffects are left out
 * of the output when they are null. Three read-only flags, also kept out of JSON, sort the shape
 * by the form of its URL; each returns false when URL is null or empty.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    public class ShapeBase
    {      
        public int ID { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public int PPTShapeId { get; set; }
        public int PPTShapeType { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public int ZOrderPosition { get; set; }
        public float Rotation { get; set; }
        [JsonIgnore]
        public string LocalPath { get; set; }
        /// <summary>
        /// The DefaultValue(null) pairs with DefaultValueHandling.Ignore, so a null URL is dropped
        /// from the JSON output instead of being written as null.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(null)]
        public string URL { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ShapeEffect> ShapeEffects { get; set; }


        [JsonIgnore]
        public bool IsMOOC
        {
            get
            {
                return !String.IsNullOrEmpty(URL) && URL.StartsWith("rain://xtvideo/id/");
            }
        }

        [JsonIgnore]
        public bool IsXTAudio
        {
            get
            {
                return !String.IsNullOrEmpty(URL) && URL.StartsWith("rain://xtaudio/id/");
            }
        }

        [JsonIgnore]
        public bool IsVideo
        {
            get
            {
                bool bRet = false;

                if (false == String.IsNullOrEmpty(URL))
                {
                    Regex urlReg = new Regex(@"rain://(?<type>[a-zA-Z0-9]+video)/id/(?<id>.+)");

                    bRet = urlReg.Match(URL).Success;
                }

                return bRet;
            }
        }
    }
}
