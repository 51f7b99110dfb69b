/*
 * One cart line sent for calculation; Addon_amount is an int here, so it cannot carry fractional
 * amounts, unlike the double in PaymentCartInputDto.
 */
namespace Talvitec.Model
{
    public class CartCalculationInputDto
    {
        public int PackageId { get; set; }
        public string Addon_name { get; set; }
        public string Addon_poid { get; set; }
        public int Addon_amount { get; set; }
        public string Addon_Cycle { get; set; }
        public string Addon_type { get; set; }
    }
}
