namespace Rain
{
    /// <summary>
    /// The curtain as the target of the received messages (RainClassroom.CurtainMessages).
    /// </summary>
    public partial class DanmakuCurtain : RainClassroom.ICurtainCalls
    {
        void RainClassroom.ICurtainCalls.DoControlAction(string tag)
        {
            DoControlAction(tag);
        }

        bool RainClassroom.ICurtainCalls.RollCallOpen
        {
            get { return callGrid.Visibility == System.Windows.Visibility.Visible; }
        }
    }
}
