/*
 * Lists recharge amounts, each a whole number paired with background and text colour strings, in a
 * cascading one-to-many child list. The constructor starts amtList empty, and amountBlob is a
 * separate string field.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
namespace Talvitec.Model
{
    public class RechargeByAmountOutputDto : BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ByAmountDto> amtList { get; set; }
        public string amountBlob { get; set; }
        public RechargeByAmountOutputDto()
        {
            amtList = new List<ByAmountDto>();
        }
    }
    public class ByAmountDto
    {
        public long amt { get; set; }
        public string BgColor { get; set; }
        public string TextColor { get; set; }
    }
}
