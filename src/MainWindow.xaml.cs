/*
 * Drives the main window, taking the user from choosing a serial port and baud rate, through
 * opening it with ModbusHelper, to scanning for station numbers or adding one device by number.
 * The constructor stores the Prism event aggregator in AppCore, subscribes to InnerMessageEvent
 * and starts core event processing. Auto-search runs inside AppCore and reports back through
 * InnerMessageEvent with per-station progress, each station found, and completion;
 * OnInnerMessageEvent turns these into progress, prompts and list entries in MainViewModel. Adding
 * a device registers an endpoint in AppCore and publishes an insert message that DevicesPage turns
 * into a widget.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.IconPacks;
using MFWorkStation.Core;
using MFWorkStation.Core.ConstDefine;
using MFWorkStation.Core.Modbus;
using MFWorkStation.Models.ViewModels;
using Prism.Events;
using MFWorkStation.Dialogs;
using MFWorkStation.Core.Events;
using MFWorkStation.Models.ControlModels;
using MFWorkStation.Utility;
using static MFWorkStation.Core.ConstDefine.Consts;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;

namespace MFWorkStation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region -*- GLOBAL VALUES DEFINITIONS -*-
        /// <summary>
        /// Every handler here shares this model, which is also bound as the DataContext. It holds
        /// the selected port, baud rate, station number, link flag, scan results and prompt texts.
        /// </summary>
        MainViewModel mModel = new MainViewModel();
        #endregion

        #region -*- 终端窗口专用 -*-
        /// <summary>
        /// These are Win32 imports for attaching and releasing a console window, where
        /// Console.WriteLine output such as DevicesPage's layout trace would appear.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();
        #endregion

        #region -*- CTORS -*-
        public MainWindow(IEventAggregator aggregator)
        {
			#region -*- CTOR -*-
			// The aggregator is stored before InitializeComponent, so anything created while the
			// XAML loads, and the subscription below, find it already set.
			AppCore.Instance.Aggregator = aggregator;

			InitializeComponent();
            DataContext = mModel;
			// The window starts in the disconnected state, where only the connect button is usable
			// until a port is opened.
			ButtonConnectUart.IsEnabled = true;
			ButtonDisConnectUart.IsEnabled = false;
			#endregion

			//Notification
			AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(OnInnerMessageEvent);

			//Start core event handling.
			AppCore.Instance.StartCoreEventProcess();
		}
        #endregion

        #region -*- UI ACTION -*-
        public void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check also ignores right and
            // middle clicks.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        private void OnCloseWindow(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This is the hover highlight; the sender must be a Border because the cast result is used
        /// directly, and OnGridMouseLeave restores the Brush_MainwindowTitle resource.
        /// </summary>
        public void OnGridMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.LightGoldenrodYellow;
        }

        public void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Application.Current.Resources["Brush_MainwindowTitle"] as System.Windows.Media.Brush;
        }
        #endregion

        #region -*- ACTIONS -*-
        /// <summary>
        /// 窗体拖拽实现动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 窗口被加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Frame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExitApp(object sender, MouseButtonEventArgs e)
        {
            // Unlike OnCloseWindow, this path stops any running scan before closing.
            AppCore.Instance.StopAutoSearching();
            this.Close();
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectUart(object sender, RoutedEventArgs e)
        {
            // The port and then the baud rate are checked; a missing value shows a prompt and
            // leaves the port closed.
            if (string.IsNullOrEmpty(mModel.CurrentUartName))
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "请先选择需要操作的串口！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            if (string.IsNullOrEmpty(mModel.CurrentBaudrate))
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "请选择串口对应的波特率！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            // CurrentBaudrate is parsed as an integer, for example "9600" becomes 9600, and the
            // remaining arguments 0, 8 and 1 are fixed. Any result other than RESULT_SUCCESS shows
            // an error naming the port and leaves the controls unchanged.
            if(ModbusHelper.Instance.RegistNewModbusOperator(mModel.CurrentUartName, int.Parse(mModel.CurrentBaudrate), 0, 8, 1) != ERROR_CODE_E.RESULT_SUCCESS)
            {
                CustomMessageBox cbox_ = new CustomMessageBox("错误", $"无法打开此串口:{mModel.CurrentUartName}", CustomMessageBox.DIALOG_ICON.ERROR, ok: true);
                cbox_.ShowDialog();
                return;
            }

            // Once the port is open, both selectors are locked so CurrentUartName keeps naming the
            // registered port that disconnect, scanning and device reads all use.
            ButtonConnectUart.IsEnabled = false;
            ButtonDisConnectUart.IsEnabled = true;
            ComboUartName.IsEnabled = false;
            ComboUartBaudRate.IsEnabled = false;
            mModel.UartLinkStatus = true;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDisConnectUart(object sender, RoutedEventArgs e)
        {
            // A failed delete only shows an error; the controls below are reset to the
            // disconnected state in either case.
            if(ModbusHelper.Instance.DeleteNewModbusOperator(mModel.CurrentUartName) != ERROR_CODE_E.RESULT_SUCCESS)
            {
                CustomMessageBox cbox_ = new CustomMessageBox("错误", $"无法关闭此串口:{mModel.CurrentUartName}，串口不存在或者已被关闭", CustomMessageBox.DIALOG_ICON.ERROR, ok: true);
                cbox_.ShowDialog();
            }

            ButtonConnectUart.IsEnabled = true;
            ButtonDisConnectUart.IsEnabled = false;
            ComboUartName.IsEnabled = true;
            ComboUartBaudRate.IsEnabled = true;
            mModel.UartLinkStatus = false;
        }

        /// <summary>
        /// 搜索站号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAutoSearch(object sender, RoutedEventArgs e)
        {
            // An open port is required. The same button starts or stops a scan, depending on
            // AppCore.IsAutoSearchRunning.
            if(!mModel.UartLinkStatus)
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "请先连接串口！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            if (AppCore.Instance.IsAutoSearchRunning)
            {
                AppCore.Instance.StopAutoSearching();
                ButtonAutoSearching.Content = "开始搜索";
                ButtonAutoSearching.Foreground = Brushes.White;
                return;
            }

            if (mModel.AutoSearchItems.Count() > 0)
            {
                // Earlier results are cleared on the UI dispatcher before a new scan; stations
                // found later are appended by OnInnerMessageEvent.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mModel.AutoSearchItems.Clear();
                }));
            }

            mModel.PromptString1 = "";
            mModel.PromptString2 = "";
            // The scan runs in AppCore on the current port, and the button stays red as a stop
            // button until the finished message arrives or the user stops it.
            AppCore.Instance.StartAutoSearching(mModel.CurrentUartName);
            ButtonAutoSearching.Content = "停止搜索";
            ButtonAutoSearching.Foreground = Brushes.Red;
        }

        private void OnAddingDevice(object sender, RoutedEventArgs e)
        {
            if (!mModel.UartLinkStatus)
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "请先连接串口！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            // Checks run in order: open port, non-empty number, integer, then range 1 to 254. For
            // example, "0" and "255" are rejected, while "1" and "254" pass.
            if(string.IsNullOrEmpty(mModel.SlaveId))
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "请输入站号！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            if(!ToolsUtility.Validation.IsInt(mModel.SlaveId))
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "无效的站号，请检查您的输入！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }
            
            int ussid_ = int.Parse(mModel.SlaveId);
            if(ussid_ <= 0 || ussid_ > 254)
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "站号的合理范围是1~254，请检查您的输入！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            SlaveVendorInfo sInfo = new SlaveVendorInfo();
            // Vendor info is read from the device at that station on the current port; any
            // non-success result stops the add with an error.
            if (AppCore.Instance.GetSlaveVendorInfo(mModel.CurrentUartName, mModel.SlaveId, ref sInfo) != ERROR_CODE_E.RESULT_SUCCESS)
            {
                CustomMessageBox cbox_ = new CustomMessageBox("错误", "无法读取设备型号信息，请检查串口是否正常或设备是否正常运行！", CustomMessageBox.DIALOG_ICON.ERROR, ok: true);
                cbox_.ShowDialog();
                return;
            }

            // The vendor info must pass IsLegalDevice, and the same info later supplies the sensor
            // range and model type given to WidgetControlModel.
            if (!ToolsUtility.FSensor.IsLegalDevice(sInfo))
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "无法支持的仪表设备！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            // A station already registered in AppCore is refused. Otherwise the endpoint is
            // created and an RMP_INSERT_ENDPOINT message carrying the station number is published;
            // DevicesPage handles it by inserting a control and rebuilding its grid.
            if (AppCore.Instance.getEndpoint(mModel.SlaveId) != null)
            {
                CustomMessageBox mbox = new CustomMessageBox("提示", "无法重复添加设备！", CustomMessageBox.DIALOG_ICON.PROMPT, ok: true);
                mbox.ShowDialog();
                return;
            }

            //This is a verified ID.
            AppCore.Instance.NewEndpoint(mModel.SlaveId, new WidgetControlModel(mModel.CurrentUartName, mModel.SlaveId, (int)ToolsUtility.FSensor.GetSensorFRange(sInfo), (int)ToolsUtility.FSensor.GetModelType(sInfo)));

            //Send Message 
            //RAMP::CREATE_CONTROL
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(new InnerMessage { Code = (int)INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_INSERT_ENDPOINT, Uid = mModel.SlaveId });
        }


        #region -*- MOUSE CLICKS -*-
        private void OnHelp(object sender, MouseButtonEventArgs e)
        {
            DialogAbout fabout = new DialogAbout();
            fabout.ShowDialog();
        }
        #endregion
        #endregion

        #region -*- EVENTS -*-
        /// <summary>
        /// Model properties are set directly here, while the result list and the button are changed
        /// through Dispatcher.Invoke, so those updates run on the UI thread whichever thread
        /// published the event.
        /// </summary>
        private void OnInnerMessageEvent(InnerMessage obj)
        {
            switch ((INNER_MESSAGE_CODE_E)obj.Code)
            {
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_AUTO_SEARCHING_FINISHED:
                    // The count covers the stations appended by MBSLAVE_UPDATE messages since
                    // OnAutoSearch cleared the list.
                    mModel.PromptString1 = $"提示：自动扫描完成，发现{mModel.AutoSearchItems.Count()}个设备";
                    mModel.PromptString2 = "";
                    // This puts the button back to its start state, the same as a manual stop in
                    // OnAutoSearch.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ButtonAutoSearching.Content = "开始搜索";
                        ButtonAutoSearching.Foreground = Brushes.White;
                    }));
                    break;
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_AUTO_SEARCHING_STATUS:
                    // Uid holds the station being probed, and progress is that number scaled to 0
                    // to 100 with integer division. For example, station 127 gives 127*100/254 =
                    // 50, and station 254 gives 100.
                    mModel.ScanProgress = int.Parse(obj.Uid) * 100 / 254;
                    mModel.PromptString1 = $"提示：正在扫描{obj.Uid}";
                    break;
                case INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_MBSLAVE_UPDATE:
                    // Uid is the station number just found; it fills the second prompt line and is
                    // appended to AutoSearchItems.
                    string mb_slaveid = obj.Uid;

                    mModel.PromptString2 = $"发现站号为{mb_slaveid}的设备";
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        mModel.AutoSearchItems.Add(mb_slaveid);
                    }));
                    
                    break;
            }
        }
        #endregion
    }
}
