/*
 * Two month-price shapes: ByMonth has an integer id with month and price as text, and
 * ByMonthDetails has text fields for poid, month, amount and a GST amount.
 */
namespace Talvitec.Model
{
    public class ByMonth
    {
        public int MonthId { get; set; }
        public string Month { get; set; }
        public string Price { get; set; }

    }

    public class ByMonthDetails
    {
        public string fld_poid { get; set; }
        public string fld_month { get; set; }
        public string fld_amount { get; set; }
        public string fld_amount_gst { get; set; }
    }


}
