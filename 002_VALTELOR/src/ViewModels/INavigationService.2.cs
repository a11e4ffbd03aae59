using VALTELOR.Enumeration;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;

namespace VALTELOR.ViewModels
{
    using System.CodeDom;
    using System.Globalization;

    /// <summary>
    /// Page navigation service interface.
    /// </summary>
    public interface INavigationService
    {
        PageType CurrentPage { get; }

        /// <summary>
        /// Navigation to specified information.
        /// </summary>
        /// <param name="navigateTargetUri">relative path to application 's root path</param>
        void NavigateTo(Uri navigateTargetUri, CultureInfo cultureInfo);

        /// <summary>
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
