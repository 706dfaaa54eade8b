using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Masuit.Tools.Logging;
using MFWorkStation.Core;
using MFWorkStation.Core.ConstDefine;
using MFWorkStation.Core.Events;
using MFWorkStation.Core.Modbus;
using MFWorkStation.Models.ControlModels;
using Xunit;
using static MFWorkStation.Core.ConstDefine.Consts;
using static MFWorkStation.Utility.ToolsUtility;

namespace MFWorkStation.Tests
{
    /// <summary>
    /// 各项工作的核心，按 MainWindow、FControlWidget 调用的方式走过虚拟串口上的传感器替身
    /// </summary>
    [Collection("SensorLine")]
    public class JobTests
    {
        private const ERROR_CODE_E OK = ERROR_CODE_E.RESULT_SUCCESS;
        private readonly SensorLineFixture _line;
        /// <summary>
        /// This is the singleton the fixture configured, so anything a test leaves on it is seen by
        /// the tests that run after it.
        /// </summary>
        private readonly AppCore _core = AppCore.Instance;

        private string Port => _line.AppPort;

        public JobTests(SensorLineFixture line)
        {
            _line = line;
        }

        [Fact]
        public void OpenAndCloseUart()
        {
            SlaveVendorInfo info = new SlaveVendorInfo();
            // The fixture has already registered this port, so a second registration is expected
            // to fail. The name with "0" appended has no device behind it and is expected to fail
            // the same way.
            Assert.Equal(ERROR_CODE_E.RESULT_UART_NOT_USABLE, ModbusHelper.Instance.RegistNewModbusOperator(Port, 9600, 0, 8, 1));
            Assert.Equal(ERROR_CODE_E.RESULT_UART_NOT_USABLE, ModbusHelper.Instance.RegistNewModbusOperator(Port + "0", 9600, 0, 8, 1));

            Assert.Equal(OK, ModbusHelper.Instance.DeleteNewModbusOperator(Port));
            // With the operator deleted, a request on the port is expected to report the UART as
            // unusable rather than time out.
            Assert.Equal(ERROR_CODE_E.RESULT_UART_NOT_USABLE, _core.GetSlaveVendorInfo(Port, "3", ref info));

            // Registering again puts back the fixture's state for later tests, and the vendor read
            // that follows proves station 3 answers again.
            Assert.Equal(OK, ModbusHelper.Instance.RegistNewModbusOperator(Port, 9600, 0, 8, 1));
            Assert.Equal(OK, _core.GetSlaveVendorInfo(Port, "3", ref info));
        }

        [Fact]
        public void AutoSearchFindsSensorsAndRunsAgain()
        {
            // A BlockingCollection lets the test thread wait for messages with a timeout,
            // whichever thread publishes them.
            BlockingCollection<InnerMessage> messages = new BlockingCollection<InnerMessage>();
            Action<InnerMessage> collect = messages.Add;
            _core.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(collect);
            // A 10 ms timeout keeps the scan quick, since only 2 of the 254 addresses answer. The
            // finally block sets it to 200.
            _core.MODBUS_RW_TIMEOUT_MS = 10;
            try
            {
                // The second run checks that a search can be started again after the first one
                // reports completion.
                for (int run = 0; run < 2; run++)
                {
                    // 如 MainWindow.OnAutoSearch：搜索未在运行时才开始
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        if (!_core.IsAutoSearchRunning)
                            _core.StartAutoSearching(Port);
                        return _core.IsAutoSearchRunning;
                    }, 5000));

                    List<string> scanned = new List<string>();
                    Dictionary<string, ushort[]> found = new Dictionary<string, ushort[]>();
                    InnerMessage msg;
                    // The loop stops at MSG_SEARCH_COMPLETED or after 60 s without a message. On a
                    // timeout TryTake leaves msg null, so the assertion below fails.
                    while (messages.TryTake(out msg, 60000) && msg.Code != CORE_INNER_MSG.MSG_SEARCH_COMPLETED)
                    {
                        if (msg.Code == CORE_INNER_MSG.MSG_SEARCH_ADDRESS)
                            scanned.Add(msg.Uid);
                        else if (msg.Code == CORE_INNER_MSG.MSG_FOUND_ADDRESS_NOTIFY)
                            found.Add(msg.Uid, (ushort[])msg.Content);
                    }

