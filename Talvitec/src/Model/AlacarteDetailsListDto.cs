/*
 * Data shapes for à-la-carte channels grouped by genre. A list result holds GenreDetails, and each
 * genre holds its AlacarteChannelDetail channels. GenreDetails turns isVisible into a plus or
 * minus icon name and exposes its channel count. Each channel works out add, renew and delete
 * flags from the same three state flags that AddOnDetail uses.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;


namespace Talvitec.Model
{
    public class AlacarteDetailsListDto : BaseOutputDto
    {
        [OneToMany]
        public List<GenreDetails> GenreDetailsList { get; set; }
        public string GenreJsonString { get; set; }
        public AlacarteDetailsListDto()
        {
            // Allocated so that a result with no genres has an empty list.
            this.GenreDetailsList = new List<GenreDetails>();
        }
    }
    public class GenreDetails
    {
        public int genre_id { get; set; }
        public string GenreName { get; set; }
        public List<AlacarteChannelDetail> channels { get; set; }
        public GenreDetails()
        {
            this.channels = new List<AlacarteChannelDetail>();
        }

        public bool isVisible { get; set; }
        /// <summary>
        /// An expanded genre (isVisible true) gives "ic_minus.png"; a collapsed one gives
        /// "ic_plus.png".
        /// </summary>
        public string selectedIcon
        {
            get
            {
                if (isVisible)
                {
                    return "ic_minus.png";
                }
                else
                {
                    return "ic_plus.png";
                }
            }
        }

        /// <summary>
        /// Reads channels.Count directly, so it needs channels to be non-null; the constructor
        /// ensures this unless the list is later replaced with null.
        /// </summary>
        public int ChannelsCount
        {
            get
            {
                return channels.Count;
            }
        }
    }
    public class AlacarteChannelDetail : SelectionDto
    {
        /// <summary>
        /// Defaults to "1 month", as AddOnDetail.Month does.
        /// </summary>
        public string month { get; set; } = "1 month";
        public string ChannelId { get; set; }
        public string name { get; set; }
        public string baseprice { get; set; }
        public string ChannelLogo { get; set; }
        public string ChannelName { get; set; }
        public string sms_code { get; set; }

        public string Poid { get; set; }
        /// <summary>
        /// ChannelPrice is a non-nullable double and starts at 0, whereas baseprice is text with no
        /// default and starts null.
        /// </summary>
        public double ChannelPrice { get; set; }

        public List<packsnameslist> PacksNamesList { get; set; }
        public List<string> Cycle { get; set; }

        public string HDorSD { get; set; }

        #region "AddonCategory - Behavior DS"
        //AddOn switch case filter controls        
        public bool IsInSubscription { get; set; }
        public bool IsInCart { get; set; }
        public bool IsInUnsubscribeCart { get; set; }

        /// <summary>
        /// True only when the channel is neither subscribed nor in the cart.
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
        /// True when the channel is subscribed and not in the cart.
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
        /// Depends only on the subscription and unsubscribe-cart flags, not on IsInCart.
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
        /// Allocates only PacksNamesList and Cycle.
        /// </summary>
        public AlacarteChannelDetail()
        {
            PacksNamesList = new List<packsnameslist>();
            Cycle = new List<string>();
        }
    }
}
