/*
 * Draws a question's answer tally as a bar chart inside a WPF user control. ShowData rebuilds the
 * grid with one cell per answer, each holding a bar whose length is proportional to its count.
 * Cells are laid out side by side, or stacked in rows when IsVertical is set. CompareColumn holds
 * the correct answers and writes the line beneath the chart; while that line is visible, matching
 * bars and labels use the second brush. Two header buttons raise the bubbling ScaleEnlarge and
 * CloseWindow routed events for a parent to handle. ShowData reads the layout and answer settings
 * only while it builds, so they must be set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RainClassroom
{
    /// <summary>
    /// Typed handler signature shared by both routed events; the args class casts to it so handlers
    /// are called directly with this signature instead of through the base class's general
    /// invocation.
    /// </summary>
    public delegate void ColumnControlRoutedEventHandler(object sender, ColumnControlRoutedEventArgs e);

    public class ColumnControlRoutedEventArgs : RoutedEventArgs
    {
        public ColumnControlRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((ColumnControlRoutedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// 题目结果柱状图：每个选项（或填空答案）一根柱子和人数。IsVertical 时各项竖排、柱子横向。
    /// </summary>
    public class ColumnControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor element listen for the two buttons without holding a
        /// reference to this control; the CLR events further down wrap AddHandler and RemoveHandler
        /// on these.
        /// </summary>
        public static readonly RoutedEvent ScaleEnlargeEvent = EventManager.RegisterRoutedEvent("ScaleEnlarge", RoutingStrategy.Bubble, typeof(ColumnControlRoutedEventHandler), typeof(ColumnControl));
        public static readonly RoutedEvent CloseWindowEvent = EventManager.RegisterRoutedEvent("CloseWindow", RoutingStrategy.Bubble, typeof(ColumnControlRoutedEventHandler), typeof(ColumnControl));

        private static readonly Brush BarBrush = new SolidColorBrush(Color.FromRgb(0x4A, 0x90, 0xE2));
        private static readonly Brush RightBrush = new SolidColorBrush(Color.FromRgb(0x3C, 0xB3, 0x71));
        /// <summary>
        /// Bar length in units for the largest count; every other bar is scaled linearly against
        /// it.
        /// </summary>
        private const double BarLength = 300;

        private readonly Grid chart = new Grid { Margin = new Thickness(20) };
        private readonly TextBlock tip = new TextBlock { FontSize = 16, Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly TextBlock descript = new TextBlock { FontSize = 20, Foreground = RightBrush, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        private readonly StackPanel btnPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Visibility = Visibility.Collapsed };
        private readonly Button scaleBtn = new Button { Content = "\u2922", Width = 36, Height = 36, FontSize = 18, Margin = new Thickness(4) };
        private readonly Button closeBtn = new Button { Content = "\u2715", Width = 36, Height = 36, FontSize = 18, Margin = new Thickness(4) };
        /// <summary>
        /// Correct answers, matched in ShowData by exact string equality against each answer key.
        /// </summary>
        private List<string> compare = new List<string>();
        private bool isComColVisible;
        private bool isVertical;

        public ColumnControl()
        {
            // Each button raises its routed event with this control as the source, and the event
            // bubbles up the element tree from here.
            scaleBtn.Click += (s, e) => RaiseEvent(new ColumnControlRoutedEventArgs(ScaleEnlargeEvent, this));
            closeBtn.Click += (s, e) => RaiseEvent(new ColumnControlRoutedEventArgs(CloseWindowEvent, this));
            btnPanel.Children.Add(scaleBtn);
            btnPanel.Children.Add(closeBtn);
            DockPanel rows = new DockPanel();
            DockPanel.SetDock(tip, Dock.Top);
            DockPanel.SetDock(descript, Dock.Bottom);
            rows.Children.Add(tip);
            rows.Children.Add(descript);
            rows.Children.Add(chart);
            Grid root = new Grid();
            root.Children.Add(rows);
            root.Children.Add(btnPanel);
            Content = root;
            // 自带底色和字色：缩小放在幻灯片上和放大在深色面板上都看得清
            Background = Brushes.White;
            Foreground = Brushes.Black;
        }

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

        /// <summary>
        /// Only ShowData reads this, so changing it has no effect until the next ShowData call.
        /// </summary>
        public bool IsVertical
        {
            get { return isVertical; }
            set { isVertical = value; }
        }

        /// <summary>多选题：正确答案是 CompareColumn 各项合成的一个组合，答案行连写（如 ✓ AC）；须在 CompareColumn 之前设置。</summary>
        public bool IsComColVisible
        {
            get { return isComColVisible; }
            set { isComColVisible = value; }
        }

        /// <summary>正确答案（选项或填空答案）。</summary>
        public List<string> CompareColumn
        {
            get { return compare; }
            set
            {
                // Null becomes an empty list, so compare is never null for ShowData's Contains.
                // With IsComColVisible the answers are joined with no gap, so A and C give the
                // mark followed by AC; otherwise they are separated by two spaces. The text is
                // built only in this setter, so setting IsComColVisible afterwards does not change
                // it.
                compare = value ?? new List<string>();
                descript.Text = "\u2713 " + string.Join(isComColVisible ? "" : "  ", compare);
            }
        }

        /// <summary>正确答案的文字行；显示时柱子上也标出正确答案。</summary>
        public Visibility DescriptVisible
        {
            // Besides showing the answer line, this decides whether ShowData colours matching
            // answers, but only for charts drawn after the change.
            get { return descript.Visibility; }
            set { descript.Visibility = value; }
        }

        public bool BtnPanelVisible
        {
            get { return btnPanel.Visibility == Visibility.Visible; }
            set { btnPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string DotTip
        {
            get { return tip.Text; }
            set { tip.Text = value; }
        }

        public bool TipVisible
        {
            get { return tip.Visibility == Visibility.Visible; }
            set { tip.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void SetScaleFocus()
        {
            scaleBtn.Focus();
        }

        /// <summary>
        /// Empties the grid, and through the CompareColumn setter resets compare to an empty list
        /// and the answer line to the mark alone.
        /// </summary>
        public void ClearData()
        {
            chart.Children.Clear();
            chart.RowDefinitions.Clear();
            chart.ColumnDefinitions.Clear();
            CompareColumn = null;
        }

        /// <summary>按 collection（答案 → 人数，显示顺序）画柱子。</summary>
        public void ShowData(List<KeyValuePair<string, int>> collection)
        {
            // Each call starts from an empty grid, so repeated calls replace the bars rather than
            // adding to them; a null or empty collection leaves the chart blank.
            chart.Children.Clear();
            chart.RowDefinitions.Clear();
            chart.ColumnDefinitions.Clear();
            if (collection == null || collection.Count == 0)
            {
                return;
            }
            // max is at least 1, so an all-zero tally never divides by zero. Counts 10, 5 and 0
            // give lengths 300, 150 and 0, and the 0 is then raised to the 2-unit minimum.
            int max = Math.Max(1, collection.Max(kv => kv.Value));
            for (int i = 0; i < collection.Count; i++)
            {
                KeyValuePair<string, int> kv = collection[i];
                // An answer is drawn as correct only while the answer line is visible and its key
                // is in compare.
                bool right = descript.Visibility == Visibility.Visible && compare.Contains(kv.Key);
                Border bar = new Border { Background = right ? RightBrush : BarBrush, CornerRadius = new CornerRadius(2) };
                TextBlock count = new TextBlock { Text = kv.Value.ToString(), FontSize = 18, Margin = new Thickness(6) };
                TextBlock label = new TextBlock { Text = kv.Key, FontSize = 18, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = right ? RightBrush : Brushes.Black, Margin = new Thickness(6) };
                StackPanel cell = new StackPanel();
                if (isVertical)
                {
                    // 各项竖排：答案在左，横向柱子，人数在柱后
                    chart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    bar.Height = 28;
                    bar.Width = Math.Max(2, BarLength * kv.Value / max);
                    // The fixed label width lines up the bars' left ends across rows; longer
                    // answers are trimmed with an ellipsis.
                    label.Width = 160;
                    label.VerticalAlignment = VerticalAlignment.Center;
                    cell.Orientation = Orientation.Horizontal;
                    cell.Children.Add(label);
                    cell.Children.Add(bar);
                    cell.Children.Add(count);
                    // One row or column definition is added per item in order, so index i always
                    // has a matching definition.
                    Grid.SetRow(cell, i);
                }
                else
                {
                    // 各项横排：竖向柱子，人数在上，选项在下
                    chart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    bar.Width = 48;
                    bar.Height = Math.Max(2, BarLength * kv.Value / max);
                    // Bottom alignment puts bars of different heights on a shared baseline within
                    // the equal star-width columns.
                    cell.VerticalAlignment = VerticalAlignment.Bottom;
                    count.HorizontalAlignment = HorizontalAlignment.Center;
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                    cell.Children.Add(count);
                    cell.Children.Add(bar);
                    cell.Children.Add(label);
                    Grid.SetColumn(cell, i);
                }
                chart.Children.Add(cell);
            }
        }
    }
}
