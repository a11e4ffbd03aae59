/*
 * Backs a driver selection screen with three observable lists of drivers (urgent, recommended and
 * optional), each with a tri-state property for a "select all" header checkbox. Reading a header
 * property counts the NeedUpdate flags in its list, and writing it pushes one value down to every
 * item in that list. When a subscribed driver reports a NeedUpdate change, the handler raises
 * change notification for the header property that matches the driver's Severity, so the header
 * redraws. The constructor fills only the urgent list and subscribes only those entries.
 * GetServerDriverList hands that same urgent collection to callers of the IServerRepackDrivers
 * interface.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Kernel.Enumeration;
using VALTELOR.Models;
using System.Collections.ObjectModel;

namespace VALTELOR.ViewModels
{
    public class FakeDriverSelectionViewModel : ObservableRecipient, VALTELOR.ViewModels.IServerRepackDrivers
    {
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The private setter keeps the collection instance fixed for outside code, so bindings
        /// stay attached to the same object and callers change contents only.
        /// </summary>
        public ObservableCollection<FakeUpdatableDriver> UrgentDrivers { get; private set; } = new ObservableCollection<FakeUpdatableDriver>();

        public ObservableCollection<FakeUpdatableDriver> RecommendDrivers { get; private set; } = new ObservableCollection<FakeUpdatableDriver>();

        public ObservableCollection<FakeUpdatableDriver> OptionalDrivers { get; private set; } = new ObservableCollection<FakeUpdatableDriver>();

        public FakeDriverSelectionViewModel()
        {
            // Twelve entries that share category, name and HIGH severity and differ only in
            // Version.
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0012"});
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0112" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0212" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0312" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0412" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0512" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0612" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0712" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0812" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.0912" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.1012" });
            UrgentDrivers.Add(new FakeUpdatableDriver { Category = "Networking", DriverName = "Intel Wireless LAN", Severity = Kernel.Enumeration.DriverSeverity.HIGH, Version = "22.1.1112" });
            // Subscribes each entry present at this point; drivers added to any list later get no
            // handler, so their NeedUpdate changes would not refresh a header.
            foreach (var driver in UrgentDrivers)
            {
                driver.PropertyChanged += OnUpdateTargetPresentationPropertyChanged;
            }
        }

        /// <summary>
        /// The setter raises no notification itself; the header refreshes only when items report a
        /// NeedUpdate change through OnUpdateTargetPresentationPropertyChanged.
        /// </summary>
        public bool? IsAllUrgentSelected
        {
            get
            {
                return GetCheckedStatusOfHeaderCheckbox(UrgentDrivers);
            }
            set
            {
                SetCheckedStatusOfChildCheckboxes(UrgentDrivers, value);
            }
        }

        public bool? IsAllRecommendSelected
        {
            get
            {
                return GetCheckedStatusOfHeaderCheckbox(RecommendDrivers);
            }
            set
            {
                SetCheckedStatusOfChildCheckboxes(RecommendDrivers, value);
            }
        }

        public bool? IsAllOptionalSelected
        {
            get
            {
                return GetCheckedStatusOfHeaderCheckbox(OptionalDrivers);
            }
            set
            {
                SetCheckedStatusOfChildCheckboxes(OptionalDrivers, value);
            }
        }

        /// <summary>
        /// Returns the live UrgentDrivers collection rather than a copy, so changes made through
        /// the returned list reach the same collection the view binds to.
        /// </summary>
        public System.Collections.Generic.IList<FakeUpdatableDriver> GetServerDriverList()
        {
            return UrgentDrivers;
        }

        /// <summary>
        /// Counts items with NeedUpdate set and maps the count to a checkbox state: all selected
        /// gives true, some gives null (indeterminate), none gives false. For 12 urgent drivers, 5
        /// checked yields null and 12 yields true. An empty list has 0 == 0 and so yields true.
        /// </summary>
        private bool? GetCheckedStatusOfHeaderCheckbox(ObservableCollection<FakeUpdatableDriver> targetCollection)
        {
            int selectedCount = 0;
            bool? isCheckAll = false;
            foreach (var item in targetCollection)
            {
                if (item.NeedUpdate)
                {
                    selectedCount++;
                }
            }

            if (selectedCount == targetCollection.Count)
            {
                isCheckAll = true;
            }
            else if (selectedCount != targetCollection.Count && selectedCount > 0)
            {
                isCheckAll = null;
            }

            return isCheckAll;
        }

        private void SetCheckedStatusOfChildCheckboxes(ObservableCollection<FakeUpdatableDriver> targetCollection, bool? value)
        {
            foreach (var item in targetCollection)
            {
                // A null value is turned into false on the first pass, so a null header clears
                // every item.
                if (value == null)
                {
                    value = false;
                }
                item.NeedUpdate = (bool)value;
            }
        }

        private void OnUpdateTargetPresentationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The header is picked by the driver's Severity, not by which list holds the driver:
            // HIGH maps to urgent, MEDIUM to recommended, LOW to optional, and any other severity
            // raises nothing.
            if (sender is FakeUpdatableDriver driver && e.PropertyName == "NeedUpdate")
            {
                switch (driver.Severity)
                {
                    case DriverSeverity.HIGH:
                        OnPropertyChanged(nameof(IsAllUrgentSelected));
                        break;
                    case DriverSeverity.MEDIUM:
                        OnPropertyChanged(nameof(IsAllRecommendSelected));
                        break;
                    case DriverSeverity.LOW:
                        OnPropertyChanged(nameof(IsAllOptionalSelected));
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
