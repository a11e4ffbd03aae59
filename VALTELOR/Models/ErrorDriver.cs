/*
 * Captures a failed driver's name and version from its view model and stores its error code as the
 * text EnumToHexString returns when given 8, for ErrorInfo's list.
 */
using CCSharpUtils.CCSystem.Extensions;
using VALTELOR.ViewModels;

namespace VALTELOR.Models
{
    public class ErrorDriver
    {
        public ErrorDriver(UpdatableDriverViewModel updatableDriverViewModel)
        {
            DriverName = updatableDriverViewModel.Name;
            Version = updatableDriverViewModel.Version;
            ErrorCode = updatableDriverViewModel.ErrorCode.EnumToHexString(8);
        }

        public string DriverName { get; set; }

        public string Version { get; set; }

        public string ErrorCode { get; set; }
    }
}
