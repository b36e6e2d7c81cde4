/*
 * Keeps the view state for one post or subjective reply, which PostVM and SubjReplyVM load through
 * SetItem. SetItem copies the item's id, text and picture address, shows the picture when there is
 * one, allows sending while the item is unsent, and then resets the transform. HasText, HasPic,
 * Pic and ShowText have no fields of their own: they are computed on each read, and the setters of
 * their sources raise their names. ClearStatus also sets the two zoom button flags from
 * DoubleScale.
 */
using System.Windows.Media;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// 图文查看状态：一条投稿或主观题回复的文字、图片地址，以及缩放、旋转和平移。
    /// </summary>
    public class PicTextVM : NotifyBase
    {
        private int id;
        private string text;
        private string picUrl;
        private bool showPic;
        private bool sendEnable;
        /// <summary>
        /// A scale of 1 is the unzoomed size; ClearStatus returns to the same value.
        /// </summary>
        private double zoomScale = 1d;
        private double rotateAngle;
        private double translateX;
        private double translateY;
        /// <summary>
        /// Both zoom buttons start enabled; ClearStatus sets them again from DoubleScale.
        /// </summary>
        private bool maxScaleEnable = true;
        private bool minScaleEnable = true;

        public int ID
        {
            get { return id; }
            private set { Set(ref id, value); }
        }

        public string Text
        {
            get { return text; }
            private set
            {
                // HasText is raised only when the text really changes, because it is computed from
                // the text.
                if (Set(ref text, value))
                {
                    OnPropertyChanged("HasText");
                }
            }
        }

        public bool HasText
        {
            get { return !string.IsNullOrEmpty(text); }
        }

        /// <summary>
        /// 图片地址；Pic 由它算出。
        /// </summary>
        public string PicUrl
        {
            get { return picUrl; }
            private set
            {
                if (Set(ref picUrl, value))
                {
                    OnPropertyChanged("HasPic");
                    // Pic is rebuilt by ImageUtils.UrlToImageSource on every read, so this
                    // notification makes the bindings load the new address.
                    OnPropertyChanged("Pic");
                }
            }
        }

        public bool HasPic
        {
            get { return !string.IsNullOrEmpty(picUrl); }
        }

        public ImageSource Pic
        {
            get { return ImageUtils.UrlToImageSource(picUrl); }
        }

        public bool ShowPic
        {
            get { return showPic; }
            set
            {
                if (Set(ref showPic, value))
                {
                    // ShowText is always the opposite of ShowPic, so both must be raised together.
                    OnPropertyChanged("ShowText");
                }
            }
        }

        public bool ShowText
        {
            get { return !showPic; }
        }

        public bool SendEnable
        {
            get { return sendEnable; }
            set { Set(ref sendEnable, value); }
        }

        public double ZoomScale
        {
            get { return zoomScale; }
            set { Set(ref zoomScale, value); }
        }

        public double RotateAngle
        {
            get { return rotateAngle; }
            set { Set(ref rotateAngle, value); }
        }

        public double TranslateX
        {
            get { return translateX; }
            set { Set(ref translateX, value); }
        }

        public double TranslateY
        {
            get { return translateY; }
            set { Set(ref translateY, value); }
        }

        public bool MaxScaleEnable
        {
            get { return maxScaleEnable; }
            set { Set(ref maxScaleEnable, value); }
        }

        public bool MinScaleEnable
        {
            get { return minScaleEnable; }
            set { Set(ref minScaleEnable, value); }
        }

        /// <summary>
        /// 复位缩放、旋转和平移。
        /// </summary>
        public void ClearStatus()
        {
            ZoomScale = 1d;
            RotateAngle = 0d;
            TranslateX = 0d;
            TranslateY = 0d;
            // Compare is called with the just-reset scale before ReachMax and ReachMin are read;
            // each button is enabled when its flag is false.
            DoubleScale.Compare(zoomScale);
            MaxScaleEnable = !DoubleScale.ReachMax;
            MinScaleEnable = !DoubleScale.ReachMin;
        }

        /// <summary>
        /// Shows one item (picture first when there is one); a null item empties the view.
        /// </summary>
        protected void SetItem(PicTextInfo item)
        {
            // A null item gives ID 0 with null text and address, so HasText, HasPic, ShowPic and
            // SendEnable all end up false.
            ID = item != null ? item.ID : 0;
            Text = item != null ? item.Content : null;
            PicUrl = item != null ? item.PicUrl : null;
            // This must come after PicUrl is set so that HasPic reflects the new item. An item
            // with both text and a picture opens on the picture, with ShowText false.
            ShowPic = HasPic;
            SendEnable = item != null && !item.IsSend;
            // Runs last so that each newly shown item starts unrotated, unscaled and centered,
            // whatever the previous item was.
            ClearStatus();
        }
    }
}

namespace Rain.Data
{
    /// <summary>
    /// SetModel passes the PostInfo to SetItem as a PicTextInfo, so all loading and reset logic is
    /// shared with SubjReplyVM.
    /// </summary>
    public class PostVM : RainClassroom.PicTextVM
    {
        public void SetModel(RainClassroom.PostInfo item)
        {
            SetItem(item);
        }
    }

    /// <summary>
    /// Same path as PostVM, for a subjective question reply.
    /// </summary>
    public class SubjReplyVM : RainClassroom.PicTextVM
    {
        public void SetModel(RainClassroom.SubjQuesReplyInfo item)
        {
            SetItem(item);
        }
    }
}
