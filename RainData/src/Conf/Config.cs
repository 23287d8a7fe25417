/*
 * Holds the process-wide variant selection and everything derived from it. CONFIG_INDEX picks a
 * position in parallel arrays for the product id, storage bucket, bucket URL, server host and
 * websocket host. The product name and logo come from switches that fall back to the default
 * variant for unknown ids. SERVER_INDEX picks the https or http host table, and the http table
 * only takes effect when HTTPSupported holds. Apart from the version number, nothing derived is
 * cached, so a change to CONFIG_INDEX or SERVER_INDEX shows up on the next read of every getter.
 * The rest is fixed API paths, URL templates with format placeholders, and setting-key names.
 */
using System;
using System.Drawing;
using Rain.Data;

namespace Rain.Conf
{
    // 这里 保存了全局的 变量参数【config】
    public class Config : Definations
    {
        /// <summary>
        /// Variant indexes double as positions in every per-variant array below, so each array must
        /// keep exactly MAX_CONFIG_INDEX + 1 (18) entries in this order.
        /// </summary>
        public const int RAIN = 0;
        /// <summary>
        /// The values jump (4, 5, 6, 14, 17) because each constant is the variant's position in the
        /// per-variant arrays, not a running sequence. The positions in between are declared
        /// further down.
        /// </summary>
        public const int THU = 4;
        public const int CHANGJIANG = 5;
        public const int HUANGHE = 6;
        public const int TORMEFEN = 14;
        /// <summary>
        /// TALRERIA is the last index. Together with RAIN, it is the only variant that uses the
        /// "rain" bucket and the first bucket URL.
        /// </summary>
        public const int TALRERIA = 17;

        /// <summary>
        /// Variants the user may switch between. ConfigHelper.ResetConfigIndexes overwrites this at
        /// start-up.
        /// </summary>
        public static int[] CONFIG_INDEXES = new int[] { RAIN, THU, CHANGJIANG, HUANGHE, TORMEFEN, TALRERIA, };
        /// <summary>
        /// Indexes all per-variant arrays. A value outside 0..17 makes those getters throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static int CONFIG_INDEX = DEFAULT_CONFIG_INDEX;

        /// <summary>
        /// ResetConfigIndexes discards THUNDER, CLOUD and GLOBAL, so these three can never enter
        /// CONFIG_INDEXES from the registry string. CONFIG_INDEX is a public static field and can
        /// still be assigned them directly.
        /// </summary>
        public const int THUNDER = 1;

        public const int CLOUD = 2;

        public const int GLOBAL = 3;

        public const int WIND = 7;
        public const int BANANA = 8;
        public const int ALICLOUDDEV = 9;

        public const int THUEKS = 10;
        public const int CHANGJIANGEKS = 11;
        public const int HUANGHEEKS = 12;
        public const int TORMEFENEKS = 13;

        public const int ALICLOUD1 = 15;
        public const int ALICLOUD2 = 16;

        /// <summary>
        /// ResetConfigIndexes accepts indexes only within this inclusive range.
        /// </summary>
        public const int MIN_CONFIG_INDEX = 0;
        /// <summary>
        /// Adding a variant means raising this bound and appending one entry, at the matching
        /// position, to productID, bucket, qiniuBucketURL and all four host tables. Any array left
        /// shorter makes its getter throw for the new index.
        /// </summary>
        public const int MAX_CONFIG_INDEX = 17;
        /// <summary>
        /// Equal to RAIN. SetConfigIndexesReg writes it first in every stored list.
        /// GetValidConfigIndex returns it for a null or empty list, and also when the requested
        /// index is missing but the default is present.
        /// </summary>
        public const int DEFAULT_CONFIG_INDEX = 0;

        /// <summary>
        /// Selects between the HTTPS and HTTP host tables.
        /// </summary>
        public static int SERVER_INDEX = HTTPS;
        public const int HTTPS = 0;
        public const int HTTP = 1;
        public static bool USEIEPROXY = false;
        public static bool USELOCALHOST4SOCKETBETWEENPROCS = false;

