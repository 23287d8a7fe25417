// Stand-in for the bridge's Agora rectangle (the real one is a native SDK struct holder, which
// cannot be had here): the constructors and properties RainAgoraRectangle reaches by reflection.
using System;

namespace Rain.Agora
{
    public class AgoraRectangle : IDisposable
    {
        public AgoraRectangle()
        {
        }

        public AgoraRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Holds no native memory in the stand-in.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
