/*
 * Holds the live state of one flow-sensor widget, tied to a device by serial port name and slave
 * id, for display through bindings. The four-argument constructor subscribes to
 * DataUpdateMessageEvent and then calls OnloadingConfig, which reads instantaneous and accumulated
 * flow, firmware version, alarm thresholds and flow-control settings once through AppCore. After
 * that, OnDataUpateEvent takes each matching live message, rescales it by model type and measuring
 * range into the flow fields, and announces the formatted properties. Cleanup drops the
 * subscription that the constructor added.
 */
using MFWorkStation.Core.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using MFWorkStation.Core;
using static MFWorkStation.Core.ConstDefine.Consts;
using MFWorkStation.Core.Model;
using MFWorkStation.Utility;
using MFWorkStation.Core.ConstDefine;

namespace MFWorkStation.Models.ControlModels
{
    /// <summary>
    /// Raises change notifications through Prism's BindableBase. Several setters (UartPortName,
    /// ModelType, InstantFlow, AccFlow) do not raise them, so bindings only see those values as
    /// they were when first read.
    /// </summary>
    public class WidgetControlModel : BindableBase
    {
        private string _UartPortName = "COM1";
        public string UartPortName
        {
            get { return _UartPortName; }
            set { _UartPortName = value; }
        }

        /// <summary>
        /// Live messages are matched against this value by plain string equality, so changing
        /// Slaveid changes which device's messages this widget accepts.
        /// </summary>
        private string _Slaveid = "--";
        public string Slaveid
        {
            get { return _Slaveid; }
            set { _Slaveid = value; RaisePropertyChanged(); }
        }

        public string ModSlaveid { get; set; }


