namespace VALTELOR.Utilities
{
    using VALTELOR.Utilities;
    using WpfUILib.UI.Service.Dialog;

    /// <summary>
    /// Show messages for the dilogs.
    /// </summary>
    public interface IMessageHelperDialogMessage
    {
        /// <summary>
        /// Each returns a DialogMessage that can be passed to IDialogService.ShowMessage.
        /// </summary>
        DialogMessage ReturnGetRestartHint();
        DialogMessage ReturnGetFinishInstallingDriverAndRestartHint();

    }
}
