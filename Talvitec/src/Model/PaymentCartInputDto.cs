/*
 * One cart line for payment; unlike CartCalculationInputDto, Addon_Cycle is an int and
 * Addon_amount is a double.
 */
namespace Talvitec.Model
{
    public class PaymentCartInputDto
    {
        public int PackageId { get; set; }
        public string Addon_name { get; set; }
        public string Addon_poid { get; set; }
        public int Addon_Cycle { get; set; }
        public double Addon_amount { get; set; }
        public string Addon_type { get; set; }
    }
}
