using CommunityToolkit.Mvvm.Messaging;
using VALTELOR.Models;
using VALTELOR.ViewModels;
using VALTELOR.Views.Dialogs;
using System.Windows;
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shows each message that MessengerDialogService sends, owned by the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            WeakReferenceMessenger.Default.Register<DialogMessage, string>(this, MessengerDialogService.ShowMessageToken,
                (recipient, message) => new GeneralMessagebox { Owner = MainWindow }.ShowMessage(message));
        }

        /// <summary>
        /// The TaskConsumer's threads are foreground threads: the process ends only once they
        /// are stopped.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocatorHelper.GetViewModelLocator().TaskConsumer.Dispose();
            base.OnExit(e);
        }
    }
}
