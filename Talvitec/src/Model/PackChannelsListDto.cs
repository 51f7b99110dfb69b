/*
 * Carries one package's channel listing: new-user and existing-user flags and prices, a total
 * channel count, and genres. The genres sit in a list that SQLiteNetExtensions treats as a
 * cascading one-to-many child collection, next to a separate string field.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class PackChannelsListDto : BaseOutputDto
    {
        public int PackageId { get; set; }
        public string PackageName { get; set; }
        public bool IPackageNewuser { get; set; }
        public bool IsPackageExistuser { get; set; }
        public bool IsPackFreetopup { get; set; }
        /// <summary>
        /// Nullable, so this price can be absent while PackageExistPrice always holds a number, 0
        /// when unset.
        /// </summary>
        public double? PackageNewPrice { get; set; }
        public double PackageExistPrice { get; set; }
        public int OverAllChannelCount { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Genrelist> Genres { get; set; }
        public bool Broadcasterbouquets { get; set; }
        public string GenreJsonString { get; set; }
        public PackChannelsListDto()
        {
            // Starts Genres empty rather than null, so code can add to it straight after
            // construction.
            Genres = new List<Genrelist>();
        }
    }
}
