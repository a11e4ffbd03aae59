using VALTELOR.Kernel.Parameter;
using VALTELOR.Models.LocalCommunication;
using VALTELOR.ViewModels;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VALTELOR
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ContentFrame = contentFrame;
        }

        /// <summary>
        /// The frame that FrameNavigationService shows the wizard's pages in.
        /// </summary>
        public static Frame ContentFrame { get; private set; }

        /// <summary>
        /// Reads the local INF list before any driver check, then opens the first page: the model
        /// page on a first launch, or the resumed list (or its end) after a restart. Factory mode
        /// checks and installs the selected model at once.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();
            var statusPresentation = viewModelLocator.StatusPresentation;
            await Task.Run(DriverHelper.InitializedLocalInfSoftware);

            if (File.Exists(AppParameter.AsProcFCFilePath + ".ini"))
            {
                statusPresentation.IsFactoryMode = statusPresentation.CheckFactoryMode();
            }

            // A missing or unreadable catalogue opens the model page as on a first launch.
            if (!statusPresentation.CheckNotInstallDriverAndRequiredJsonFileExist())
            {
                statusPresentation.IsFirstLaunch = true;
            }

            var firstPage = statusPresentation.IsFirstLaunch ? "Views/ModelDetectionPage.xaml"
                : statusPresentation.IsUpdateComplete ? "Views/InstallationCompletePage.xaml" : "Views/SelectionPage.xaml";
            viewModelLocator.NavigationService.NavigateTo(new Uri(firstPage, UriKind.Relative),
                new CultureInfo(CultureInfo.CurrentCulture.Name));

            if (statusPresentation.IsFactoryMode)
            {
                statusPresentation.GetUpdateDrivers.Execute(viewModelLocator.VALTELORConfigInfoViewModel.SelectedSupportedModel);
            }
        }
    }
}
