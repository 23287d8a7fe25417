//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx. The images are stored as PNG bytes
// (Resources/*.png, blank placeholders for the missing art) and handed out as Bitmaps.
//------------------------------------------------------------------------------

namespace RainData.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Resources;

    /// <summary>
    /// A static accessor class: the constructor is internal, so code outside this assembly cannot
    /// create instances, and every member is static. Each property looks its key up afresh through
    /// the shared ResourceManager, using whatever culture is set at the moment of the call.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Created lazily on the first ResourceManager access and then shared by every string and
        /// bitmap property.
        /// </summary>
        private static ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set. A null culture passed to GetString or GetObject makes the
        /// ResourceManager use the current thread's UI culture, with the usual fallback to the
        /// neutral resources.
        /// </summary>
        private static CultureInfo resourceCulture;

        /// <summary>
        /// No instance is ever needed, because every member is static.
        /// </summary>
        internal Resources()
        {
        }

        /// <summary>
        /// Every lookup in this class goes through this property, so the first string or bitmap
        /// read builds the manager.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                // There is no lock around the check and the assignment. Two threads reading at the
                // same moment can each build a manager, and the later assignment is the one kept.
                if (ReferenceEquals(resourceMan, null))
                {
                    // The base name has to match the manifest name of the embedded .resources file
                    // in this assembly. If it does not, lookups throw
                    // MissingManifestResourceException instead of returning values.
                    resourceMan = new ResourceManager("RainData.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for all later lookups through this class, bitmaps
        /// included. Values that callers have already read are left as they are. Setting it back to
        /// null restores the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// The image resources are stored as byte arrays, so each call decodes a new Bitmap from
        /// the PNG bytes. The Bitmap the caller receives is theirs to dispose. Repeated reads of
        /// the same property give separate objects and decode the image again each time.
        /// </summary>
        private static Bitmap GetBitmap(string name)
        {
            // GetObject returns null for an unknown name, which makes the MemoryStream constructor
            // throw ArgumentNullException. A stored value that is not a byte array throws
            // InvalidCastException at the cast. The stream is deliberately left open, because a
            // GDI+ Bitmap built from a stream reads from that stream for as long as the Bitmap
            // lives.
            return new Bitmap(new MemoryStream((byte[])ResourceManager.GetObject(name, resourceCulture)));
        }

        /// <summary>
        /// The string properties all follow one pattern: the property name is the resource key.
        /// GetString returns null when the key is missing in both the chosen culture and the
        /// neutral resources. Callers that concatenate or format the result should expect that
        /// null.
        /// </summary>
        public static string String_GENERAL_ERROR
        {
            get { return ResourceManager.GetString("String_GENERAL_ERROR", resourceCulture); }
        }

        public static string String_GENERAL_NETWORKNOTAVAILABLE
        {
            get { return ResourceManager.GetString("String_GENERAL_NETWORKNOTAVAILABLE", resourceCulture); }
        }

        public static string String_LOGIN_USERNAMEWHENLOGOUT
        {
            get { return ResourceManager.GetString("String_LOGIN_USERNAMEWHENLOGOUT", resourceCulture); }
        }

        public static string String_ONLESSON_DANMUKU_TURNOFFTIP
        {
            get { return ResourceManager.GetString("String_ONLESSON_DANMUKU_TURNOFFTIP", resourceCulture); }
        }

        public static string String_ONLESSON_DANMUKU_TURNONTIP
        {
            get { return ResourceManager.GetString("String_ONLESSON_DANMUKU_TURNONTIP", resourceCulture); }
        }

        public static string String_PRODUCTNAME_ALICLOUD1
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_ALICLOUD1", resourceCulture); }
        }

        public static string String_PRODUCTNAME_ALICLOUD2
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_ALICLOUD2", resourceCulture); }
        }

        public static string String_PRODUCTNAME_ALICLOUDDEV
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_ALICLOUDDEV", resourceCulture); }
        }

        public static string String_PRODUCTNAME_BANANA
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_BANANA", resourceCulture); }
        }

        public static string String_PRODUCTNAME_CHANGJIANG
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_CHANGJIANG", resourceCulture); }
        }

        public static string String_PRODUCTNAME_CHANGJIANGEKS
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_CHANGJIANGEKS", resourceCulture); }
        }

        public static string String_PRODUCTNAME_CLOUD
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_CLOUD", resourceCulture); }
        }

        public static string String_PRODUCTNAME_HUANGHE
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_HUANGHE", resourceCulture); }
        }

        public static string String_PRODUCTNAME_HUANGHEEKS
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_HUANGHEEKS", resourceCulture); }
        }

        public static string String_PRODUCTNAME_RAIN
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_RAIN", resourceCulture); }
        }

        public static string String_PRODUCTNAME_TALRERIA
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_TALRERIA", resourceCulture); }
        }

        public static string String_PRODUCTNAME_THU
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_THU", resourceCulture); }
        }

        public static string String_PRODUCTNAME_THUEKS
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_THUEKS", resourceCulture); }
        }

        public static string String_PRODUCTNAME_THUNDER
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_THUNDER", resourceCulture); }
        }

        public static string String_PRODUCTNAME_TORMEFEN
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_TORMEFEN", resourceCulture); }
        }

        public static string String_PRODUCTNAME_TORMEFENEKS
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_TORMEFENEKS", resourceCulture); }
        }

        public static string String_PRODUCTNAME_WIND
        {
            get { return ResourceManager.GetString("String_PRODUCTNAME_WIND", resourceCulture); }
        }

        public static string String_RAINPROBLEM_BODY_GENERAL_TEXT
        {
            get { return ResourceManager.GetString("String_RAINPROBLEM_BODY_GENERAL_TEXT", resourceCulture); }
        }

        public static string String_RAINPROBLEM_BODY_REMARK_TEXT
        {
            get { return ResourceManager.GetString("String_RAINPROBLEM_BODY_REMARK_TEXT", resourceCulture); }
        }

        public static string String_RAINPROBLEM_SUBMIT_GENERAL_TEXT
        {
            get { return ResourceManager.GetString("String_RAINPROBLEM_SUBMIT_GENERAL_TEXT", resourceCulture); }
        }

        /// <summary>
        /// The format placeholders in this string are defined by the .resx entry. Callers must pass
        /// arguments that match them, or string.Format throws FormatException.
        /// </summary>
        public static string String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT
        {
            get { return ResourceManager.GetString("String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT", resourceCulture); }
        }

        /// <summary>
        /// This value is resolved on every read, like the other strings. A change to Culture
        /// between two reads can therefore return text in different languages.
        /// </summary>
        public static string String_RESULTS_QUIZ_SCORERANGE
        {
            get { return ResourceManager.GetString("String_RESULTS_QUIZ_SCORERANGE", resourceCulture); }
        }

        public static string String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY
        {
            get { return ResourceManager.GetString("String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY", resourceCulture); }
        }

        public static string String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL
        {
            get { return ResourceManager.GetString("String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL", resourceCulture); }
        }

        public static string String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING
        {
            get { return ResourceManager.GetString("String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING", resourceCulture); }
        }

        public static string String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING
        {
            get { return ResourceManager.GetString("String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING", resourceCulture); }
        }

        /// <summary>
        /// Keys are matched case-sensitively, because ResourceManager.IgnoreCase is false unless
        /// someone sets it. Renaming a property here without renaming its key leaves the old key in
        /// use, and changing only the key makes the getter return null.
        /// </summary>
        public static string appbtntip
        {
            get { return ResourceManager.GetString("appbtntip", resourceCulture); }
        }

        public static string boardindexf
        {
            get { return ResourceManager.GetString("boardindexf", resourceCulture); }
        }

        public static string boardindexl
        {
            get { return ResourceManager.GetString("boardindexl", resourceCulture); }
        }

        public static string boardnew
        {
            get { return ResourceManager.GetString("boardnew", resourceCulture); }
        }

        public static string boardnewfailed
        {
            get { return ResourceManager.GetString("boardnewfailed", resourceCulture); }
        }

        public static string boardsent
        {
            get { return ResourceManager.GetString("boardsent", resourceCulture); }
        }

        public static string boardswitchtip1
        {
            get { return ResourceManager.GetString("boardswitchtip1", resourceCulture); }
        }

        public static string changeblack
        {
            get { return ResourceManager.GetString("changeblack", resourceCulture); }
        }

        public static string changeblue
        {
            get { return ResourceManager.GetString("changeblue", resourceCulture); }
        }

        public static string changered
        {
            get { return ResourceManager.GetString("changered", resourceCulture); }
        }

        public static string clearboard
        {
            get { return ResourceManager.GetString("clearboard", resourceCulture); }
        }

        public static string colbartip
        {
            get { return ResourceManager.GetString("colbartip", resourceCulture); }
        }

        /// <summary>
        /// live_mute and onmute, and likewise off_mute and offdanmu, are separate keys with
        /// separate entries. Editing the text of one leaves the other unchanged.
        /// </summary>
        public static string live_mute
        {
            get { return ResourceManager.GetString("live_mute", resourceCulture); }
        }

        public static string off_mute
        {
            get { return ResourceManager.GetString("off_mute", resourceCulture); }
        }

        public static string offdanmu
        {
            get { return ResourceManager.GetString("offdanmu", resourceCulture); }
        }

        public static string offwhiteboards
        {
            get { return ResourceManager.GetString("offwhiteboards", resourceCulture); }
        }

        public static string on_live
        {
            get { return ResourceManager.GetString("on_live", resourceCulture); }
        }

        public static string ondanmu
        {
            get { return ResourceManager.GetString("ondanmu", resourceCulture); }
        }

        public static string onmute
        {
            get { return ResourceManager.GetString("onmute", resourceCulture); }
        }

        public static string qrcode
        {
            get { return ResourceManager.GetString("qrcode", resourceCulture); }
        }

        public static string rollcall
        {
            get { return ResourceManager.GetString("rollcall", resourceCulture); }
        }

        public static string screensnap
        {
            get { return ResourceManager.GetString("screensnap", resourceCulture); }
        }

        public static string sendsuccess
        {
            get { return ResourceManager.GetString("sendsuccess", resourceCulture); }
        }

        public static string startonlive
        {
            get { return ResourceManager.GetString("startonlive", resourceCulture); }
        }

        public static string turnofflive
        {
            get { return ResourceManager.GetString("turnofflive", resourceCulture); }
        }

        public static string whiteboards
        {
            get { return ResourceManager.GetString("whiteboards", resourceCulture); }
        }

        /// <summary>
        /// The bitmap properties all go through GetBitmap. A missing or wrongly typed image
        /// resource throws at the moment the property is read, not when the class is loaded.
        /// </summary>
        public static Bitmap RainClassroom_logo
        {
            get { return GetBitmap("RainClassroom_logo"); }
        }

        public static Bitmap VideoBack_Shape
        {
            get { return GetBitmap("VideoBack_Shape"); }
        }

        /// <summary>
        /// Placeholder images still decode as ordinary PNGs, so their properties return a valid
        /// Bitmap like any other.
        /// </summary>
        public static Bitmap bluetoothmask
        {
            get { return GetBitmap("bluetoothmask"); }
        }

        public static Bitmap bonlive
        {
            get { return GetBitmap("bonlive"); }
        }

        public static Bitmap changjiang18
        {
            get { return GetBitmap("changjiang18"); }
        }

        public static Bitmap changjiang34
        {
            get { return GetBitmap("changjiang34"); }
        }

        public static Bitmap cloudtest18
        {
            get { return GetBitmap("cloudtest18"); }
        }

        public static Bitmap cloudtest34
        {
            get { return GetBitmap("cloudtest34"); }
        }

        public static Bitmap counting
        {
            get { return GetBitmap("counting"); }
        }

        public static Bitmap default_64x
        {
            get { return GetBitmap("default_64x"); }
        }

        /// <summary>
        /// eraser and eraser_m are looked up under distinct names. The same holds for pen and
        /// pen_m, and for sclear and sclear_m.
        /// </summary>
        public static Bitmap eraser
        {
            get { return GetBitmap("eraser"); }
        }

        public static Bitmap eraser_m
        {
            get { return GetBitmap("eraser_m"); }
        }

        public static Bitmap huanghe18
        {
            get { return GetBitmap("huanghe18"); }
        }

        public static Bitmap huanghe34
        {
            get { return GetBitmap("huanghe34"); }
        }

        public static Bitmap livemute
        {
            get { return GetBitmap("livemute"); }
        }

        public static Bitmap mute
        {
            get { return GetBitmap("mute"); }
        }

        public static Bitmap offdmu
        {
            get { return GetBitmap("offdmu"); }
        }

        public static Bitmap offlive
        {
            get { return GetBitmap("offlive"); }
        }

        public static Bitmap offmute
        {
            get { return GetBitmap("offmute"); }
        }

        public static Bitmap offwhiteboard
        {
            get { return GetBitmap("offwhiteboard"); }
        }

        public static Bitmap ondmu
        {
            get { return GetBitmap("ondmu"); }
        }

        public static Bitmap onlive
        {
            get { return GetBitmap("onlive"); }
        }

        public static Bitmap pelbetia18
        {
            get { return GetBitmap("pelbetia18"); }
        }

        public static Bitmap pelbetia34
        {
            get { return GetBitmap("pelbetia34"); }
        }

        public static Bitmap pen
        {
            get { return GetBitmap("pen"); }
        }

        public static Bitmap pen_m
        {
            get { return GetBitmap("pen_m"); }
        }

        public static Bitmap qr_code
        {
            get { return GetBitmap("qr_code"); }
        }

        public static Bitmap r_rollcall
        {
            get { return GetBitmap("r_rollcall"); }
        }

        public static Bitmap rainclassroom18
        {
            get { return GetBitmap("rainclassroom18"); }
        }

        public static Bitmap rainclassroom34
        {
            get { return GetBitmap("rainclassroom34"); }
        }

        public static Bitmap sclear
        {
            get { return GetBitmap("sclear"); }
        }

        public static Bitmap sclear_m
        {
            get { return GetBitmap("sclear_m"); }
        }

        /// <summary>
        /// Code that reads a bitmap property on every repaint gets a fresh decode and a new GDI+
        /// handle each time. Caching the Bitmap in the caller avoids repeating that work.
        /// </summary>
        public static Bitmap screenshot
        {
            get { return GetBitmap("screenshot"); }
        }

        public static Bitmap start_lesson_back
        {
            get { return GetBitmap("start_lesson_back"); }
        }

        public static Bitmap talreria18
        {
            get { return GetBitmap("talreria18"); }
        }

        public static Bitmap talreria34
        {
            get { return GetBitmap("talreria34"); }
        }

        public static Bitmap timeselect
        {
            get { return GetBitmap("timeselect"); }
        }

        public static Bitmap vellavik18
        {
            get { return GetBitmap("vellavik18"); }
        }

        public static Bitmap vellavik34
        {
            get { return GetBitmap("vellavik34"); }
        }

        public static Bitmap whiteboard
        {
            get { return GetBitmap("whiteboard"); }
        }

        public static Bitmap ykt_title
        {
            get { return GetBitmap("ykt_title"); }
        }

        /// <summary>
        /// This is the last image resource. A new image needs both a byte-array entry in the .resx
        /// and a property here that calls GetBitmap with the same name.
        /// </summary>
        public static Bitmap ykt_white
        {
            get { return GetBitmap("ykt_white"); }
        }
    }
}
