using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Rain.Controls.LoadingControl
{
    /// <summary>
    /// A turning arc shown while data is loading; it turns only while visible.
    /// </summary>
    public class LoadingIndicator : UserControl
    {
        private readonly RotateTransform _rotate = new RotateTransform();

        public LoadingIndicator()
        {
            var arc = new Path
            {
                Width = 48,
                Height = 48,
                Stroke = Brushes.White,
                StrokeThickness = 5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = Geometry.Parse("M 24,3 A 21,21 0 1 1 3,24"),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotate,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Content = arc;
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    _rotate.BeginAnimation(RotateTransform.AngleProperty,
                        new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
                }
                else
                {
                    _rotate.BeginAnimation(RotateTransform.AngleProperty, null);
                }
            };
        }
    }
}
