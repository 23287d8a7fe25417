namespace RainClassroom
{
    /// <summary>
    /// Message ids and the lesson messages the program sends to the classroom server.
    /// </summary>
    internal static class RainProtocol
    {
        private static readonly object Locker = new object();

        /// <summary>
        /// Ids for the add-ins, the server and AppServer.SendWait come from AppServer's one counter;
        /// the lock keeps two threads asking here from getting the same id.
        /// </summary>
        internal static int NewMsgID()
        {
            lock (Locker)
            {
                return AppServer.NewMsgID();
            }
        }

        /// <summary>
        /// Tells the server the teacher closed an overlay on the students' screens too: mask is
        /// "all", "call", "post", "subjective", "danmu" or the panel's tag.
        /// </summary>
        internal static void WSSend_ClosedMask(int lessonId, int? msgId, string mask)
        {
            Globals.ThisAddIn.RainMessager.Send(new { op = "closedmask", lessonid = lessonId, msgid = msgId, mask = mask });
        }
    }
}
