/*
 * Serves UI strings and embedded images. Each string property looks its key up in the Chinese or
 * English ResourceManager, chosen by English at the moment of the call, so changing the flag
 * affects later reads without reloading. Each image property loads its embedded PNG once into a
 * Bitmap and keeps it in a name-keyed cache that all threads share under a lock.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace RainData.Properties
{
    /// <summary>
    /// 界面文字（中文 Texts_zh.resx / 英文 Texts_en.resx，随 LanguageHelper.SetLanguage 切换）和内嵌图片（Images/*.png）。
    /// </summary>
    public static class Resources
    {
        private static readonly Assembly assembly = typeof(Resources).Assembly;
        /// <summary>
        /// The base names must match the embedded .resources names in this assembly;
        /// ResourceManager loads a set only when it is first needed.
        /// </summary>
        private static readonly ResourceManager zh = new ResourceManager("RainData.Properties.Texts_zh", assembly);
        private static readonly ResourceManager en = new ResourceManager("RainData.Properties.Texts_en", assembly);
        // 按名称缓存
        private static readonly Dictionary<string, Bitmap> bitmaps = new Dictionary<string, Bitmap>();

        /// <summary>
        /// 当前语言为英文（否则为中文）。
        /// </summary>
        internal static bool English { get; set; }

        /// <summary>
        /// 键在当前语言中的文字；没有该键时返回键本身。
        /// </summary>
        internal static string GetString(string key)
        {
            if (key == null)
            {
                return null;
            }
            // ResourceManager.GetString gives null for a key absent from the set, and the ?? turns
            // that into the key itself; for example, a missing "live" shows as "live". If the
            // resource file itself is missing, GetString throws MissingManifestResourceException
            // instead.
            return (English ? en : zh).GetString(key) ?? key;
        }

        internal static Stream GetImageStream(string name)
        {
            // The name "pen" becomes RainData.Properties.Images.pen.png; GetManifestResourceStream
            // returns null when no embedded resource has that exact name.
            return name == null ? null : assembly.GetManifestResourceStream("RainData.Properties.Images." + name + ".png");
        }

        private static Bitmap GetBitmap(string name)
        {
            lock (bitmaps)
            {
                Bitmap bmp;
                // The lock covers both the load and the insert, so two threads asking for the same
                // new image load it only once; every caller gets the same cached Bitmap and must
                // not dispose it.
                if (!bitmaps.TryGetValue(name, out bmp))
                {
                    // If the resource is absent, s is null and Image.FromStream throws, so nothing
                    // is cached and the next read tries again.
                    using (Stream s = GetImageStream(name))
                    using (Image img = Image.FromStream(s))
                    {
                        // Copying into a new Bitmap lets the stream and the source Image be
                        // disposed, since GDI+ needs the stream to stay open for an Image made
                        // from it.
                        bmp = new Bitmap(img);
                    }
                    bitmaps[name] = bmp;
                }
                return bmp;
            }
        }

        public static string boardindexf => GetString("boardindexf");
        public static string boardindexl => GetString("boardindexl");
        public static string boardnew => GetString("boardnew");
        public static string boardsent => GetString("boardsent");
        public static string boardswitchtip1 => GetString("boardswitchtip1");
        public static string boardswitchtip2 => GetString("boardswitchtip2");
        public static string changeblack => GetString("changeblack");
        public static string changeblue => GetString("changeblue");
        public static string changered => GetString("changered");
        public static string clearboard => GetString("clearboard");
        public static string colbartip => GetString("colbartip");
        public static string live_mute => GetString("live_mute");
        public static string off_mute => GetString("off_mute");
        public static string offdanmu => GetString("offdanmu");
        public static string offwhiteboards => GetString("offwhiteboards");
        public static string on_live => GetString("on_live");
        public static string ondanmu => GetString("ondanmu");
        public static string onmute => GetString("onmute");
        public static string qrcode => GetString("qrcode");
        public static string rollcall => GetString("rollcall");
        public static string screensnap => GetString("screensnap");
        public static string sendsuccess => GetString("sendsuccess");
        public static string startonlive => GetString("startonlive");
        public static string String_GENERAL_ERROR => GetString("String_GENERAL_ERROR");
        public static string turnofflive => GetString("turnofflive");
        public static string whiteboards => GetString("whiteboards");
        public static string live => GetString("live");
        public static string livetip => GetString("livetip");
        public static string cancel => GetString("cancel");
        public static string micfailed => GetString("micfailed");

        public static Bitmap bonlive => GetBitmap("bonlive");
        public static Bitmap eraser => GetBitmap("eraser");
        public static Bitmap eraser_m => GetBitmap("eraser_m");
        public static Bitmap livemute => GetBitmap("livemute");
        public static Bitmap mute => GetBitmap("mute");
        public static Bitmap offdmu => GetBitmap("offdmu");
        public static Bitmap offlive => GetBitmap("offlive");
        public static Bitmap offmute => GetBitmap("offmute");
        public static Bitmap offwhiteboard => GetBitmap("offwhiteboard");
        public static Bitmap ondmu => GetBitmap("ondmu");
        public static Bitmap onlive => GetBitmap("onlive");
        public static Bitmap pen => GetBitmap("pen");
        public static Bitmap pen_m => GetBitmap("pen_m");
        public static Bitmap qr_code => GetBitmap("qr_code");
        public static Bitmap r_rollcall => GetBitmap("r_rollcall");
        public static Bitmap sclear => GetBitmap("sclear");
        public static Bitmap sclear_m => GetBitmap("sclear_m");
        public static Bitmap screenshot => GetBitmap("screenshot");
        public static Bitmap VideoBack_Shape => GetBitmap("VideoBack_Shape");
        public static Bitmap whiteboard => GetBitmap("whiteboard");
        public static Bitmap counting => GetBitmap("counting");
        public static Bitmap timeselect => GetBitmap("timeselect");
    }
}
