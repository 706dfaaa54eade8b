using System.Windows;
using System.Windows.Controls;

namespace MFWorkStation.Dialogs
{
    /// <summary>
    /// DialogAbout.xaml 的交互逻辑
    /// </summary>
    public partial class DialogAbout : BaseDialog
    {
        public DialogAbout() : base()
        {
            InitializeComponent();
        }

        public override void OnCleanup()
        {
            base.OnCleanup();
        }
    }
}
