/*
 * Wraps a list of TalvitecBouquetsDto packages, marked as a cascading one-to-many child
 * collection, with language and product identifiers kept as strings. The constructor starts the
 * list empty, so it is never null after construction.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Talvitec.Model
{
    public class PackDetailsListDto : BaseOutputDto
    {
        [OneToMany(CascadeOperations =CascadeOperation.All)]
        public List<TalvitecBouquetsDto> PackagesList { get; set; }
        public string PackageJsonString { get; set; }
        public string LanguageId { get; set; }
        public string ProductId { get; set; }
        public PackDetailsListDto()
        {
            PackagesList = new List<TalvitecBouquetsDto>();
        }
    }
}
