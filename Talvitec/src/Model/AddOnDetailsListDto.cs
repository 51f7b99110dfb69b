/*
 * Data shapes for the add-on listing. AddOnDetailsListDto wraps many AddOnDetail items, and each
 * item carries prices, cycles, genres and subscription or cart flags. AddOnDetail works out three
 * action flags (add, renew, delete) from IsInSubscription, IsInCart and IsInUnsubscribeCart. It
 * also picks its tax label from IsBasepack. Both constructors allocate every list property, so
 * callers can add items without a null check unless something later assigns null.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;



namespace Talvitec.Model
{
    /// <summary>
    /// List result for add-ons; PostStatus and PostMessage come from BaseOutputDto.
    /// </summary>
    public class AddOnDetailsListDto : BaseOutputDto
    {
        /// <summary>
        /// [OneToMany] marks this list as a SQLite-Net Extensions relationship; the string
        /// properties below are ordinary separate fields.
        /// </summary>
        [OneToMany]
        public List<AddOnDetail> AddOnDetailsList { get; set; }
        /// <summary>
        /// AddOn - Recommended Page
        /// </summary>
        public string AddonJsonString { get; set; }
        /// <summary>
        /// AddOn - Talvitec Page
        /// </summary>
        public string TalvitecBouqJsonString { get; set; }
        /// <summary>
        /// AddOn - Alacarte List Page
        /// </summary>
        public string AlacarteJsonString { get; set; }
        /// <summary>
        /// AddOn - Curated Page
        /// </summary>
        public string CuratedJsonString { get; set; }
        /// <summary>
        /// Common param for All
        /// </summary>
        public string PackageName { get; set; }
        /// <summary>
        /// basePlanNotSubscribe condition
        /// </summary>
        public bool IsSubscribedPack { get; set; }

        /// <summary>
        /// Allocating here means an empty result has Count 0 rather than a null list.
        /// </summary>
        public AddOnDetailsListDto()
        {
            this.AddOnDetailsList = new List<AddOnDetail>();
        }

    }

    public class AddOnDetail : SelectionDto
    {
        /// <summary>
        /// Price is kept as text and defaults to "0", so an item that never gets a price shows zero
        /// instead of null.
        /// </summary>
        public string baseprice { get; set; } = "0";

        public int PackageId { get; set; }
        public string PackageName { get; set; }

        /// <summary>
        /// On Selection - amount calculation based on cycle month and amount
        /// </summary>
        public string Month { get; set; } = "1 month";
        /// <summary>
        /// Prod - POID
        /// </summary>
        public string Poid { get; set; }
        /// <summary>
        /// Nullable doubles: null means no price was given, which is different from a price of 0.
        /// </summary>
        public double? PackageNewPrice { get; set; }
        public double? PackageExistPrice { get; set; }
        public string PackageSmsCode { get; set; }
        public int? AddonChannelCount { get; set; }
        public List<Genrelist> Genres { get; set; }

        public string startdate { get; set; }
        public string Enddate { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// Channel Expired Date Label - Future Implementaion
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Channel Expired Date Label - Future Implementaion - IsConditionally Used
        /// </summary>
        public bool IsExpired { get; set; }
        public bool IsValid { get; set; }
        public List<PriceListDto> Pricelist { get; set; }
        public List<packsnameslist> PacksNamesList { get; set; }
        /// <summary>
        /// Cycle choices are plain strings, while BasepackCycle holds structured ByMonthDetails
        /// rows.
        /// </summary>
        public List<string> Cycle { get; set; }

        #region "AddonCategory - Behavior DS"
        //AddOn switch case filter controls        
        public bool IsInSubscription { get; set; }
        public bool IsInCart { get; set; }
        public bool IsInUnsubscribeCart { get; set; }

        /// <summary>
        /// True only when the item is neither subscribed nor in the cart; for example, both flags
        /// false gives IsAdd true, IsRenew false and IsDelete false.
        /// </summary>
        public bool IsAdd
        {
            get
            {
                if (!IsInSubscription && !IsInCart)
                {
                    return true;
                }
                else { return false; }
            }
        }
        /// <summary>
        /// True for a subscribed item that is not in the cart; with IsInSubscription true and
        /// IsInCart true, both IsAdd and IsRenew are false.
        /// </summary>
        public bool IsRenew
        {
            get
            {
                if (IsInSubscription && !IsInCart)
                {
                    return true;
                }
                else { return false; }
            }
        }
        /// <summary>
        /// Ignores IsInCart, so a subscribed item that is already in the cart can still show delete
        /// until it is placed in the unsubscribe cart.
        /// </summary>
        public bool IsDelete
        {
            get
            {
                if (IsInSubscription && !IsInUnsubscribeCart)
                {
                    return true;
                }
                else { return false; }
            }
        }
        #endregion
        /// <summary>
        /// Allocates all five list properties; the scalar properties keep their defaults.
        /// </summary>
        public AddOnDetail()
        {
            this.Genres = new List<Genrelist>();
            this.Pricelist = new List<PriceListDto>();
            this.PacksNamesList = new List<packsnameslist>();
            this.Cycle = new List<string>();
            this.BasepackCycle = new List<ByMonthDetails>();
        }
        public string NetworkName { get; set; }
        public bool IsRecommendedPackNavigation { get; set; }
        public bool ISBasePlan { get; set; }
        //Channel view 
        public bool SDCustomer { get; set; }
        public bool SpecificUser { get; set; }
        //Details page
        public string HDorSD { get; set; }
        public bool IsAlacarte { get; set; }
        public bool IsBasepack { get; set; }
        public bool IsNotValidForRenew { get; set; }
        /// <summary>
        /// Base packs get "* GST + NCF Extra"; every other item gets "* GST Extra".
        /// </summary>
        public string GstExtraLabel
        {
            get
            {
                if (IsBasepack)
                {
                    return "* GST + NCF Extra";
                }
                return "* GST Extra";
            }
        }
        public List<ByMonthDetails> BasepackCycle { get; set; }
        public bool IsTalvitecBouquet { get; set; }
    }
}
