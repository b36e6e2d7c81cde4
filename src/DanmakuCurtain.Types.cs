/*
 * Declares nested types for the partial DanmakuCurtain class: a parameterless void delegate, and a
 * HitType enum whose first value is None.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Ink;

namespace Rain
{
    /// <summary>
    /// Interaction logic for DanmakuCurtain.xaml
    /// </summary>
    public partial class DanmakuCurtain
    {
        private delegate void SendDelegate();
        private enum HitType
        {
            None, Body, UL, UR, LR, LL, L, R, T, B
        };
    }
}
