/*
 * Describes a flavor's size, given as virtual CPUs, RAM in megabytes and disk in gigabytes, plus
 * the SVM versions it suits. SuitableForSvmVersions starts as an empty array.
 */
using System;
using System.Linq;

namespace OpenstackClient.Model
{
    public class FlavorDetails
    {
        public System.Version[] SuitableForSvmVersions { get; set; } = Array.Empty<Version>();
        public string Id { get; set; }
        public string Name { get; set; }
        public int? VCpus { get; set; }
        public long? RamInMegabytes { get; set; }
        public int? DiskInGigabytes { get; set; }

        public override string ToString()
        {
            // Versions 1.2 and 2.0 print as SuitableForSvmVersions=[1.2, 2.0]; a null array prints
            // as [].
            return $@"Id={Id}, Name={Name}, VCpus={VCpus}, RamInMegabytes={RamInMegabytes}, DiskInGigabytes={DiskInGigabytes}, SuitableForSvmVersions=[{string.Join(", ", SuitableForSvmVersions?.Select(s => s.ToString()) ?? Array.Empty<string>())}]";
        }
    }
}
