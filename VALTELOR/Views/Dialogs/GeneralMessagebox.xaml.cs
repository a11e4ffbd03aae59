/*
 * Code-behind for a message dialog that hands its title, message, confirm and cancel controls and
 * a focus stub to MessageDialogBase.
 */
using WpfUILib.UI.Control;

namespace VALTELOR.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for GeneralMessagebox.xaml
    /// </summary>
    public partial class GeneralMessagebox : MessageDialogBase
    {
        #region Constructor
        public GeneralMessagebox()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named controls exist only once the XAML
            // is loaded.
            SetMajorUIComponents();
        }

        #endregion

        #region
        protected override void SetMajorUIComponents()
        {
            TitleTextBlock = tbTitle;
            ContentTextBlock = tbMessage;
            ConfirmButton = btnConfirm;
            CancelButton = btnCancel;
            FocusTarget = stubForNarrator;
        }

        #endregion
    }
}
