using VALTELOR.Kernel;
using System.Collections.Generic;
using System.Linq;
using NLog;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models
{
    public class RemoteUnknownDriverFilter : IDriverFilter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public IList<DriverDetailResponse> Filter(IList<DriverDetailResponse> repackResponses)
            => FilterSupportedDriver(repackResponses).Select(x => x.RemoteResponse).ToList();

        public IList<SupportedDriver> FilterSupportedDriver(IList<DriverDetailResponse> repackResponses)
        {
            var matchedRemoteDriver = new List<SupportedDriver>();
            var serverUnkowns = SeizeServerUnknownList(repackResponses);

            foreach (var driver in serverUnkowns)
            {
                try
                {
                    // Predefined 0.0.0.0 version in the local
                    matchedRemoteDriver.Add(new SupportedDriver(driver.DriverName, "0.0.0.0", driver));
                }
                catch (System.Exception exception)
                {
                    _logger.Error("Add unknown mechanism driver failed. DriverName:" + driver.DriverName + ", Exception: " + exception.Message);
                }
            }

            return matchedRemoteDriver;
        }

        private static IEnumerable<DriverDetailResponse> SeizeServerUnknownList(IList<DriverDetailResponse> repackResponses)
        {
            // The selection is lazy and runs as the loop enumerates it. An empty input yields an
            // empty list.
            return repackResponses.Where(x => x.Mechanism == MechanismCategory.Unknown);
        }
    }
}
