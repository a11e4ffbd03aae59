/*
 * Shows a WpfUILib DialogMessage to the user.
 */
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR.Models.Interfaces
{
    public interface IDialogService
    {
        void ShowMessage(DialogMessage dlgMsg);
    }
}
