using CCSharpUtils.Infrastructure;
using CCSharpUtils.Registry;
using CommunityToolkit.Mvvm.Messaging;
using VALTELOR.Models;

namespace VALTELOR.ViewModels
{
    public static class ViewModelLocatorHelper
    {
        /// <summary>
        /// The one locator of the program, over this machine, the main window's frame and the
        /// messenger.
        /// </summary>
        private static readonly ViewModelLocator _viewModelLocator = new ViewModelLocator(
            new MachineInfoModel(new WinNTRegistry(), new WmiInfrastructure()),
            new FrameNavigationService(),
            new MessengerDialogService(WeakReferenceMessenger.Default));

        public static ViewModelLocator GetViewModelLocator() => _viewModelLocator;
    }
}
