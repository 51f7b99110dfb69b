/*
 * Describes one price option for a package: a long package id and float unit and total prices,
 * while savings, offer and the price flag stay as text.
 */
namespace Talvitec.Model
{
    public class PriceListDto
    {
        public long PackageId { get; set; }
        public string PriceDescription { get; set; }
        public float PackagePrice { get; set; }
        public float PackageTotalPrice { get; set; }
        public string PackageSavePrice { get; set; }
        public string PackageOffer { get; set; }
        public int OverAllChannelCount { get; set; }
        public string PackagePriceFlag { get; set; }
        public string Poid { get; set; }
    }

    
}
