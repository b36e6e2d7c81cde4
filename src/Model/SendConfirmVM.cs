/*
 * Holds the state of the send dialog: one confirmation pane and three status panes (sending,
 * failed, success), each with its own visibility flag. Nothing here makes the panes exclusive, so
 * callers must hide one before showing another, or call StatusClear, which hides them all and
 * clears their texts.
 */
namespace Rain.Data
{
    /// <summary>
    /// 发送确认/发送状态弹框。
    /// </summary>
    public class SendConfirmVM : NotifyBase
    {
        /// <summary>
        /// StatusClear does not touch this, so a countdown value stays in place across a clear
        /// until it is set again.
        /// </summary>
        private int secondCount;
        private string sendingText;
        private string sendingTip;
        /// <summary>
        /// Independent of FailedVisible and SuccessVisible; switching from sending to a result
        /// needs this set to false explicitly.
        /// </summary>
        private bool sendingVisible;
        private bool failedVisible;
        private bool successVisible;
        private string confirmText;
        private string confirmTip;
        private bool confirmVisible;

        public int SecondCount
        {
            get { return secondCount; }
            set { Set(ref secondCount, value); }
        }

        public string SendingText
        {
            get { return sendingText; }
            set { Set(ref sendingText, value); }
        }

        public string SendingTip
        {
            get { return sendingTip; }
            set { Set(ref sendingTip, value); }
        }

        public bool SendingVisible
        {
            get { return sendingVisible; }
            set { Set(ref sendingVisible, value); }
        }

        public bool FailedVisible
        {
            get { return failedVisible; }
            set { Set(ref failedVisible, value); }
        }

        public bool SuccessVisible
        {
            get { return successVisible; }
            set { Set(ref successVisible, value); }
        }

        public string ConfirmText
        {
            get { return confirmText; }
            set { Set(ref confirmText, value); }
        }

        public string ConfirmTip
        {
            get { return confirmTip; }
            set { Set(ref confirmTip, value); }
        }

        public bool ConfirmVisible
        {
            get { return confirmVisible; }
            set { Set(ref confirmVisible, value); }
        }

        /// <summary>
        /// 关闭所有状态和确认，清空其文字。
        /// </summary>
        public void StatusClear()
        {
            // Each assignment goes through Set, so only properties that actually change raise
            // PropertyChanged; calling this on an already clear dialog raises nothing.
            SendingText = null;
            SendingTip = null;
            SendingVisible = false;
            FailedVisible = false;
            SuccessVisible = false;
            ConfirmText = null;
            ConfirmTip = null;
            ConfirmVisible = false;
        }
    }
}
