/*
 * One network's packages: NetworkId is kept as a string here, while NetworkDetails uses an int;
 * the [OneToMany] list of Packages is allocated empty, and a separate string sits beside it.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class NetworkPackagesDto : BaseOutputDto
    {
        public string NetworkId { get; set; }
        public string NetworkName { get; set; }
        [OneToMany]
        public List<Packages> PackageList { get; set; }
        public string PackageJsonString { get; set; }
        public NetworkPackagesDto()
        {
            this.PackageList = new List<Packages>();
        }
    }

}
