/*
 * Takes a list of driver detail responses and returns the filtered list.
 */
using System.Collections.Generic;

namespace VALTELOR.Models
{
    public interface IDriverFilter
    {
        IList<DriverDetailResponse> Filter(IList<DriverDetailResponse> repackResponses);
    }
}
