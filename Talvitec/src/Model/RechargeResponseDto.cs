/*
 * Holds a recharge result and turns its raw status text into what a result screen shows.
 * Payment_status drives IsSuccess, both messages and the colour through substring tests on the
 * trimmed, lowercased text: "0" means success, "2" pending and "1" failed. Any other or empty
 * status counts as pending for the messages and as unsuccessful for the flag and the colour. The
 * transaction id and the cashback each have their own fallback.
 */
using System;

namespace Talvitec.Model
{
    /// <summary>
    /// Set of list recharge response result
    /// Used to get the list of tables from response 
    /// Type for "RESULT-SET1"
    /// </summary>
    public class RechargeResponseDto
    {
        /// <summary>
        /// Used to return the response status
        /// </summary>
        public string Response { get; set; }
        /// <summary>
        /// Returns the id of the transaction
        /// </summary>
        public string Trans_id { get; set; }
        /// <summary>
        /// Substitutes "0" when Trans_id is null or empty, so there is always some id to show.
        /// </summary>
        public string TransactionId
        {
            get
            {
                if (string.IsNullOrEmpty(Trans_id))
                {
                    return "0";
                }
                return Trans_id;
            }
        }
        public string RechargeAmount { get; set; }
        /// <summary>
        /// Returns the smc id
        /// </summary>
        public string Trans_smc { get; set; }
        /// <summary>
        /// Returns the amount
        /// </summary>
        public string Trans_amount { get; set; }
        /// <summary>
        /// Stores whether the payment was success part 1
        /// </summary>
        public string Payment_status { get; set; }
        public string Recharge_status { get; set; }
        public bool IsSuccess
        {
            get
            {
                // Looks for a "0" anywhere in the status rather than testing equality: " 0 " and
                // "10" both count as success, while null, empty or "2" give false.
                if (string.IsNullOrEmpty(Payment_status) ||
                    !Payment_status.ToLower().Trim().Contains("0"))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// The tests run in the order 0, 2, 1 and stop at the first match, so a status holding both
        /// 2 and 1, such as "21", returns the pending text. A status matching no digit also falls
        /// through to pending.
        /// </summary>
        public string ResponseMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(Payment_status))
                {
                    if (Payment_status.ToLower().Trim().Contains("0"))
                    {
                        return "Thank you !\nTransaction Success";
                    }
                    else if (Payment_status.ToLower().Trim().Contains("2"))
                    {
                        return "Transaction Pending";
                    }
                    else if (Payment_status.ToLower().Trim().Contains("1"))
                    {
                        return "Sorry !\nTransaction Failed";
                    }
                }
                return "Transaction Pending";
            }
        }
        /// <summary>
        /// Pairs with ResponseMessage branch for branch, using the same substring tests in the same
        /// order.
        /// </summary>
        public string AdditionalResponseMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(Payment_status))
                {
                    if (Payment_status.ToLower().Trim().Contains("0"))
                    {
                        return "Happy viewing";
                    }
                    else if (Payment_status.ToLower().Trim().Contains("2"))
                    {
                        return "Transaction is getting processed. Kindly wait, we will get back to you shortly.";
                    }
                    else if (Payment_status.ToLower().Trim().Contains("1"))
                    {
                        return "Try again";
                    }
                }

                return "Transaction is getting processed. Kindly wait, we will get back to you shortly.";
            }
        }
        /// <summary>
        /// Returns the first colour only for a status containing "0"; pending, failed, empty and
        /// null all share the second colour.
        /// </summary>
        public string ResponseColor
        {
            get
            {
                if (!string.IsNullOrEmpty(Payment_status) &&
                    Payment_status.ToLower().Trim().Contains("0"))
                {
                    return "#8ED936";
                }
                    
                return "#D93636";
            }
        }

        /// <summary>
        /// Cashback amount
        /// </summary>
        public string Cashback { get; set; }
        public bool IsCashback
        {
            get
            {
                // Only the exact text "0" counts as no cashback, so "0.00" or " 0" make IsCashback
                // true; null and empty make it false.
                if (!string.IsNullOrEmpty(Cashback) && Cashback != "0")
                {
                    return true;
                }
                return false;
            }

        }
    }
}
