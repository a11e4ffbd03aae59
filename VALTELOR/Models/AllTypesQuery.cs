/*
 * Plain data holder for an OS, a model, and arrays of category and severity values.
 */
namespace VALTELOR.Models
{
    public class AllTypesQuery
    {
        public string OS { get; set; }

        public string Model { get; set; }

        public string[] Category { get; set; }

        public string[] Severity_in { get; set; }
    }
}
