/*
 * Reads two JSON files next to the entry assembly to decide whether the running OS is accepted and
 * which models can be chosen. It then selects the model whose name equals the machine's project
 * name from the supplied SystemInfoViewModel. The constructor runs the OS check, loads the model
 * list, resets the index to -1 and then makes the selection. In SMDP mode, a missing match falls
 * back to the first listed model and raises IsSMDPNotSupportedModel for the model detection page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VALTELOR.Kernel.Parameter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALTELOR.ViewModels
{
    public class VALTELORConfigInfoViewModel : ObservableObject
    {
        #region Fields

        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly SystemInfoViewModel _systemInfoViewModel;

        private int _selectedSupportedModelIndex;
        private bool _isShowingAllDrivers;
        private bool _isValidOS = true;
        #endregion
        #region Constructors

        public VALTELORConfigInfoViewModel(SystemInfoViewModel systemInfoViewModel)
        {
            _systemInfoViewModel = systemInfoViewModel;
            IsValidOS = GetOSFromVALTELORConfig();
            SupportedModels = GetModelsFromVALTELORConfig();
            //  The value will be set when user select one model from the combo box
            SelectedSupportedModelIndex = -1;
            if (AppParameter.IsSMDP)
            {
                CheckIfIsSupportedModelForSMDP();
            }
            else
            {
                SetSelectedSupportedModel();
            }
            // SelectedSupportedModel raises no notification itself, and on the SMDP fallback path
            // no index is set after it changes, so this raise makes bindings read the final value.
            OnPropertyChanged(nameof(SelectedSupportedModel));
        }

        #endregion

        #region Methods

        private List<string> GetModelsFromVALTELORConfig()
        {
            var modelList = new List<string>();

            try
            {
                // ids.json must map each model name to an object of integer lists; only the
                // top-level names are kept. Any failure is logged and leaves the list empty.
                var idConfigFilePath = Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetEntryAssembly().Location).FullName, "ids.json");
                var idConfigFileContent = System.IO.File.ReadAllText(idConfigFilePath);

                Dictionary<string, Dictionary<string, List<int>>> idConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<int>>>>(idConfigFileContent);
                foreach (var modelname in idConfigs.Keys)
                {
                    modelList.Add(modelname);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get models from VALTELOR Config" + ex.Message);
            }

            return modelList;
        }

        private bool GetOSFromVALTELORConfig()
        {
            try
            {
                var osConfigFilePath = Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetEntryAssembly().Location).FullName, "os.json");
                var osConfigFile = System.IO.File.ReadAllText(osConfigFilePath);
                var osVersion = (string)Newtonsoft.Json.Linq.JObject.Parse(osConfigFile)["os_version"];
                // Keeps the first two space-separated words, so "Windows 11 Pro" becomes "Windows
                // 11"; a one-word value throws and falls into the catch.
                var software = (osVersion.Split(' ')[0] + " " + osVersion.Split(' ')[1]).Trim();
                // Returns true only when the detected Os and the configured name agree on Windows
                // 10 or on Windows 11; any other Os string gives false.
                return (_systemInfoViewModel.Information.Os == "Win10" && software == "Windows 10")
                    || (_systemInfoViewModel.Information.Os == "Win11" && software == "Windows 11");
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get OS from VALTELOR Config " + ex.Message);
            }

            // Any failure, such as a missing file or key, counts as a valid OS.
            return true;
        }

        #endregion

        #region Related For Other Page
        public List<string> SupportedModels { get; private set; }

        public string SelectedSupportedModel { get; set; }

        /// <summary>
        /// Every set raises notification for both the index and SelectedSupportedModel, with no
        /// equality check, but never changes SelectedSupportedModel itself.
        /// </summary>
        public int SelectedSupportedModelIndex
        {
            get
            {
                return _selectedSupportedModelIndex;
            }
            set
            {
                _selectedSupportedModelIndex = value;
                OnPropertyChanged(nameof(SelectedSupportedModelIndex));
                OnPropertyChanged(nameof(SelectedSupportedModel));
            }
        }

        public bool IsVALTELOR { get { return !AppParameter.IsSMDP; } }

        public bool IsSMDPNotSupportedModel { get; set; }

        public bool IsValidOS
        {
            get => _isValidOS;
            internal set => SetProperty(ref _isValidOS, value);
        }
        public bool InvalidOSClose { get; set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Stops at the first model equal to ProjectName. The name is assigned before the index so
        /// that the notification raised by the index setter carries the new name. With no match,
        /// the name stays null and the index stays -1.
        /// </summary>
        private void SetSelectedSupportedModel()
        {
            int index = 0;
            foreach (var model in SupportedModels)
            {
                if (model == _systemInfoViewModel.Information.ProjectName)
                {
                    SelectedSupportedModel = model;
                    SelectedSupportedModelIndex = index;
                    return;
                }
                index++;
            }
        }

        /// <summary>
        /// Scans the whole list without stopping. With no match, the first model (or null for an
        /// empty list) is chosen, the flag is set and the index stays -1. For example, models
        /// ["A","B"] with project "C" give "A", index -1 and the flag true.
        /// </summary>
        private void CheckIfIsSupportedModelForSMDP()
        {
            int index = 0;
            foreach (var model in SupportedModels)
            {
                if (model == _systemInfoViewModel.Information.ProjectName)
                {
                    SelectedSupportedModel = model;
                    SelectedSupportedModelIndex = index;
                }
                index++;
            }
            if (SelectedSupportedModel == null)
            {
                SelectedSupportedModel = SupportedModels.FirstOrDefault();
                IsSMDPNotSupportedModel = true;
            }
        }
        #endregion

        public bool IsShowingAllDrivers
        {
            get => _isShowingAllDrivers;
            set => SetProperty(ref _isShowingAllDrivers, value);
        }
    }
}
