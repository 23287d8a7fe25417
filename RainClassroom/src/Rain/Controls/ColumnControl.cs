using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Rain.Lesson;

namespace Rain
{
    public class ColumnControlRoutedEventArgs : RoutedEventArgs
    {
        public ColumnControlRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    public delegate void ColumnControlRoutedEventHandler(object sender, ColumnControlRoutedEventArgs e);

    /// <summary>
    /// Column chart of the answers to a problem: one column per label with its count, and a
    /// second column beside it from CompareColumn when IsComColVisible. IsVerticle lays the
    /// columns out as horizontal bars, one under the other. While shrunk, a button panel offers
    /// to enlarge it again (ScaleEnlarge) or to close it (CloseWindow).
    /// </summary>
    public class ColumnControl : UserControl
    {
        public static readonly RoutedEvent ScaleEnlargeEvent = EventManager.RegisterRoutedEvent(
            nameof(ScaleEnlarge), RoutingStrategy.Bubble, typeof(ColumnControlRoutedEventHandler), typeof(ColumnControl));
        public static readonly RoutedEvent CloseWindowEvent = EventManager.RegisterRoutedEvent(
            nameof(CloseWindow), RoutingStrategy.Bubble, typeof(ColumnControlRoutedEventHandler), typeof(ColumnControl));

        public event ColumnControlRoutedEventHandler ScaleEnlarge
        {
            add { AddHandler(ScaleEnlargeEvent, value); }
            remove { RemoveHandler(ScaleEnlargeEvent, value); }
        }

        public event ColumnControlRoutedEventHandler CloseWindow
        {
            add { AddHandler(CloseWindowEvent, value); }
            remove { RemoveHandler(CloseWindowEvent, value); }
        }

        public static readonly DependencyProperty BtnPanelVisibleProperty =
            DependencyProperty.Register(nameof(BtnPanelVisible), typeof(bool), typeof(ColumnControl), new PropertyMetadata(false));
        public static readonly DependencyProperty TipVisibleProperty =
            DependencyProperty.Register(nameof(TipVisible), typeof(bool), typeof(ColumnControl), new PropertyMetadata(false));
        public static readonly DependencyProperty DotTipProperty =
            DependencyProperty.Register(nameof(DotTip), typeof(string), typeof(ColumnControl), new PropertyMetadata(""));
        public static readonly DependencyProperty DescriptVisibleProperty =
            DependencyProperty.Register(nameof(DescriptVisible), typeof(Visibility), typeof(ColumnControl), new PropertyMetadata(Visibility.Collapsed));

        private static readonly Brush ColumnBrush = new SolidColorBrush(Color.FromRgb(80, 150, 245));
        private static readonly Brush CompareBrush = new SolidColorBrush(Color.FromRgb(254, 163, 0));

        private readonly Grid _chart = new Grid();
        private readonly Button _enlargeBtn;
        private IList<ProblemRusultData> _data;

        public bool BtnPanelVisible { get => (bool)GetValue(BtnPanelVisibleProperty); set => SetValue(BtnPanelVisibleProperty, value); }
        public bool TipVisible { get => (bool)GetValue(TipVisibleProperty); set => SetValue(TipVisibleProperty, value); }
        public string DotTip { get => (string)GetValue(DotTipProperty); set => SetValue(DotTipProperty, value); }
        /// <summary>
        /// Visibility of the count above (or beside) each column.
        /// </summary>
        public Visibility DescriptVisible { get => (Visibility)GetValue(DescriptVisibleProperty); set => SetValue(DescriptVisibleProperty, value); }

        private bool _isVerticle, _isComColVisible;

        public bool IsVerticle
        {
            get => _isVerticle;
            set { _isVerticle = value; Redraw(); }
        }

        public bool IsComColVisible
        {
            get => _isComColVisible;
            set { _isComColVisible = value; Redraw(); }
        }

        /// <summary>
        /// The second set of columns, matched to the first by position.
        /// </summary>
        public IList<ProblemRusultData> CompareColumn { get; set; }

