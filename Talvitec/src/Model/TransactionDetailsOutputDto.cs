using System;
using System.Globalization;

namespace Talvitec.Model
{
    /// <summary>
    /// One history entry; the date getters all parse RecDate on every read.
    /// </summary>
    public class TransactionDetailsOutputDto
    {
        /// <summary>
        /// DateTime when the trasaction is created;
        /// Format is dd-MM-yyyy hh:mm:ss tt;
        /// example: 01-07-2018 10:18:43 AM
        /// </summary>
        public string RecDate { get; set; }
        /// <summary>
        /// Should be 0.0 for subscribed packages
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// Credit and Debit are separate strings; the Visible flags are set by the caller, not
        /// derived.
        /// </summary>
        public string Description { get; set; }
        public string Tnxid { get; set; }
        public int RESULTS_ID { get; set; }
        public string DEVICE_ID { get; set; }
        /// <summary>
        /// Payment Amount recived
        /// </summary>
        public string Credit { get; set; }
        /// <summary>
        /// Payment Amount paid
        /// </summary>
        public string Debit { get; set; }

        /// <summary>
        /// DateTime returned after parsing from RecDate
        /// </summary>
        public DateTime TransactionDateTime
        {
            get
            {
                // Needs a 12-hour clock with AM/PM; null RecDate throws ArgumentNullException and
                // a 24-hour time throws FormatException.
                return DateTime.ParseExact(RecDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Formatted transaction date in dd MMM format
        /// </summary>
        public string TransactionDate
        {
            get
            {
                // Month name follows the current culture, e.g. "01 Jul".
                return TransactionDateTime.ToString("dd MMM");
            }
        }
        /// <summary>
        /// Formatted year of the transaction in yyyy format
        /// </summary>
        public string TransactionYear
        {
            get
            {
                return TransactionDateTime.ToString("yyyy");
            }
        }

        /// <summary>
        /// Formatted time fromthe date time in hh:mm tt format
        /// example: 10:18 AM
        /// </summary>
        public string TransactionTime
        {
            get
            {
                return TransactionDateTime.ToString("hh:mm tt");
            }
        }

        /// <summary>
        /// Used to hide or unhide the debit lable or grid
        /// </summary>
        public bool DebitisVisible { get; set; }
        /// <summary>
        /// Used to hide or unhide the Credit lable or grid
        /// </summary>
        public bool CreditisVisible { get; set; }
    }
}
