/*
 * Exposes machine and app details for error reporting, each read afresh from the shared view-model
 * locator on every access. The values therefore follow the current system information and the
 * user's selected model. The app version comes from the executing assembly.
 */
using VALTELOR.ViewModels;
using System.Reflection;

namespace VALTELOR.Models
{
    public class SystemInfoForErrorList
    {
        private static readonly ViewModelLocator _viewModelLocator = ViewModelLocatorHelper.GetViewModelLocator();

        public string SystemModelName => _viewModelLocator.SystemInfoPresentation.Information.ProjectName;
        public string UserSelectedModelName => _viewModelLocator.VALTELORConfigInfoViewModel.SelectedSupportedModel;
        public string AppVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string SerialNumber => _viewModelLocator.SystemInfoPresentation.Information.HardwareNumber;
        public string BiosVersion => _viewModelLocator.SystemInfoPresentation.Information.BiosVersion;
        public string OS => _viewModelLocator.SystemInfoPresentation.Information.Os;
    }
}
