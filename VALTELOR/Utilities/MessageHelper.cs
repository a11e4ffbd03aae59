using WpfUILib.Language;
using WpfUILib.UI.Service.Dialog;

namespace VALTELOR.Utilities
{
    /// <summary>
    /// Each property makes a new message, so a caller can set its PostAction.
    /// </summary>
    public static class MessageHelper
    {
        public static DialogMessage GetErrorHint => Create("ErrorHintTitle", "ErrorHintMessage");

        public static DialogMessage GetSMDPNotSupportedModelErrorHint => Create("SMDPNotSupportedModelTitle", "SMDPNotSupportedModelMessage");

        public static DialogMessage GetContinueHint => Create("ContinueHintTitle", "ContinueHintMessage");

        /// <summary>
        /// A message whose title and text are the localized strings of the two keys.
        /// </summary>
        internal static DialogMessage Create(string titleKey, string messageKey)
            => new DialogMessage(LanguageHelper.Instance.GetLocalizedString(titleKey), LanguageHelper.Instance.GetLocalizedString(messageKey));
    }
}
