using System.Collections.Generic;

using VALTELOR.Models.Update;

namespace VALTELOR.Models
{
    /// <summary>
    /// Returns concrete UpdatableDriver items, which sort by priority, category, then name.
    /// </summary>
    public interface IUpdateCheckable
    {
        bool IsShowingAllDrivers { get; set; }

        /// <summary>
        /// Get UpdatableDriver
        /// </summary>
        /// <param name="selectedModelName">Selected Model's Name</param>
        List<UpdatableDriver> GetUpdateTask(string selectedModelName);
    }
}
