/*
 * An About dialog based on BaseDialog with its default title and mode; it shows the product name
 * followed by Consts.Version in TitleText.
 */
using System.Windows;
using System.Windows.Controls;
using MFWorkStation.Core.ConstDefine;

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
            TitleText.Text = "MFWorkStation " + Consts.Version;
        }

        public override void OnCleanup()
        {
            base.OnCleanup();
        }
    }
}
