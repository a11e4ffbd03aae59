using VALTELOR.ViewModels;
using System;
using System.Globalization;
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocatorHelper.GetViewModelLocator().NavigationService.NavigateTo(new Uri("Views/ModelDetectionPage.xaml", UriKind.Relative),
                new CultureInfo(CultureInfo.CurrentCulture.Name));
        }
    }
}
