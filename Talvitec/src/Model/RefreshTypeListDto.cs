/*
 * Carries a cascading one-to-many list of RefreshType entries, each itself holding a list. The
 * constructor starts the outer list empty, and a separate string field sits beside it.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class RefreshTypeListDto : BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RefreshType> RefreshTypeList { get; set; }
        public string RefershListString { get; set; }
        public RefreshTypeListDto()
        {
            RefreshTypeList = new List<RefreshType>();
        }
    }
}
