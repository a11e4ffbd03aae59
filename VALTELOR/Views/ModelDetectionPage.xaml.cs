/*
 * Code-behind for the page where the user confirms or changes the detected model. The combo box
 * writes its selected index into the shared VALTELORConfigInfoViewModel and uses a flag so that
 * one pick is pushed once rather than twice. On load, the page cancels journal Back navigation and
 * takes over the window's PreviewKeyDown hook from the previous page. In SMDP mode with an
 * unsupported model, it also schedules a dialog whose post action shuts down the application.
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
using static VALTELOR.Kernel.Parameter.AppParameter;

namespace VALTELOR.Views
{
    /// <summary>
    /// Interaction logic for ModelDetectionPage.xaml
    /// </summary>
    public partial class ModelDetectionPage : Page
    {
        #region Fields

        /// <summary>
        /// Static, so every instance of the page shares the same locator and navigation service;
        /// the instance field below reads from the locator during construction.
        /// </summary>
        private static readonly ViewModelLocator _viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();
        private static readonly INavigationService _navigationService = _viewModelLocator.NavigationService;
        private readonly VALTELORConfigInfoViewModel _valtelorConfigInfoVM = _viewModelLocator.VALTELORConfigInfoViewModel;

        private readonly IDialogService _dialogService;
        /// <summary>
        /// True means the next DropDownClosed should push the selection; a selection made while the
        /// drop-down is open clears it so that the close is skipped.
        /// </summary>
        private bool _checkComboBoxItemSelectionChanged = true;
        #endregion

        #region Constructor
        public ModelDetectionPage()
        {
            InitializeComponent();
            _dialogService = _viewModelLocator.DialogService;
        }

        #endregion

        #region Methods
        private void BtnOk_modelDetection_Click(object sender, RoutedEventArgs e)
        {
            // A fresh CultureInfo built from the current culture name lets the navigation service
            // pick the flow direction.
            _navigationService.NavigateTo(new Uri(@"Views/SelectionPage.xaml", UriKind.Relative),
                                        new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name));
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            //  This is to prevent many times of calling the OnComboBoxSelectionChanged method when select a item in cbIssue
            //  It will be called two times. One is for ComboBox selection Changed event, another one is for ComboBox drop down closed event.
            if (_checkComboBoxItemSelectionChanged)
            {
                OnComboBoxSelectionChanged();
            }
            _checkComboBoxItemSelectionChanged = true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            // Clicking an item in the open list sets the flag false and updates once;
            // DropDownClosed then skips the update and resets the flag. Opening and closing
            // without a choice pushes the unchanged index again.
            _checkComboBoxItemSelectionChanged = !cb.IsDropDownOpen;
            OnComboBoxSelectionChanged();
        }

        private void OnComboBoxSelectionChanged()
        {
            // Ignores events raised before IsInitialized is true.
            if (IsInitialized) _valtelorConfigInfoVM.SelectedSupportedModelIndex = cbModelList.SelectedIndex;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigating += NavigationService_Navigating;
            if (IsSMDP && _viewModelLocator.VALTELORConfigInfoViewModel.IsSMDPNotSupportedModel)
            {
                // Waits 100 ms on a worker thread and then marshals back with Dispatcher.Invoke,
                // so the dialog opens after this Loaded handler has returned.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(100);
#pragma warning disable CA1416  // Suppress the warning: This call site is reachable on all platforms.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowSMDPNotSupportedModelDialog();
                    });
#pragma warning restore CA1416  // This call site is reachable on all platforms.
                });
            }

            var win = System.Windows.Window.GetWindow(this);
            // The window keeps one page key handler at a time: the handler recorded in
            // StatusPresentation by the previous page is removed, and this one is added and
            // recorded for the next page to remove.
            if (_viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler != null)
            {
                win.PreviewKeyDown -= _viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler;
            }
            win.PreviewKeyDown += Page_PreviewKeyDown;
            _viewModelLocator.StatusPresentation.WindowPreviewDownEventHandler = Page_PreviewKeyDown;
        }

        private void ShowSMDPNotSupportedModelDialog()
        {
            void PostAction()
            {
                System.Windows.Application.Current.Shutdown();
            }

            var dialogMessage = MessageHelper.GetSMDPNotSupportedModelErrorHint;
            dialogMessage.PostAction = PostAction;
            _dialogService.ShowMessage(dialogMessage);
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            //  Disable back button
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true;
            }
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //  To avoid left ctrl key is blocked because cursor is in a TextBox
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.Focus();
            }
        }
        #endregion
    }
}
