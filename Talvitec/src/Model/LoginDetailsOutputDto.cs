/*
 * Customer login profile stored as a SQLite row. It has an auto-increment ID key, account fields
 * as strings, store links and version numbers, and three int flags. The smart card list comes from
 * MultiplesmartcardDto, and the status fields come from BaseOutputDto. Two getters reformat stored
 * yyyy-MM-dd dates as dd-MMM-yyyy for display.
 */
using System;
using SQLite;

namespace Talvitec.Model
{
    public class LoginDetailsOutputDto : MultiplesmartcardDto
    {
        /// <summary>
        /// SQLite assigns ID on insert, so a new row can leave it at 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CUST_SMARTCARD { get; set; }
        public string CUST_CRID { get; set; }
        public string CUST_TYPE { get; set; }
        public string CUST_FNAME { get; set; }
        public string CUST_ADDRESS { get; set; }
        public string CUST_CITY { get; set; }
        public string CUST_STATE { get; set; }
        public string CUST_COUNTRY { get; set; }
        public string CUST_PLAN { get; set; }
        public string CUST_PLAN_AMOUNT { get; set; }
        public string CUST_PLAN_MONTH { get; set; }
        public string CUST_ZIP { get; set; }
        public string CUST_MAIL { get; set; }
        public string CUST_RMN { get; set; }
        public string CUST_STATUS { get; set; }
        public string CUST_EXP { get; set; }
        public string CUST_BAL { get; set; }
        public string Last_Recharge_Date { get; set; }
        public string Wallet_LastUpdate { get; set; }
        public string CUST_ACCOUNT_ADDON { get; set; }
        public string CUST_ACCOUNT_ADDON_COUNT { get; set; }
        public string CUSTOMER_PLAN_TYPE { get; set; }
        /// <summary>
        /// SMARTCARD starts as an empty string, while CUST_SMARTCARD and the other fields start
        /// null.
        /// </summary>
        public string SMARTCARD { get; set; } = string.Empty;
        public string Package_ID { get; set; }
        public string Package_Name { get; set; }
        public string Channel_Count { get; set; }

        public string dateFormat
        {
            get
            {
                if (!string.IsNullOrEmpty(CUST_EXP))
                {
                    // ParseExact takes only the yyyy-MM-dd layout and throws FormatException on
                    // anything else, such as a value with a time part. The output then uses the
                    // current culture, so month 03 shows as its abbreviated name, for example Mar
                    // in English.
                    DateTime result = DateTime.ParseExact(CUST_EXP, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    return result.ToString("dd-MMM-yyyy");
                }
                // A null or empty CUST_EXP gives DateTime.MinValue formatted the same way, not an
                // empty string.
                return default(DateTime).ToString("dd-MMM-yyyy");
            }
        }

        public string LastupdateDate
        {
            get
            {
                if (!string.IsNullOrEmpty(Wallet_LastUpdate))
                {
                    // Same parsing and fallback as dateFormat, but applied to Wallet_LastUpdate; a
                    // malformed value also throws here.
                    DateTime result = DateTime.ParseExact(Wallet_LastUpdate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    return result.ToString("dd-MMM-yyyy");
                }
                return default(DateTime).ToString("dd-MMM-yyyy");
            }
        }

        public string Language_Name { get; set; }
        public string Android_VersionNumber { get; set; }
        public string IOS_VersionNumber { get; set; }
        public string PlayStoreURL { get; set; }
        public string AppStoreURL { get; set; }

        /// <summary>
        /// These flags are ints rather than bools.
        /// </summary>
        public int IsPackDisabled { get; set; }

        public int IsMarketPack { get; set; }

        public int IsChurnPack { get; set; }
    }
}
