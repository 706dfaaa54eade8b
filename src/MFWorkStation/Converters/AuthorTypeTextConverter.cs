/*
 * Turns an integer user role level into display text for WPF bindings: Convert maps each of the
 * four role levels to a fixed Chinese label and any other number to an unknown-type label, while
 * ConvertBack supplies no value.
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
    class AuthorTypeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value is rejected with an exception rather than shown with the
            // fallback label.
            if (null == value)
            {
                throw new ArgumentNullException("value can not be null");
            }

            // Any IConvertible input is accepted, so a boxed long or numeric string works; a
            // double is rounded, so 2.5 becomes 2, and a non-numeric string throws.
            int userRoleType = System.Convert.ToInt32(value);
            string strText = "";

            // Cases compare against the role enum cast to int, so the labels follow whatever
            // numbers that enum assigns.
            switch (userRoleType)
            {
                case (int)Consts.USER_ROLE_LEVEL_E.USER_ROLE_LEVEL_GUEST:
                    strText = "客人用户";
                    break;
                case (int)Consts.USER_ROLE_LEVEL_E.USER_ROLE_LEVEL_NORMAL:
                    strText = "普通用户";
                    break;
                case (int)Consts.USER_ROLE_LEVEL_E.USER_ROLE_LEVEL_ADMIN:
                    strText = "管理用户";
                    break;
                case (int)Consts.USER_ROLE_LEVEL_E.USER_ROLE_LEVEL_ROOT:
                    strText = "超级用户";
                    break;
                default:
                    strText = "未知类型";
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
