/*
 * Static helpers for the WPF workstation, grouped in nested classes. Time gives a Unix timestamp.
 * Validation checks strings against regular expressions and numbers against ranges, and gathers
 * binding-validation errors from every TextBox under a root element. FileHelper and ImageHelper
 * cover file listing, existence checks, deletion and PNG export of a Canvas. The text-width
 * helpers resize a TextBlock font one point at a time until the text fits. FSensor converts
 * between device measuring-range codes as reported over Modbus, the local range enum and display
 * labels, and reads the range and model type out of vendor info words.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MFWorkStation.Utility
{
    public class ToolsUtility
    {
        public class Time
        {
            public static int GetCurrentTimestamp()
            {
                // Seconds since 1970-01-01 UTC. Convert.ToInt32 rounds the fractional seconds to
                // the nearest whole number, with ties going to the even value, so 100.5 s becomes
                // 100 and 101.5 s becomes 102.
                return Convert.ToInt32((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            }
        }

        public class Validation
        {
            public static bool IsNumeric(string value)
            {
                // Accepts an optional sign followed by digits with an optional point and fraction,
                // or by a point and digits: "12", "-3.", "+.5" and "1.25" match, while "", "1e3"
                // and "1,000" do not.
                return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?(\d+[.]?\d*|[.]\d+)$");
            }

            public static bool IsInt(string value)
            {
                // Optional sign followed by one or more digits only: "+7" and "-42" match, "4.0"
                // does not.
                return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d+$");
            }

            public static bool IsUnsign(string value)
            {
                // Same shape as IsNumeric but with no sign allowed, so "-1" fails.
                return System.Text.RegularExpressions.Regex.IsMatch(value, @"^(\d+[.]?\d*|[.]\d+)$");
            }

            public static bool isTel(string strInput)
            {
                // Exactly three digits, a hyphen and eight digits, or four digits, a hyphen and
                // seven digits; nothing else may come before or after.
                return System.Text.RegularExpressions.Regex.IsMatch(strInput, @"^(\d{3}-\d{8}|\d{4}-\d{7})$");
            }

            public static bool isNull(string value)
            {
                // Null and the empty string both count as null; a string of spaces does not.
                if (value == null || value.Length == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public static bool CheckIntegerBoundary(int value, int min, int max, bool include_boundary)
            {
                // With include_boundary the ends count as inside: value 5 with min 5 and max 10
                // gives true, and without it gives false. If min is greater than max, every value
                // gives false.
                if (include_boundary)
                {
                    if ((value >= min) && (value <= max))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((value > min) && (value < max))
                    {
                        return true;
                    }
                }

                return false;
            }

            public static bool CheckDoubleBoundary(double value, double min, double max, bool include_boundary)
            {
                // Same rule as the integer version; double comparisons with NaN are false, so a
                // NaN value or bound always gives false.
                if (include_boundary)
                {
                    if ((value >= min) && (value <= max))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((value > min) && (value < max))
                    {
                        return true;
                    }
                }

                return false;
            }

            // 遍历所有子控件，找 TextBox
            private static List<TextBox> FindVisualChildren(Visual parent)
            {
                var list = new List<TextBox>();

                // Depth-first walk of the visual tree. A TextBox is collected and its own children
                // are not searched, so a TextBox nested inside another is not found.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i) as Visual;
                    if (child is TextBox tb)
                        list.Add(tb);
                    else if (child != null)
                        list.AddRange(FindVisualChildren(child));
                }

                return list;
            }

            /// 获取 root 下所有校验失败的 TextBox 和错误信息
            public static Dictionary<TextBox, string> GetAllTextBoxErrors(FrameworkElement root)
            {
                var dict = new Dictionary<TextBox, string>();

                foreach (var tb in FindVisualChildren(root))
                {
                    // Only TextBoxes whose binding validation currently reports an error are
                    // collected. The message is the ErrorContent of the first error, or "未知错误"
                    // when it has none. Each element has one visual parent, so no TextBox is found
                    // twice and Add meets no duplicate key.
                    if (System.Windows.Controls.Validation.GetHasError(tb))
                    {
                        string error = System.Windows.Controls.Validation.GetErrors(tb)
                                                 .FirstOrDefault()?.ErrorContent?.ToString();

                        dict.Add(tb, error ?? "未知错误");
                    }
                }
                return dict;
            }
        }

        public static class FileHelper
        {
            /// <summary>
            /// 选择性列出当前path目录下的文件
            /// </summary>
            /// <param name="path"></param>
            /// <param name="fileAppendix"></param>
            /// <returns></returns>
            public static string[] ListDirectory(string path, string fileAppendix)
            {
                // A missing directory gives null rather than an empty array, so callers must check
                // for null.
                if (!System.IO.Directory.Exists(path))
                {
                    return null;
                }

                // fileAppendix is used as a search pattern such as "*.csv"; only the top directory
                // is searched, and the returned paths include the directory part as passed in.
                return System.IO.Directory.GetFiles(path, fileAppendix);
            }

            /// <summary>
            /// 检查目标文件是否存在
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            public static bool IsFileExist(string path)
            {
                // Null or empty paths are answered false without touching the file system.
                if (path == null || path.Length == 0)
                {
                    return false;
                }

                return File.Exists(path);
            }

            public static void DeleteFile(string path)
            {
                if (path == null || path.Length == 0)
                {
                    return;
                }

                // File.Delete does nothing when the file does not exist, but throws for a missing
                // directory or a file in use.
                File.Delete(path);
            }
        }

        public static class ImageHelper
        {
            public static void ExportCanvasToPng(Uri path, Canvas surface)
            {

                // A null target path gives no export and leaves the canvas untouched.
                if (path == null)
                {
                    return;
                }

                // Temporarily remove zoom level or boundaries
                Transform transform = surface.LayoutTransform;
                // The layout transform is removed so the bitmap is rendered at the canvas's own
                // size and not its zoomed size; it is put back at the end.
                surface.LayoutTransform = null;

                // Store the surface current size
                var sizeTemp = new Size(double.IsNaN(surface.Width) ? surface.ActualWidth : surface.Width, double.IsNaN(surface.Height) ? surface.ActualHeight : surface.Height);

                // An explicit Width or Height is used when set, otherwise the actual rendered
                // size. The canvas is laid out again at that size so it renders without the
                // transform. At 96 DPI one pixel equals one device-independent unit, and the cast
                // truncates, so an ActualWidth of 800.4 gives an 800-pixel-wide image.
                surface.Measure(sizeTemp);
                surface.Arrange(new Rect(sizeTemp));

                // Create and export the image
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                    (int)sizeTemp.Width,
                    (int)sizeTemp.Height,
                    96,
                    96,
                    PixelFormats.Pbgra32);
                renderBitmap.Render(surface);

                // Create the actual folder if it doesn't exist yet
                string folder = path.LocalPath.Substring(0, path.LocalPath.LastIndexOf('\\'));

                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }

                // FileMode.Create replaces an existing file at this path.
                using (FileStream outStream = new FileStream(path.LocalPath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                    encoder.Save(outStream);
                }

                // Restore previous layout
                surface.LayoutTransform = transform;
            }
        }

        public static double MeasureTextWidth(
            System.Windows.Media.FontFamily fontFamily,
            System.Windows.FontStyle style,
            System.Windows.FontWeight weight,
            System.Windows.FontStretch stretch,
            string text, double fontSize)
        {
            // Builds the text with the given typeface and size and 1 pixel per DIP; the brush does
            // not affect the width. Trailing spaces are counted, so "ab " measures wider than
            // "ab".
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(fontFamily, style, weight, stretch),
                fontSize, Brushes.Black, new System.Windows.Media.NumberSubstitution(), 1);
            return formattedText.WidthIncludingTrailingWhitespace;
        }
        public static double TextBlockContentAutoFitWidth(System.Windows.Controls.TextBlock textBlock, double limitedMaxTextFontSize)
        {
            // Changes textBlock.FontSize in place, one point per step, and returns the last width
            // it measured. The block's ActualWidth must already be laid out, since it is the
            // target width.
            double textBlockActualWidth = textBlock.ActualWidth;
            double textWidth = MeasureTextWidth(
                    textBlock.FontFamily, textBlock.FontStyle,
                    textBlock.FontWeight, textBlock.FontStretch,
                    textBlock.Text, textBlock.FontSize);
            if (textWidth > textBlockActualWidth)
            {
                // Shrink path: the size drops while the text is still too wide, and never below 1.
                // If the size is still above the cap after a step, it is set to the cap and the
                // width measured before that step is returned.
                while (textWidth > textBlockActualWidth && textBlock.FontSize > 1)
                {
                    textBlock.FontSize -= 1;
                    if (textBlock.FontSize > limitedMaxTextFontSize)
                    {
                        textBlock.FontSize = limitedMaxTextFontSize;
                        return textWidth;
                    }
                    textWidth = MeasureTextWidth(
                        textBlock.FontFamily, textBlock.FontStyle,
                        textBlock.FontWeight, textBlock.FontStretch,
                        textBlock.Text, textBlock.FontSize);
                }
            }
            else
            {
                // Grow path: for example, with ActualWidth 100, size 12 and text 80 wide, the size
                // goes to 13, 14 and so on, re-measuring each time, until the text reaches 100 or
                // more. When a step passes limitedMaxTextFontSize the size is set back to the cap
                // and the width measured at the previous size is returned.
                while (textWidth < textBlockActualWidth)
                {
                    textBlock.FontSize += 1;
                    if (textBlock.FontSize > limitedMaxTextFontSize)
                    {
                        textBlock.FontSize = limitedMaxTextFontSize;
                        return textWidth;
                    }

                    textWidth = MeasureTextWidth(
                        textBlock.FontFamily, textBlock.FontStyle,
                        textBlock.FontWeight, textBlock.FontStretch,
                        textBlock.Text, textBlock.FontSize);
                }
            }
            // Without the cap, the grow path ends with the text at least as wide as the block, so
            // that text can be wider than the block by up to one point's worth of width.
            return textWidth;
        }

        public class FSensor
        {
            public static string LocalizeFlowRangeCode(Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE f_code)
            {
                // Turns a local range code into its label for display. Any code without a case,
                // including MEASURING_RANGE_MAX, gives null, so callers must check before showing
                // it.
                string ret = "";
                switch (f_code)
                {
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_5L:
                        ret = "5L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_10L:
                        ret = "10L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_20L:
                        ret = "20L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_60L:
                        ret = "60L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L:
                        ret = "100L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_200L:
                        ret = "200L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_300L:
                        ret = "300L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_400L:
                        ret = "400L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_700L:
                        ret = "700L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_800L:
                        ret = "800L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_999L:
                        ret = "1000L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_1500L:
                        ret = "1500L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_2000L:
                        ret = "2000L";
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_3000L:
                        ret = "3000L";
                        break;
                    default:
                        ret = null;
                        break;
                }
                return ret;
            }

            /// <summary>
            /// 将自定义modbus协议下的量程码转为
            /// 本地量程码
            /// </summary>
            /// <param name="modbus_range_code"></param>
            /// <returns></returns>
            public static Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE TranslateModbusRangeCode2Local(int modbus_range_code)
            {
                // Maps the range code read from the device to the local enum; for example 20 gives
                // MEASURING_RANGE_5L and 8 gives MEASURING_RANGE_100L. Any unlisted value gives
                // MEASURING_RANGE_MAX, which IsLegalDevice treats as unsupported.
                Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_MAX;
                switch (modbus_range_code)
                {
                    case 20:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_5L;
                        break;
                    case 21:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_10L;
                        break;
                    case 18:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_20L;
                        break;
                    case 19:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_60L;
                        break;
                    case 8:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L;
                        break;
                    case 1:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_200L;
                        break;
                    case 7:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_300L;
                        break;
                    case 2:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_400L;
                        break;
                    case 3:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_700L;
                        break;
                    case 10:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_800L;
                        break;
                    case 4:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_999L;
                        break;
                    case 6:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_1500L;
                        break;
                    case 5:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_2000L;
                        break;
                    case 9:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_3000L;
                        break;
                    default:
                        retCode = Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_MAX;
                        break;
                }
                return retCode;
            }

            /// <summary>
            /// 将本地量程码转换到自定义协议
            /// </summary>
            /// <param name="range_code"></param>
            /// <returns></returns>
            public static int TranslateLocal2ModbusRangeCode(Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE range_code)
            {
                // Inverse of TranslateModbusRangeCode2Local over the same fourteen pairs, so 20
                // gives 5L and 5L gives 20 again. Any other code gives -1, which must not be
                // written to the device as a range.
                int retCode = -1;
                switch (range_code)
                {
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_5L:
                        retCode = 20;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_10L:
                        retCode = 21;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_20L:
                        retCode = 18;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_60L:
                        retCode = 19;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_100L:
                        retCode = 8;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_200L:
                        retCode = 1;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_300L:
                        retCode = 7;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_400L:
                        retCode = 2;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_700L:
                        retCode = 3;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_800L:
                        retCode = 10;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_999L:
                        retCode = 4;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_1500L:
                        retCode = 6;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_2000L:
                        retCode = 5;
                        break;
                    case Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_3000L:
                        retCode = 9;
                        break;
                    default:
                        retCode = -1;
                        break;
                }

                return retCode;
            }

            /// <summary>
            /// 根据主机上报的厂家信息获取
            /// 当前的量程档位
            /// </summary>
            /// <param name="vendorInfo"></param>
            /// <returns></returns>
            public static Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE GetSensorFRange(Core.ConstDefine.SlaveVendorInfo vendorInfo)
            {
                // The range code is bits 8 to 15 of vendor1: for vendor1 = 0x1400, shifting right
                // by 8 gives 0x14, which is 20, which maps to MEASURING_RANGE_5L.
                return TranslateModbusRangeCode2Local((vendorInfo.vendor1 >> 8) & 0xFF);
            }

            /// <summary>
            /// 获取设备的产品类型
            /// </summary>
            /// <param name="vendorInfo"></param>
            /// <returns></returns>
            public static Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE GetModelType(Core.ConstDefine.SlaveVendorInfo vendorInfo)
            {
                Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE ret_code = Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MAX;

                // The model type is the low byte of vendor2, so 0x0102 gives 2, which maps to
                // DEVICE_MODEL_TYPE_MFC. Only 0, 1 and 2 are known; every other value leaves
                // DEVICE_MODEL_TYPE_MAX.
                switch (vendorInfo.vendor2 & 0xFF)
                {
                    case 0:
                        ret_code = Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR;
                        break;
                    case 1:
                        ret_code = Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM;
                        break;
                    case 2:
                        ret_code = Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC;
                        break;
                }

                return ret_code;
            }

            /// <summary>
            /// 判断当前设备是否为可操作类型
            /// </summary>
            /// <param name="vendorInfo"></param>
            /// <returns></returns>
            public static bool IsLegalDevice(Core.ConstDefine.SlaveVendorInfo vendorInfo)
            {
                // A zero vendor1 is rejected before decoding. A device passes only when its range
                // byte maps to a known range and its model byte maps to a known model type.
                if (vendorInfo.vendor1 == 0)
                {
                    return false;
                }

                Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE rangeCode = FSensor.GetSensorFRange(vendorInfo);
                Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE modelType = GetModelType(vendorInfo);

                if (rangeCode == Core.ConstDefine.Consts.DEVICE_MEASURING_RANGE_CODE.MEASURING_RANGE_MAX)
                {
                    return false;
                }

                if (modelType == Core.ConstDefine.Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MAX)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
