using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The user's paper library (试卷库) for the active lesson: the top level in PathList, the
    /// folder last entered in PaperQuizList.
    /// </summary>
    public class PaperManager
    {
        // Observable: the list bound to paperList shows the quiz SendQuiz puts in.
        public ObservableCollection<PaperQuizInfo> PathList { get; private set; } = new ObservableCollection<PaperQuizInfo>();
        public ObservableCollection<PaperQuizInfo> PaperQuizList { get; private set; } = new ObservableCollection<PaperQuizInfo>();

        private class DirRet
        {
            public List<PaperQuizInfo> Items { get; set; }
            public PaperQuizInfo Item { get; set; }
        }

        private static ObservableCollection<PaperQuizInfo> Load(int folderId)
        {
            CallRet ret = Utils.PostJSON("/api/paper/directory", new { lesson_id = Globals.ThisAddIn.ActiveLesson.ID, folder_id = folderId });
            return new ObservableCollection<PaperQuizInfo>(ret.OK ? JsonConvert.DeserializeObject<DirRet>(ret.Response).Items : new List<PaperQuizInfo>());
        }

        public void GetPaperQuizDirectory()
        {
            PathList = Load(0);
        }

        public void UpdatePaperQuizDirectory(int directId)
        {
            PaperQuizList = Load(directId);
        }

        /// <summary>
        /// Sends the paper to the active lesson. On success info becomes the new quiz, which is
        /// put after the folders of the list that held the paper.
        /// </summary>
        public bool SendQuiz(ref PaperQuizInfo info)
        {
            CallRet ret = Utils.PostJSON("/api/paper/send", new { lesson_id = Globals.ThisAddIn.ActiveLesson.ID, paper_id = info.Paper_id });
            if (!ret.OK)
            {
                return false;
            }
            PaperQuizInfo quiz = JsonConvert.DeserializeObject<DirRet>(ret.Response).Item;
            ObservableCollection<PaperQuizInfo> list = PathList.Contains(info) ? PathList : PaperQuizList;
            int at = list.IndexOf(list.FirstOrDefault(p => !p.IsFolder));
            list.Insert(at < 0 ? list.Count : at, quiz);
            info = quiz;
            return true;
        }
    }
}
