using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rain.Data
{
    public static class ImageUtils
    {
        public static ImageSource BitmapToImageSource(System.Drawing.Bitmap bmp)
        {
            if (bmp == null)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            return StreamToImageSource(ms);
        }

        public static Brush BitmapToImageBrush(System.Drawing.Bitmap bmp)
        {
            return new ImageBrush(BitmapToImageSource(bmp));
        }

        /// <summary>
        /// 内嵌图片（RainData.Properties.Images.&lt;name&gt;.png）。
        /// </summary>
        internal static ImageSource ResourceImage(string name)
        {
            Stream s = RainData.Properties.Resources.GetImageStream(name);
            return s == null ? null : StreamToImageSource(s);
        }

        /// <summary>
        /// 图片地址（绝对地址，或相对于服务器地址）。
        /// </summary>
        internal static ImageSource UrlToImageSource(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            return new BitmapImage(new Uri(url.StartsWith("/") ? RainClassroom.Utils.ServerUrl + url : url));
        }

        internal static ImageSource StreamToImageSource(Stream s)
        {
            using (s)
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = s;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
        }
    }
}
