using System;
using System.Linq;

namespace Rain
{
    /// <summary>
    /// Zoom steps of the post and reply viewers. Compare records whether a scale is at either end
    /// of the steps.
    /// </summary>
    public static class DoubleScale
    {
        private static readonly double[] Steps = { 1.0, 1.5, 2.0, 2.5, 3.0 };

        public static bool ReachMax { get; private set; }
        public static bool ReachMin { get; private set; } = true;

        public static void Compare(double scale)
        {
            ReachMax = scale >= Steps[Steps.Length - 1];
            ReachMin = scale <= Steps[0];
        }

        /// <summary>
        /// The next larger step, or the largest when there is none.
        /// </summary>
        public static double GetNext(double scale)
        {
            foreach (double step in Steps)
            {
                if (step > scale + 1e-9)
                {
                    return step;
                }
            }
            return Steps[Steps.Length - 1];
        }

        /// <summary>
        /// The next smaller step, or the smallest when there is none.
        /// </summary>
        public static double GetPrevious(double scale)
        {
            foreach (double step in Steps.Reverse())
            {
                if (step < scale - 1e-9)
                {
                    return step;
                }
            }
            return Steps[0];
        }
    }

    /// <summary>
    /// Quarter turns of the picture viewers.
    /// </summary>
    public static class DoubleAngle
    {
        public static double GetNext(double angle)
        {
            return (angle + 90) % 360;
        }
    }

    /// <summary>
    /// Dots per inch of the screen.
    /// </summary>
    public static class DPIUtils
    {
        public static int DpiX
        {
            get
            {
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)g.DpiX;
                }
            }
        }
    }
}