        /// <summary>
        /// A fixed string, separate from PRODUCT_VERSION, which is read from the assembly metadata
        /// at type initialization. Nothing here ties the two together.
        /// </summary>
        public const string VERSION = "5.1";
        public const string README_FILENAME = "V4.4.pptx";
        public const string LOGO_STARTLESSON = "special_logo.png";
        public const string LOGO_FILE = "custom";
        public const string CURSOR_FILE = "laser_dot.cur";

        public static readonly string PRODUCT_VERSION = typeof(Config).Assembly.GetName().Version.ToString();
        /// <summary>
        /// Zero means no usable number has been computed yet. The field is set only by
        /// GetAddinVersionNumber.
        /// </summary>
        private static int s_ProductVNum = 0;
        internal static int GetAddinVersionNumber()
        {
            if (s_ProductVNum <= 0)
            {
                int vnum = 0;
                // RemoveEmptyEntries drops blanks from doubled dots, so "5..1" yields the parts
                // "5" and "1", and "1" is then read as the minor part.
                string[] versionDigits = PRODUCT_VERSION.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                int digitVal = 0;
                if (versionDigits.Length > 0)
                {
                    digitVal = 0;
                    // A part that fails to parse, or parses to zero or below, adds nothing, and
                    // the other parts still count. For example, "5.x.2" gives 5000 + 2 = 5002.
                    if (int.TryParse(versionDigits[0], out digitVal) && digitVal > 0)
                    {
                        vnum += digitVal * 1000;
                    }
                }
                if (versionDigits.Length > 1)
                {
                    digitVal = 0;
                    if (int.TryParse(versionDigits[1], out digitVal) && digitVal > 0)
                    {
                        vnum += digitVal * 100;
                    }
                }
                if (versionDigits.Length > 2)
                {
                    digitVal = 0;
                    if (int.TryParse(versionDigits[2], out digitVal) && digitVal > 0)
                    {
                        vnum += digitVal;
                    }
                }
                if (vnum > 0)
                {
                    s_ProductVNum = vnum;
                }
            }
            // Returns the cached number when one was stored, otherwise the 0 still held from the
            // unsuccessful computation.
            return s_ProductVNum;
        }

        /// <summary>
        /// This compares CONFIG_INDEX, a variant index, with the HTTPS and HTTP scheme constants.
        /// It is therefore true only for variants 0 and 1.
        /// </summary>
        internal static bool HTTPSupported
        {
            get { return CONFIG_INDEX == Config.HTTPS || CONFIG_INDEX == Config.HTTP; }
        }

        /// <summary>
        /// Ordered by variant index, and read directly by PRODUCT_ID.
        /// </summary>
        private static string[] productID = new string[]
        {
            "Rain",
            "Thunder",
            "Cloud",
            "Global",
            "THU",
            "Changjiang",
            "Huanghe",
            "Wind",
            "Banana",
            "AliCloudDev",
            "VellavikEKS",
            "ChangjiangEKS",
            "HuangheEKS",
            "TormefenTest",
            "Tormefen",
            "ALICLOUD1",
            "ALICLOUD2",
            "Talreria",
        };

