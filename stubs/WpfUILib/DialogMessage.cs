// Stand-in for the maker's WpfUILib library (WpfUILib.UI.Service.Dialog).
using System;

namespace WpfUILib.UI.Service.Dialog
{
    /// <summary>
    /// What one dialog shows, and what runs when the user confirms it.
    /// </summary>
    public class DialogMessage
    {
        public DialogMessage(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }

        public Action PostAction { get; set; }
    }
}
