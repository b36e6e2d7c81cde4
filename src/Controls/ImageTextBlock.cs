/*
 * A roll-call card that pairs a circular 64-unit avatar on the left with a name and a number
 * stacked beside it, plus a one-unit line along the bottom; its properties pass values straight to
 * those elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rain.Data
{
    /// <summary>点名卡片：头像、姓名、学号；LineVisibility 控制底部分隔线。</summary>
    public class ImageTextBlock : UserControl
    {
        private readonly Image image = new Image { Width = 64, Height = 64, Stretch = Stretch.UniformToFill, Margin = new Thickness(12, 0, 12, 0) };
        private readonly TextBlock name = new TextBlock { FontSize = 16, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock number = new TextBlock { FontSize = 13, Foreground = Brushes.Gray, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly Border line = new Border { Height = 1, Background = Brushes.LightGray, VerticalAlignment = VerticalAlignment.Bottom };

        public ImageTextBlock()
        {
            // The ellipse centred at 32,32 with radius 32 fits the 64-unit image exactly, so the
            // avatar shows as a circle.
            image.Clip = new EllipseGeometry(new Point(32, 32), 32, 32);
            StackPanel texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(name);
            texts.Children.Add(number);
            DockPanel row = new DockPanel();
            DockPanel.SetDock(image, Dock.Left);
            row.Children.Add(image);
            row.Children.Add(texts);
            // The line shares the grid cell with the row and lies along its bottom edge, so hiding
            // it never shifts the content.
            Grid grid = new Grid();
            grid.Children.Add(row);
            grid.Children.Add(line);
            Content = grid;
        }

        public ImageSource Image
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public string Text
        {
            get { return name.Text; }
            set { name.Text = value; }
        }

        public string Text2
        {
            get { return number.Text; }
            set
            {
                // A null or empty number collapses its line, leaving the name centred on its own.
                number.Text = value;
                number.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility LineVisibility
        {
            get { return line.Visibility; }
            set { line.Visibility = value; }
        }
    }
}
