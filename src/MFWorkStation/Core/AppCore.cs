/*
 * Keeps one shared registry of flow-sensor endpoints keyed by slave id, and turns device
 * operations into Modbus register reads and writes through ModbusHelper, which owns the serial
 * ports. A background polling thread takes a snapshot of the registry, reads instant and
 * accumulated flow from each endpoint, and publishes each successful reading as a
 * DataUpdateMessageEvent. A second thread probes addresses 1 to 254 on one port and reports its
 * progress and any hits as InnerMessageEvent. Aggregator must be set, and each port registered
 * with ModbusHelper, before StartCoreEventProcess or any device call; the core also listens on
 * InnerMessageEvent for delete requests.
 */
using MFWorkStation.Core.ConstDefine;
using MFWorkStation.Core.Events;
using MFWorkStation.Core.Modbus;
using MFWorkStation.Models.ControlModels;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading;
using static MFWorkStation.Core.ConstDefine.Consts;

namespace MFWorkStation.Core
{
    /// <summary>
    /// Singleton that holds the endpoint registry, the two worker threads and the Modbus timeout.
    /// Both thread procedures read all state through Instance, so they act on the singleton even
    /// when a separately constructed AppCore starts them.
    /// </summary>
    public class AppCore
    {
        private static AppCore _singleInstance = new AppCore();
        /// <summary>
        /// Created here but never started. StartCoreEventProcess sees that it is not alive and
        /// replaces it, because a Thread object can be started only once.
        /// </summary>
        private Thread _AutoReadSensorDataThread = new Thread(ThreadProc_AutoReadSensorData);
        /// <summary>
        /// Null until the first StartAutoSearching call.
        /// </summary>
        private Thread _AutoSearchingThread;

        /// <summary>
        /// Maps slave id text to its endpoint model. The polling thread and callers on other
        /// threads all reach it only while holding mEndpointContainerMutexGuard.
        /// </summary>
        private readonly Dictionary<string, WidgetControlModel> mEndpointMap = new Dictionary<string, WidgetControlModel>();
        /// <summary>
        /// Created unowned. A Mutex belongs to the thread that acquired it, so each method below
        /// releases it on that same thread before returning.
        /// </summary>
        private readonly Mutex mEndpointContainerMutexGuard = new Mutex(false);

        // 线程结束标志
        private bool bThreadTerminateFlag;
        /// <summary>
        /// The polling thread checks this on every 100 ms pass. While it is false the thread keeps
        /// running but sends no Modbus traffic.
        /// </summary>
        private bool bAutoUpdateDeviceData = false;
        public bool CoreTerminateFlag
        {
            get => bThreadTerminateFlag;
            set => bThreadTerminateFlag = value;
        }
        public bool AutoUpdateData
        {
            get => bAutoUpdateDeviceData;
            set => bAutoUpdateDeviceData = value;
        }

        /// <summary>
        /// UART 通信的超时时间
        /// 从0x03传递到0x04的时间可能会很长 估计应该到500~600ms
        /// </summary>
        private int _modbus_rw_timeout_ms = 200;

        /// <summary>
        /// 获取或设置通信超时时间
        /// </summary>
        public int MODBUS_RW_TIMEOUT_MS { get => _modbus_rw_timeout_ms; set => _modbus_rw_timeout_ms = value; }

        /// <summary>
        /// 获取Core的单实例
        /// </summary>
        public static AppCore Instance => _singleInstance;

        // EventAggregator 用于线程间事件注入的实例
        private IEventAggregator _aggregator;

        /// <summary>
        /// 设置EventAggregator 实例用于通信
        /// </summary>
        public IEventAggregator Aggregator { get => _aggregator; set => _aggregator = value; }

        //用于UART 自动搜索的标志
        private bool _IsAutoSearchRunning = false;
        /// <summary>
        /// Also the stop signal for the search thread. The loop checks it before each address, so
        /// clearing it ends the scan after the current probe.
        /// </summary>
        public bool IsAutoSearchRunning { get => _IsAutoSearchRunning; set => _IsAutoSearchRunning = value; }

        public AppCore() { }

