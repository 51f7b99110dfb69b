/*
 * Summary of one cart entry: package name, month and channel type as text, with grand total, total
 * and GST as doubles.
 */
namespace Talvitec.Model
{
    public class commonDtoCart
    {
        public string packageName { get; set; }
        public string Month { get; set; }
        public double grandTotal { get; set; }
        public double total { get; set; }
        public double gst { get; set; }
        public string channelType { get; set; }
    }
}
