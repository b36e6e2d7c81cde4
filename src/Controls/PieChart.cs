/*
 * Draws a pie chart with a legend from a list of label and count pairs. Setting Data clears both
 * panels and draws them again. Each entry's share is its count divided by the sum of all counts.
 * Slices are laid one after another clockwise from the top, and the running start moves forward
 * only for slices that are drawn. An entry with a zero share gets a legend row but no slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RainClassroom
{
    /// <summary>试卷成绩饼图：Data 为分数段 → 人数，每段一片扇形，图例给出人数和占比。</summary>
    public class PieChart : UserControl
    {
        /// <summary>
        /// Colors are picked by index modulo 6, so a seventh entry takes the first color again.
        /// </summary>
        private static readonly Color[] Colors =
        {
            Color.FromRgb(0x4A, 0x90, 0xE2), Color.FromRgb(0x3C, 0xB3, 0x71), Color.FromRgb(0xF5, 0xA6, 0x23),
            Color.FromRgb(0xE8, 0x4C, 0x3D), Color.FromRgb(0x9B, 0x59, 0xB6), Color.FromRgb(0x1A, 0xBC, 0x9C)
        };
        private const double Radius = 120;

        /// <summary>
        /// The canvas is exactly one diameter square, which matches the 0 to 2×Radius coordinates
        /// that Slice produces.
        /// </summary>
        private readonly Canvas pie = new Canvas { Width = Radius * 2, Height = Radius * 2, Margin = new Thickness(20) };
        private readonly StackPanel legend = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(20) };
        private List<KeyValuePair<string, int>> data;

        public PieChart()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(pie);
            panel.Children.Add(legend);
            Content = panel;
        }

        public List<KeyValuePair<string, int>> Data
        {
            get { return data; }
            set
            {
                data = value;
                Draw();
            }
        }

        private void Draw()
        {
            pie.Children.Clear();
            legend.Children.Clear();
            if (data == null)
            {
                return;
            }
            // If the total is 0, every share is 0. Then no slice is drawn and each legend row
            // shows 0%.
            int total = data.Sum(kv => kv.Value);
            double start = 0;
            for (int i = 0; i < data.Count; i++)
            {
                SolidColorBrush brush = new SolidColorBrush(Colors[i % Colors.Length]);
                // For counts 3, 5 and 2 the total is 10. The shares are 0.3, 0.5 and 0.2, and the
                // slices start at 0, 0.3 and 0.8.
                double share = total > 0 ? (double)data[i].Value / total : 0;
                if (share > 0)
                {
                    pie.Children.Add(Slice(start, share, brush));
                    start += share;
                }
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
                row.Children.Add(new Rectangle { Width = 14, Height = 14, Fill = brush, Margin = new Thickness(0, 0, 8, 0) });
                row.Children.Add(new TextBlock { Text = string.Format("{0}  {1} ({2:P0})", data[i].Key, data[i].Value, share), FontSize = 16 });
                legend.Children.Add(row);
            }
        }

        /// <summary>从 start（占整圆的比例）起、占 share 的扇形；整圆时画圆。</summary>
        private static Shape Slice(double start, double share, Brush brush)
        {
            // An arc whose end point equals its start point draws nothing, so a slice with the
            // whole share becomes an ellipse instead.
            if (share >= 1)
            {
                return new Ellipse { Width = Radius * 2, Height = Radius * 2, Fill = brush };
            }
            Point center = new Point(Radius, Radius);
            // This maps a fraction of a turn to a point on the rim, with 0 at the top and values
            // growing clockwise. For example, 0.25 maps to (2R, R), the right edge.
            Func<double, Point> at = f => new Point(Radius + Radius * Math.Sin(f * 2 * Math.PI), Radius - Radius * Math.Cos(f * 2 * Math.PI));
            PathFigure figure = new PathFigure { StartPoint = center, IsClosed = true };
            figure.Segments.Add(new LineSegment(at(start), true));
            // An arc covering more than half the circle must be flagged as the large arc.
            // Otherwise ArcSegment takes the shorter way between the same two points, so a 0.7
            // slice would be drawn as 0.3.
            figure.Segments.Add(new ArcSegment(at(start + share), new Size(Radius, Radius), 0, share > 0.5, SweepDirection.Clockwise, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            // The white outline marks the border between neighbouring slices.
            return new Path { Data = geometry, Fill = brush, Stroke = Brushes.White, StrokeThickness = 1 };
        }
    }
}
