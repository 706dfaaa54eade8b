/*
 * Groups the numeric codes that the core and its Modbus layer share: message codes carried on the
 * event aggregator, Modbus function codes and the flow-control switch values. It also holds small
 * holder classes for device settings.
 */
namespace MFWorkStation.Core.ConstDefine
{
    /// <summary>
    /// 常量定义类
    /// </summary>
    public static partial class Consts
    {
    
        /// <summary>
        /// 广播链路层消息类型
        /// </summary>
        public class CORE_LINK_MESSAGE_TYPE
        {
            public const ushort MT_UDP_COMMON = 0x0000;   //UDP 格式 无校验
        }

        /// <summary>
        /// 内部消息代码
        /// </summary>
        public class CORE_INNER_MSG
        {
            /// <summary>
            /// AppCore publishes the three search codes from its search thread and acts on
            /// MSG_DELETE_ENDPOINT when it receives one.
            /// </summary>
            public const int MSG_SEARCH_ADDRESS = 103;
            public const int MSG_SEARCH_COMPLETED = 102;
            public const int MSG_FOUND_ADDRESS_NOTIFY = 110;
            public const int MSG_DELETE_ENDPOINT = 203;
        }

        public class DEC_MESSAGE_CODE_E
        {
            /// <summary>
            /// The polling thread puts these in DataUpdateMessage.Code, one code per kind of
            /// reading.
            /// </summary>
            public const int MSG_WIDGET_DATA_INSTANT_FLOW = 200;
            public const int MSG_WIDGET_DATA_ACC = 201;
        }

        /// <summary>
        /// MB链路层错误代码
        /// </summary>
        public class CORE_MBERR_CODE
        {
            public const int MBE_ILLEGAL_TARGET_DEVICE_ADDRESS = 10;
        }

        /// <summary>
        /// MB 协议功能码
        /// </summary>
        public class CORE_MBFUNC_CODE
        {
            /// <summary>
            /// ModbusOperator tests only for 0x01, 0x03, 0x05 and 0x06. Any other code passed to
            /// one of its read or write methods takes that method's other branch.
            /// </summary>
            public const ushort MBC_READ_COIL = 0x01;
            public const ushort MBC_READ_INPUT_COIL = 0x02;
            public const ushort MBC_READ_REGISTER = 0x03;
            public const ushort MBC_READ_INPUT_REGISTER = 0x04;
            public const ushort MBC_WRITE_COIL = 0x05;
            public const ushort MBC_WRITE_REGISTER = 0x06;
        }

        //流量控制
        public class CORE_RCSW_CODE
        {
            /// <summary>
            /// SetFlowControlConfig writes these to register 67, and only RCSW_ENABLE also writes
            /// the target value.
            /// </summary>
            public const ushort RCSW_DISABLE = 0;
            public const ushort RCSW_ENABLE = 1;
        }
    }

	/// <summary>
	/// 厂商信息
	/// </summary>
	public class SlaveVendorInfo
	{
		/// <summary>
		/// Filled from holding registers 0 and 1 by GetSlaveVendorInfo.
		/// </summary>
		public ushort vendor1;
		public ushort vendor2;

		public SlaveVendorInfo()
		{
			vendor1 = 0;
			vendor2 = 0;
        }
	}

	public class Conf_AlarmingSet
	{
		public bool Enabled;
		public double Value;

		public Conf_AlarmingSet()
		{
			Enabled = false;
			Value = 0.0;
		}
	}


	public class Conf_TargetFlowSet
	{
		public bool Enabled;
		public double Value;

		public Conf_TargetFlowSet()
        {
			Enabled = false;
			Value = 0.0;
		}
	}
}
