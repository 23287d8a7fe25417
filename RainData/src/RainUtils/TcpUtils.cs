namespace RainUtils
{
    /// <summary>
    /// The loopback channel between the program and its PowerPoint add-ins: both sides try the
    /// ports in this order, and the add-in sends a heartbeat at this interval.
    /// </summary>
    public static class TcpUtils
    {
        public static readonly int[] AppServerPorts = new int[] { 3418, 8342, 23912 };

        /// <summary>
        /// Milliseconds between two heartbeats, and between two checks of the connections.
        /// </summary>
        public const int HeartbeatInterval = 5000;

        /// <summary>
        /// Seconds of silence after which a connection counts as dead: six heartbeats missed.
        /// </summary>
        public const int ReceiveMsgMaxInterval = 30;
    }

    /// <summary>
    /// Framing of binary data handed between the program and its add-ins.
    /// </summary>
    public static class DataTransmission
    {
        /// <summary>
        /// Marks the start of a binary block: it is followed by an Int32 kind, an Int32 message id
        /// and the data.
        /// </summary>
        public static readonly byte[] HeadBytes = new byte[] { 0x52, 0x41, 0x49, 0x4E };
    }
}
