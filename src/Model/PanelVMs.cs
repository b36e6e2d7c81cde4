/*
 * Holds the panel state objects that the views bind to. Each setter goes through NotifyBase.Set,
 * so a binding refreshes only when a value really changes. None of these classes calls other code
 * or derives one property from another, and PenVM holds no state at all.
 */
using System.Windows.Media;

namespace Rain.Data
{
    /// <summary>
    /// 是否显示详情（答案 SAVM / 学生信息 SDVM）。
    /// </summary>
    public class ShowVM : NotifyBase
    {
        /// <summary>
        /// Starts false, so details stay hidden until a caller sets ShowDetail.
        /// </summary>
        private bool showDetail;

        public bool ShowDetail
        {
            get { return showDetail; }
            set { Set(ref showDetail, value); }
        }
    }

    /// <summary>
    /// 白板切换按钮的提示文字。
    /// </summary>
    public class TooltipVM : NotifyBase
    {
        private string tipText;

        public string TipText
        {
            get { return tipText; }
            set { Set(ref tipText, value); }
        }
    }

    /// <summary>
    /// 魔法盒：悬浮按钮、弹出面板，以及直播状态的图标和文字。
    /// </summary>
    public class MagicBoxVM : NotifyBase
    {
        /// <summary>
        /// Starts false; the popup panel opens only when a caller sets BoxOpen.
        /// </summary>
        private bool boxOpen;
        // ImageSource，保存为 object，使本类不依赖 WPF 加载
        private object iconImage;
        private string content;
        private bool showContent;

        public bool BoxOpen
        {
            get { return boxOpen; }
            set { Set(ref boxOpen, value); }
        }

        /// <summary>
        /// The getter casts with "as", so a stored value that is not an ImageSource reads back as
        /// null; the setter compares through the object field, so assigning the same image again
        /// raises nothing.
        /// </summary>
        public ImageSource IconImage
        {
            get { return iconImage as ImageSource; }
            set { Set(ref iconImage, value); }
        }

        public string Content
        {
            get { return content; }
            set { Set(ref content, value); }
        }

        /// <summary>
        /// Separate from Content: setting the text does not show it, and clearing ShowContent
        /// leaves the text in place.
        /// </summary>
        public bool ShowContent
        {
            get { return showContent; }
            set { Set(ref showContent, value); }
        }
    }

    /// <summary>
    /// 单条弹幕展示。
    /// </summary>
    public class DanmuVM : NotifyBase
    {
        private string danmu;
        /// <summary>
        /// Only stored and notified here; nothing in this class checks that IDs are unique.
        /// </summary>
        private int id;

        public string Danmu
        {
            get { return danmu; }
            set { Set(ref danmu, value); }
        }

        public int ID
        {
            get { return id; }
            set { Set(ref id, value); }
        }
    }

    /// <summary>
    /// 画笔面板（XAML 资源 Pen_VM）。
    /// </summary>
    public class PenVM : NotifyBase
    {
    }

    /// <summary>
    /// 悬浮按钮是否正被鼠标拖动。
    /// </summary>
    public class AppBtnVM : NotifyBase
    {
        /// <summary>
        /// Starts false; the caller sets it while a drag is under way and clears it afterwards.
        /// </summary>
        private bool mouseCapture;

        public bool MouseCapture
        {
            get { return mouseCapture; }
            set { Set(ref mouseCapture, value); }
        }
    }

    /// <summary>
    /// 白板/黑板切换状态。
    /// </summary>
    public class BoardStatusVM : NotifyBase
    {
        private bool boardChecked;

        public bool BoardChecked
        {
            get { return boardChecked; }
            set { Set(ref boardChecked, value); }
        }
    }

    /// <summary>
    /// 提示气泡：文字和位置（上、中、下）。
    /// </summary>
    public class ToastVM : NotifyBase
    {
        /// <summary>
        /// Text and position are set independently, so a caller can change the text without moving
        /// the tip.
        /// </summary>
        private string tipText;
        /// <summary>
        /// TopTip, CenterTip and BottomTip are three independent flags; nothing here keeps only one
        /// of them true, so a caller must clear the other two itself.
        /// </summary>
        private bool topTip;
        private bool centerTip;
        private bool bottomTip;

        public string TipText
        {
            get { return tipText; }
            set { Set(ref tipText, value); }
        }

        public bool TopTip
        {
            get { return topTip; }
            set { Set(ref topTip, value); }
        }

        public bool CenterTip
        {
            get { return centerTip; }
            set { Set(ref centerTip, value); }
        }

        public bool BottomTip
        {
            get { return bottomTip; }
            set { Set(ref bottomTip, value); }
        }
    }
}