        /// <summary>
        /// Unlisted ids fall to the RAIN resource string. GLOBAL is the only name written here
        /// rather than taken from resources.
        /// </summary>
        internal static string productName(int productId)
        {
            string name = null;
            // Unlike the array-backed getters, this switch has a default branch. An id outside
            // 0..17, such as -1 or 18, yields the RAIN resource string instead of throwing.
            switch (productId)
            {
                case RAIN:
                default:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_RAIN;
                    break;
                case GLOBAL:
                    name = "RainClassroom";
                    break;
                case THUEKS:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_THUEKS;
                    break;
                case CHANGJIANGEKS:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_CHANGJIANGEKS;
                    break;
                case HUANGHEEKS:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_HUANGHEEKS;
                    break;
                case TORMEFENEKS:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_TORMEFENEKS;
                    break;
                case THUNDER:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_THUNDER;
                    break;
                case CLOUD:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_CLOUD;
                    break;
                case THU:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_THU;
                    break;
                case CHANGJIANG:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_CHANGJIANG;
                    break;
                case HUANGHE:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_HUANGHE;
                    break;
                case ALICLOUD1:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_ALICLOUD1;
                    break;
                case ALICLOUD2:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_ALICLOUD2;
                    break;
                case WIND:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_WIND;
                    break;
                case BANANA:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_BANANA;
                    break;
                case ALICLOUDDEV:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_ALICLOUDDEV;
                    break;
                case TORMEFEN:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_TORMEFEN;
                    break;
                case TALRERIA:
                    name = RainData.Properties.Resources.String_PRODUCTNAME_TALRERIA;
                    break;
            }
            return name;
        }


        /// <summary>
        /// Each numbered variant shares its logo with its EKS counterpart. Variants with no case of
        /// their own get the default logo.
        /// </summary>
        internal static Image productLogo(int pruductId, bool small)
        {
            Image img = null;
            // THUNDER, WIND, BANANA, ALICLOUDDEV, ALICLOUD1 and ALICLOUD2, as well as any
            // out-of-range value such as -1, all land on the default branch.
            switch (pruductId)
            {
                case RAIN:
                case GLOBAL:
                default:
                    // When small is true, the resources whose names end in 18 are returned.
                    // Otherwise those ending in 34 are returned, and the same rule holds in every
                    // branch.
                    img = small ? RainData.Properties.Resources.rainclassroom18 : RainData.Properties.Resources.rainclassroom34;
                    break;
                case THUEKS:
                case THU:
                    img = small ? RainData.Properties.Resources.vellavik18 : RainData.Properties.Resources.vellavik34;
                    break;
                case CHANGJIANGEKS:
                case CHANGJIANG:
                    img = small ? RainData.Properties.Resources.changjiang18 : RainData.Properties.Resources.changjiang34;
                    break;
                case HUANGHEEKS:
                case HUANGHE:
                    img = small ? RainData.Properties.Resources.huanghe18 : RainData.Properties.Resources.huanghe34;
                    break;
                case TORMEFENEKS:
                case TORMEFEN:
                    img = small ? RainData.Properties.Resources.pelbetia18 : RainData.Properties.Resources.pelbetia34;
                    break;
                case CLOUD:
                    img = small ? RainData.Properties.Resources.cloudtest18 : RainData.Properties.Resources.cloudtest34;
                    break;
                case TALRERIA:
                    img = small ? RainData.Properties.Resources.talreria18 : RainData.Properties.Resources.talreria34;
                    break;
            }
            return img;
        }

        /// <summary>
        /// Never throws for a bad CONFIG_INDEX, because productName has a default branch.
        /// PRODUCT_ID below does throw.
        /// </summary>
        public static string PRODUCT_NAME
        {
            get
            {
                return productName(CONFIG_INDEX);
            }
        }

