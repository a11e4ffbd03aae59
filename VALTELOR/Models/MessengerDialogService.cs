/*
 * Forwards dialog requests to the messenger instead of showing them directly: ShowMessage sends
 * the DialogMessage under the ShowMessage token, so only recipients registered for that token
 * receive and display it.
 */
using CommunityToolkit.Mvvm.Messaging;
using VALTELOR.Models.Interfaces;
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR.Models
{
    public class MessengerDialogService : IDialogService
    {
        private readonly IMessenger _messenger;

        public MessengerDialogService(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public static string ShowMessageToken { get; } = "ShowMessage";
        public static bool IsDefaultDialogForTest { get; set; }
        public void ShowMessage(DialogMessage dlgMsg)
        {
            Show(dlgMsg);
        }

        private void Show(DialogMessage dialogMessage)
        {
            _messenger.Send(dialogMessage, ShowMessageToken);
        }
    }
}
