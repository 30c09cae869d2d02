/*
 * Turns a capacity number bound in XAML into display text: a value of -1 shows "loading...", any
 * other number is formatted by CommonTools.GetFileSizeString with the unit parsed from the
 * converter parameter, and null passes through unchanged.
 */
using System;
using System.Windows.Data;
using ToolsHelper.Tool;

namespace PhoneBrowseUI.Converts
{
    /// <summary>
    /// 容量显示转换类
    /// </summary>
    public class CapacityConvert : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                long convertValue = 0;
                // A value whose text is "0" skips the unboxing and stays 0; any other value must
                // be a boxed long for the cast to succeed.
                if (value.ToString() != "0")
                    convertValue = (long)value;
                if (convertValue != -1)
                {
                    // The converter parameter must be non-null integer text, because it is parsed
                    // before every formatting call.
                    int unit = int.Parse(parameter.ToString());
                    return CommonTools.GetFileSizeString(convertValue, unit);
                }
                else
                {
                    return "loading...";
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, so bindings that use this converter must not write back
            // to the source.
            throw new NotImplementedException();
        }
    }
}
