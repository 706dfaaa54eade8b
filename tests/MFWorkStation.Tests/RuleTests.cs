/*
 * Checks rules that need no serial line: how the two vendor registers map to range and model and
 * which devices are accepted, the input validators, the Unix timestamp under a non-UTC zone, and
 * the text label for each range code.
 */
using System;
using MFWorkStation.Core.ConstDefine;
using Xunit;
using static MFWorkStation.Core.ConstDefine.Consts;
using static MFWorkStation.Utility.ToolsUtility;

namespace MFWorkStation.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// 添加设备：量程与型号来自两个厂商寄存器，不支持的设备被拒绝
        /// </summary>
        [Fact]
        public void VendorRegistersGiveRangeAndModel()
        {
            // The range code is the high byte of vendor1 and the model is vendor2. Here 1 << 8
            // gives range code 1, the 200L range, and 2 gives MFC.
            SlaveVendorInfo mfc200 = new SlaveVendorInfo { vendor1 = 1 << 8, vendor2 = 2 };
            Assert.Equal(DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_200L, FSensor.GetSensorFRange(mfc200));
            Assert.Equal(DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC, FSensor.GetModelType(mfc200));
            Assert.True(FSensor.IsLegalDevice(mfc200));

            // These devices are rejected: range code 0, range code 11, and model 3.
            Assert.False(FSensor.IsLegalDevice(new SlaveVendorInfo { vendor1 = 0, vendor2 = 1 }));
            Assert.False(FSensor.IsLegalDevice(new SlaveVendorInfo { vendor1 = 11 << 8, vendor2 = 1 }));
            Assert.False(FSensor.IsLegalDevice(new SlaveVendorInfo { vendor1 = 8 << 8, vendor2 = 3 }));
        }

        /// <summary>
        /// 添加设备：站号须是整数（否则提示，而不是 int.Parse 出错）
        /// </summary>
        [Fact]
        public void StationIdMustBeAnInteger()
        {
            Assert.True(Validation.IsInt("12"));
            // A lone sign with no digit must not pass as an integer.
            Assert.False(Validation.IsInt("-"));
            Assert.False(Validation.IsInt("1a"));
        }

        /// <summary>
        /// 数值校验：空串、单独的符号或小数点不是数
        /// </summary>
        [Fact]
        public void NumbersNeedADigit()
        {
            Assert.True(Validation.IsNumeric("-1.5"));
            Assert.True(Validation.IsUnsign(".5"));
            foreach (string value in new[] { "", "+", "." })
            {
                Assert.False(Validation.IsNumeric(value));
                Assert.False(Validation.IsUnsign(value));
            }
        }

        /// <summary>
        /// Unix 时间戳与本机时区无关
        /// </summary>
        [Fact]
        public void TimestampIgnoresLocalTimeZone()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            // The zone is set to one with a non-zero UTC offset, and the cache is cleared so
            // TimeZoneInfo.Local reads the new TZ value.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // Allowing 2 s either way covers a second boundary passing between the two reads.
                Assert.InRange(Time.GetCurrentTimestamp() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
            }
            finally
            {
                // The old TZ is restored, possibly null, and the cache is cleared again so later
                // tests see the real local zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// 报警与流量控制的检查按本地量程码取最大量程
        /// </summary>
        [Fact]
        public void MeasuringRangeLimitsFollowRangeCodes()
        {
            // Codes are walked from 0 up to MEASURING_RANGE_MAX, and each label must be that
            // code's MeasuringRage entry followed by "L".
            for (DEVICE_MEASURING_RANGE_CODE code = 0; code < DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_MAX; code++)
            {
                Assert.Equal(FSensor.LocalizeFlowRangeCode(code), Consts.MeasuringRage[(int)code] + "L");
            }
        }
    }
}
