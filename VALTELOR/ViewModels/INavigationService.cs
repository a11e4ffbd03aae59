using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Enumeration;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;

namespace VALTELOR.ViewModels
{
    /// <summary>
    /// Defines methods that support navigation for page flow of the wizard
    /// Page navigation service interface.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Page type of the latest navigation target.
        /// </summary>
        PageType CurrentPage { get; }

        /// <summary>
        /// Navigation to specified information.
        /// </summary>
        /// <param name="navigateTargetUri">relative path to application 's root path</param>
        void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo);
        /// <summary>
        /// parameter is handed to the target page, or is null when there is none.
        /// The parameter is untyped, so the receiving side has to cast it.
        /// </summary>
        void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo, object parameter);
    }

    /// <summary>
    /// Shares its name with VALTELOR.Models.IServerRepackDrivers but takes no query and returns
    /// FakeUpdatableDriver items. A file importing both namespaces must qualify the name.
    /// </summary>
    public interface IServerRepackDrivers
    {
        IList<VALTELOR.Models.FakeUpdatableDriver> GetServerDriverList();
    }
}
