using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FlowSensor;
using MFWorkStation.Core;
using MFWorkStation.Core.Modbus;
using Prism.Events;
using Xunit;

namespace MFWorkStation.Tests
{
    /// <summary>
    /// socat 建立的虚拟串口对：程序打开 ttyApp，传感器替身挂在 ttyDev 上（站号3 MFM 100L，站号9 MFC 200L）。
    /// AppCore 如 MainWindow 那样设置一次。
    /// </summary>
    public class SensorLineFixture : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("mfw").FullName;
        private readonly Process _socat;

        public string AppPort => Path.Combine(_dir, "ttyApp");
        public SensorLine Line { get; }

        public SensorLineFixture()
        {
            string devPort = Path.Combine(_dir, "ttyDev");
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={AppPort} pty,raw,echo=0,link={devPort}");
            SpinWait.SpinUntil(() => File.Exists(AppPort) && File.Exists(devPort), 10000);
            Line = new SensorLine(devPort, "3:1:8", "9:2:1");

            // A fresh EventAggregator is attached before the core's event processing starts.
            AppCore.Instance.Aggregator = new EventAggregator();
            AppCore.Instance.StartCoreEventProcess();
            ModbusHelper.Instance.RegistNewModbusOperator(AppPort, 9600, 0, 8, 1);
        }

        public void Dispose()
        {
            // StopCoreEventProcess 用 Thread.Abort，.NET 10 不支持（程序本身运行于 .NET Framework）：只置结束标志
            AppCore.Instance.CoreTerminateFlag = true;
            ModbusHelper.Instance.DeleteNewModbusOperator(AppPort);
            Line.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }

    [CollectionDefinition("SensorLine")]
    public class SensorLineCollection : ICollectionFixture<SensorLineFixture>
    {
    }
}
