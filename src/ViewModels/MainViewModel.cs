/*
 * Holds the state behind a serial-port device page: which COM port and baud rate are selected,
 * whether the link is up, device-scan progress, two status-bar prompts and the Modbus timeout.
 * Every setter stores its value and raises a change notification so bound controls refresh. The
 * constructor takes one snapshot of the ports on the machine, fixes three baud-rate choices,
 * preselects the first port if any exists, and picks 9600. MB_Timeout has no field of its own and
 * reads and writes the shared AppCore instance instead.
 */
using MahApps.Metro.IconPacks;
using MFWorkStation.Core;
using MFWorkStation.Core.ConstDefine;
using MFWorkStation.Core.Model;
using MFWorkStation.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;

namespace MFWorkStation.Models.ViewModels
{
    internal class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced in the constructor by a one-time snapshot of the port names; nothing here
        /// refreshes it when ports are plugged in or removed.
        /// </summary>
        private List<string> mLiveUartList = new List<string>();

        private string mCurrentUartName;

        private string mCurrentBaudrate;

        private bool mUartLinkStatus;

        /// <summary>
        /// CURRENT 能打开的COM口
        /// </summary>
        public List<string> LiveUartList { get => mLiveUartList;
            set
            {
                mLiveUartList = value;
                // The literal string repeats the property name, so it has to be kept in step if
                // the property is renamed.
                RaisePropertyChanged("LiveUartList");
            }
        }

        /// <summary>
        /// Key carries the numeric rate and Value its text, while CurrentBaudrate is a string, so a
        /// selection matches on the text form such as "9600".
        /// </summary>
        public ObservableCollection<ComboItem> UartBaudRateItems { get; set; }

        public ObservableCollection<string> AutoSearchItems { get; set; }

        /// <summary>
        /// CURRENT 选择的串口
        /// </summary>
        public string CurrentUartName { get => mCurrentUartName;
            set 
            { 
                mCurrentUartName = value;
                RaisePropertyChanged("CurrentUartName");
            }
        }

        /// <summary>
        /// CURRENT 串口波特率
        /// </summary>
        public string CurrentBaudrate { get => mCurrentBaudrate;
            set 
            { 
                mCurrentBaudrate = value;
                RaisePropertyChanged("CurrentBaudrate");
            }
        }

        /// <summary>
        /// CURRENT 串口连接状态
        /// </summary>
        public bool UartLinkStatus { get => mUartLinkStatus;
            set 
            { 
                mUartLinkStatus = value;
                RaisePropertyChanged("UartLinkStatus");
            }
        }


        private int _ScanProgress;

        /// <summary>
        /// 搜索设备时的进度
        /// </summary>
        public int ScanProgress
        {
            set
            {
                _ScanProgress = value;
                RaisePropertyChanged("ScanProgress");
            }
            get => _ScanProgress;
        }

        private string mSlaveId;

        /// <summary>
        /// CURRENT 单次查询时的SlaveId
        /// </summary>
        public string SlaveId
        {
            set
            {
                mSlaveId = value;
                RaisePropertyChanged("SlaveId");
            }
            get => mSlaveId;
        }

        /// <summary>
        /// Setters on ScanProgress and this maximum accept any integer; nothing clamps ScanProgress
        /// to the range 0 to this value.
        /// </summary>
        private int _ScanProgressMax = 100;
        /// <summary>
        /// 搜索设备进度区间最大值 业务决定默认是100
        /// </summary>
        public int ScanProgressMax
        {
            set
            {
                _ScanProgressMax = value;
                RaisePropertyChanged("ScanProgressMax");
            }
            get => _ScanProgressMax;
        }

        private string _PromptString1;

        /// <summary>
        /// Device Page状态栏提示信息1
        /// </summary>
        public string PromptString1
        {
            set
            {
                _PromptString1 = value;
                RaisePropertyChanged("PromptString1");
            }
            get => _PromptString1;
        }

        private string _PromptString2;

        /// <summary>
        /// Device Page状态栏提示信息2
        /// </summary>
        public string PromptString2
        {
            set
            {
                _PromptString2 = value;
                RaisePropertyChanged("PromptString2");
            }
            get => _PromptString2;
        }




        /// <summary>
        /// modbus 读写超时
        /// </summary>
        public int MB_Timeout
        {
            set
            {
                // Writes through to the AppCore singleton, so the new timeout applies wherever
                // that shared setting is read, not just to this view model. A change made directly
                // on AppCore shows up in the getter but raises no notification here.
                AppCore.Instance.MODBUS_RW_TIMEOUT_MS = value;
                RaisePropertyChanged("MB_Timeout");
            }
            get => AppCore.Instance.MODBUS_RW_TIMEOUT_MS;
        }

        public MainViewModel()
        {
            // Assigned to the field rather than the property, so no change notification is raised.
            // The list is empty when the machine has no serial ports.
            this.mLiveUartList = SerialPort.GetPortNames().ToList();
            this.UartBaudRateItems = new ObservableCollection<ComboItem>()
            {
                new ComboItem()
                {
                    Key = 4800,
                    Value = "4800"
                },
                new ComboItem()
                {
                    Key = 9600,
                    Value = "9600"
                },
                new ComboItem()
                {
                    Key = 115200,
                    Value = "115200"
                },
            };

            this.AutoSearchItems = new ObservableCollection<string>();

            //只要有串口，就把第一个串口选出来
            if (mLiveUartList.Count() > 0)
            {
                // Goes through the property setter, so a binding attached later still sees the
                // value. With no ports, CurrentUartName stays null.
                CurrentUartName = mLiveUartList[0];
            }

            // This matches the Value text of the second baud-rate item.
            CurrentBaudrate = "9600";
        }
    }
}
