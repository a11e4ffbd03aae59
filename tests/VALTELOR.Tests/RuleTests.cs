/*
 * Pins down three small rules. It covers how a package link is split into the response's file
 * name, driver name, version, sub-version, serial and hash, and how UpdatableDriver sorts. It also
 * covers how the Remove extension treats a BlockingCollection holding equal items.
 */
using System.Collections.Concurrent;
using System.Linq;
using VALTELOR.Kernel.Extension;
using VALTELOR.Models.Update;
using Xunit;

namespace VALTELOR.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// In the first case "Sub4" after the version fills SubVersion. The second case shows a
        /// driver name holding an underscore and, with no "Sub", a SubVersion of 0. The file name
        /// is the link's last part without hash and extension.
        /// </summary>
        [Theory]
        [InlineData("file:///p/Foo_V1.2Sub4_001_ab.zip", "Foo_V1.2Sub4_001", "Foo", "1.2", 4, "001", "ab")]
        [InlineData("file:///p/Bar_Baz_V2.0_002_cd.zip", "Bar_Baz_V2.0_002", "Bar_Baz", "2.0", 0, "002", "cd")]
        public void APackageLinkNamesTheDriverItsVersionSerialAndHash(string link, string fileName, string driverName, string version, int subVersion, string serial, string hash)
        {
            var response = Catalogue.Response(Catalogue.Driver(1, "Any", "Unknown", link: link));

            Assert.Equal((fileName, driverName, version, subVersion, serial, hash),
                (response.FileName, response.DriverName, response.Version, response.SubVersion, response.SerialNumber, response.SHA256));
        }

        [Fact]
        public void DriversSortByPriorityThenCategoryThenName()
        {
            // Every driver gets id 1 and the default version, so only severity, category and name
            // can order them.
            UpdatableDriver Driver(string name, string severity, string category)
            {
                var response = Catalogue.Response(Catalogue.Driver(1, name, "Unknown", severity: severity));
                response.Category = System.Enum.Parse<VALTELOR.Kernel.Enumeration.DriverCategory>(category);
                return new UpdatableDriver(response);
            }
            var drivers = new[]
            {
                Driver("Zed", "LOW", "Audio"),
                Driver("Beta", "HIGH", "Camera"),
                Driver("Alpha", "HIGH", "Camera"),
                Driver("Gamma", "HIGH", "Audio"),
                Driver("Delta", "MEDIUM", "Audio"),
            }.ToList();

            // Expected order: the three HIGH first, Gamma (Audio) before Alpha and Beta (Camera,
            // by name), then Delta (MEDIUM), then Zed (LOW).
            drivers.Sort();

            Assert.Equal(new[] { "Gamma", "Alpha", "Beta", "Delta", "Zed" }, drivers.Select(x => x.Name));
        }

        [Fact]
        public void RemovingFromABlockingCollectionTakesOnlyTheFirstEqualItem()
        {
            // Of the two equal 1s, Remove is expected to take one and keep the other. OrderBy is
            // used because the test does not rely on the order the collection keeps.
            var collection = new BlockingCollection<int> { 1, 2, 1, 3 };

            Assert.True(collection.Remove(1));
            Assert.Equal(new[] { 1, 2, 3 }, collection.OrderBy(x => x));

            // A value not present returns false and leaves the count at 3.
            Assert.False(collection.Remove(9));
            Assert.Equal(3, collection.Count);
        }
    }
}