                    Assert.Equal(CORE_INNER_MSG.MSG_SEARCH_COMPLETED, msg?.Code);
                    Assert.False(_core.IsAutoSearchRunning);
                    // Every address from 1 to 254 must be announced once, in ascending order.
                    Assert.Equal(Enumerable.Range(1, 254).Select(i => i.ToString()), scanned);
                    Assert.Equal(new[] { "3", "9" }, found.Keys);
                    // The found content is the sensor's first two holding registers: range code in
                    // the high byte of register 0, then the model. Station 3 gives 8 << 8 and 1;
                    // station 9 gives 1 << 8 and 2.
                    Assert.Equal(new ushort[] { 8 << 8, 1 }, found["3"]);
                    Assert.Equal(new ushort[] { 1 << 8, 2 }, found["9"]);
                }
            }
            finally
            {
                _core.Aggregator.GetEvent<InnerMessageEvent>().Unsubscribe(collect);
                _core.MODBUS_RW_TIMEOUT_MS = 200;
            }
        }

        /// <summary>
        /// 添加设备并读取配置：读数按型号与量程缩放（LZR 5L/20L 与 MFM/MFC 至 100L 除以 100，MFM/MFC 100L 以上除以 10；总量 LZR 除以 100，其余除以 1000）
        /// </summary>
        [Theory]
        [InlineData(0, 20, 12.34, 1234.56, 0)]
        [InlineData(0, 21, 1234, 1234.56, 0)]
        [InlineData(1, 8, 12.34, 123.456, 0)]
        [InlineData(2, 1, 123.4, 123.456, 250)]
        public void AddDeviceLoadsItsConfig(int model, int rangeCode, double instantFlow, double acc, double targetFlow)
        {
            // Registers of station 3 are written directly before the read. Register 12 holds the
            // instant flow, registers 10 and 11 hold the total as high and low words, 39 and 40
            // hold the high and low alarm, and 67 and 68 hold flow control enable and target.
            ushort[] regs = _line.Line.Registers(3);
            regs[0] = (ushort)(rangeCode << 8);
            regs[1] = (ushort)model;
            regs[12] = 1234;
            regs[10] = 1;
            // The total here is 1 << 16 | 0xE240 = 123456, which shows as 1234.56 when divided by
            // 100 and 123.456 when divided by 1000.
            regs[11] = 0xE240;
            regs[39] = 80;
            regs[40] = 0;
            regs[67] = 1;
            regs[68] = 2500;
            try
            {
                // 如 MainWindow.OnAddingDevice
                SlaveVendorInfo info = new SlaveVendorInfo();
                Assert.Equal(OK, _core.GetSlaveVendorInfo(Port, "3", ref info));
                Assert.True(FSensor.IsLegalDevice(info));
                WidgetControlModel m = new WidgetControlModel(Port, "3", (int)FSensor.GetSensorFRange(info), (int)FSensor.GetModelType(info));
                m.Cleanup();

                // Raw 1234 is expected as 12.34 for model 0 with code 20, as 1234 for model 0 with
                // code 21, as 12.34 for model 1 with code 8, and as 123.4 for model 2 with code 1.
                Assert.Equal(instantFlow, m.InstantFlow);
                Assert.Equal(acc, m.AccSet);
                Assert.Equal("1.01", m.FirmVersion);
                Assert.Equal(model == 0 ? 0 : 80, m.AlarmingSetHigh);
                Assert.Equal(model != 0, m.AlarmingSetHighEnable);
                Assert.False(m.AlarmingSetLowEnable);
                Assert.Equal(model == 1 ? rangeCode.ToString() : null, m.FRangeSelected);
                Assert.Equal(model == 2, m.TargetFlowSetEnable);
                // Only the model 2 row expects a target: 2500 / 10 = 250. The other rows pass 0.
                Assert.Equal(targetFlow, m.TargetFlowSet);
            }
            finally
            {
                // Only range and model are put back to station 3's fixture values; the other
                // registers keep the values set above.
                regs[0] = 8 << 8;
                regs[1] = 1;
            }
        }

        [Fact]
        public void LiveReadingsReachTheWidget()
        {
            ushort[] regs = _line.Line.Registers(3);
            WidgetControlModel m = new WidgetControlModel(Port, "3", (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L, 1);
            ConcurrentDictionary<string, bool> raised = new ConcurrentDictionary<string, bool>();
            m.PropertyChanged += (s, e) => raised[e.PropertyName] = true;
            // Registering the model as the endpoint for station 3 is what lets the core's
            // automatic update write into it.
            _core.NewEndpoint("3", m);
            _core.AutoUpdateData = true;
            try
            {
                // The new flow is 4321 / 100 = 43.21. The new total is 0 << 16 | 5000 = 5000, and
                // 5000 / 1000 = 5.000.
                regs[12] = 4321;
                regs[10] = 0;
                regs[11] = 5000;
                // The expected strings are built with the current culture's ToString, so they use
                // the same decimal separator the formatted properties use.
                Assert.True(SpinWait.SpinUntil(() => m.InstantFlowFormatted == 43.21.ToString("F2") && m.AccFlowFormatted == 5.0.ToString("F3"), 5000));
                Assert.True(raised.ContainsKey("InstantFlowFormatted") && raised.ContainsKey("AccFlowFormatted"));
            }
            finally
            {
                // Polling is switched off before the endpoint is removed and the model is cleaned
                // up.
                _core.AutoUpdateData = false;
                _core.RemoveEndpoint("3");
                m.Cleanup();
            }
        }

        /// <summary>
        /// 应用配置（各页）与恢复出厂，如 FControlWidget.OnApplyConfig / OnRestoreDefault 所发
        /// </summary>
        [Fact]
        public void ApplySettingsReachTheSensor()
        {
            ushort[] mfm = _line.Line.Registers(3);
            ushort[] mfc = _line.Line.Registers(9);
            SlaveVendorInfo info = new SlaveVendorInfo();

            WidgetControlModel m = new WidgetControlModel(Port, "9", (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_200L, 2);
            m.Cleanup();
            _core.NewEndpoint("9", m);
            Assert.Equal(OK, _core.SetSlaveAddress(Port, "9", 12));
            _core.ReplaceEndpoint("9", "12");
            Assert.Same(m, _core.getEndpoint("12"));
            Assert.Null(_core.getEndpoint("9"));
            // A successful read at station 12 proves the sensor itself moved.
            Assert.Equal(OK, _core.GetSlaveVendorInfo(Port, "12", ref info));
            // The sensor goes back to station 9 so later tests and Registers(9) still find it. Key
            // 12 keeps the model until it is replaced below.
            Assert.Equal(OK, _core.SetSlaveAddress(Port, "12", 9));

            // 新站号已在列表中：替换不出错，新站号下是被替换的端点
            WidgetControlModel other = new WidgetControlModel();
            _core.NewEndpoint("5", other);
            // Key 12 is already taken by the earlier model, and the test expects the endpoint from
            // key 5 to take its place.
            _core.ReplaceEndpoint("5", "12");
            Assert.Same(other, _core.getEndpoint("12"));
            _core.RemoveEndpoint("12");

            Assert.Equal(OK, _core.GivePassword(Port, "3", 1506));
            Assert.Equal(1506, mfm[2]);
            Assert.Equal(OK, _core.SetMeasuringFlowRange(Port, "3", 21));
            Assert.Equal(21, mfm[5]);
            Assert.Equal(OK, _core.SetAlarmingConfig(Port, "3", 90, 5));
            // C# ranges are end-exclusive, so mfm[39..41] is registers 39 and 40: high alarm 90,
            // low alarm 5.
            Assert.Equal(new ushort[] { 90, 5 }, mfm[39..41]);
            Assert.Equal(OK, _core.SetAcc(Port, "3", 0x12345));
            // 0x12345 is split into high word 1 in register 10 and low word 0x2345 in register 11.
            Assert.Equal(new ushort[] { 1, 0x2345 }, mfm[10..12]);

            Assert.Equal(OK, _core.SetFlowControlConfig(Port, "9", CORE_RCSW_CODE.RCSW_ENABLE, 700));
            Assert.Equal(new ushort[] { 1, 700 }, mfc[67..69]);
            Assert.Equal(OK, _core.SetFlowControlConfig(Port, "9", CORE_RCSW_CODE.RCSW_DISABLE, 300));
            // After the disable call, register 67 drops to 0 but register 68 keeps 700. So
            // disabling is expected to leave the stored target as it was.
            Assert.Equal(new ushort[] { 0, 700 }, mfc[67..69]);

            Assert.Equal(OK, _core.GivePassword(Port, "3", 31568));
            Assert.Equal(31568, mfm[2]);
        }

        [Fact]
        public void DeleteDeviceRemovesItsEndpoint()
        {
            WidgetControlModel m = new WidgetControlModel(Port, "3", (int)DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L, 1);
            m.Cleanup();
            _core.NewEndpoint("3", m);

            // 如删除按钮 BaseControl.OnDeleteDevice 所发
            _core.Aggregator.GetEvent<InnerMessageEvent>().Publish(new InnerMessage
            {
                Code = (int)INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_DELETE_ENDPOINT,
                Uid = "3"
            });
            // The check follows Publish directly, so it relies on the core having removed the
            // endpoint before Publish returns.
            Assert.Null(_core.getEndpoint("3"));
        }

        [Fact]
        public void SilentStationTimesOutAndExceptionReplyIsReported()
        {
            SlaveVendorInfo info = new SlaveVendorInfo();
            // No sensor is configured at station 77, so the request goes unanswered until the
            // timeout.
            Assert.Equal(ERROR_CODE_E.RESULT_UART_RW_TIMEOUT, _core.GetSlaveVendorInfo(Port, "77", ref info));

            bool[] coils = null;
            Assert.Equal(ERROR_CODE_E.RESULT_UART_RW_EXCEPTION, ModbusHelper.Instance.ReadCoils(Port, CORE_MBFUNC_CODE.MBC_READ_COIL, 3, 0, 1, 200, ref coils));

            // 读输入线圈发出功能码 2（传感器不支持，异常应答记入日志）
            List<string> log = new List<string>();
            Action<string> collect = log.Add;
            LogManager.Event += collect;
            try
            {
                Assert.Equal(ERROR_CODE_E.RESULT_UART_RW_EXCEPTION, ModbusHelper.Instance.ReadCoils(Port, CORE_MBFUNC_CODE.MBC_READ_INPUT_COIL, 3, 0, 1, 200, ref coils));
            }
            finally
            {
                LogManager.Event -= collect;
            }
            // The stub master's exception message puts a space after the function code, so
            // matching "功能码2 " cannot match a longer code.
            Assert.Contains(log, line => line.Contains("功能码2 "));
        }
    }
}
