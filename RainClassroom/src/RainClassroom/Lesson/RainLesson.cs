using System.Collections.Generic;
using Newtonsoft.Json;

namespace RainClassroom.Lesson
{
    /// <summary>
    /// The lesson the add-in started, as the add-in and the program exchange it in JSON (the
    /// RainData lesson's fields, with the ids as numbers), and the managers of what happens in it:
    /// danmu (DM), posts (PM), quiz results (PCRM) and its QR code (QRCVM).
    /// </summary>
    public class RainLesson
    {
        public string Title { get; set; }

        public int ID { get; set; }

        public int ClassroomID { get; set; }

        public string QRCodeURL { get; set; }

        public string InviteCode { get; set; }

        /// <summary>
        /// Named as the add-in's lesson names it (RainLessonBase), which case alone does not match.
        /// </summary>
        [JsonProperty(PropertyName = "qrCodText")]
        public string QRCodeText { get; set; }

        /// <summary>
        /// 1 for a lesson given to cloned classes as well.
        /// </summary>
        public int Clone { get; set; }

        public List<int> CloneClassrooms { get; set; } = new List<int>();

        /// <summary>
        /// Whether students' danmu are shown over the slides.
        /// </summary>
        public bool DanmuOn { get; set; }

        [JsonIgnore]
        public DanmuListManager DM { get; private set; }

        [JsonIgnore]
        public PostManager PM { get; private set; }

        /// <summary>
        /// Made when the first quiz result is shown, and kept for the lesson.
        /// </summary>
        [JsonIgnore]
        public Rain.PieCResManager PCRM { get; set; }

        [JsonIgnore]
        public Rain.QRCodeVM QRCVM { get; private set; }

        public RainLesson(string title, int id, int classroomId, string qrCodeUrl, string inviteCode, string qrCodeText, int clone, List<int> cloneClassrooms)
        {
            Title = title;
            ID = id;
            ClassroomID = classroomId;
            QRCodeURL = qrCodeUrl;
            InviteCode = inviteCode;
            QRCodeText = qrCodeText;
            Clone = clone;
            if (cloneClassrooms != null)
            {
                CloneClassrooms.AddRange(cloneClassrooms);
            }
            DM = new DanmuListManager(this);
            PM = new PostManager(this);
            QRCVM = new Rain.QRCodeVM(inviteCode, qrCodeUrl);
            if (id > 0)
            {
                QRCVM.Download();
            }
        }
    }
}
