/*
 * Pairs two language entries, left and right, each with an integer id, a name and an image path.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class PackagesListDto
    {
        public int idLeft { get; set; }
        public int idRight { get; set; }
        public string LanguageNameLeft { get; set; }
        public string ImagePathLeft { get; set; }
        public string LanguageNameRight { get; set; }
        public string ImagePathRight { get; set; }
    }
}
