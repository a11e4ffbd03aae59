/*
 * Observable driver row with plain category, name, severity and version values; only NeedUpdate
 * raises change notification, and SetProperty raises it only when the value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models
{
    public class FakeUpdatableDriver : ObservableRecipient
    {
        private bool _needUpdate;

        public string Category { get; set; }

        public string DriverName { get; set; }

        public DriverSeverity Severity { get; set; }

        public string Version { get; set; }

        public bool NeedUpdate
        {
            get => _needUpdate;
            set
            {
                _ = SetProperty(ref _needUpdate, value);
            }
        }
    }
}
