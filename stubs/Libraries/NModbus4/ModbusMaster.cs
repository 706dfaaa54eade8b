// 替身 (stand-in)：NModbus4 的 Modbus.Device（ModbusSerialMaster.CreateRtu 与 ModbusMaster），本机 NuGet 不提供。
// 只含本项目调用的成员，在串口上真实收发 Modbus RTU：请求帧为站号、功能码、数据与 CRC-16；应答核对站号、功能码与 CRC。
// 从站无应答：重试用尽后抛出 TimeoutException；CRC、站号或功能码不符：IOException，重试；
// 异常应答（功能码 | 0x80）：立即抛出，带异常码。
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    public static class ModbusSerialMaster
    {
        public static ModbusMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusMaster(new ModbusTransport(serialPort));
        }
    }

    public class ModbusTransport
    {
        private readonly SerialPort _port;
        private readonly byte[] _frame = new byte[256];

        internal ModbusTransport(SerialPort port)
        {
            _port = port;
        }

        public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }

        public int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }

        /// <summary>
        /// 一次收发失败后再试的次数
        /// </summary>
        public int Retries { get; set; }

        /// <summary>
        /// 发送请求，返回应答中功能码之后、CRC 之前的数据
        /// </summary>
        internal byte[] Exchange(byte slaveAddress, byte functionCode, byte[] data)
        {
            byte[] request = new byte[data.Length + 4];
            request[0] = slaveAddress;
            request[1] = functionCode;
            data.CopyTo(request, 2);
            Crc16.Append(request);

            // Retries defaults to 0 in this stub, so unless a caller sets it each request is sent
            // once; NModbus4's transport starts with 3 retries.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    _port.DiscardInBuffer();
                    _port.Write(request, 0, request.Length);
                    return ReadResponse(slaveAddress, functionCode);
                }
                catch (Exception ex) when ((ex is TimeoutException || ex is IOException) && attempt < Retries)
                {
                }
            }
        }

        private byte[] ReadResponse(byte slaveAddress, byte functionCode)
        {
            ReadInto(0, 3);
            int length = 8;
            if (_frame[1] == (functionCode | 0x80))
            {
                length = 5;
            }
            else if (functionCode <= 4)
            {
                length = 5 + _frame[2];
            }
            ReadInto(3, length - 3);

            if (!Crc16.Check(_frame, length))
            {
                throw new IOException($"站号{slaveAddress} 应答 CRC 错误");
            }
            if (_frame[0] != slaveAddress || (_frame[1] & 0x7F) != functionCode)
            {
                throw new IOException($"站号{slaveAddress} 应答的站号或功能码不符");
            }
            // An exception reply throws InvalidOperationException here and is never retried,
            // whereas NModbus4 throws its SlaveException for it.
            if (_frame[1] != functionCode)
            {
                throw new InvalidOperationException($"站号{slaveAddress} 异常应答，功能码{functionCode} 异常码{_frame[2]}");
            }

            byte[] result = new byte[length - 4];
            Array.Copy(_frame, 2, result, 0, result.Length);
            return result;
        }

        private void ReadInto(int offset, int count)
        {
            while (count > 0)
            {
                int n = _port.Read(_frame, offset, count);
                offset += n;
                count -= n;
            }
        }
    }

    public class ModbusMaster
    {
        internal ModbusMaster(ModbusTransport transport)
        {
            Transport = transport;
        }

        public ModbusTransport Transport { get; }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(1, slaveAddress, startAddress, numberOfPoints);
        }

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(2, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Transport.Exchange(slaveAddress, 5, Words(coilAddress, (ushort)(value ? 0xFF00 : 0x0000)));
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Transport.Exchange(slaveAddress, 6, Words(registerAddress, value));
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            byte[] values = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i])
                {
                    values[i / 8] |= (byte)(1 << (i % 8));
                }
            }
            WriteMultiple(15, slaveAddress, startAddress, (ushort)data.Length, values);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            WriteMultiple(16, slaveAddress, startAddress, (ushort)data.Length, Words(data));
        }

        /// <summary>
        /// Point counts are not checked in this stub; NModbus4 throws ArgumentException for counts
        /// outside 1–2000 for bits and 1–125 for registers.
        /// </summary>
        private bool[] ReadBits(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] data = Transport.Exchange(slaveAddress, functionCode, Words(startAddress, numberOfPoints));
            bool[] bits = new bool[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                bits[i] = ((data[1 + i / 8] >> (i % 8)) & 1) != 0;
            }
            return bits;
        }

        private ushort[] ReadRegisters(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] data = Transport.Exchange(slaveAddress, functionCode, Words(startAddress, numberOfPoints));
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)(data[1 + 2 * i] << 8 | data[2 + 2 * i]);
            }
            return registers;
        }

        private void WriteMultiple(byte functionCode, byte slaveAddress, ushort startAddress, ushort quantity, byte[] values)
        {
            byte[] data = new byte[5 + values.Length];
            Words(startAddress, quantity).CopyTo(data, 0);
            data[4] = (byte)values.Length;
            values.CopyTo(data, 5);
            Transport.Exchange(slaveAddress, functionCode, data);
        }

        /// <summary>
        /// 寄存器值按高字节在前排成字节
        /// </summary>
        private static byte[] Words(params ushort[] values)
        {
            byte[] bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                bytes[2 * i] = (byte)(values[i] >> 8);
                bytes[2 * i + 1] = (byte)values[i];
            }
            return bytes;
        }
    }
}
