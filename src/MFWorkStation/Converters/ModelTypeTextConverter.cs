/*
 * Turns an integer device model code into a series label for WPF bindings: Convert casts the
 * number to the model code enum and names the three known series, showing two dashes for anything
 * else, while ConvertBack supplies no value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MFWorkStation.Core.ConstDefine;

namespace MFWorkStation.Converters
{
    [ValueConversion(typeof(int), typeof(string))]
    class ModelTypeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws instead of falling through to the dashes.
            if (null == value)
            {
                throw new ArgumentNullException("value can not be null");
            }

            string strText = "";
            // Casting an int to an enum does not check that the value is defined, so an unlisted
            // number still reaches the default branch rather than throwing.
            Consts.DEVICE_MODEL_TYPE_CODE type = (Consts.DEVICE_MODEL_TYPE_CODE)System.Convert.ToInt32(value);

            switch (type)
            {
                case Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_LZR:
                    strText = "LZR系列";
                    break;
                case Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFM:
                    strText = "MFM系列";
                    break;
                case Consts.DEVICE_MODEL_TYPE_CODE.DEVICE_MODEL_TYPE_MFC:
                    strText = "MFC系列";
                    break;
                default:
                    strText = "--";
                    break;
            }

            return strText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
