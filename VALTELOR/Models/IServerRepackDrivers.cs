using System.Collections.Generic;

namespace VALTELOR.Models
{
    public interface IServerRepackDrivers
    {
        /// <summary>
        /// VALTELOR.ViewModels has an interface of the same name with a different signature. The
        /// namespace in scope decides which one applies.
        /// </summary>
        IList<DriverDetailResponse> GetServerDriverList(AllTypesQuery allTypesQuery);
    }
}
