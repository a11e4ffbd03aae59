using VALTELOR.ViewModels;

namespace VALTELOR.Models
{
    public interface IRefilterDriver
    {
        /// <summary>
        /// Check the specified driver has already installed.
        /// </summary>
        bool IsRecovered(UpdatableDriverViewModel updatableDriverViewModel, string selectedModel);
    }
}
