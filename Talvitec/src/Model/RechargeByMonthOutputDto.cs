/*
 * Carries a cascading one-to-many list of ByMonthDetails, started empty by the constructor,
 * alongside an independent rechargeMonthString field.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
namespace Talvitec.Model
{
    public class RechargeByMonthOutputDto : BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ByMonthDetails> ByMonthDetailsList { get; set; }
        public string rechargeMonthString { get; set; }
        public RechargeByMonthOutputDto()
        {
            ByMonthDetailsList = new List<ByMonthDetails>();
        }
    }
}
