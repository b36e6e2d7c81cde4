namespace Rain.Data
{
    /// <summary>
    /// 放映区域的几何尺寸（窗口单位，设计尺寸 1366x768），以及导航按钮和提示条的显示。
    /// </summary>
    public class ContainerVM : NotifyBase
    {
        private double widthScale = 1366d;
        private double heightScale = 768d;
        private double pptWidth = 1366d;
        private double pptHeight = 768d;
        private double pptLeft;
        private double pptTop;
        private double pptRight;
        private bool navigateBtnVisible;
        private bool noticeBarVisible;

        /// <summary>
        /// 窗口宽度。
        /// </summary>
        public double WidthScale
        {
            get { return widthScale; }
            set { Set(ref widthScale, value); }
        }

        /// <summary>
        /// 窗口高度。
        /// </summary>
        public double HeightScale
        {
            get { return heightScale; }
            set { Set(ref heightScale, value); }
        }

        public double PPTWidth
        {
            get { return pptWidth; }
            set { Set(ref pptWidth, value); }
        }

        public double PPTHeight
        {
            get { return pptHeight; }
            set { Set(ref pptHeight, value); }
        }

        public double PPTLeft
        {
            get { return pptLeft; }
            set { Set(ref pptLeft, value); }
        }

        public double PPTTop
        {
            get { return pptTop; }
            set { Set(ref pptTop, value); }
        }

        /// <summary>
        /// 放映区域右边到窗口右边的距离。
        /// </summary>
        public double PPTRight
        {
            get { return pptRight; }
            set { Set(ref pptRight, value); }
        }

        public bool NavigateBtnVisible
        {
            get { return navigateBtnVisible; }
            set { Set(ref navigateBtnVisible, value); }
        }

        public bool NoticeBarVisible
        {
            get { return noticeBarVisible; }
            set { Set(ref noticeBarVisible, value); }
        }
    }
}
