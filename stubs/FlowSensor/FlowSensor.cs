// 替身 (stand-in)：流量传感器（LZR/MFM/MFC 系列）。设备本身不重建：这里只按寄存器表应答 Modbus RTU。
// 用法：FlowSensor <串口> <站号>:<型号>:<量程码> [...]，例如 FlowSensor /tmp/ttyDev 3:1:8 9:2:1，一条线上可挂多个传感器，直到进程被结束。
// 每个传感器有自己的保持寄存器：0 高字节 = 量程码，1 = 型号 (0 LZR, 1 MFM, 2 MFC)，3 = 站号，4 高字节 = 固件版本。
// 应答功能码 3（读保持寄存器）与 6（写单个寄存器）；其它功能码回异常码 1；别的站号或 CRC 错误的帧不应答。
// 写寄存器 3 即把该传感器移到新站号。除此之外不计算任何东西。
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Modbus.Device;

namespace FlowSensor
{
    public class SensorLine : IDisposable
    {
        private readonly SerialPort _port;
        private readonly List<ushort[]> _sensors = new List<ushort[]>();
        private readonly byte[] _frame = new byte[256];
        private readonly Thread _thread;
        private volatile bool _running = true;

        /// <param name="specs">每个传感器一项：站号:型号:量程码</param>
        public SensorLine(string portName, params string[] specs)
        {
            foreach (string spec in specs)
            {
                ushort[] parts = spec.Split(':').Select(ushort.Parse).ToArray();
                ushort[] registers = new ushort[128];
                registers[0] = (ushort)(parts[2] << 8);
                registers[1] = parts[1];
                registers[3] = parts[0];
                registers[4] = 0x41 << 8;
                _sensors.Add(registers);
            }
            _port = new SerialPort(portName) { ReadTimeout = 100 };
            _port.Open();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// 站号为 id 的传感器的寄存器（可读可写）
        /// </summary>
        public ushort[] Registers(int id)
        {
            return _sensors.First(r => r[3] == id);
        }

        public void Dispose()
        {
            _running = false;
            _thread.Join();
            _port.Close();
        }

        private void Serve()
        {
            while (_running)
            {
                try
                {
                    Read(0, 2);
                    int length = _frame[1] == 15 || _frame[1] == 16 ? 7 : 8;
                    Read(2, length - 2);
                    if (length == 7)
                    {
                        Read(7, _frame[6] + 2);
                        length += _frame[6] + 2;
                    }
                    ushort[] registers = _sensors.FirstOrDefault(r => r[3] == _frame[0]);
                    if (!Crc16.Check(_frame, length) || registers == null)
                    {
                        _port.DiscardInBuffer();
                        continue;
                    }
                    Answer(registers);
                }
                catch (TimeoutException)
                {
                }
            }
        }

        private void Answer(ushort[] registers)
        {
            int address = _frame[2] << 8 | _frame[3];
            int value = _frame[4] << 8 | _frame[5];
            byte[] reply;
            if (_frame[1] == 3 && address + value <= registers.Length)
            {
                reply = new byte[5 + 2 * value];
                reply[2] = (byte)(2 * value);
                for (int i = 0; i < value; i++)
                {
                    reply[3 + 2 * i] = (byte)(registers[address + i] >> 8);
                    reply[4 + 2 * i] = (byte)registers[address + i];
                }
            }
            else if (_frame[1] == 6 && address < registers.Length)
            {
                registers[address] = (ushort)value;
                reply = new byte[8];
                Array.Copy(_frame, 2, reply, 2, 4);
            }
            else
            {
                // 非法功能码 1，非法数据地址 2
                reply = new byte[5];
                reply[2] = (byte)(_frame[1] == 3 || _frame[1] == 6 ? 2 : 1);
                _frame[1] |= 0x80;
            }
            reply[0] = _frame[0];
            reply[1] = _frame[1];
            Crc16.Append(reply);
            _port.Write(reply, 0, reply.Length);
        }

        private void Read(int offset, int count)
        {
            while (count > 0)
            {
                int n = _port.Read(_frame, offset, count);
                offset += n;
                count -= n;
            }
        }

        public static void Main(string[] args)
        {
            new SensorLine(args[0], args.Skip(1).ToArray());
            Console.WriteLine($"FlowSensor：{args[0]} 上的传感器 {string.Join(" ", args.Skip(1))}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
