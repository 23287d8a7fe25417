/*
 * Tracks an outgoing message with a numeric send status, error text and timestamp, while
 * MessageStatus creates entries and moves them between the three status codes.
 */
using System;

namespace Rain.Data
{
    public class MessageOut
    {
        public int MsgID;
        public Object Msg;
        public int Status;
        public string ErrMsg;  
        public DateTime TimeStamp;

        public MessageOut(Object cmd,int id)
        {
            MsgID = id;
            Msg = cmd;
            Status = MessageStatus.MSG_UNSEND;
            // Records local creation time, not the time of sending.
            TimeStamp = DateTime.Now;
            ErrMsg = null;
        }
    }

    public static class MessageStatus
    {
        public const int MSG_UNSEND = 0;
        public const int MSG_SENDED = 1;
        public const int MSG_ERR = 2;

        public static MessageOut CreateMessage(object msg, int id)
        {
            MessageOut msgOut = new MessageOut(msg, id);
            return msgOut;
        }

        /// <summary>
        /// Statuses outside 0 to 2 are ignored entirely, and a null or empty errMsg keeps any
        /// earlier error text instead of clearing it.
        /// </summary>
        public static void ChangeStatus(MessageOut ms,int status,string errMsg=null)
        {
            if (status > -1 && status < 3)
            {
                ms.Status = status;
                if (!String.IsNullOrEmpty(errMsg))
                {
                    ms.ErrMsg = errMsg;
                }
            }
        }
    }
}
