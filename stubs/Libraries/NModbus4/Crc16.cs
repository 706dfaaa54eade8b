// 替身 (stand-in) 共用部分：Modbus RTU 的 CRC-16（多项式 0xA001，初值 0xFFFF，低字节在前）。
// NModbus4 替身与 FlowSensor 设备替身共用此文件。
namespace Modbus.Device
{
    internal static class Crc16
    {
        public static ushort Compute(byte[] frame, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// 帧的前 length - 2 个字节与末尾两个字节的 CRC 是否相符
        /// </summary>
        public static bool Check(byte[] frame, int length)
        {
            return length > 2 && Compute(frame, length - 2) == (frame[length - 2] | frame[length - 1] << 8);
        }

        /// <summary>
        /// 在帧的末尾两个字节写入前面内容的 CRC
        /// </summary>
        public static void Append(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }
    }
}
