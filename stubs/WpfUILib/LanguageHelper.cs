// Stand-in for the maker's WpfUILib library (WpfUILib.Language).
using System.Windows;

namespace WpfUILib.Language
{
    public class LanguageHelper
    {
        public static LanguageHelper Instance { get; } = new LanguageHelper();

        /// <summary>
        /// The application's string resource of that key, or null when there is none.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            return Application.Current.TryFindResource(key) as string;
        }
    }
}
