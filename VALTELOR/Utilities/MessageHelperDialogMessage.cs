/*
 * Builds the two restart prompts through MessageHelper.Create; each call makes a new message, so a
 * caller can set its PostAction.
 */
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR.Utilities
{
    public class MessageHelperDialogMessage : IMessageHelperDialogMessage
    {
        public DialogMessage ReturnGetRestartHint()
            => MessageHelper.Create("RestartHintTitle", "RestartHintMessage");

        public DialogMessage ReturnGetFinishInstallingDriverAndRestartHint()
            => MessageHelper.Create("FinishInstallingDriverAndRestartHintTitle", "FinishInstallingDriverAndRestartHintMessage");
    }
}
