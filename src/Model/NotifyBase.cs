using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rain.Data
{
    /// <summary>
    /// Base of the view models and list items: raises PropertyChanged only on a real change.
    /// </summary>
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }

    /// <summary>
    /// Base of the menu and tool items: the text comes from TKey, the picture from PKey.
    /// </summary>
    public abstract class KeyedItem : NotifyBase
    {
        private string tkey;
        private string pkey;
        private string text;

        /// <summary>
        /// 文字键；赋值（包括赋给自身）时按当前语言重新读取文字。
        /// </summary>
        public string TKey
        {
            get { return tkey; }
            set
            {
                Set(ref tkey, value);
                Text = RainData.Properties.Resources.GetString(value);
            }
        }

        public string Text
        {
            get { return text; }
            private set { Set(ref text, value); }
        }

        /// <summary>
        /// 图片键；Image 由它算出。
        /// </summary>
        public string PKey
        {
            get { return pkey; }
            set
            {
                if (Set(ref pkey, value))
                {
                    OnPropertyChanged("Image");
                }
            }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return ImageUtils.ResourceImage(pkey); }
        }
    }
}
