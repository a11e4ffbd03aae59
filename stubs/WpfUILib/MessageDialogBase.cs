// Stand-in for the maker's WpfUILib library (WpfUILib.UI.Control): the base of the application's
// message dialogs.
using System.Windows;
using System.Windows.Controls;
using WpfUILib.UI.Service.Dialog;

namespace WpfUILib.UI.Control
{
    public abstract class MessageDialogBase : Window
    {
        protected TextBlock TitleTextBlock { get; set; }
        protected TextBlock ContentTextBlock { get; set; }
        protected Button ConfirmButton { get; set; }
        protected Button CancelButton { get; set; }
        protected UIElement FocusTarget { get; set; }

        /// <summary>
        /// Hands the dialog's named elements to the properties above.
        /// </summary>
        protected abstract void SetMajorUIComponents();

        /// <summary>
        /// Shows the message modally. Confirm runs its PostAction; either button closes the dialog.
        /// </summary>
        public void ShowMessage(DialogMessage message)
        {
            TitleTextBlock.Text = message.Title;
            ContentTextBlock.Text = message.Message;
            ConfirmButton.Click += (sender, e) => DialogResult = true;
            CancelButton.Click += (sender, e) => DialogResult = false;
            Loaded += (sender, e) => FocusTarget.Focus();
            if (ShowDialog() == true)
            {
                message.PostAction?.Invoke();
            }
        }
    }
}
