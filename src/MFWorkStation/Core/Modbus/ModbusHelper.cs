/*
 * Owns one RTU Modbus master per serial port, keyed by port name, and exposes read and write calls
 * that look up that port's master and run one transaction on it. A port must be registered first,
 * which opens it; calls for unregistered or closed ports return RESULT_UART_NOT_USABLE without
 * touching the bus. Each port's own semaphore lets its transactions run one at a time. Every bus
 * exception is logged and turned into a timeout or exception code rather than thrown to the
 * caller.
 */
using MFWorkStation.Core.Events;
using Masuit.Tools.Logging;
using Modbus.Device;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using static MFWorkStation.Core.ConstDefine.Consts;

namespace MFWorkStation.Core.Modbus
{
    /// <summary>
    /// Process-wide singleton. The private constructor means every caller shares one port registry
    /// through Instance.
    /// </summary>
    public class ModbusHelper
    {
        /// <summary>
        /// 获取模块的单实例用于Modbus会话
        /// </summary>
        public static ModbusHelper Instance { get =>  _ModbusHelper; }

        /// <summary>
        /// Wraps one SerialPort and the RTU master built on it. A semaphore with a single slot lets
        /// only one transaction run on the port at a time, so request and reply frames from
        /// different threads do not interleave.
        /// </summary>
        public class ModbusOperator
        {
            private SerialPort _Port;
            private ModbusMaster _Master;
            private Semaphore _SemGuard = new Semaphore(1,1);
            public ModbusOperator(string portName, int baudRate, int parity, int dataBits, int stopBits)
            {
                _Port = new SerialPort(portName, baudRate, (Parity)parity, dataBits, (StopBits)stopBits);
                _Master = ModbusSerialMaster.CreateRtu(_Port);
                // These are starting values. ReadCoils and ReadRegisters overwrite ReadTimeout on
                // each call, and the write methods use whatever value the last read left there.
                _Master.Transport.ReadTimeout = 200;
                _Master.Transport.WriteTimeout = 1000;
                _Master.Transport.Retries = 3;
            }

            /// <summary>
            /// Reflects the port's current state, so it turns false after ClosePort.
            /// </summary>
            public bool OpenSuccess => _Port.IsOpen;

            /// <summary>
            /// If Open throws, the error is logged and false is returned instead of the exception.
            /// </summary>
            public bool TryOpen()
            {
                try
                {
                    _Port.Open();
                }
                catch (Exception ex)
                {
                    LogManager.Error(new Exception(String.Format("串口{0} 打开错误:{1}", _Port.PortName, ex.Message)));
                    return false;
                }
                return true;
            }
            public void ClosePort()
            {
                _Port.Close();
            }
            public ERROR_CODE_E ReadCoils(ushort functionCode, ushort slaveAddress, ushort startAddress, ushort numberOfPoints, int readtimeout, ref bool[] result)
            {
                result = null;
                // Waits at most 1000 ms for the port. If another transaction holds it that long,
                // the call returns RESULT_FUNCTION_TIME_OUT with result null and sends nothing.
                if (_SemGuard.WaitOne(1000))
                {
                    try
                    {
                        _Master.Transport.ReadTimeout = readtimeout;
                        // Code 0x01 reads coils; every other code reads discrete inputs.
                        if (functionCode == CORE_MBFUNC_CODE.MBC_READ_COIL)
                        {
                            result = _Master.ReadCoils((byte)slaveAddress, startAddress, numberOfPoints);
                        }
                        else
                        {
                            result = _Master.ReadInputs((byte)slaveAddress, startAddress, numberOfPoints);
                        }
                        _SemGuard.Release();
                    }
                    catch (Exception ex)
                    {
                        // The semaphore is released exactly once on both the success and failure
                        // paths, so a failed transaction does not leave the port locked.
                        _SemGuard.Release();
                        LogManager.Error(new Exception(String.Format("站号{0} 串口{1} 读线圈{2} 错误:{3}", slaveAddress, _Port.PortName, startAddress, ex.Message)));
                        // A TimeoutException means the slave did not answer in time; any other
                        // exception becomes RESULT_UART_RW_EXCEPTION.
                        return ex is TimeoutException ? ERROR_CODE_E.RESULT_UART_RW_TIMEOUT : ERROR_CODE_E.RESULT_UART_RW_EXCEPTION;
                    }

                    return ERROR_CODE_E.RESULT_SUCCESS;
                }
                return ERROR_CODE_E.RESULT_FUNCTION_TIME_OUT;
            }

