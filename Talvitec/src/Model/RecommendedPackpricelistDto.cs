/*
 * Wraps a list of recommended price entries, started empty by the constructor. Unlike
 * PriceListDto, each entry keeps its rate and total price as strings rather than numbers.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class RecommendedPackPriceListDto : BaseOutputDto
    {
        public List<RecommendedPricelist> RecommendedPackPriceList { get; set; }
        
        public RecommendedPackPriceListDto()
        {
            RecommendedPackPriceList= new List<RecommendedPricelist>();
        }
    }

    public class RecommendedPricelist
    {
        public string PriceDescription { get; set; }
        public string Pack_rate { get; set; }
        public string PackageTotalPrice { get; set; }
        public string Poid { get; set; }
    }
}