        /// <summary>
        /// Clears the terminate flag first, because a polling thread that starts while the flag is
        /// still true exits on its first check. Instance.Aggregator must already be set.
        /// </summary>
        public void StartCoreEventProcess()
        {
            this.bThreadTerminateFlag = false;
            if (!this._AutoReadSensorDataThread.IsAlive)
            {
                this._AutoReadSensorDataThread = new Thread(ThreadProc_AutoReadSensorData);
                this._AutoReadSensorDataThread.Start(this);
            }
            // Unsubscribing first means repeated starts still leave exactly one subscription, so
            // each InnerMessageEvent reaches the handler once.
            Instance.Aggregator.GetEvent<InnerMessageEvent>().Unsubscribe(this.OnInnerMessageEvent);
            Instance.Aggregator.GetEvent<InnerMessageEvent>().Subscribe(this.OnInnerMessageEvent);

        }

        public void StopCoreEventProcess()
        {
            // Setting the flag lets the polling loop end at its next check; Abort then ends
            // whichever thread is still alive.
            this.bThreadTerminateFlag = true;

            if ((this._AutoReadSensorDataThread != null) && this._AutoReadSensorDataThread.IsAlive)
            {
                this._AutoReadSensorDataThread.Abort();
            }

            if ((this._AutoSearchingThread != null) && this._AutoSearchingThread.IsAlive)
            {
                this._AutoSearchingThread.Abort();
            }
        }

        /// <summary>
        /// Only MSG_DELETE_ENDPOINT is handled, with Uid carrying the slave id to drop. The search
        /// codes that this class publishes itself arrive here too and are ignored.
        /// </summary>
        private void OnInnerMessageEvent(InnerMessage obj)
        {
            if (obj.Code == CORE_INNER_MSG.MSG_DELETE_ENDPOINT)
            {
                this.RemoveEndpoint(obj.Uid);
            }
        }

