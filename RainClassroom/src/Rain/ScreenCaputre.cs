/*
 * Captures a region of the screen that the user picks. StartCaputre copies the whole virtual
 * screen into one bitmap, then opens a borderless, topmost SelectionWindow over the virtual screen
 * that shows this frozen copy under a translucent mask with a rectangular hole. Mouse drags and
 * keys set the selection in window units, and Accept turns it into screenshot pixels through the
 * window's scale and crops a copy. When the window closes, its Closed handler disposes the full
 * screenshot and raises ScreenCaputred with the crop, or ScreenCaputreCancelled when there is
 * none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Bitmap = System.Drawing.Bitmap;

namespace Rain
{
    /// <summary>
    /// A new bitmap is carried for each capture, cropped from the screenshot.
    /// </summary>
    public class ScreenCaputredEventArgs : EventArgs
    {
        public ScreenCaputredEventArgs(Bitmap bmp)
        {
            Bmp = bmp;
        }

        /// <summary>
        /// The selected part of the screen.
        /// </summary>
        public Bitmap Bmp { get; }
    }

    /// <summary>
    /// Lets the teacher select a region of the screen: the screen is frozen under a dark mask and
    /// the region dragged with the left button is returned as a bitmap (ScreenCaputred). Esc or
    /// the right button cancels (ScreenCaputreCancelled).
    /// </summary>
    public class ScreenCaputre
    {
        /// <summary>
        /// One of these two events is raised for each StartCaputre, from the selection window's
        /// Closed handler.
        /// </summary>
        public event EventHandler<ScreenCaputredEventArgs> ScreenCaputred;
        public event EventHandler ScreenCaputreCancelled;

        /// <summary>
        /// Starts a selection. maskAlpha is the darkness of the mask (0 to 255). With lastSize
        /// (pixels) a selection of that size is offered in the middle of the screen, which Enter
        /// or a double click accepts.
        /// </summary>
        public void StartCaputre(int maskAlpha, Size? lastSize)
        {
            var screen = System.Windows.Forms.SystemInformation.VirtualScreen;
            // The bitmap is sized in pixels to the virtual screen, so it spans every monitor; the
            // Closed handler disposes it.
            var shot = new Bitmap(screen.Width, screen.Height);
            using (var g = System.Drawing.Graphics.FromImage(shot))
            {
                // The source is the virtual screen's top-left corner, which is negative when a
                // monitor lies left of or above the primary one; the destination is the bitmap's
                // origin.
                g.CopyFromScreen(screen.Left, screen.Top, 0, 0, screen.Size);
            }
            var window = new SelectionWindow(shot, maskAlpha, lastSize);
            window.Closed += (s, e) =>
            {
                // Result is read before the screenshot is disposed; it is a separate Clone, so it
                // stays valid for the event's subscriber.
                Bitmap result = window.Result;
                shot.Dispose();
                if (result != null)
                {
                    ScreenCaputred?.Invoke(this, new ScreenCaputredEventArgs(result));
                }
                else
                {
                    // Closed fires on Esc, on the right button and after Accept, so a null Result,
                    // including an empty crop, counts as cancelled.
                    ScreenCaputreCancelled?.Invoke(this, EventArgs.Empty);
                }
            };
            // Show returns at once and the result arrives later through the events; Activate gives
            // the window keyboard focus so Esc and Enter reach OnKeyDown.
            window.Show();
            window.Activate();
        }

        private class SelectionWindow : Window
        {
            private readonly Bitmap _shot;
            /// <summary>
            /// With a virtual screen 2880 pixels wide in a window 1440 units wide this is 2, so a
            /// selection 100 units wide crops 200 pixels.
            /// </summary>
            private readonly double _scale;
            /// <summary>
            /// The mask excludes this same geometry, so setting its Rect in Select cuts the
            /// selection out of the dark mask; Rect.Empty leaves the mask whole.
            /// </summary>
            private readonly RectangleGeometry _hole = new RectangleGeometry(Rect.Empty);
            /// <summary>
            /// The frame is not hit-testable, so clicks on its outline reach the window.
            /// </summary>
            private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.DeepSkyBlue, StrokeThickness = 1, IsHitTestVisible = false };
            private Point? _start;
            private Rect _selection = Rect.Empty;
            /// <summary>
            /// Holds the selection from before a drag so that a click too small to count can
            /// restore it.
            /// </summary>
            private Rect _before = Rect.Empty;

            public Bitmap Result { get; private set; }

            public SelectionWindow(Bitmap shot, int maskAlpha, Size? lastSize)
            {
                _shot = shot;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
                Topmost = true;
                Cursor = Cursors.Cross;
                Left = SystemParameters.VirtualScreenLeft;
                Top = SystemParameters.VirtualScreenTop;
                Width = SystemParameters.VirtualScreenWidth;
                Height = SystemParameters.VirtualScreenHeight;
                // Pixels of the screenshot per unit of this window.
                _scale = shot.Width / Width;

                var canvas = new Canvas();
                // The screenshot is stretched to the window's size, so image and window share one
                // coordinate space and _scale alone maps between window units and pixels.
                var image = new Image { Source = Rain.Data.ImageUtils.BitmapToImageSource(shot), Width = Width, Height = Height, Stretch = Stretch.Fill };
                canvas.Children.Add(image);
                // The alpha is clamped before the byte cast, so 300 becomes 255 and -5 becomes 0
                // instead of wrapping round.
                var mask = new Path
                {
                    Fill = new SolidColorBrush(Color.FromArgb((byte)Math.Max(0, Math.Min(255, maskAlpha)), 0, 0, 0)),
                    Data = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, Width, Height)), _hole),
                    IsHitTestVisible = false
                };
                canvas.Children.Add(mask);
                canvas.Children.Add(_frame);
                Content = canvas;

                // The offered size is in pixels, so it is divided by _scale, capped at the window
                // and centred; 800x600 pixels at scale 2 on a 1440x900 window gives 400x300 at
                // (520, 300).
                if (lastSize.HasValue && lastSize.Value.Width > 0 && lastSize.Value.Height > 0)
                {
                    double w = Math.Min(lastSize.Value.Width / _scale, Width);
                    double h = Math.Min(lastSize.Value.Height / _scale, Height);
                    Select(new Rect((Width - w) / 2, (Height - h) / 2, w, h));
                }
            }

            private void Select(Rect rect)
            {
                _selection = rect;
                _hole.Rect = rect;
                // Rect.Empty has no finite position or size, so the frame is hidden and placed
                // only for a real rectangle.
                _frame.Visibility = rect.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
                if (rect.IsEmpty)
                {
                    return;
                }
                Canvas.SetLeft(_frame, rect.Left);
                Canvas.SetTop(_frame, rect.Top);
                _frame.Width = rect.Width;
                _frame.Height = rect.Height;
            }

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonDown(e);
                // A double click inside the current selection, such as the one offered at start,
                // accepts it without starting a new drag.
                if (e.ClickCount == 2 && _selection.Contains(e.GetPosition(this)))
                {
                    Accept();
                    return;
                }
                _start = e.GetPosition(this);
                _before = _selection;
                // Capturing the mouse keeps move and up events coming even after the pointer
                // leaves the window.
                CaptureMouse();
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (_start.HasValue)
                {
                    // Rect(Point, Point) orders the two corners, so a drag up or to the left still
                    // gives a positive width and height.
                    Select(new Rect(_start.Value, e.GetPosition(this)));
                }
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonUp(e);
                if (!_start.HasValue)
                {
                    return;
                }
                ReleaseMouseCapture();
                Select(new Rect(_start.Value, e.GetPosition(this)));
                _start = null;
                // A click without a drag keeps the selection offered before it.
                if (_selection.Width * _scale >= 4 && _selection.Height * _scale >= 4)
                {
                    // Only a region of at least 4 screenshot pixels each way is accepted; at scale
                    // 2 a drag of 1.5 units gives 3 pixels and restores _before.
                    Accept();
                }
                else
                {
                    Select(_before);
                }
            }

            protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
            {
                base.OnMouseRightButtonUp(e);
                Close();
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                if (e.Key == Key.Escape)
                {
                    Close();
                }
                else if (e.Key == Key.Enter && !_selection.IsEmpty)
                {
                    // Enter is ignored while there is no selection.
                    Accept();
                }
            }

            private void Accept()
            {
                // Each value is multiplied by _scale and rounded, then the result is trimmed to
                // the screenshot's bounds; (10.3, 20, 50, 40) at scale 2 becomes (21, 40, 100,
                // 80).
                var rect = System.Drawing.Rectangle.Intersect(
                    new System.Drawing.Rectangle((int)Math.Round(_selection.X * _scale), (int)Math.Round(_selection.Y * _scale),
                                                 (int)Math.Round(_selection.Width * _scale), (int)Math.Round(_selection.Height * _scale)),
                    new System.Drawing.Rectangle(0, 0, _shot.Width, _shot.Height));
                // An empty intersection leaves Result null, so closing reports a cancel.
                if (rect.Width > 0 && rect.Height > 0)
                {
                    // Clone copies the region into a new bitmap that outlives _shot, which is
                    // disposed after the window closes.
                    Result = _shot.Clone(rect, _shot.PixelFormat);
                }
                Close();
            }
        }
    }
}