        private string _FirmVersion = "--";
        public string FirmVersion
        {
            get { return _FirmVersion; }
            set { _FirmVersion = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Holds a DEVICE_MEASURING_RANGE_CODE value as an int. The scaling code compares it by
        /// numeric order against MEASURING_RANGE_100L, so it depends on the enum's numbering.
        /// </summary>
        private int _MeasuringRange = -1;
        public int MeasuringRange
        {
            get { return _MeasuringRange; }
            set { _MeasuringRange = value; RaisePropertyChanged(); }
        }

        private int _ModelType = -1;

        public int ModelType
        {
            get { return _ModelType; }
            set { _ModelType = value; }
        }

        private double _instantflow = 0.0;

        public double InstantFlow
        {
            get { return _instantflow; }
            set { _instantflow = value; }
        }

        private double _accflow = 0.0;

        public double AccFlow
        {
            get { return _accflow; }
            set { _accflow = value; }
        }

        /// <summary>
        /// Two fixed decimals, e.g. 1.5 gives "1.50". Only this property and AccFlowFormatted are
        /// announced when flow changes.
        /// </summary>
        public string InstantFlowFormatted
        {
            get { return this.InstantFlow.ToString("F2"); }
        }

        /// <summary>
        /// Reads the backing field directly with three fixed decimals, e.g. 0.5 gives "0.500".
        /// </summary>
        public string AccFlowFormatted
        { get { return this._accflow.ToString("F3"); } }

        private bool _Choosing = false;

        public bool Choosing
        {
            get { return _Choosing; }
            set { _Choosing = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Starts as true, unlike every other flag here.
        /// </summary>
        private bool _Alarming = true;

        public bool Alarming
        {
            get { return _Alarming; }
            set
            {
                _Alarming = value;
                RaisePropertyChanged();
            }
        }

        private double _AccSet = 0.0;

        public double AccSet
        {
            get { return _AccSet; }
            set
            {
                _AccSet = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each threshold wraps its own config object. The double and enable properties read and
        /// write its Value and Enabled members.
        /// </summary>
        private Conf_AlarmingSet _AlarmingSetHigh = new Conf_AlarmingSet();

        public double AlarmingSetHigh
        {
            get { return _AlarmingSetHigh.Value; }
            set
            {
                _AlarmingSetHigh.Value = value;
                RaisePropertyChanged();
            }
        }

        public bool AlarmingSetHighEnable
        {
            get { return _AlarmingSetHigh.Enabled; }
            set { _AlarmingSetHigh.Enabled = value; RaisePropertyChanged(); }
        }


        private Conf_AlarmingSet _AlarmingSetLow=new Conf_AlarmingSet();

        public double AlarmingSetLow
        {
            get { return _AlarmingSetLow.Value; }
            set
            {
                _AlarmingSetLow.Value = value;
                RaisePropertyChanged();
            }
        }

        public bool AlarmingSetLowEnable
        {
            get { return _AlarmingSetLow.Enabled; }
            set { _AlarmingSetLow.Enabled = value; RaisePropertyChanged(); }
        }


        private Conf_TargetFlowSet _TargetFlowSet = new Conf_TargetFlowSet();

        public double TargetFlowSet
        {
            get { return _TargetFlowSet.Value; }
            set
            {
                _TargetFlowSet.Value = value;
                RaisePropertyChanged();
            }
        }

        public bool TargetFlowSetEnable
        {
            get { return _TargetFlowSet.Enabled; }
            set { _TargetFlowSet.Enabled = value; RaisePropertyChanged(); }
        }


        /// <summary>
        /// The parameterless constructor leaves this empty. The four-argument constructor fills it
        /// with six fixed key/label pairs.
        /// </summary>
        public ObservableCollection<ComboItem> FRangeItems { get; set; }
        private string _FRangeSelected;

        public string FRangeSelected
        {
            get { return _FRangeSelected; }
            set { _FRangeSelected = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Sets its own defaults, overriding the field initializers. It neither subscribes to live
        /// data nor loads the device configuration.
        /// </summary>
        public WidgetControlModel()
        {
            _UartPortName = "COM1";
            _Slaveid = "1";
            _MeasuringRange = 0;
            _ModelType = 0;
            FRangeItems = new ObservableCollection<ComboItem>();
        }

        public WidgetControlModel(string uart_port_name, string slaveid, int f_measuring_range_code, int model_type_code)
        {
            _UartPortName = uart_port_name;
            _Slaveid = slaveid;
            _MeasuringRange = f_measuring_range_code;
            _ModelType = model_type_code;
            // Subscribes before the initial load, so messages can arrive while OnloadingConfig is
            // still reading from the device.
            AppCore.Instance.Aggregator.GetEvent<DataUpdateMessageEvent>().Subscribe(OnDataUpateEvent);
            FRangeItems = new ObservableCollection<ComboItem>()
            {
                new ComboItem(){Key=21,Value="10L"},
                new ComboItem(){Key=18,Value="20L"},
                new ComboItem(){Key=19,Value="60L"},
                new ComboItem(){Key=8,Value="100L"},
                new ComboItem(){Key=1,Value="200L"},
                new ComboItem(){Key=7,Value="300L"}
            };
            this.OnloadingConfig();
        }
 
        /// <summary>
        /// Removes the handler added by the four-argument constructor, so this widget stops
        /// receiving DataUpdateMessageEvent messages after it is discarded.
        /// </summary>
        public void Cleanup()
        {
            AppCore.Instance.Aggregator.GetEvent<DataUpdateMessageEvent>().Unsubscribe(OnDataUpateEvent);
        }

        private void OnDataUpateEvent(DataUpdateMessage obj)
        {
            // Messages from other slave ids are ignored. All widgets share one event stream, so
            // each filters for its own device.
            if (_Slaveid != obj.Slaveid)
                return;
            // obj.Value must parse as a number in every branch that uses it, or double.Parse
            // throws.
            REALTIME_DATA_CODE_E code = (REALTIME_DATA_CODE_E)obj.Code;
            switch (code)
            {
                case REALTIME_DATA_CODE_E.REALTIME_DATA_CODE_FSENSOR_INS_DATA:
                    {
                        switch (this.ModelType)
                        {
                            case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR:
                                {
                                    // For LZR devices on the 5L or 20L range, the raw value is
                                    // scaled by 1/100, e.g. "1234" becomes 12.34. Other LZR ranges
                                    // use the raw value unchanged.
                                    if (this.MeasuringRange == (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_5L
                                        || this.MeasuringRange == (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_20L)
                                    {
                                        // Writes the field directly because the InstantFlow setter
                                        // raises no notification. The explicit
                                        // RaisePropertyChanged below refreshes the display.
                                        this._instantflow = double.Parse(obj.Value) / 100;
                                    }
                                    else
                                    {
                                        this._instantflow = double.Parse(obj.Value);
                                    }
                                }
                                break;
                            case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM:
                            case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC:
                                {
                                    // For MFM and MFC devices, ranges at or below the 100L code
                                    // are scaled by 1/100 and larger ranges by 1/10, e.g. "1234"
                                    // becomes 12.34 or 123.4.
                                    if (this.MeasuringRange <= (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L)
                                    {
                                        this._instantflow = double.Parse(obj.Value) / 100;
                                    }
                                    else
                                    {
                                        this._instantflow = double.Parse(obj.Value) / 10;
                                    }
                                }
                                break;
                            // Unknown model types leave the previous flow value, but the
                            // notification below is still raised.
                            default:
                                break;
                        }
                        RaisePropertyChanged("InstantFlowFormatted");
                    }
                    break;
                case REALTIME_DATA_CODE_E.REALTIME_DATA_CODE_FSENSOR_ACC_DATA:
                    {
                        // Accumulated flow is divided by 100 for LZR devices and by 1000 for all
                        // other models, e.g. "12345" becomes 123.45 or 12.345.
                        this._accflow = (this.ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR) ? double.Parse(obj.Value) / 100 : double.Parse(obj.Value) / 1000;
                        RaisePropertyChanged("AccFlowFormatted");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each read is independent. A read that does not return RESULT_SUCCESS leaves its fields
        /// at their current values and does not stop the later reads.
        /// </summary>
        public void OnloadingConfig()
        {
            ushort instantFlow = 0;
            if (AppCore.Instance.GetSlaveInstantFlow(this._UartPortName, this._Slaveid, ref instantFlow) == ERROR_CODE_E.RESULT_SUCCESS)
            {
                switch (this.ModelType)
                {
                    case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR:
                        {
                            if (this.MeasuringRange == (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_5L
                                || this.MeasuringRange == (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_20L)
                            {
                                // Divides by 100.0 rather than 100 so the ushort result keeps its
                                // fractions. Integer division would truncate 1234 to 12. The same
                                // scaling rules as the live handler apply.
                                this._instantflow = instantFlow / 100.0;
                            }
                            else
                            {
                                this._instantflow = instantFlow;
                            }
                        }
                        break;
                    case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM:
                    case (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC:
                        {
                            if (this.MeasuringRange <= (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L)
                            {
                                this._instantflow = instantFlow / 100.0;
                            }
                            else
                            {
                                this._instantflow = instantFlow / 10.0;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            uint accFlow = 0;
            if (AppCore.Instance.GetSlaveAccFlow(UartPortName, Slaveid, ref accFlow) == ERROR_CODE_E.RESULT_SUCCESS)
            {
                // Uses the same divisors as the live accumulated-flow path. Setting AccSet raises
                // its notification, and the field copy then gives AccFlowFormatted the same
                // starting value.
                this.AccSet = (this.ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR) ? accFlow / 100.0 : accFlow / 1000.0;
                this._accflow = this.AccSet;
            }
            byte firmwareVersion = 0;
            if (AppCore.Instance.GetSlaveFirmwareVersion(this._UartPortName, this._Slaveid, ref firmwareVersion) == ERROR_CODE_E.RESULT_SUCCESS)
            {
                // Versions below 0x40 keep the previous text, "--" by default. Otherwise the top
                // two bits give the major number and the low six bits the minor, e.g. 0x45 (69)
                // gives 1 and 5, formatted as "1.05".
                if (firmwareVersion >= 0x40)
                {
                    int highbit = 0;
                    int lowbit = 0;
                    highbit = firmwareVersion >> 6;
                    lowbit = firmwareVersion & 0x3F;
                    this._FirmVersion = string.Format("{0}.{1:00}", highbit, lowbit);
                }
            }
            if (ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM
                || ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC)
            {
                // Only MFM and MFC models have alarm thresholds: index 0 is the high limit and
                // index 1 the low limit.
                ushort[] alarmset = new ushort[2];
                if (AppCore.Instance.GetAlarmingConfig(UartPortName, Slaveid, ref alarmset) == ERROR_CODE_E.RESULT_SUCCESS)
                {
                    this.AlarmingSetHigh = alarmset[0];
                    this.AlarmingSetLow = alarmset[1];
                    // A threshold of zero is treated as disabled, and any positive threshold as
                    // enabled.
                    this.AlarmingSetHighEnable = this.AlarmingSetHigh > 0 ? true : false;
                    this.AlarmingSetLowEnable = this.AlarmingSetLow > 0 ? true : false;

                }
            }
            if (ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM)
            {
                // The Modbus-facing fields are filled only for MFM models, with the range
                // translated from the local code.
                this.ModSlaveid = Slaveid;
                this.FRangeSelected = ToolsUtility.FSensor.TranslateLocal2ModbusRangeCode((DEVICE_MEASURING_RANGE_CODE)this.MeasuringRange).ToString();
            }
            if (ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC)
            {
                ushort[] flowcfg = new ushort[2];
                // Only MFC models have flow control. Index 0 holds the on/off switch, compared
                // against RCSW_ENABLE, and index 1 holds the target, scaled by the same range rule
                // as instantaneous flow, e.g. 500 becomes 5.0 or 50.0.
                if (AppCore.Instance.GetFlowControlConfig(UartPortName, Slaveid, ref flowcfg) == ERROR_CODE_E.RESULT_SUCCESS)
                {
                    this.TargetFlowSetEnable = flowcfg[0] == CORE_RCSW_CODE.RCSW_ENABLE;
                    if (MeasuringRange <= (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L)
                        this.TargetFlowSet = flowcfg[1] / 100.0;
                    else
                        this.TargetFlowSet = flowcfg[1] / 10.0;

                }
            }
        }
    }
}
