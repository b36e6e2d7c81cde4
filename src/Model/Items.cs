using System;
using System.Windows.Media;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// 工具条按钮：TKey 是命令键，也是文字键；图片取自 PKey。
    /// </summary>
    public class ToolItem : KeyedItem
    {
        private bool isEnabled = true;

        public ToolItem(string tkey, string pkey)
        {
            TKey = tkey;
            PKey = pkey;
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }
    }

    public enum TimeScale
    {
        UNDEFINE,
        SECOND,
        MINUTE
    }

    /// <summary>
    /// 限时选项：数字、单位文字（由 UnitKey 翻译）和可选图标。
    /// </summary>
    public class ProblemTimerItem : NotifyBase
    {
        private string unit;
        private readonly System.Drawing.Bitmap image;

        public ProblemTimerItem(string num, string unitKey, TimeScale scale, System.Drawing.Bitmap image, bool sendable)
        {
            Num = num;
            UnitKey = unitKey;
            NumScale = scale;
            this.image = image;
            Sendable = sendable;
            Unit = unitKey;
        }

        public string Num { get; private set; }

        public string UnitKey { get; private set; }

        /// <summary>
        /// 赋一个单位键，得到它在当前语言中的文字。
        /// </summary>
        public string Unit
        {
            get { return unit; }
            set { Set(ref unit, RainData.Properties.Resources.GetString(value)); }
        }

        public TimeScale NumScale { get; private set; }

        public bool Sendable { get; private set; }

        public bool HasImage
        {
            get { return image != null; }
        }

        public ImageSource Image
        {
            get { return ImageUtils.BitmapToImageSource(image); }
        }
    }

    /// <summary>
    /// 投稿、回复查看的缩放档位。
    /// </summary>
    public static class DoubleScale
    {
        private static readonly double[] steps = { 0.5, 0.75, 1, 1.25, 1.5, 2, 2.5, 3 };

        public static bool ReachMax { get; private set; }

        public static bool ReachMin { get; private set; }

        /// <summary>
        /// 按 v 设置 ReachMax、ReachMin。
        /// </summary>
        public static void Compare(double v)
        {
            ReachMax = v >= steps[steps.Length - 1];
            ReachMin = v <= steps[0];
        }

        public static double GetNext(double v)
        {
            foreach (double s in steps)
            {
                if (s > v)
                {
                    return s;
                }
            }
            return steps[steps.Length - 1];
        }

        public static double GetPrevious(double v)
        {
            for (int i = steps.Length - 1; i >= 0; i--)
            {
                if (steps[i] < v)
                {
                    return steps[i];
                }
            }
            return steps[0];
        }
    }

    public static class DoubleAngle
    {
        /// <summary>
        /// 下一个四分之一圈，360 度回到 0。
        /// </summary>
        public static double GetNext(double v)
        {
            return ((Math.Floor(v / 90d) + 1) * 90d % 360d + 360d) % 360d;
        }
    }

    /// <summary>
    /// 覆盖在放映窗口上的界面。
    /// </summary>
    public interface IWin
    {
    }
}
