/*
 * Holds a current price and a last-updated date, both as unparsed strings.
 */
namespace Talvitec.Model
{
    public class Recharge
    {
        public string CurrentPrice { get; set; }
        public string LastUpdatedDate { get; set; }
    }
}