        public ColumnControl()
        {
            var converter = new BooleanToVisibilityConverter();

            var tip = new TextBlock { Foreground = Brushes.White, FontSize = 18, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Left };
            tip.SetBinding(TextBlock.TextProperty, new Binding(nameof(DotTip)) { Source = this });
            tip.SetBinding(VisibilityProperty, new Binding(nameof(TipVisible)) { Source = this, Converter = converter });

            _enlargeBtn = new Button { Content = "\u2922", FontSize = 24, Width = 48, Height = 48, Margin = new Thickness(4) };
            _enlargeBtn.Click += (s, e) => RaiseEvent(new ColumnControlRoutedEventArgs(ScaleEnlargeEvent, this));
            var closeBtn = new Button { Content = "\u2715", FontSize = 24, Width = 48, Height = 48, Margin = new Thickness(4) };
            closeBtn.Click += (s, e) => RaiseEvent(new ColumnControlRoutedEventArgs(CloseWindowEvent, this));
            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            btnPanel.Children.Add(_enlargeBtn);
            btnPanel.Children.Add(closeBtn);
            btnPanel.SetBinding(VisibilityProperty, new Binding(nameof(BtnPanelVisible)) { Source = this, Converter = converter });

            var top = new Grid();
            top.Children.Add(tip);
            top.Children.Add(btnPanel);
            DockPanel.SetDock(top, Dock.Top);

            var dock = new DockPanel { LastChildFill = true };
            dock.Children.Add(top);
            _chart.Margin = new Thickness(40, 20, 40, 20);
            dock.Children.Add(_chart);
            Content = dock;
        }

        public void ClearData()
        {
            _data = null;
            _chart.Children.Clear();
        }

        public void ShowData(IList<ProblemRusultData> data)
        {
            _data = data;
            Redraw();
        }

        public void SetScaleFocus()
        {
            _enlargeBtn.Focus();
        }

        private void Redraw()
        {
            _chart.Children.Clear();
            if (_data == null || _data.Count == 0)
            {
                return;
            }
            bool compare = _isComColVisible && CompareColumn != null;
            int max = _data.Max(d => d.value);
            if (compare && CompareColumn.Count > 0)
            {
                max = Math.Max(max, CompareColumn.Max(d => d.value));
            }
            max = Math.Max(max, 1);

            var cells = new UniformGrid();
            if (_isVerticle)
            {
                cells.Columns = 1;
            }
            else
            {
                cells.Rows = 1;
            }
            for (int i = 0; i < _data.Count; i++)
            {
                var bars = new List<Tuple<int, Brush>> { Tuple.Create(_data[i].value, ColumnBrush) };
                if (compare && i < CompareColumn.Count)
                {
                    bars.Add(Tuple.Create(CompareColumn[i].value, CompareBrush));
                }
                cells.Children.Add(_isVerticle ? HorizontalCell(_data[i].label, bars, max) : VerticalCell(_data[i].label, bars, max));
            }
            _chart.Children.Add(cells);
        }

        private FrameworkElement VerticalCell(string label, List<Tuple<int, Brush>> bars, int max)
        {
            var cell = new Grid { Margin = new Thickness(8, 0, 8, 0) };
            cell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            cell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var area = new Grid();
            foreach (var bar in bars)
            {
                area.ColumnDefinitions.Add(new ColumnDefinition());
                var column = new Grid { Margin = new Thickness(4, 0, 4, 0) };
                column.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                column.RowDefinitions.Add(new RowDefinition { Height = new GridLength(max - bar.Item1, GridUnitType.Star) });
                column.RowDefinitions.Add(new RowDefinition { Height = new GridLength(bar.Item1, GridUnitType.Star) });
                var count = CountText(bar.Item1);
                count.HorizontalAlignment = HorizontalAlignment.Center;
                column.Children.Add(count);
                var rect = new Rectangle { Fill = bar.Item2, MinHeight = 2 };
                Grid.SetRow(rect, 2);
                column.Children.Add(rect);
                Grid.SetColumn(column, area.ColumnDefinitions.Count - 1);
                area.Children.Add(column);
            }
            cell.Children.Add(area);
            var text = LabelText(label);
            text.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRow(text, 1);
            cell.Children.Add(text);
            return cell;
        }

        private FrameworkElement HorizontalCell(string label, List<Tuple<int, Brush>> bars, int max)
        {
            var cell = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var text = LabelText(label);
            text.VerticalAlignment = VerticalAlignment.Center;
            cell.Children.Add(text);
            var area = new Grid();
            Grid.SetColumn(area, 1);
            foreach (var bar in bars)
            {
                area.RowDefinitions.Add(new RowDefinition());
                var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(bar.Item1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(max - bar.Item1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.Children.Add(new Rectangle { Fill = bar.Item2, MinWidth = 2 });
                var count = CountText(bar.Item1);
                count.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(count, 2);
                row.Children.Add(count);
                Grid.SetRow(row, area.RowDefinitions.Count - 1);
                area.Children.Add(row);
            }
            cell.Children.Add(area);
            return cell;
        }

        private TextBlock LabelText(string label)
        {
            return new TextBlock { Text = label, Foreground = Brushes.White, FontSize = 22, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(4) };
        }

        private TextBlock CountText(int value)
        {
            var count = new TextBlock { Text = value.ToString(), Foreground = Brushes.White, FontSize = 20, Margin = new Thickness(4) };
            count.SetBinding(VisibilityProperty, new Binding(nameof(DescriptVisible)) { Source = this });
            return count;
        }
    }
}
