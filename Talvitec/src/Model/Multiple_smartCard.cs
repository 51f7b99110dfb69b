/*
 * MultiplesmartcardDto holds smart card numbers as strings in a [OneToMany] list that its
 * constructor allocates. MultiSmcList pairs one smart card with a color string that starts as
 * "#666666".
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class MultiplesmartcardDto : BaseOutputDto
    {
        public MultiplesmartcardDto()
        {
            this.smartcardList = new List<string>();
        }
        [OneToMany]
        public List<string> smartcardList { get; set; }
    }

    public class MultiSmcList
    {
        public string smc { get; set; }
        public string bgcolor { get; set; } = "#666666";
    }

}
