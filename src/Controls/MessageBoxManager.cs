/*
 * Shows a message box from any thread and returns the button the user chose. It runs the box on
 * the NTWin window's thread when that window exists and the caller is on another thread. Otherwise
 * it uses the first open Forms window when that window needs Invoke. If neither applies, it runs
 * on the calling thread.
 */
namespace System.Windows.Forms
{
    /// <summary>在界面线程上显示 MessageBox（可从任何线程调用）。</summary>
    public static class MessageBoxManager
    {
        public static DialogResult Show_InvokeRequired(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Func<DialogResult> show = () => MessageBox.Show(text, caption, buttons, icon, defaultButton);
            RainClassroom.NTWin win = RainClassroom.UIWindows.NTWin;
            if (win != null && !win.CheckAccess())
            {
                return win.Dispatcher.Invoke(show);
            }
            // The first open form is only used for its thread, not as the box's owner.
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(show);
            }
            return show();
        }
    }
}
