/*
 * Result holding MyFTAList items in a [OneToMany] list, which the constructor allocates empty,
 * plus a separate string field.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class FTAOutputList : BaseOutputDto
    {
        [OneToMany]
        public List<MyFTAList> myFTALists { get; set; }
        public string MyFtaListString { get; set; }
        public FTAOutputList()
        {
            this.myFTALists = new List<MyFTAList>();
        }
    }
}