			public ERROR_CODE_E ReadRegisters(ushort functionCode, ushort slaveAddress, ushort startAddress, ushort numberOfPoints, int readtimeout, ref ushort[] result)
			{
                result = null;
                if (_SemGuard.WaitOne(1000))
                {
                    try
                    {
                        // The caller's timeout stays on the shared transport after this call
                        // returns.
                        _Master.Transport.ReadTimeout = readtimeout;
                        // Code 0x03 reads holding registers; every other code reads input
                        // registers.
                        if (functionCode == CORE_MBFUNC_CODE.MBC_READ_REGISTER)
                        {
                            // The cast to byte keeps only the low 8 bits of the address, because
                            // an RTU frame carries a one-byte slave address.
                            result = _Master.ReadHoldingRegisters((byte)slaveAddress, startAddress, numberOfPoints);
                        }
                        else
                        {
                            result = _Master.ReadInputRegisters((byte)slaveAddress, startAddress, numberOfPoints);
                        }
                        _SemGuard.Release();
                    }
                    catch (Exception ex)
                    {
                        _SemGuard.Release();
                        LogManager.Error(new Exception(String.Format("站号{0} 串口{1} 读寄存器{2} 错误:{3}", slaveAddress, _Port.PortName, startAddress, ex.Message)));
                        return ex is TimeoutException ? ERROR_CODE_E.RESULT_UART_RW_TIMEOUT : ERROR_CODE_E.RESULT_UART_RW_EXCEPTION;
                    }

                    return ERROR_CODE_E.RESULT_SUCCESS;
                }
                return ERROR_CODE_E.RESULT_FUNCTION_TIME_OUT;
            }

            public ERROR_CODE_E WriteCoils(ushort functionCode, ushort slaveAddress, ushort startAddress, bool[] value)
            {
                if (_SemGuard.WaitOne(1000))
                {
                    try
                    {
                        // Code 0x05 writes value[0] as one coil; any other code writes the whole
                        // array as multiple coils.
                        if (functionCode == CORE_MBFUNC_CODE.MBC_WRITE_COIL)
                        {
                            _Master.WriteSingleCoil((byte)slaveAddress, startAddress, value[0]);
                        }
                        else
                        {
                            _Master.WriteMultipleCoils((byte)slaveAddress, startAddress, value);
                        }
                        _SemGuard.Release();
                    }
                    catch (Exception ex)
                    {
                        _SemGuard.Release();
                        LogManager.Error(new Exception(String.Format("串口{0} 写线圈错误:{1}", _Port.PortName, ex.Message)));
                        return ex is TimeoutException ? ERROR_CODE_E.RESULT_UART_RW_TIMEOUT : ERROR_CODE_E.RESULT_UART_RW_EXCEPTION;
                    }

                    return ERROR_CODE_E.RESULT_SUCCESS;
                }
                return ERROR_CODE_E.RESULT_FUNCTION_TIME_OUT;
            }

            public ERROR_CODE_E WriteRegisters(ushort functionCode, ushort slaveAddress, ushort startAddress, ushort[] value)
            {
                if (_SemGuard.WaitOne(1000))
                {
                    try
                    {
                        // Code 0x06 sends only value[0]; any other code writes the whole array
                        // starting at startAddress.
                        if (functionCode == CORE_MBFUNC_CODE.MBC_WRITE_REGISTER)
                        {
                            _Master.WriteSingleRegister((byte)slaveAddress, startAddress, value[0]);
                        }
                        else
                        {
                            _Master.WriteMultipleRegisters((byte)slaveAddress, startAddress, value);
                        }
                        _SemGuard.Release();
                    }
                    catch (Exception ex)
                    {
                        _SemGuard.Release();
                        LogManager.Error(new Exception(String.Format("串口{0} 写寄存器错误:{1}", _Port.PortName, ex.Message)));
                        return ex is TimeoutException ? ERROR_CODE_E.RESULT_UART_RW_TIMEOUT : ERROR_CODE_E.RESULT_UART_RW_EXCEPTION;
                    }

                    return ERROR_CODE_E.RESULT_SUCCESS;
                }
                return ERROR_CODE_E.RESULT_FUNCTION_TIME_OUT;
            }
        }

