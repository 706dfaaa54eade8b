/*
 * Shows one widget per registered device in a grid that is rebuilt from scratch when the frame is
 * resized or an endpoint is inserted, updated or deleted. InnerMessageEvent messages from AppCore
 * or MainWindow carry a station number in Uid, which DevicesPageModel uses to change AllControls
 * before Reload lays the controls out again. Reload derives the column count from the frame width
 * and the minimum widget width, then places controls row by row in fixed 285-pixel rows.
 */
using MahApps.Metro.IconPacks;
using MFWorkStation.Controls;
using MFWorkStation.Core;
using MFWorkStation.Core.Events;
using MFWorkStation.Models.ViewModels;
using MFWorkStation.Utility;
using Prism.Events;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MFWorkStation.Core.ConstDefine.Consts;

namespace MFWorkStation.Pages
{
    /// <summary>
    /// Interaction logic for DevicesPage.xaml
    /// </summary>
    public partial class DevicesPage : Page
    {
        #region -*- LOCAL VALUES DEFINITIONS -*-
        /// <summary>
        /// Bound as DataContext, this model's AllControls holds the BaseControl widgets that Reload
        /// places in the order of its Values.
        /// </summary>
        DevicesPageModel mModel = new DevicesPageModel();

        private int _Grid_Widgets_Container_Rows;
        private int _Grid_Widgets_Container_Colums;
        #region -*- 页面ID定义部分 -*-
        public static string CLASS_NAME { get; } = "DevicesPage";
        #endregion
        #endregion

        #region -*- CTORS -*-
        /// <summary>
        /// The page subscribes through AppCore.Instance.Aggregator, so MainWindow's constructor
        /// must have assigned it before this page is created.
        /// </summary>
        public DevicesPage()
        {
            InitializeComponent();

            //Notifycation
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(OnInnerMessageEvent);
            DataContext = mModel;
        }
        #endregion

        #region -*- UI ACTION -*-
        private void OnGridWidgetsContainerFrameSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Reload();
        }
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Page content is kept 10 pixels smaller than the page in each direction, and the
            // widget frame takes the same width, which Reload then divides into columns.
            G1.Width = ActualWidth - 10;
            G1.Height = ActualHeight - 10;
            Grid_Widgets_Container_Frame.Width = G1.Width;
        }

        public void OnGridMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Application.Current.Resources["Brush_LightGrayBackground"] as System.Windows.Media.Brush;
        }

        public void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = System.Windows.Media.Brushes.Transparent;
        }
        #endregion

        #region -*- EVENTS -*-
        /// <summary>
        /// REPLACE passes Content as a string, which is null if it is anything else, and does not
        /// rebuild the grid; the other three codes call Reload afterwards.
        /// </summary>
        private void OnInnerMessageEvent(InnerMessage obj)
        {
            switch ((INNER_MESSAGE_CODE_E)obj.Code)
            {
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_INSERT_ENDPOINT:
                    mModel.InsertControl(obj.Uid);
                    Reload();
                    break;
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_REPLACE_ENDPOINT:
                    mModel.ReplaceControl(obj.Uid, obj.Content as string);
                    break;
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_UPDATE_ENDPOINT:
                    mModel.UpdateControl(obj.Uid);
                    Reload();
                    break;
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_DELETE_ENDPOINT:
                    mModel.DeleteControl(obj.Uid);
                    Reload();
                    break;
            }
        }
        private void Reload()
        {
            //Reload the entire widgets
            double wtemp = Grid_Widgets_Container_Frame.ActualWidth;

            // All children are removed before re-adding, because a WPF element can have only one
            // parent panel and re-adding a control still in the grid would throw.
            Grid_Widgets_Container_Frame.RowDefinitions.Clear();
            Grid_Widgets_Container_Frame.ColumnDefinitions.Clear();
            Grid_Widgets_Container_Frame.Children.Clear();

            //No endpoints
            if (mModel.AllControls.Count() == 0)
                return;

            //Rows number = M /_Grid_Widgets_Container_Colums, if M can't be divided by _ Grid_Widgets_ Container_ Colums, Rows numeer ++.
            //limited minHeight = 285
            _Grid_Widgets_Container_Colums = Math.Max(1, (int)(wtemp / BaseControl.LimitedMinControlWidth));
            // Columns are at least 1, even at ActualWidth 0. For example, 7 controls in 3 columns
            // give 7/3 = 2 rows, 3*2 = 6 < 7 raises that to 3, and the extra row below makes 4.
            _Grid_Widgets_Container_Rows = mModel.AllControls.Count() / _Grid_Widgets_Container_Colums;

            if ((_Grid_Widgets_Container_Colums * _Grid_Widgets_Container_Rows) < mModel.AllControls.Count())
                _Grid_Widgets_Container_Rows++;

            //Re allocate the columns and widgets.
            //This issue mainly from the empty VIEW BOX,we always make it fit for 1 more row.
            _Grid_Widgets_Container_Rows++;

            #region -*- 分配网格 -*-
            for (int cols = 0; cols < _Grid_Widgets_Container_Colums; cols++)
            {
                Grid_Widgets_Container_Frame.ColumnDefinitions.Add(new ColumnDefinition());
            }

            //Max height of container is 285.
            for (int rows = 0; rows < _Grid_Widgets_Container_Rows; rows++)
            {
                // Every row has a fixed 285-pixel height, while the default ColumnDefinitions
                // share the width equally.
                Grid_Widgets_Container_Frame.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(285, System.Windows.GridUnitType.Pixel)});
            }

            // Controls are placed left to right, row by row, in AllControls.Values order; cells
            // past the last control stay empty, including the whole extra row.
            int ElementCountsUsed = 0;
            for (int r = 0; r < _Grid_Widgets_Container_Rows; r++)
            {
                for (int c = 0; c < _Grid_Widgets_Container_Colums; c++)
                {
                    //没有超过列表范围
                    if (ElementCountsUsed < mModel.AllControls.Count())
                    {
                        BaseControl _item = mModel.AllControls.Values.ToArray()[ElementCountsUsed++];

                        if (_item != null)
                        {
                            // SetGridPosition receives the row, the column and
                            // LimitedMinControlHeight times the row, and the element it returns is
                            // what gets added to the grid.
                            Grid_Widgets_Container_Frame.Children.Add(_item.SetGridPosition(r, c, BaseControl.LimitedMinControlHeight * r));
                            Console.WriteLine("行{0} 列{1} 添加控件{2}", r, c, _item.Model.Slaveid);
                        }
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
