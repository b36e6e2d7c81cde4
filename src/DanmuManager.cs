/*
 * Holds chat messages. DanmuInfo carries one message and raises change notifications for Message
 * and Time. DanmuManager stores messages keyed by ID. GetDanmuList refills that store by paging
 * through DanmuRet, and AddDanmu drops repeated IDs so overlapping pages never add a message
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Rain
{
    public class DanmuInfo : INotifyPropertyChanged
    {
        private String _message;
        private String _time;
        public String Message
        {
            get { return _message; }
            set
            {
                if (value != _message)
                {
                    _message = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Message"));
                }
            }
        }
        
        public int User_id { get; set; }
        public int ID { get; set; }
        public String User_avatar_46 { get; set; }
        public string Time
        {
            get
            {
                return _time;
            }

            set
            {
                if (value != _time)
                {
                    _time = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Time"));
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the Message and Time setters
        /// call it only when the new value differs.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }

    public class DanmuManager
    {
        public Dictionary<int, String> DanmuCollection;
        public DanmuManager()
        {
            DanmuCollection = new Dictionary<int, String>();
        }

        /// <summary>
        /// Builds a new list from the dictionary on every read, so edits to the returned list leave
        /// DanmuCollection unchanged.
        /// </summary>
        public List<KeyValuePair<int, String>> DanmuList
        {
            get
            {
                return DanmuCollection.ToList();
            }

        }

        public void GetDanmuList()
        {
            DanmuCollection.Clear();

            DanmuRet danmuRet = new DanmuRet();//弹幕获取

            // Paging starts from int.MaxValue with pages of ten; after each page, the last item's
            // ID becomes the next starting point.
            int idx = int.MaxValue;
            int num = 10;
            while (num > 0)
            {
                List<DanmuInfo> page = danmuRet.GetDanmuList(idx, num);
                if (page.Count > 0)
                {
                    foreach (DanmuInfo d in page)
                    {
                        AddDanmu(d.ID, d.Message);
                    }
                    idx = page[page.Count - 1].ID;//更换id查询后面的
                    // Shrinks the request to the remaining count: Rest_num 3 makes the next call
                    // ask for 3, and Rest_num 0 ends the loop, as does an empty page.
                    if (danmuRet.Rest_num < num) num = danmuRet.Rest_num;

                }
                else num = 0;
            }
        }

        public bool AddDanmu(int id, String text)
        {
            // Returns false and keeps the stored text when the ID is already present.
            if (!DanmuCollection.ContainsKey(id))
            {
                DanmuCollection.Add(id, text);
                return true;
            }
            return false;
        }
    }
}