        /// <summary>
        /// 单个ModbusMaster 对象类，用于管理各个端口的Master 对象
        /// </summary>
        private Dictionary<string, ModbusOperator> _MastersMap = new Dictionary<string, ModbusOperator>();

        /// <summary>
        /// Returns RESULT_UART_NOT_USABLE if the name is already registered or the port will not
        /// open. Only an opened operator is stored, so a failed attempt can be retried with the
        /// same name.
        /// </summary>
        public ERROR_CODE_E RegistNewModbusOperator(string portName, int baudRate, int parity, int dataBits, int stopBits)
        {
            if (_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }

            ModbusOperator mo = new ModbusOperator(portName, baudRate, parity, dataBits, stopBits);
            if (!mo.TryOpen())
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }
            else
            {
                // A true result from TryOpen means Open did not throw; IsOpen must also report
                // true before the operator is stored.
                if (!mo.OpenSuccess)
                {
                    return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
                }
            }
            _MastersMap[portName] = mo;

            return ERROR_CODE_E.RESULT_SUCCESS;
        }
        /// <summary>
        /// Closes the port and forgets it. An unknown name counts as already deleted and still
        /// returns success, and registering the name again builds a new SerialPort.
        /// </summary>
        public ERROR_CODE_E DeleteNewModbusOperator(string portName)
        {
            if (!_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_SUCCESS;
            }
            _MastersMap[portName].ClosePort();
            _MastersMap.Remove(portName);

            return ERROR_CODE_E.RESULT_SUCCESS;
        }

        public ERROR_CODE_E ReadCoils(string portName, ushort functionCode, ushort slaveAddress, ushort startAddress, ushort numberOfPoints, int readtimeout, ref bool[] result)
        {

            if (!_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }


            ModbusOperator mo = _MastersMap[portName];
            if (!mo.OpenSuccess)
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }

            return mo.ReadCoils(functionCode, slaveAddress, startAddress, numberOfPoints, readtimeout, ref result);
            
        }

        public ERROR_CODE_E WriteCoils(string portName, ushort functionCode, ushort slaveAddress, ushort startAddress, bool[] value)
        {
            if (!_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
                
            }

            ModbusOperator mo = _MastersMap[portName];
            if (!mo.OpenSuccess)
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }

            return mo.WriteCoils(functionCode, slaveAddress, startAddress, value);
        }

        public ERROR_CODE_E ReadRegisters(string portName, ushort functionCode, ushort slaveAddress, ushort startAddress, ushort numberOfPoints, int readtimeout, ref ushort[] result)
        {
            // Both checks run before any transaction. An unregistered port, or one whose
            // SerialPort has since closed, returns RESULT_UART_NOT_USABLE and leaves result
            // unchanged.
            if (!_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }


            ModbusOperator mo = _MastersMap[portName];
            if (!mo.OpenSuccess)
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }

            return mo.ReadRegisters(functionCode, slaveAddress, startAddress, numberOfPoints, readtimeout, ref result);

        }

        public ERROR_CODE_E WriteRegisters(string portName, ushort functionCode, ushort slaveAddress, ushort startAddress, ushort[] value)
        {
            if (!_MastersMap.ContainsKey(portName))
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;

            }

            ModbusOperator mo = _MastersMap[portName];
            if (!mo.OpenSuccess)
            {
                return ERROR_CODE_E.RESULT_UART_NOT_USABLE;
            }

            return mo.WriteRegisters(functionCode, slaveAddress, startAddress, value);
        }

        /// <summary>
        /// Built once, when the class is first used.
        /// </summary>
        private static ModbusHelper _ModbusHelper = new ModbusHelper();

        private ModbusHelper()
        {

        }
    }
}
