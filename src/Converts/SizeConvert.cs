/*
 * Formats a size value bound in XAML as text using CommonTools.GetFileSizeString with a unit taken
 * from the converter parameter. The value may be a boxed uint, long or int, and each type is
 * formatted through its own branch. Any other non-null type produces an empty string, and a null
 * value is returned unchanged.
 */
using System;
using System.Windows.Data;
using ToolsHelper.Tool;

namespace PhoneBrowseUI.Converts
{
    public class SizeConvert : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The parameter is parsed before the type is checked, so it must hold integer text
                // even for values that end up as an empty string.
                int unit = int.Parse(parameter.ToString());
                string retStr = "";
                if (value is uint)
                {
                    uint convertValue = 0;
                    // A uint whose text is "0" is left at 0 without unboxing.
                    if (value.ToString() != "0")
                        convertValue = (uint)value;
                    retStr = CommonTools.GetFileSizeString(convertValue, unit);
                }
                if (value is long)
                {
                    long convertValue = (long)value;
                    retStr = CommonTools.GetFileSizeString(convertValue, unit);
                }
                if (value is int)
                {
                    retStr = CommonTools.GetFileSizeString((int)value, unit);
                }
                return retStr;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, so a binding that writes back through it throws.
            throw new NotImplementedException();
        }
    }
}
