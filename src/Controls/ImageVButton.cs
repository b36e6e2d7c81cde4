/*
 * A button whose content is an image stacked above a centred, wrapping caption. It has a
 * transparent background, no border and a hand cursor. Its properties pass values straight to the
 * image and the caption.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RainClassroom
{
    /// <summary>魔法盒按钮：图片在上，文字在下。</summary>
    public class ImageVButton : Button
    {
        private readonly Image image = new Image { Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center };
        private readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };

        public ImageVButton()
        {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Cursor = System.Windows.Input.Cursors.Hand;
            // Not focusable, so a click never moves keyboard focus onto the button.
            Focusable = false;
            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(image);
            panel.Children.Add(text);
            Content = panel;
        }

        public string Text
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public ImageSource Image
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public Brush FontColor
        {
            get { return text.Foreground; }
            set { text.Foreground = value; }
        }

        /// <summary>
        /// Only the height is set; with Uniform stretch the width follows the picture's aspect
        /// ratio, and while unset (NaN) the image sizes itself.
        /// </summary>
        public double ImageHeight
        {
            get { return image.Height; }
            set { image.Height = value; }
        }
    }
}
