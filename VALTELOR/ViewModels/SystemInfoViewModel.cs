/*
 * Holds a snapshot of system information from ISystemInfo, taken at construction and again on each
 * RefreshInformation call, which then raises change notification for Information.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Models;
using VALTELOR.Models.Interfaces;
using System;
using System.Globalization;

namespace VALTELOR.ViewModels
{
    public class SystemInfoViewModel : ObservableObject
    {
        private ISystemInfo _systemInfo;

        public SystemInfoViewModel(ISystemInfo systemInfo)
        {
            _systemInfo = systemInfo;
            RefreshInformation();
        }

        public SystemInformation Information { get; private set; }
        public DateTime LastUpdateTime { get; private set; }
        /// <summary>
        /// Reads the current culture on every access, without any change notification.
        /// </summary>
        public CultureInfo CurrentCultureInfo => CultureInfo.CurrentCulture;

        public void RefreshInformation()
        {
            Information = _systemInfo.GetSystemInformation();
            OnPropertyChanged(nameof(Information));
        }
    }
}
