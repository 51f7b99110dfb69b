/*
 * Holds recommended packs in a cascading one-to-many child list, started empty by the constructor,
 * next to a separate recommendedList string.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class Recommendedpack:BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RecommendedPackDetails> RecommendedPacksList { get; set; }
        public string recommendedList { get; set; }

        public Recommendedpack() {
            RecommendedPacksList = new List<RecommendedPackDetails>();
        }
    }
}