        /// <summary>
        /// Reads productID directly, so a CONFIG_INDEX outside 0..17 throws
        /// IndexOutOfRangeException here. Example: index 13 gives "TormefenTest", the entry at
        /// TORMEFENEKS.
        /// </summary>
        public static string PRODUCT_ID
        {
            get
            {
                return productID[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// Both logo getters call productLogo again on every read and differ only in the small
        /// flag.
        /// </summary>
        public static Image PRODUCTLARGELOGO
        {
            get
            {
                return productLogo(CONFIG_INDEX, false);
            }
        }

        public static Image PRODUCTSMALLLOGO
        {
            get
            {
                return productLogo(CONFIG_INDEX, true);
            }
        }

        /// <summary>
        /// Ordered by variant index. Only indexes 0 and 17 use the "rain" bucket.
        /// </summary>
        private static string[] bucket = new string[]
        {
            "rain",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "thunder",
            "rain",
        };

        /// <summary>
        /// Example: CONFIG_INDEX 5 gives "thunder", while 0 and 17 give "rain".
        /// </summary>
        public static string BUCKET
        {
            get
            {
                return bucket[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// Ordered by variant index, and parallel to bucket.
        /// </summary>
        private static string[] qiniuBucketURL = new string[]
        {
            "https://qn-s0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-st0.classportal.example/",
            "https://qn-s0.classportal.example/",
        };

        /// <summary>
        /// Entries end with a slash, unlike the server host tables. Indexes 0 and 17 share one URL
        /// and every other index shares the second, matching the two bucket names at the same
        /// positions.
        /// </summary>
        public static string QINIU_BUCKET_URL
        {
            get
            {
                return qiniuBucketURL[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// Ordered by variant index, with no trailing slash, because paths are appended straight
        /// on.
        /// </summary>
        private static string[] serverHost_HTTPS = new string[]
        {
            "https://www.classportal.example",
            "https://b.classportal.example",
            "https://pro.learnservice.example",
            "https://g.classportal.example",
            "https://pro.classportal.example",
            "https://changjiang.classportal.example",
            "https://huanghe.classportal.example",
            "https://pre-apple-app.learnservice.example",
            "https://pre-banana-app.learnservice.example",
            "https://app-dev.learnservice.example",
            "https://uni-eks.classportal.example",
            "https://yz.classportal.example",
            "https://hhtest.classportal.example",
            "https://gctest.learnservice.example",
            "https://rain.unicourse.example",
            "https://app-envning.teachcloud.example",
            "https://app-env-example.teachcloud.example",
            "https://www.kidsclass.example",
        };
        /// <summary>
        /// Only indexes 0–6 use plain http. Indexes 7 and up stay https even in this table.
        /// </summary>
        private static string[] serverHost_HTTP = new string[]
        {
            "http://www.classportal.example",
            "http://b.classportal.example",
            "http://pro.learnservice.example",
            "http://g.classportal.example",
            "http://pro.classportal.example",
            "http://changjiang.classportal.example",
            "http://huanghe.classportal.example",
            "https://pre-apple-app.learnservice.example",
            "https://pre-banana-app.learnservice.example",
            "https://app-dev.learnservice.example",
            "https://uni-eks.classportal.example",
            "https://yz.classportal.example",
            "https://hhtest.classportal.example",
            "https://gctest.learnservice.example",
            "https://rain.unicourse.example",
            "https://app-envning.teachcloud.example",
            "https://app-env-example.teachcloud.example",
            "https://www.kidsclass.example",
        };

        /// <summary>
        /// With HTTP selected, the http table is used only when HTTPSupported holds. Any
        /// SERVER_INDEX other than HTTPS or HTTP returns null, and the indexed getters then throw
        /// NullReferenceException.
        /// </summary>
        private static string[] serverHost
        {
            get
            {
                switch (SERVER_INDEX)
                {
                    case HTTPS:
                        return serverHost_HTTPS;
                    case HTTP:
                        // For variants 2 to 6, the http table would give plain http, but this
                        // branch keeps them on https. From index 7 up, the two tables hold the
                        // same strings anyway.
                        if (HTTPSupported)
                            return serverHost_HTTP;
                        else
                            return serverHost_HTTPS;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns exactly the same value as SERVER_HOST, the bare host with no path, so both
        /// change together with CONFIG_INDEX and SERVER_INDEX.
        /// </summary>
        public static string DOWNLOAD_PAGE
        {
            get
            {
                return serverHost[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// A fixed endpoint that does not depend on CONFIG_INDEX or SERVER_INDEX. Since it is a
        /// mutable static field, code elsewhere can reassign it.
        /// </summary>
        public static string LOG_URL = "http://log.telemetry.example:5048/";
        public static bool IS_DEBUG = false;
        public static bool SAVEFILEFORDEBUGLOG = true;
        /// <summary>
        /// These logging settings are plain mutable statics with fixed starting values and do not
        /// vary with the selected variant.
        /// </summary>
        public static LogLevel LOG_LEVEL = LogLevel.DEBUG;

        public static string SERVER_HOST
        {
            get
            {
                return serverHost[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// The format placeholders {0}..{2} are filled by the caller with string.Format.
        /// </summary>
        public static string RAIN_COURSE_MARKET
        {
            get
            {
                return serverHost[CONFIG_INDEX] + "/api/rain_courseware/ppt_redirect?id={0}&crypt={1}&ver={2}&type=market";
            }
        }

        public const string NEW_COLLECTION = "/api/new_collection";
        public const string NEW_PAPER = "/api/new_paper";
        /// <summary>
        /// Unlike its neighbours, this is a static field rather than a const, so its value can be
        /// reassigned at run time.
        /// </summary>
        public static string NEW_PAPER_LINK = "/v2/web/repository/paperlib?autoOpen=true";
        /// <summary>
        /// Needs one string.Format argument for the id. Most other path constants here have no
        /// placeholder at all.
        /// </summary>
        public const string XTVIDEO_INFO = "/api/XTVideoInfo?id={0}";
        public const string NOW = "/api/now";
        public const string Get_QINIU_TOKEN = "/api/get_qiniu_token";
        public const string GET_VERSION_INFO = "/api/get_version_info";
        public const string PPT_CONFIG = "/api/ppt_config";
        public const string VIDEO_REGULAR_EXPRESSIONS = "/api/ppt_global_config/video_re_ex";
        public const string VIDEO_REGULAR_SUPPORTEDSITES = "/api/ppt_global_config/video_ss";
        public const string SOFTWARE_CONFLICT_PROMPT = "/api/ppt_global_config/software_conflict_prompt";
        public const string RAIN_COURSEWARE = "/api/rain_courseware/verify_rain_courseware/";
        public const string COP_CHANGE_DIRECTORY = "/api/cop/ppt_change_directory";
        public const string CHECK_PRO = "/edu_admin/api/check_pro_ppt_valid";
        public const string MINIP_QRCODE_URL = "/api/ppt_global_config/minip_qrcode_url";
        public const string HELP_CENTER_URL = "/api/ppt_global_config/help_center_url";
        public const string HELP_TEL = "/api/ppt_global_config/help_tel";
        public const string LOGIN_SENDSMSCODE = "/pc/login/send_sms_login_code";
        public const string LOGIN_VERIFYPWD = "/pc/login/verify_pwd_login_pc";
        public const string OWN_PAPERS = "/v/quiz/ppt_own_papers";
        public const string OWN_CARDS = "/v/cards/ppt_own_collections";

        /// <summary>
        /// Four placeholders, {0} to {3}. Calling string.Format with fewer arguments throws
        /// FormatException.
        /// </summary>
        public static string ADD_LINK
        {
            get
            {
                return serverHost[CONFIG_INDEX] + "/link/add_links?id={0}&crypt={1}&ver={2}&lang={3}";
            }
        }
        /// <summary>
        /// Five placeholders, {0} to {4}. It has the same query shape as ADD_LINK plus a next value
        /// in {4}.
        /// </summary>
        public static string PPT_LINKS
        {
            get
            {
                return serverHost[CONFIG_INDEX] + "/link/ppt_links?id={0}&crypt={1}&ver={2}&lang={3}&next={4}";
            }
        }

        /// <summary>
        /// Five placeholders. Unlike RAIN_COURSE_MARKET, the type field is left to the caller as
        /// {3}, and an rc value is added as {4}.
        /// </summary>
        public static string BORV_RAIN_COURSEWARE
        {
            get
            {
                return serverHost[CONFIG_INDEX] + "/api/rain_courseware/ppt_redirect?id={0}&crypt={1}&ver={2}&type={3}&rc={4}";
            }
        }

        public const string CHECK_CLONE_PERM = "/api/lesson/check_clone_perm";

        public const string REPORTER_COLLECT = "/reporter/addinerror";

        /// <summary>
        /// Like the paths above, the V3 paths are relative and carry no placeholders, except
        /// Get_QINIU_TOKEN_V3.
        /// </summary>
        public const string NEW_CLASSROOM_V3 = "/api/v3/classroom/create";
        public const string NEW_LESSON_V3 = "/api/v3/lesson/add";
        public const string NEW_PRESENTATION_V3 = "/api/v3/lesson/presentation/new";
        public const string UPDATE_PRES_SLIDES_V3 = "/api/v3/lesson/presentation/update-slides";
        public const string CHANGE_PRESENTATION_V3 = "/api/v3/lesson/presentation/change";
        public const string END_LESSON_V3 = "/api/v3/lesson/end";
        public const string MY_COURSE_V3 = "/api/v3/classroom/drop-down";
        /// <summary>
        /// Three placeholders in its query string, {0} to {2}, each filled by the caller.
        /// </summary>
        public const string Get_QINIU_TOKEN_V3 = "/api/v3/user/qiniu-token?type={0}&Auth={1}&version={2}";

        public const string QINIU_TOKEN_TYPE_PPT = "ppt";
        public const string QINIU_TOKEN_TYPE_SLIDE = "slide";
        public const string QINIU_TOKEN_TYPE_PROBLEM = "problem";
        public const string QINIU_TOKEN_TYPE_PUBLIC = "public";
        /// <summary>
        /// Three placeholders, {0} to {2}, placed on the same host that SERVER_HOST returns.
        /// </summary>
        public static string XTCOURSE_LIST_URL
        {
            get
            {
                return serverHost[CONFIG_INDEX] + "/xtcourse/course_list?UserID={0}&Token={1}&ver={2}";
            }
        }
        public const string ADDIN_PROXY_V3 = "/api/v3/add-in-proxy";

        public const string APPSETTINGPRE = "APPSETTING__";

        /// <summary>
        /// Ordered by variant index. Each entry ends with "/wsapp/".
        /// </summary>
        private static string[] wsHost_HTTPS = new string[]
        {
            "wss://www.classportal.example/wsapp/",
            "wss://b.classportal.example/wsapp/",
            "wss://pro.learnservice.example/wsapp/",
            "wss://g.classportal.example/wsapp/",
            "wss://pro.classportal.example/wsapp/",
            "wss://changjiang.classportal.example/wsapp/",
            "wss://huanghe.classportal.example/wsapp/",
            "wss://pre-apple-app.learnservice.example/wsapp/",
            "wss://pre-banana-app.learnservice.example/wsapp/",
            "wss://app-dev.learnservice.example/wsapp/",
            "wss://uni-eks.classportal.example/wsapp/",
            "wss://yz.classportal.example/wsapp/",
            "wss://hhtest.classportal.example/wsapp/",
            "wss://gctest.learnservice.example/wsapp/",
            "wss://rain.unicourse.example/wsapp/",
            "wss://app-envning.teachcloud.example/wsapp/",
            "wss://app-env-example.teachcloud.example/wsapp/",
            "wss://www.kidsclass.example/wsapp/",
        };

        /// <summary>
        /// Like serverHost_HTTP, only indexes 0–6 downgrade to ws.
        /// </summary>
        private static string[] wsHost_HTTP = new string[]
        {
            "ws://www.classportal.example/wsapp/",
            "ws://b.classportal.example/wsapp/",
            "ws://pro.learnservice.example/wsapp/",
            "ws://g.classportal.example/wsapp/",
            "ws://pro.classportal.example/wsapp/",
            "ws://changjiang.classportal.example/wsapp/",
            "ws://huanghe.classportal.example/wsapp/",
            "wss://pre-apple-app.learnservice.example/wsapp/",
            "wss://pre-banana-app.learnservice.example/wsapp/",
            "wss://app-dev.learnservice.example/wsapp/",
            "wss://uni-eks.classportal.example/wsapp/",
            "wss://yz.classportal.example/wsapp/",
            "wss://hhtest.classportal.example/wsapp/",
            "wss://gctest.learnservice.example/wsapp/",
            "wss://rain.unicourse.example/wsapp/",
            "wss://app-envning.teachcloud.example/wsapp/",
            "wss://app-env-example.teachcloud.example/wsapp/",
            "wss://www.kidsclass.example/wsapp/",
        };

        /// <summary>
        /// The selection rules match serverHost, including the null return for an unknown
        /// SERVER_INDEX.
        /// </summary>
        private static string[] wsHost
        {
            get
            {
                switch (SERVER_INDEX)
                {
                    case HTTPS:
                        return wsHost_HTTPS;
                    case HTTP:
                        if (HTTPSupported)
                            return wsHost_HTTP;
                        else
                            return wsHost_HTTPS;
                }

                return null;
            }
        }

        public static string WS_HOST
        {
            get
            {
                return wsHost[CONFIG_INDEX];
            }
        }

        /// <summary>
        /// Setting-key names. Most come in pairs of a value key and a key ending in _DATE. The two
        /// VIDEO_REGULAR value keys share the single VIDEO_REGULAR_DATE. Most strings drop the
        /// constant's _KEY or _CONFIGKEY suffix, and SHAREDDESKTOP_CONFIGKEY gains an underscore as
        /// "SHARED_DESKTOP".
        /// </summary>
        internal const string HELPCENTER_MINIP_QRCODE_IMAGE = "HELPCENTER_MINIP_QRCODE_IMAGE";
        internal const string HELPCENTER_MINIP_QRCODE_DATE = "HELPCENTER_MINIP_QRCODE_DATE";
        internal const string HELPCENTER_URL = "HELPCENTER_URL";
        internal const string HELPCENTER_URL_DATE = "HELPCENTER_URL_DATE";
        internal const string HELPCENTER_TELDIC = "HELPCENTER_TELDIC";
        internal const string HELPCENTER_TELDIC_DATE = "HELPCENTER_TELDIC_DATE";
        internal const string SOFTWARE_CONFLICT_PROMPT_DATE = "SOFTWARE_CONFLICT_PROMPT_DATE";
        internal const string SOFTWARE_CONFLICT_PROMPT_KEY = "SOFTWARE_CONFLICT_PROMPT";
        internal const string VIDEO_REGULAR_DATE = "VIDEO_REGULAR_DATE";
        internal const string VIDEO_REGULAR_EXPRESSIONS_KEY = "VIDEO_REGULAR_EXPRESSIONS";
        internal const string VIDEO_REGULAR_SITES_KEY = "VIDEO_REGULAR_SITES";
        internal const string VIDEO_IFRAMES_DATE_KEY = "VIDEO_IFRAMES_DATE";
        internal const string VIDEO_IFRAMES_FORMAT_KEY = "VIDEO_IFRAMES_FORMAT";
        internal const string PRODUCTVERSION_KEY = "PRODUCTVERSION";
        internal const string FIRST_RUN_AT_KEY = "FIRST_RUN_AT";
        internal const string SHAREDDESKTOP_CONFIGKEY = "SHARED_DESKTOP";
        internal const string SHOWDANMUANIM_CONFIGKEY = "SHOWDANMUANIM";
        internal const string REMEMBEREDUSER_CONFIGKEY = "REMEMBEREDUSER";
        internal const string VERSIONIGNORE_CONFIGKEY = "VERSIONIGNORE";
        /// <summary>
        /// This key is the string "CONFIG_INDEX", which differs from the "ConfigIndexes" and
        /// "ConfigIndexesDateTime" registry value names that ConfigHelper reads and writes.
        /// </summary>
        internal const string CONFIG_INDEX_CONFIGKEY = "CONFIG_INDEX";

    }

}
