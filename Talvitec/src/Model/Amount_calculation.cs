/*
 * Holds the figures of a payment: price, total, GST, gross, NCF, wallet amount and amount payable;
 * IsWalletNotChecked starts true and every number starts at 0.
 */
namespace Talvitec.Model
{
    public class Amount_calculation
    {
        public double total { get; set; }
        public double Gst { get; set; }
        public double Gross { get; set; }
        public bool IsWalletNotChecked { get; set; }= true;
        public double Walletamount { get; set; }
        public double NCF { get; set; }
        public double AmountPayable { get; set; }
        public double ProductPrice { get; set; }
    }

}
