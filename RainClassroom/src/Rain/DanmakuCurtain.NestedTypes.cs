/*
 * Holds helper types nested in the partial DanmakuCurtain control, plus a separate message model.
 * ProblemEndState keeps a reference to its owning control. MarkEnded writes a localized ended
 * label into the owner's CDVM, sets its own flag and the owner's Ended flag, then switches the
 * problem menu. DanmuInfo raises PropertyChanged only when Message or Time actually changes.
 */
using Newtonsoft.Json.Linq;
using Rain.Controls;
using Rain.PieControls;
using RainData;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Label = System.Windows.Controls.Label;
using UserControl = System.Windows.Controls.UserControl;

namespace Rain
{
    /// <summary>
    /// 这个名字是很久之前遗留下来的
    /// 事实上这个，是classroom的，几乎90%以上控件都在里面
    /// </summary>

    public partial class DanmakuCurtain : UserControl, IWin
    {
        private enum HitType
        {
            None, Body, UL, UR, LR, LL, L, R, T, B
        }

        private delegate void SendDelegate();

        private sealed class ProblemEndState {
            
            /// <summary>
            /// Owner must be set before MarkEnded runs, because MarkEnded dereferences it with no
            /// null check.
            /// </summary>
            public DanmakuCurtain Owner;
            public bool ended;
            

            public ProblemEndState() {
            }

            internal void MarkEnded() {
                Owner.CDVM.CDTime = Owner.LHO.GetMsgLableValue("problemended", true);
                // The chained assignment sets both the local ended flag and CDVM.Ended to true in
                // one step.
                Owner.CDVM.Ended =ended = true;
                Owner.SwitchProbMenu(true);

            }
        }
    }

    public class DanmuInfo : INotifyPropertyChanged
    {
        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (value != _message)
                {
                    _message = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Message"));
                }
            }
        }
        /// <summary>
        /// These properties raise no change notification, so bound views will not refresh if they
        /// change later.
        /// </summary>
        public int User_id { get; set; }
        public int ID { get; set; }
        public string User_avatar_46 { get; set; }
        private string _time;
        public string Time
        {
            get => _time;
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
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
