/*
 * Matches PackChannelsListDto member for member: package flags, a nullable new-user price against
 * a non-nullable existing-user price, a channel count, and a cascading one-to-many Genres list.
 * The constructor starts that list empty, so it is never null after construction.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Talvitec.Model
{
    public class PackChannelsListNewDto : BaseOutputDto
    {
        public int PackageId { get; set; }
        public string PackageName { get; set; }
        public bool IPackageNewuser { get; set; }
        public bool IsPackageExistuser { get; set; }
        public bool IsPackFreetopup { get; set; }
        public double? PackageNewPrice { get; set; }
        public double PackageExistPrice { get; set; }
        public int OverAllChannelCount { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Genrelist> Genres { get; set; }
        public bool Broadcasterbouquets { get; set; }
        public string GenreJsonString { get; set; }
        public PackChannelsListNewDto()
        {
            Genres = new List<Genrelist>();
        }
    }
}
