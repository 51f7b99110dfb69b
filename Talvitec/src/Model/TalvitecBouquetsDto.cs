/*
 * Models a bouquet or pack for listing and selection, combining prices, channel count, expiry
 * data, a list of price options and a list of periods. Like Packages, it derives the add, renew
 * and delete actions from subscription and cart flags.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class TalvitecBouquetsDto : SelectionDto
    {
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string Poid { get; set; }
        public string SMSCode { get; set; }
        public long ChannelCount { get; set; }
        public long Price { get; set; }
        public float Packprice { get; set; }
        public string Month { get; set; }
        public string ImagePath { get; set; }
        public string PriceWithSymbol { get; set; }
        public string PlanLanguageAndType { get; set; }
        public string ProductTypeName { get; set; }
        public string DueDate { get; set; }
        public List<PriceListDto> listprice { get; set; }
        public string IsSubscribed { get; set; }
        public string ExpiryDate { get; set; }
        public bool IsInSubscription { get; set; }
        public bool IsInCart { get; set; }
        public bool IsInUnsubscribeCart { get; set; }
        /// <summary>
        /// True only when the pack is neither subscribed nor in the cart.
        /// </summary>
        public bool IsAdd
        {
            get
            {

                if (!IsInSubscription && !IsInCart)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// True for a subscribed pack not in the cart; since IsAdd needs the opposite subscription
        /// state, IsAdd and IsRenew are never both true.
        /// </summary>
        public bool IsRenew
        {
            get
            {
                if (IsInSubscription && !IsInCart)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Checks the unsubscribe cart, independently of IsInCart.
        /// </summary>
        public bool IsDelete
        {
            get
            {
                if (IsInSubscription && !IsInUnsubscribeCart)
                {
                    return true;
                }
                return false;
            }
        }
        public List<packsnameslist> PacksNamesList { get; set; }
        /// <summary>
        /// CompareHide and CompareTextHide both start as true.
        /// </summary>
        public bool CompareHide { get; set; } = true;
        public bool CompareTextHide { get; set; } = true;
        /// <summary>
        /// Both lists start empty, so they are never null after construction.
        /// </summary>
        public TalvitecBouquetsDto()
        {
            listprice = new List<PriceListDto>();
            PacksNamesList = new List<packsnameslist>();
        }
    }
}
