using System.Collections.Generic;
using Newtonsoft.Json;

namespace RainClassroom.Pot
{
    /// <summary>
    /// One stroke on the whiteboard, as it is sent to the server: "write" or "erase", its points,
    /// its start (ms since 1970) and its duration (ms).
    /// </summary>
    public class StrokeS
    {
        public string action;
        public List<StrokePoint> collection = new List<StrokePoint>();
        public long dt;
        public long duration;
    }

    /// <summary>
    /// One point of a stroke on the board: position, pen size, pressure and time (ticks). A point
    /// from the pen device keeps the device's touch data, which is not sent.
    /// </summary>
    public class StrokePoint
    {
        public double x;
        public double y;
        public double w;
        public double h;
        public double p;
        public long t;

        [JsonIgnore]
        public PotServer.TDU tdu;

        public StrokePoint(double x, double y, double w, double h, double p, long t, PotServer.TDU d)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
            this.p = p;
            this.t = t;
            tdu = d;
        }
    }
}
