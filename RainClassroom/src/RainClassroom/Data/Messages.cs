using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.Data;

namespace Rain
{
    /// <summary>
    /// The server's board: the id a new whiteboard page gets.
    /// </summary>
    public class BoardInfo
    {
        [JsonProperty("board_id")]
        public int BoardID { get; set; }
    }

    /// <summary>
    /// The reply of /api/show_teacher_ppt: how many students marked each slide as unclear.
    /// </summary>
    public class PresentationInfoRet : RainRet
    {
        public List<LessonSlide> LessonSlides { get; set; }

        public class LessonSlide
        {
            public int? ID { get; set; }
            public int Doubt_Count { get; set; }
        }
    }

    /// <summary>
    /// A board-sharing message for the server, shaped like the board messages sent as anonymous
    /// objects: {intent, share_id, boardid}.
    /// </summary>
    public class Packet<T1, T2, T3>
    {
        [JsonProperty("intent")]
        public T1 Intent { get; set; }

        [JsonProperty("share_id")]
        public T2 ShareID { get; set; }

        [JsonProperty("boardid")]
        public T3 BoardID { get; set; }

        public Packet(T1 intent, T2 shareId, T3 boardId)
        {
            Intent = intent;
            ShareID = shareId;
            BoardID = boardId;
        }
    }

    /// <summary>
    /// A lesson action message for the server, shaped like "sendpost": {action, lesson_id, id}.
    /// </summary>
    public class Cmd<T1, T2, T3>
    {
        [JsonProperty("action")]
        public T1 Action { get; set; }

        [JsonProperty("lesson_id")]
        public T2 LessonID { get; set; }

        [JsonProperty("id")]
        public T3 ID { get; set; }

        public Cmd(T1 action, T2 lessonId, T3 id)
        {
            Action = action;
            LessonID = lessonId;
            ID = id;
        }
    }
}
