using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Rain
{
    /// <summary>
    /// Shoots danmaku across the curtain canvas from right to left. The speed is the configured
    /// ratio of the curtain width per second (0.095 crosses the screen in about ten seconds).
    /// The canvas is cut into lanes and each danmaku takes the first lane whose last danmaku has
    /// fully come in (the lanes of inLine, which the curtain always asks for).
    /// </summary>
    public class DanmakuManager
    {
        public delegate int GetHWndHandler();
        public delegate double GetSpeedRatioHandler();

        private const double DanmuFontSize = 32;
        private const double LaneHeight = 48;
        private const double LaneGap = 40;

        private readonly Canvas _curtain;
        private readonly GetHWndHandler _getHWnd;
        private readonly GetSpeedRatioHandler _getSpeedRatio;
        /// <summary>
        /// For each lane, the time from which a new danmaku no longer runs into the last one.
        /// </summary>
        private DateTime[] _laneFree = new DateTime[0];

        public DanmakuManager(Canvas curtain, bool inLine, GetHWndHandler getHWnd, GetSpeedRatioHandler getSpeedRatio)
        {
            _curtain = curtain;
            _getHWnd = getHWnd;
            _getSpeedRatio = getSpeedRatio;
        }

        public void Shoot(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (!_curtain.Dispatcher.CheckAccess())
            {
                _curtain.Dispatcher.Invoke(new Action(() => Shoot(text)));
                return;
            }

            Size area = CurtainSize();
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            var danmu = new TextBlock
            {
                Text = text,
                FontSize = DanmuFontSize,
                Foreground = Brushes.White,
                Effect = new DropShadowEffect { ShadowDepth = 1, BlurRadius = 4, Color = Colors.Black },
                IsHitTestVisible = false
            };
            danmu.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textWidth = danmu.DesiredSize.Width;

            double ratio = _getSpeedRatio != null ? _getSpeedRatio() : 0;
            if (ratio <= 0)
            {
                ratio = new Rain.Data.Conf.RainDanmukuConfig().SpeedRatio;
            }
            double speed = ratio * area.Width;
            var duration = TimeSpan.FromSeconds((area.Width + textWidth) / speed);

            int lane = TakeLane(area.Height, TimeSpan.FromSeconds((textWidth + LaneGap) / speed));
            Canvas.SetTop(danmu, lane * LaneHeight);
            Canvas.SetLeft(danmu, area.Width);
            _curtain.Children.Add(danmu);

            var move = new DoubleAnimation(area.Width, -textWidth, duration);
            move.Completed += (s, e) => _curtain.Children.Remove(danmu);
            danmu.BeginAnimation(Canvas.LeftProperty, move);
        }

        /// <summary>
        /// Frees every lane, for a curtain that has just been cleared.
        /// </summary>
        public void ClearInLine()
        {
            for (int i = 0; i < _laneFree.Length; i++)
            {
                _laneFree[i] = DateTime.MinValue;
            }
        }

        private int TakeLane(double height, TimeSpan entering)
        {
            int lanes = Math.Max(1, (int)(height / LaneHeight));
            if (_laneFree.Length != lanes)
            {
                var resized = new DateTime[lanes];
                Array.Copy(_laneFree, resized, Math.Min(lanes, _laneFree.Length));
                _laneFree = resized;
            }
            DateTime now = DateTime.Now;
            int lane = 0;
            for (int i = 0; i < lanes; i++)
            {
                if (_laneFree[i] <= now)
                {
                    lane = i;
                    break;
                }
                if (_laneFree[i] < _laneFree[lane])
                {
                    lane = i;
                }
            }
            DateTime from = _laneFree[lane] > now ? _laneFree[lane] : now;
            _laneFree[lane] = from + entering;
            return lane;
        }

        /// <summary>
        /// The curtain's size, or the size of the screen of the overlay window while the curtain
        /// has not been laid out yet.
        /// </summary>
        private Size CurtainSize()
        {
            if (_curtain.ActualWidth > 0 && _curtain.ActualHeight > 0)
            {
                return new Size(_curtain.ActualWidth, _curtain.ActualHeight);
            }
            int hwnd = _getHWnd != null ? _getHWnd() : -1;
            if (hwnd > 0)
            {
                var bounds = System.Windows.Forms.Screen.FromHandle(new IntPtr(hwnd)).Bounds;
                return new Size(bounds.Width, bounds.Height);
            }
            return Size.Empty;
        }
    }
}
