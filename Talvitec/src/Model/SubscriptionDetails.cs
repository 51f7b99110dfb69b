/*
 * One subscribed item, with package id, name, identifier, cycle, type and amount all kept as
 * strings.
 */
namespace Talvitec.Model
{
    public class SubscriptionDetails
    {
        public string PackageID { get; set; }
        public string Addon_Name { get; set; }
        public string Addon_Poid { get; set; }
        public string Addon_Cycle { get; set; }
        public string Addon_type { get; set; }
        public string Addon_Amount { get; set; }
    }
}
