/*
 * Language list result. Its constructor allocates languagesList, which is marked [OneToMany], and
 * languageBlob is a separate string. Each LanguagesDto has an id, name and image, a selection flag
 * that starts false, and width and height stored as long.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class LanguageListDto : BaseOutputDto
    {
        public LanguageListDto()
        {
            this.languagesList = new List<LanguagesDto>();
        }
        [OneToMany]
        public List<LanguagesDto> languagesList { get; set; }
        public string languageBlob { get; set; }

    }

    public class LanguagesDto
    {
        public int ILANGUAGEID { get; set; }
        public string VLANGUAGENAME { get; set; }
        public bool IsSelected { get; set; }
        public string VLanguageImage { get; set; }
        public long WidthValue { get; set; }
        public long HeightValue { get; set; }
    }
}
