using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Rain.Data.Lesson;

namespace Rain.PieControls
{
    /// <summary>
    /// Pie chart of the quiz results: one slice per entry with its share of Num, and a legend
    /// of names and counts beside it. Entries with no count get no slice.
    /// </summary>
    public class PieChart : FrameworkElement
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            nameof(Data), typeof(IList<QuizShowData>), typeof(PieChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Color[] Palette =
        {
            Color.FromRgb(80, 150, 245), Color.FromRgb(254, 163, 0), Color.FromRgb(126, 211, 33),
            Color.FromRgb(208, 2, 27), Color.FromRgb(144, 19, 254), Color.FromRgb(248, 231, 28),
            Color.FromRgb(80, 227, 194), Color.FromRgb(189, 16, 224)
        };

        public IList<QuizShowData> Data
        {
            get => (IList<QuizShowData>)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var data = Data;
            if (data == null || data.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            double total = data.Sum(d => Math.Max(d.Num, 0));
            double radius = Math.Min(ActualWidth / 2, ActualHeight) / 2 - 4;
            if (radius <= 0)
            {
                return;
            }
            var center = new Point(radius + 4, ActualHeight / 2);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double start = -90;
            double legendTop = Math.Max(0, center.Y - data.Count * 14);
            for (int i = 0; i < data.Count; i++)
            {
                var brush = new SolidColorBrush(Palette[Math.Abs(data[i].Index) % Palette.Length]);
                if (total > 0 && data[i].Num > 0)
                {
                    double sweep = 360.0 * data[i].Num / total;
                    DrawSlice(dc, brush, center, radius, start, sweep);
                    start += sweep;
                }
                double y = legendTop + i * 28;
                double x = center.X + radius + 24;
                dc.DrawRectangle(brush, null, new Rect(x, y + 4, 16, 16));
                var text = new FormattedText(string.Format("{0}  {1}", data[i].Name, data[i].Num), CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, new Typeface("Microsoft YaHei"), 18, Brushes.White, pixelsPerDip);
                dc.DrawText(text, new Point(x + 24, y));
            }
        }

        private static void DrawSlice(DrawingContext dc, Brush brush, Point center, double radius, double startDeg, double sweepDeg)
        {
            if (sweepDeg >= 359.999)
            {
                dc.DrawEllipse(brush, null, center, radius, radius);
                return;
            }
            Point PointAt(double deg) => new Point(center.X + radius * Math.Cos(deg * Math.PI / 180), center.Y + radius * Math.Sin(deg * Math.PI / 180));
            var figure = new PathFigure { StartPoint = center, IsClosed = true };
            figure.Segments.Add(new LineSegment(PointAt(startDeg), true));
            figure.Segments.Add(new ArcSegment(PointAt(startDeg + sweepDeg), new Size(radius, radius), 0, sweepDeg > 180, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            dc.DrawGeometry(brush, null, geometry);
        }
    }
}
