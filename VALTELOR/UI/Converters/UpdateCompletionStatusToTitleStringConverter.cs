/*
 * Gives the completion screen title from the shared status presentation's CompleteStatus.
 * CheckComplete, Restart and UnableToUpdate share the about-to-complete title, Finished gets the
 * completed title, and any other status shows a fixed error text.
 */
using VALTELOR.Enums;
using VALTELOR.ViewModels;
using System;
using System.Windows.Data;
using WpfUILib.Language;

namespace VALTELOR.UI.Converters
{
    public class UpdateCompletionStatusToTitleStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is ignored, so the title is refreshed only when WPF re-runs this
            // binding, whatever CompleteStatus holds in between.
            var status = ViewModelLocatorHelper.GetViewModelLocator().StatusPresentation.CompleteStatus;
            switch (status)
            {
                case UpdateCompletionStatus.CheckComplete:
                case UpdateCompletionStatus.Restart:
                case UpdateCompletionStatus.UnableToUpdate:
                    return LanguageHelper.Instance.GetLocalizedString("InstallationAboutToCompleteTitle");
                case UpdateCompletionStatus.Finished:
                    return LanguageHelper.Instance.GetLocalizedString("InstallationCompleteTitle");
                default:
                    return "*** Error ***";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
