/*
 * Binding converter that gets a small icon for a file detail, from its path and whether it is a
 * folder. It works one way only, because ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Drawing.Imaging;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel;
using System.Windows.Interop;
using System.Windows;

namespace PhoneBrowseUI.Converts.IconConverter
{
    public class SmallIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of another type throws InvalidCastException, and null fails on the next
            // line.
            FileDetailViewModel fileDetail = (FileDetailViewModel)value;
            return IconExtractor.GetIcon(fileDetail.FilePath,
                                         true, fileDetail.FileType == TypeOfFile.Folder);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
