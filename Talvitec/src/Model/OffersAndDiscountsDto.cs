/*
 * Offers result: a [OneToMany] list of offers that is allocated empty, plus a separate string.
 * Each offer carries text fields and a Details list, also allocated empty, of available-offer and
 * cashback text pairs.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class OffersAndDiscountsDto : BaseOutputDto
    {
        [OneToMany]
        public List<OffersListDto> OffersList { get; set; }

        public string offerListJsonString { get; set; }

        public OffersAndDiscountsDto()
        {
            this.OffersList = new List<OffersListDto>();
        }
    }
    public class OffersListDto
    {
        public string offerid { get; set; }
        public string offerName { get; set; }
        public string ImageUrl { get; set; }
        public string DetailsDesc { get; set; }
        /// <summary>
        /// The validity field is text, not a bool or a DateTime.
        /// </summary>
        public string valid { get; set; }
        public string TermsCond { get; set; }
        public string Note { get; set; }

        public List<OfferDetails> Details { get; set; }
        /// <summary>
        /// Allocated so that an offer with no detail rows has an empty list.
        /// </summary>
        public OffersListDto()
        {
            this.Details = new List<OfferDetails>();
        }
    }
    public class OfferDetails
    {
        public string Avaliableoffer { get; set; }
        public string Cashback { get; set; }

    }
}
