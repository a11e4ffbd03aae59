/*
 * Shows an element only while the shared CompleteStatus name equals the converter parameter; for
 * example, parameter "Finished" is Visible only for UpdateCompletionStatus.Finished. The bound
 * value is ignored.
 */
using VALTELOR.Enums;
using VALTELOR.ViewModels;
using System;
using System.Windows;
using System.Windows.Data;

namespace VALTELOR.UI.Converters
{
    public class UpdateCompletionStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var statusPresentation = ViewModelLocatorHelper.GetViewModelLocator().StatusPresentation;
            var expected = (string)parameter;
            var status = statusPresentation.CompleteStatus.ToString();

            // The comparison is exact and case-sensitive, and a null parameter yields Collapsed.
            return expected == status ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
