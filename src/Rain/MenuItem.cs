using Rain.Data;

namespace Rain
{
    /// <summary>
    /// 遥控菜单项：文字取自 TKey，图片取自 PKey。
    /// </summary>
    public class MenuItem : KeyedItem
    {
        private string command;
        private int unreadNum;

        /// <param name="panel">the panel the item opens, or null</param>
        /// <param name="isMain">true for the fixed menu entries, false for the problem entries</param>
        public MenuItem(string tkey, string pkey, object panel, string command, bool isMain)
        {
            SetSwitch(tkey, pkey, command, panel);
        }

        public string Command
        {
            get { return command; }
            private set { Set(ref command, value); }
        }

        public object Panel { get; private set; }

        /// <summary>
        /// 未读数（0 不显示）。
        /// </summary>
        public int UnreadNum
        {
            get { return unreadNum; }
            set
            {
                if (Set(ref unreadNum, value))
                {
                    OnPropertyChanged("HasUnread");
                }
            }
        }

        public bool HasUnread
        {
            get { return unreadNum > 0; }
        }

        /// <summary>
        /// 换成另一组文字、图片和命令（弹幕开/关互换）。
        /// </summary>
        public void SetSwitch(string tkey, string pkey, string command, object panel)
        {
            TKey = tkey;
            PKey = pkey;
            Command = command;
            Panel = panel;
        }
    }
}