        /// <summary>
        /// 该线程用于定期读取UART下的设备数据
        /// 读取完成后会立刻给出事件通知
        /// </summary>
        /// <param name="o">未使用</param>
        private static void ThreadProc_AutoReadSensorData(object o)
        {
            while (!Instance.CoreTerminateFlag)
            {
                if (Instance.AutoUpdateData)
                {
                    // Each pass walks an array copy from Endpoints(), so the registry mutex is not
                    // held during bus I/O. Endpoints added or removed mid-pass take effect on the
                    // next pass.
                    foreach (WidgetControlModel ep in Instance.Endpoints())
                    {

                        //读取流量数据
                        ushort sd_f = 0;
                        uint sd_acc = 0;
                        // A reading is published only when its read succeeds; ModbusHelper logs
                        // any failure and the endpoint is simply read again next pass. Both reads
                        // run for every endpoint, so each pass costs at least two bus transactions
                        // per endpoint.
                        if (Instance.GetSlaveInstantFlow(ep.UartPortName, ep.Slaveid, ref sd_f) == ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            Instance.Aggregator.GetEvent<DataUpdateMessageEvent>().Publish(
                            new DataUpdateMessage
                            {
                                Code = DEC_MESSAGE_CODE_E.MSG_WIDGET_DATA_INSTANT_FLOW,
                                Slaveid = ep.Slaveid,
                                Value = sd_f.ToString(),
                                Status = (int)ERROR_CODE_E.RESULT_SUCCESS
                            });
                        }

                        if (Instance.GetSlaveAccFlow(ep.UartPortName, ep.Slaveid, ref sd_acc) == ERROR_CODE_E.RESULT_SUCCESS)
                        {
                            Instance.Aggregator.GetEvent<DataUpdateMessageEvent>().Publish(
                            new DataUpdateMessage
                            {
                                Code = DEC_MESSAGE_CODE_E.MSG_WIDGET_DATA_ACC,
                                Slaveid = ep.Slaveid,
                                Value = sd_acc.ToString(),
                                Status = (int)ERROR_CODE_E.RESULT_SUCCESS
                            });
                        }
                    }

                }

                // With N endpoints, one full cycle takes the bus time of 2N transactions plus this
                // 100 ms pause.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 该线程用于地址的自动搜索
        /// </summary>
        /// <param name="o"></param>
        private static void ThreadProc_AutoSearching(object o)
        {
            // Starts at 1, so address 0, the Modbus broadcast address, is never probed.
            ushort addr = 1;
            string uart_port_name = (string)o;
            while (Instance.IsAutoSearchRunning)
            {
                ushort[] res = new ushort[2];
                // After address 254 the thread clears the running flag itself, announces
                // MSG_SEARCH_COMPLETED and returns, which ends the thread.
                if (addr > 254)
                {
                    Instance.IsAutoSearchRunning = false;
                    Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(
                        new InnerMessage
                        {
                            Code = CORE_INNER_MSG.MSG_SEARCH_COMPLETED
                        }
                    );
                    return;
                }

                // Announced before the probe, so listeners see progress even for addresses that
                // never answer.
                Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(
                    new InnerMessage
                    {
                        Code = CORE_INNER_MSG.MSG_SEARCH_ADDRESS,

                        //payload
                        Uid = addr.ToString()
                    }
                );


                // Any device that answers a read of holding registers 0 and 1 counts as found;
                // this is the same pair GetSlaveVendorInfo reads, and the two values travel in
                // Content. MODBUS_RW_TIMEOUT_MS is read again for each probe, so a silent address
                // costs up to that long and a change to it applies mid-scan.
                if (ModbusHelper.Instance.ReadRegisters(uart_port_name, CORE_MBFUNC_CODE.MBC_READ_REGISTER, addr, 0, 2, Instance.MODBUS_RW_TIMEOUT_MS, ref res) == ERROR_CODE_E.RESULT_SUCCESS)
                {
                    Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(
                    new InnerMessage
                    {
                        Code = CORE_INNER_MSG.MSG_FOUND_ADDRESS_NOTIFY,
                        //payload
                        Uid = addr.ToString(),
                        Content = res
                    }
                );
                }

                addr++;
            }
        }

        /// <summary>
        /// 固定用一个线程处理串口的自动搜索工作
        /// </summary>
        /// <param name="sUartNameString">串口名称</param>
        public void StartAutoSearching(string sUartNameString)
        {
            // Only one scan runs at a time. A call made while the previous thread is alive is
            // ignored, even when it names a different port.
            if ((this._AutoSearchingThread != null) && this._AutoSearchingThread.IsAlive)
            {
                return;
            }

            this._AutoSearchingThread = new Thread(ThreadProc_AutoSearching);

            // The flag must be true before Start, or the new thread sees false at its first check
            // and exits at once.
            _IsAutoSearchRunning = true;
            this._AutoSearchingThread.Start(sUartNameString);
        }

        /// <summary>
        /// Only clears the flag and does not wait. The thread finishes its current probe and exits
        /// without publishing MSG_SEARCH_COMPLETED.
        /// </summary>
        public void StopAutoSearching()
        {
            if (this._AutoSearchingThread == null || !this._AutoSearchingThread.IsAlive)
            {
                return;
            }

            _IsAutoSearchRunning = false;
        }

        /// <summary>
        /// 在服务器端建立新的连接端口对象
        /// </summary>
        /// <param name="slaveid">Slaveid</param>
        /// <param name="ep">Endpoint对象</param>
        public void NewEndpoint(string slaveid, WidgetControlModel ep)
        {
            // Adds a new entry or overwrites an existing one, so the last registration for a slave
            // id wins.
            mEndpointContainerMutexGuard.WaitOne();
            if (!mEndpointMap.ContainsKey(slaveid))
            {
                mEndpointMap.Add(slaveid, ep);
            }
            else
            {
                mEndpointMap[slaveid] = ep;
            }
            mEndpointContainerMutexGuard.ReleaseMutex();
        }

        /// <summary>
        /// 移除Endpoint
        /// </summary>
        /// <param name="slaveid"></param>
        public void RemoveEndpoint(string slaveid)
        {
            mEndpointContainerMutexGuard.WaitOne();
            // Removing an unknown id changes nothing.
            if (mEndpointMap.ContainsKey(slaveid))
            {
                mEndpointMap.Remove(slaveid);
            }
            mEndpointContainerMutexGuard.ReleaseMutex();
        }

        /// <summary>
        /// 获取Endpoint
        /// </summary>
        /// <param name="slaveid"></param>
        /// <returns></returns>
        public WidgetControlModel getEndpoint(string slaveid)
        {
            // Returns null when the id is not registered; otherwise returns the same model object
            // that the registry holds.
            WidgetControlModel ep = null;
            mEndpointContainerMutexGuard.WaitOne();
            if (mEndpointMap.ContainsKey(slaveid))
            {
                ep = mEndpointMap[slaveid];
            }
            mEndpointContainerMutexGuard.ReleaseMutex();
            return ep;
        }

        /// <summary>
        /// Moves a model to a new key without changing the model. An unknown old id changes
        /// nothing, and a new id that is already in use is overwritten.
        /// </summary>
        public void ReplaceEndpoint(string slaveid, string new_slaveid)
        {
            mEndpointContainerMutexGuard.WaitOne();
            if (!mEndpointMap.ContainsKey(slaveid))
            {
                // The mutex is released on this early path as well, or it would stay owned by this
                // thread.
                mEndpointContainerMutexGuard.ReleaseMutex();
                return;
            }

            WidgetControlModel ep = mEndpointMap[slaveid];
            mEndpointMap.Remove(slaveid);
            mEndpointMap[new_slaveid] = ep;
            mEndpointContainerMutexGuard.ReleaseMutex();
        }

        /// <summary>
        /// 获取所有端口数组
        /// </summary>
        /// <returns></returns>
        public WidgetControlModel[] Endpoints()
        {
            // Copies the values into a new array while holding the lock, so callers can iterate
            // the result while other threads change the map.
            List<WidgetControlModel> models = new List<WidgetControlModel>();
            mEndpointContainerMutexGuard.WaitOne();
            foreach (var ep in mEndpointMap)
            {
                models.Add(ep.Value);
            }
            mEndpointContainerMutexGuard.ReleaseMutex();
            return models.ToArray();
        }

        /// <summary>
        /// 获取厂商信息
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="vendor_info"></param>
        /// <returns></returns>
        public ERROR_CODE_E GetSlaveVendorInfo(string uart, string slaveid, ref SlaveVendorInfo vendor_info)
        {
            // Reads holding registers 0 and 1 into vendor1 and vendor2, and leaves vendor_info
            // untouched on failure. ushort.Parse throws when the slave id is not a number from 0
            // to 65535, and the throw happens before any bus traffic.
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;

            ushort[] res = new ushort[2];
            ret = ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 0, 2, _modbus_rw_timeout_ms, ref res);
            if (ret == ERROR_CODE_E.RESULT_SUCCESS)
            {
                vendor_info.vendor1 = res[0];
                vendor_info.vendor2 = res[1];
            }
            return ret;
        }

        public ERROR_CODE_E GetSlaveFirmwareVersion(string uart, string slaveid, ref byte firm_version)
        {
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] res = new ushort[1];
            ret = ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 4, 1, _modbus_rw_timeout_ms, ref res);
            if (ret == ERROR_CODE_E.RESULT_SUCCESS)
            {
                // The version is the high byte of register 4: 0x0312 gives 0x03, and the low byte
                // is discarded.
                firm_version = (byte)(res[0] >> 8);
            }
            return ret;
        }

