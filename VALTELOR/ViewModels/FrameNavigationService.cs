/*
 * Drives page navigation in the main window's content frame and publishes the page being shown as
 * CurrentPage. When the frame exists, each navigation first empties the back journal and sets the
 * frame's flow direction from the culture. It then maps the target URI's file name to a PageType
 * and navigates, optionally handing a parameter to the page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Enumeration;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VALTELOR.ViewModels
{
    public class FrameNavigationService : ObservableObject, INavigationService
    {
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        private PageType _currentPage;
        /// <summary>
        /// The setter raises notification on every assignment, even when the page is unchanged.
        /// </summary>
        public PageType CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo)
        {
            // A null target is resolved to the page already shown by the overload below.
            if (navigateTargetUri != null)
            {
                CurrentPage = PageUriToPageType(navigateTargetUri);
            }
            // Passes no parameter; the overload sets CurrentPage again from the same URI.
            NavigateTo(navigateTargetUri, cultureInfo, null);
        }

        public void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo, object parameter)
        {
            var frame = MainWindow.ContentFrame;
            // Until the main window has made its frame there is nothing to navigate.
            if (frame == null)
            {
                return;
            }

            if (navigateTargetUri is null)
            {
                navigateTargetUri = frame.CurrentSource;
            }

            // Emptying the back journal before each navigation means the frame never holds an
            // earlier page to go back to.
            ClearHistory(frame);
            // Hebrew and Arabic get right-to-left layout. For example, "ar-SA" gives "ar" and
            // RightToLeft, while "en-US" gives LeftToRight.
            frame.FlowDirection = cultureInfo.TwoLetterISOLanguageName.Equals("he", StringComparison.OrdinalIgnoreCase) ||
                              cultureInfo.TwoLetterISOLanguageName.Equals("ar", StringComparison.OrdinalIgnoreCase) ?
                                FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            CurrentPage = PageUriToPageType(navigateTargetUri);
            frame.Navigate(navigateTargetUri, parameter);
        }

        private void ClearHistory(Frame frame)
        {
            if (!frame.CanGoBack && !frame.CanGoForward) return;

            // RemoveBackEntry returns null once the back journal is empty, which ends the loop.
            var entry = frame.RemoveBackEntry();
            while (entry != null)
            {
                entry = frame.RemoveBackEntry();
            }
        }

        private PageType PageUriToPageType(Uri uri)
        {
            // Parses the last path segment without its extension, so "Views/SelectionPage.xaml"
            // becomes "SelectionPage". On failure, result holds the enum's default value, and that
            // value is returned after logging.
            var parseSucceed = Enum.TryParse<PageType>(Path.GetFileNameWithoutExtension(uri.ToString().Split('/').Last()), out PageType result);
            if (!parseSucceed)
            {
                _logger.Error("[PageUriToPageType Failed to translate page Uri to PageType");
            }
            return result;
        }
    }
}
