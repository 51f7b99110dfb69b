/*
 * Data for comparing two packages side by side. Each package has its name, price, period and
 * channel count as text, plus its own price list. A per-language breakdown holds both packages'
 * counts, images and channels for each language.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class ComparePageDto
    {
        public string Package1Name { get; set; }
        public string Package1Price { get; set; }
        public string Package1Period { get; set; }
        public string Package1channelCount { get; set; }
        public string Package2Name { get; set; }
        public string Package2Price { get; set; }
        public string Package2Period { get; set; }
        public string Package2channelCount { get; set; }

        public List<LanguageWiseCompare> Languagedetail { get; set; }

        public List<PriceListDto> Package1_Pricelist { get; set; }
        public List<PriceListDto> Package2_Pricelist { get; set; }

        /// <summary>
        /// Allocates the two price lists but not Languagedetail, which stays null until assigned.
        /// </summary>
        public ComparePageDto()
        {
            Package1_Pricelist = new List<PriceListDto>();
            Package2_Pricelist = new List<PriceListDto>();
        }
    }

    /// <summary>
    /// There is no constructor, so the two image lists and the two channel lists are null until
    /// set.
    /// </summary>
    public class LanguageWiseCompare : SelectionDto
    {
        public string LanguageName { get; set; }

        public string Package1Count { get; set; }
        public string Package2Count { get; set; }

        public List<ImageDto> Image1 { get; set; }
        public List<ImageDto> Image2 { get; set; }
        public List<ChannelDetail> Channels1 { get; set; }
        public List<ChannelDetail> Channels2 { get; set; }
    }

    public class ImageDto
    {
        public string ImageUrl { get; set; }
    }
}