        /// <summary>
        /// Writes the password into register 2 with function 0x06.
        /// </summary>
        public ERROR_CODE_E GivePassword(string uart, string slaveid, ushort password)
        {
            ushort[] data = new ushort[1] { password };
            return ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 2, data);
        }
        /// <summary>
        /// 获取瞬时流量
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="instant_f"></param>
        /// <returns></returns>
        public ERROR_CODE_E GetSlaveInstantFlow(string uart, string slaveid, ref ushort instant_f)
        {
            // Reads the single register 12; instant_f keeps its old value when the read fails.
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] res = new ushort[2];
            ret = ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 12, 1, _modbus_rw_timeout_ms, ref res);

            if (ret == ERROR_CODE_E.RESULT_SUCCESS)
            {
                instant_f = res[0];
            }

            return ret;
        }

        /// <summary>
        /// 读取累计流量
        /// </summary>
        /// <param name="slaveid"></param>
        /// <param name="acc_f"></param>
        public ERROR_CODE_E GetSlaveAccFlow(string uart, string slaveid, ref uint acc_f)
        {
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] res = new ushort[2];
            ret = ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 10, 2, _modbus_rw_timeout_ms, ref res);
            if (ret == ERROR_CODE_E.RESULT_SUCCESS)
            {
                // Registers 10 and 11 form one 32-bit count, high word first: {0x0001, 0x0002}
                // gives 0x00010002, which is 65538. SetAcc writes the same pair.
                acc_f = (uint)(res[0] << 16 | res[1]);
            }

            return ret;
        }

        /// <summary>
        /// 获取报警配置参数
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="alarming_config"></param>
        /// <returns></returns>
        public ERROR_CODE_E GetAlarmingConfig(string uart, string slaveid, ref ushort[] alarming_config)
        {
            // Reads registers 39 and 40 (0x0027 and 0x0028), the pair SetAlarmingConfig writes.
            // The array is replaced by the one read, and it can come back null after a failed
            // transaction.
            return ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 39, 2, _modbus_rw_timeout_ms, ref alarming_config);
        }

        /// <summary>
        /// 设置报警参数
        /// 注意:通过modbus写入浮点类型，需按照modbus规范改为如下格式写入：
        /// 需将想要写入的浮点变量看成一个uint类型，以上位机的小端格式保存该uint类型，则uint类型的高16位写入0x0027寄存器（高32位写入低寄存器），低16位写入0x0028寄存器(低32为写入高寄存器）
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="alarm_h_value"></param>
        /// <param name="alarm_l_value"></param>
        public ERROR_CODE_E SetAlarmingConfig(string uart, string slaveid, ushort alarm_h_value, ushort alarm_l_value)
        {
            // Sends two single-register writes, the high word to 39 and then the low word to 40.
            // If the first write fails the second is not sent; if the second fails, the device
            // holds the new high word with its old low word.
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] data = new ushort[1];
            data[0] = alarm_h_value;
            ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 39, data);
            if (ret != ERROR_CODE_E.RESULT_SUCCESS)
            {
                return ret;
            }
            data[0] = alarm_l_value;
            ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 40, data);
            return ret;
        }

        /// <summary>
        /// 获取流量控制设置
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="fc_config"></param>
        /// <returns></returns>
        public ERROR_CODE_E GetFlowControlConfig(string uart, string slaveid, ref ushort[] fc_config)
        {
            // Register 67 holds the CORE_RCSW_CODE switch and register 68 holds the target value.
            return ModbusHelper.Instance.ReadRegisters(uart, CORE_MBFUNC_CODE.MBC_READ_REGISTER, ushort.Parse(slaveid), 67, 2, _modbus_rw_timeout_ms, ref fc_config);
        }

        /// <summary>
        /// 流量控制设置
        /// 先写RCSW 再写IFSSV
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="sw"></param>
        /// <param name="target_value"></param>
        /// <returns></returns>
        public ERROR_CODE_E SetFlowControlConfig(string uart, string slaveid, ushort sw, ushort target_value)
        {
            // The switch is written first. The target goes to 68 only when the switch is
            // RCSW_ENABLE, so disabling leaves the stored target as it was.
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] data = new ushort[1];
            data[0] = sw;
            ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 67, data);
            if (ret != ERROR_CODE_E.RESULT_SUCCESS)
            {
                return ret;
            }
            if (sw == CORE_RCSW_CODE.RCSW_ENABLE)
            {
                data[0] = target_value;
                ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 68, data);
            }
            return ret;
        }

        /// <summary>
        /// 设置累积流量
        /// 先写高位再写低位
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="acc_value"></param>
        /// <returns></returns>
        public ERROR_CODE_E SetAcc(string uart, string slaveid, uint acc_value)
        {
            // Splits the value into two words: 65538 sends 1 to register 10 and then 2 to register
            // 11. A failed high-word write stops before the low word is sent.
            ERROR_CODE_E ret = ERROR_CODE_E.RESULT_SUCCESS;
            ushort[] data = new ushort[1];
            data[0] = (ushort)(acc_value >> 16);
            ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 10, data);
            if (ret != ERROR_CODE_E.RESULT_SUCCESS)
            {
                return ret;
            }
            data[0] = (ushort)(acc_value & 0xffff);
            ret = ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 11, data);
            return ret;
        }

        /// <summary>
        /// 设置传感器地址
        /// 使用广播地址 修改全部传感器地址
        /// 慎用
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="new_slaveid"></param>
        /// <returns></returns>
        public ERROR_CODE_E SetSlaveAddress(string uart, string slaveid, ushort new_slaveid)
        {
            // Writes the new address into register 3. With slave id 0 the request is a Modbus
            // broadcast, which every device on the port receives.
            ushort[] data = new ushort[1] { new_slaveid };
            return ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 3, data);
        }

        /// <summary>
        /// 设置量程
        /// </summary>
        /// <param name="uart"></param>
        /// <param name="slaveid"></param>
        /// <param name="f_range_code"></param>
        /// <returns></returns>
        public ERROR_CODE_E SetMeasuringFlowRange(string uart, string slaveid, ushort f_range_code)
        {
            // Writes the range code into register 5.
            ushort[] data = new ushort[1] { f_range_code };
            return ModbusHelper.Instance.WriteRegisters(uart, CORE_MBFUNC_CODE.MBC_WRITE_REGISTER, ushort.Parse(slaveid), 5, data);
        }
    }
}
