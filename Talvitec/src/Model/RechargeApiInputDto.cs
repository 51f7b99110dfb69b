using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    /// <summary>
    /// Used to collect api input for recharge and to used to push into recharge api
    /// </summary>
    public class RechargeApiInputDto
    { 
         /// <summary>
         /// Amounts are whole numbers, so fractional prices must be rounded before they are sent.
         /// </summary>
         public int PackageId { get; set; }
         public string Addon_name { get; set; }
         /// <summary>
         /// Addon_poid identifies the add-on to the recharge API; the name alone is only for
         /// display.
         /// </summary>
         public string Addon_poid {get;set;}
         public int Addon_amount { get; set; }
         public string Addon_Cycle { get; set; }
         public string Addon_type { get; set; }
    }

    /// <summary>
    /// Recharge Dto
    /// </summary>
    public class RechargeApiResponse:BaseOutputDto
    {
        public RechargeApiResponseDto data { get; set; }
    }

    /// <summary>
    /// Payload of a recharge request: a transaction id and the URL used to finish payment.
    /// </summary>
    public class RechargeApiResponseDto
    {
        public string Trans_id { get; set; }
        public string Transid_url { get; set; }
    }

    /// <summary>
    /// Recharge initialized dto to return the Request status
    /// </summary>
    public class RechargeInitDto : BaseOutputDto
    {
        /// <summary>
        /// Returns the transaction id
        /// </summary>
        public string Trans_id { get; set; }
        /// <summary>
        /// Trans id url
        /// </summary>
        public string Transid_url { get; set; }
    }
}
