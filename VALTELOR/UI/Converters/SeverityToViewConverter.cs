/*
 * Turns a DriverSeverity into either a localized label or a fill brush, chosen by the converter
 * parameter "Text" or "Color". HIGH, MEDIUM and LOW each get their own label key and colour, while
 * any other value gets empty text and a fixed opaque brush. A new brush is created on every call,
 * and conversion back is not supported.
 */
using VALTELOR.Kernel.Enumeration;
using System;
using System.Windows.Data;
using System.Windows.Media;
using WpfUILib.Language;

namespace VALTELOR.UI.Converters
{
    public class SeverityToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string statusString;
            SolidColorBrush fillColor;
            // The value must be a boxed DriverSeverity; a null or another type throws here.
            var severity = (DriverSeverity)value;
            var para = (string)parameter;
            // Both label and brush are computed on each call, though only one of them is returned.
            switch (severity)
            {
                case DriverSeverity.HIGH:
                    statusString = LanguageHelper.Instance.GetLocalizedString("Urgent");
                    fillColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 39, 39));
                    break;
                case DriverSeverity.MEDIUM:
                    statusString = LanguageHelper.Instance.GetLocalizedString("Recommend");
                    fillColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 215, 0));
                    break;
                case DriverSeverity.LOW:
                    statusString = LanguageHelper.Instance.GetLocalizedString("Optional");
                    fillColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 255, 144));
                    break;
                default:
                    statusString = "";
                    fillColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x40, 0x40, 0x40));
                    break;
            }
            // The parameter match is exact and case-sensitive; a null or any other parameter
            // throws ArgumentException.
            switch (para)
            {
                case "Text":
                    return statusString;
                case "Color":
                    return fillColor;
                default:
                    throw new ArgumentException("wrong parameter");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
