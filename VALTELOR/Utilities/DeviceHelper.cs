using VALTELOR.Kernel.Enumeration;
using VALTELOR.ViewModels;
using System;

namespace VALTELOR.Utilities
{
    public static class DeviceHelper
    {
        /// <summary>
        /// Reads the machine's model name by ModelType's naming convention: "DT_", "AIO_" or "NX_"
        /// followed by the product family code.
        /// </summary>
        public static ModelType GetModelType()
        {
            var modelName = ViewModelLocatorHelper.GetViewModelLocator().MachineInfo.GetMachineInfo(MachineInfoType.ModelName) ?? "";
            foreach (var modelType in new[] { ModelType.DT, ModelType.AIO, ModelType.NX })
            {
                if (modelName.StartsWith(modelType + "_", StringComparison.Ordinal))
                {
                    return modelType;
                }
            }
            return ModelType.Unknown;
        }
    }
}
