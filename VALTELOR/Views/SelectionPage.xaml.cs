/*
 * Code-behind for the driver selection page, whose buttons move forward to installation, go back
 * to model detection, or close the window. On load it shows the continue hint when this is not the
 * first launch and StatusPresentation.IsUnstalledDialogShowed is still false. It also cancels
 * journal Back navigation and takes over the window's PreviewKeyDown hook the same way the model
 * detection page does.
 */
using VALTELOR.Models.Interfaces;
using VALTELOR.Utilities;
using VALTELOR.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
namespace VALTELOR.Views
{
    /// <summary>
    /// Interaction logic for SelectionPage.xaml
    /// </summary>
    public partial class SelectionPage : Page
    {
        #region Constructor
        public SelectionPage()
        {
            InitializeComponent();
            _dialogService = _viewModelLocator.DialogService;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Static initializers run before any instance exists, so the locator is ready when the
        /// instance field _driverSelectionVM reads it.
        /// </summary>
        private static readonly ViewModelLocator _viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();
        private static readonly INavigationService _navigationService = _viewModelLocator.NavigationService;

        private readonly IServerRepackDrivers _driverSelectionVM = _viewModelLocator.DriverSelectionVM;
        private readonly IDialogService _dialogService;

        #endregion

        #region Methods

        private void BtnInstallAll_Click(object sender, RoutedEventArgs e)
        { 
            _navigationService.NavigateTo(new Uri(@"Views/InstallingPage.xaml", UriKind.Relative),
                                         new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name));
        }

        private void BtnBack_Selection_Click(object sender, RoutedEventArgs e)
        {
            // Goes back by way of a new navigation through the navigation service, so the
            // Back-cancelling handler below does not block it, and the journal is emptied again.
            _navigationService.NavigateTo(new Uri(@"Views/ModelDetectionPage.xaml", UriKind.Relative),
                                          new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name));
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void ShowDriverUnstalledDialog()
        {
            var dialogMessage = MessageHelper.GetContinueHint;
            _dialogService.ShowMessage(dialogMessage);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_viewModelLocator.StatusPresentation.IsFirstLaunch && !_viewModelLocator.StatusPresentation.IsUnstalledDialogShowed)
            {
                // The flag is set before the dialog is scheduled, so a second load before the
                // delayed task runs does not queue another dialog.
                _viewModelLocator.StatusPresentation.IsUnstalledDialogShowed = true;
                // Waits 100 ms off the UI thread and then shows the dialog on the UI thread
                // through Dispatcher.Invoke, after Page_Loaded has finished.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(100);
#pragma warning disable CA1416  // Suppress the warning: This call site is reachable on all platforms.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowDriverUnstalledDialog();
                    });
#pragma warning restore CA1416  // This call site is reachable on all platforms.
                });
            }
            NavigationService.Navigating += NavigationService_Navigating;

            var win = System.Windows.Window.GetWindow(this);
            if (_viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler != null)
            {
                win.PreviewKeyDown -= _viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler;
            }
            win.PreviewKeyDown += Page_PreviewKeyDown;
            _viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler = Page_PreviewKeyDown;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            //  Disable back button
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Only NavigationMode.Back is cancelled; NavigateTo calls arrive as new
                // navigations and pass through.
                e.Cancel = true;
            }
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //  To avoid left ctrl key is blocked because cursor is in a TextBox
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Focusing the page on a Ctrl press draws focus away from a TextBox that holds it.
                this.Focus();
            }
        }
        #endregion
    }
}
