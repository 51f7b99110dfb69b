/*
 * One FTA entry that has selection flags from SelectionDto. It holds a deal poid and name, a float
 * RATE, a short name, a logo, and two separate status strings, fld_Status and Status.
 */
namespace Talvitec.Model
{
    public class MyFTAList : SelectionDto
    {

        public string DEAL_POID { get; set; }
        public string DEAL_NAME { get; set; }
        public float RATE { get; set; }
        public string Short_Name { get; set; }
        public string Channel_Logo { get; set; }
        public string fld_Status { get; set; }
        public string Status { get; set; }
    }
}
