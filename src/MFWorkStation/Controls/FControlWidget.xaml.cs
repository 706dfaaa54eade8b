/*
 * Code-behind for a device configuration widget whose tabs cover the station address, flow range,
 * alarm limits, accumulated total and target flow control. OnApplyConfig first refuses to continue
 * while any text box in the widget has a validation error. It then acts on the selected tab index,
 * checking model values and sending commands through AppCore addressed by the model's serial port
 * name and slave id. The range, alarm, total and flow-control writes are each preceded by a
 * GivePassword call, and most failing steps show a dialog and stop. Both constructors subscribe to
 * InnerMessageEvent, and OnControlDeinitialized removes that subscription during BaseControl's
 * cleanup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MFWorkStation.Core;
using MFWorkStation.Core.Events;
using MFWorkStation.Core.ConstDefine;
using static MFWorkStation.Core.ConstDefine.Consts;
using MFWorkStation.Utility;
using MFWorkStation.Models.ControlModels;
using MFWorkStation.Dialogs;


namespace MFWorkStation.Controls
{
    public partial class FControlWidget : BaseControl
    {
        /// <summary>
        /// A static model shared by every widget built with the parameterless constructor, so all
        /// such widgets bind to and change the same instance.
        /// </summary>
        public static WidgetControlModel _defaultModel = new WidgetControlModel("COM1", "1", 0, 0);
        /// <summary>
        /// Passes 980 by 280 for both the normal and minimum sizes. Unlike the other constructor,
        /// it does not read configuration from the device.
        /// </summary>
        public FControlWidget() : base(_defaultModel, 980,280, 980, 280)
        {
            InitializeComponent();
            DataContext = _defaultModel;
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(OnInnerMessageEvent);
        }

        /// <summary>
        /// Uses the given width and height as both the normal and the minimum size, with
        /// non-positive values falling back to BaseControl's defaults. The device configuration is
        /// read into the model only after DataContext is set, so the bindings see the loaded
        /// values.
        /// </summary>
        public FControlWidget(WidgetControlModel model, float width, float height) : base(model, width, height, width, height)
        {
            InitializeComponent();

            DataContext = model;
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(OnInnerMessageEvent);

            Model.OnloadingConfig();
        }

        private void OnApplyConfig(object sender, MouseButtonEventArgs e)
        {
            // A validation error on any text box blocks the apply whatever tab is showing, and
            // only the first error's message is displayed.
            var errors = ToolsUtility.Validation.GetAllTextBoxErrors(this);
            if (errors.Count > 0)
            {
                var tmp = new CustomMessageBox("错误", "您的输入有误，请修改后再提交：\n" + errors.First().Value, CustomMessageBox.DIALOG_ICON.ERROR);
                tmp.ShowDialog();

                return;
            }


            // The selected tab index picks which setting is written; an index outside 0 to 4
            // matches no case and nothing is sent.
            int index = TabControl1.SelectedIndex;
            Console.WriteLine(String.Format("当前选择的TAB页:{0}",index));

            switch (index)
            {
                // Changing the station address requires the new id to parse as 1 to 254 and not to
                // belong to an endpoint already listed in AppCore.
                case 0:
                    {
                        ushort modslaveid;
                        if (!ushort.TryParse(Model.ModSlaveid, out modslaveid) || modslaveid < 1 || modslaveid > 254)
                        {
                            var tmp = new CustomMessageBox("提示", "站号地址未在合理范围内（1~254）！", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }
                        
                        if(AppCore.Instance.getEndpoint(Model.ModSlaveid) != null)
                        {
                            var tmp = new CustomMessageBox("提示", "需要修改的站号地址不可与当前列表中的重复！", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }

                        // The command is addressed to the current Slaveid and carries the new id.
                        // Only after it succeeds are the replace message published, the core
                        // endpoint table updated and the model id switched, so a failed write
                        // leaves the old id everywhere.
                        ERROR_CODE_E ret = AppCore.Instance.SetSlaveAddress(Model.UartPortName, Model.Slaveid, modslaveid);
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置站号地址失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        // Uid holds the old slave id and Content the new one; publishing happens
                        // before Model.Slaveid changes, so the model still reports the old id
                        // while subscribers run.
                        AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(
                            new InnerMessage()
                            {
                                Code = (int)MFWorkStation.Core.ConstDefine.Consts.INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_REPLACE_ENDPOINT,
                                Uid = Model.Slaveid,
                                Content = Model.ModSlaveid
                            }
                        );
                        AppCore.Instance.ReplaceEndpoint(Model.Slaveid, Model.ModSlaveid);
                        Model.Slaveid = Model.ModSlaveid;
                    }
                    break;
                case 1:
                    {
                        // Converts the model's local range code to its Modbus code and compares it
                        // with the code selected in the UI. With no selection the two are equal
                        // and nothing is written.
                        int mrange = ToolsUtility.FSensor.TranslateLocal2ModbusRangeCode((Consts.DEVICE_MEASURING_RANGE_CODE)Model.MeasuringRange);
                        int fprange = (Model.FRangeSelected == null) ? mrange : int.Parse(Model.FRangeSelected);
                        if(fprange != mrange)
                        {
                            ERROR_CODE_E ret = AppCore.Instance.GivePassword(Model.UartPortName, Model.Slaveid, 1506);
                            if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                            {
                                var tmp = new CustomMessageBox("错误", "配置失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                                tmp.ShowDialog();
                                return;
                            }

                            ret = AppCore.Instance.SetMeasuringFlowRange(Model.UartPortName, Model.Slaveid, (ushort)fprange);
                            if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                            {
                                var tmp = new CustomMessageBox("错误", "配置站号地址失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                                tmp.ShowDialog();
                                return;
                            }
                            // The local range code is updated from the new Modbus code only after
                            // the device accepted it.
                            Model.MeasuringRange = (int)ToolsUtility.FSensor.TranslateModbusRangeCode2Local(fprange);
                        }
                    }
                    break;

                case 2:
                    {
                        // An enabled limit must be non-zero. A disabled limit is forced to 0
                        // before checking and sending, whatever its box holds.
                        double alarmset_high = Model.AlarmingSetHigh;
                        double alarmset_low = Model.AlarmingSetLow;

                        if (alarmset_high == 0 && Model.AlarmingSetHighEnable)
                        {
                            var tmp = new CustomMessageBox("提示", "您使能了报警上限配置，需要设定一个非0值", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }

                        if (alarmset_low == 0 && Model.AlarmingSetLowEnable)
                        {
                            var tmp = new CustomMessageBox("提示", "您使能了报警下限配置，需要设定一个非0值", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }
                        if (!Model.AlarmingSetHighEnable)
                            alarmset_high = 0;
                        if (!Model.AlarmingSetLowEnable)
                            alarmset_low = 0;

                        // Both limits must lie between 0 and the maximum of the model's range,
                        // looked up in Consts.MeasuringRage by MeasuringRange. For example, with a
                        // maximum of 100, a high limit of 120 is rejected while a disabled limit
                        // of 0 passes.
                        if(alarmset_high > Consts.MeasuringRage[Model.MeasuringRange] ||
                            alarmset_low > Consts.MeasuringRage[Model.MeasuringRange] ||
                            alarmset_high < 0 || alarmset_low < 0)
                        {
                            var tmp = new CustomMessageBox("提示", "您设置的报警值不能小于0或者超过该设备的最大量程值！", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }

                        ERROR_CODE_E ret = AppCore.Instance.GivePassword(Model.UartPortName, Model.Slaveid, 1506);
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        // The cast to ushort drops fractions, so a limit of 12.7 is sent as 12.
                        ret = AppCore.Instance.SetAlarmingConfig(Model.UartPortName, Model.Slaveid,
                            (ushort)(alarmset_high), (ushort)(alarmset_low));
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置报警上下限失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        var tmp1 = new CustomMessageBox("提示", "配置报警上下限成功！", CustomMessageBox.DIALOG_ICON.PROMPT);
                        tmp1.ShowDialog();
                    }
                    break;
                case 3:
                    {
                        // The total is checked in display units, before it is scaled to device
                        // units.
                        double acc = Model.AccSet;
                        if (acc < 0 || acc > 999999)
                        {
                            CustomMessageBox tmp = new CustomMessageBox("提示", "总量不能小于0或者大于999999，请重设！", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp.ShowDialog();
                            return;
                        }

                        ERROR_CODE_E ret = AppCore.Instance.GivePassword(Model.UartPortName, Model.Slaveid, 1506);
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        // Scales the total to device units: times 100 for the LZR model type and
                        // times 1000 for the others, so 12.5 becomes 1250 or 12500. The 999999 cap
                        // keeps the largest result, 999999000, inside the uint range of the cast.
                        if(Model.ModelType == (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR)
                        {
                            acc = acc * 100;
                        }
                        else
                        {
                            acc = acc * 1000;
                        }

                        ret = AppCore.Instance.SetAcc(Model.UartPortName, Model.Slaveid, (uint)(acc));
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            if (Model.ModelType != (int)DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR)
                            {
                                var tmp = new CustomMessageBox("错误", "总量设置失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                                tmp.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            var tmp1 = new CustomMessageBox("提示", "总量设置成功！", CustomMessageBox.DIALOG_ICON.PROMPT);
                            tmp1.ShowDialog();
                        }

                    }
                    break;
                case 4:
                    {
                        // With flow control enabled, the target must lie between 0.5 percent of
                        // the range maximum and the maximum itself; a maximum of 100 allows 0.5 to
                        // 100. With it disabled, the value is sent unchecked together with the
                        // disable flag.
                        double flow_set = Model.TargetFlowSet;

                        if (Model.TargetFlowSetEnable)
                        {
                            double precision = Consts.MeasuringRage[Model.MeasuringRange] * 0.005;
                            if (flow_set < precision || flow_set > Consts.MeasuringRage[Model.MeasuringRange])
                            {
                                CustomMessageBox tmp = new CustomMessageBox("提示",
                                    String.Format("当前型号设备控制精度为：{0}-{1}，设置值需要在此之间！", precision, Consts.MeasuringRage[Model.MeasuringRange]),
                                    CustomMessageBox.DIALOG_ICON.PROMPT);
                                tmp.ShowDialog();
                                return;
                            }
                        }

                        // Range codes above MEASURING_RANGE_100L are scaled by 10 and the rest by
                        // 100, and the ushort cast then truncates; for example, 12.5 on a smaller
                        // range is sent as 1250.
                        if (Model.MeasuringRange > (int)Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L)
                        {
                            flow_set = flow_set * 10;
                        }
                        else
                        {
                            flow_set = flow_set * 100;
                        }

                        ERROR_CODE_E ret = AppCore.Instance.GivePassword(Model.UartPortName, Model.Slaveid, 1506);
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        // The enable state and the scaled target travel in one call, with
                        // TargetFlowSetEnable mapped to RCSW_ENABLE or RCSW_DISABLE.
                        ret = AppCore.Instance.SetFlowControlConfig(
                            Model.UartPortName, 
                            Model.Slaveid, 
                            Model.TargetFlowSetEnable ? CORE_RCSW_CODE.RCSW_ENABLE : CORE_RCSW_CODE.RCSW_DISABLE,
                            (ushort)(flow_set));
                        if (ret != ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            var tmp = new CustomMessageBox("错误", "配置流量控制失败，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                            tmp.ShowDialog();
                            return;
                        }

                        var tmp1 = new CustomMessageBox("提示", "配置流量控制成功！", CustomMessageBox.DIALOG_ICON.PROMPT);
                        tmp1.ShowDialog();
                    }
                    break;
            }

        }

        /// <summary>
        /// Rereads the device configuration into the model on demand; the model-taking constructor
        /// makes the same call.
        /// </summary>
        private void OnLoadConfig(object sender, MouseButtonEventArgs e)
        {
            Model.OnloadingConfig();
        }

        /// <summary>
        /// Asks for confirmation first; only a dialog result of true sends the factory-reset
        /// password, and a failed send shows an error dialog.
        /// </summary>
        private void OnRestoreDefault(object sender, RoutedEventArgs e)
        {
            CustomMessageBox tmp = new CustomMessageBox("提示", "请确认是否恢复出厂配置！", CustomMessageBox.DIALOG_ICON.PROMPT);
            bool? ret = tmp.ShowDialog();
            if(ret ?? false == true )
            {
                ERROR_CODE_E rt = AppCore.Instance.GivePassword(Model.UartPortName, Model.Slaveid, 31568);
                if (rt != ERROR_CODE_E.RESULT_SUCCESS)
                {
                    var tmp1 = new CustomMessageBox("错误", "恢复出厂，请重试！", CustomMessageBox.DIALOG_ICON.ERROR);
                    tmp1.ShowDialog();
                    return;
                }
            }
        }

        private void OnInnerMessageEvent(InnerMessage obj)
        {
            
        }
    
        /// <summary>
        /// Runs at the end of BaseControl.CleanupControlModel, after the model cleanup and the
        /// control-update unsubscription, and removes this widget's inner-message subscription.
        /// </summary>
        protected override void OnControlDeinitialized()
        {
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Unsubscribe(OnInnerMessageEvent);
        }
    }
}
