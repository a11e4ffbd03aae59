using Microsoft.Toolkit.Mvvm.ComponentModel;
using VALTELOR.Enumeration;
using System;
using System.Globalization;

namespace VALTELOR.ViewModels
{
    /// <summary>
    /// Defines methods that support navigation for page flow of the wizard
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Page type of the latest navigation target.
        /// </summary>
        PageType CurrentPage { get; }

        void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo);
        /// <summary>
        /// parameter is handed to the target page, or is null when there is none.
        /// </summary>
        void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo, object parameter);
    }
}
