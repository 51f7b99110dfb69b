using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    /// <summary>
    /// Output dto of the transaction history
    /// Used to get the list of transactions 
    /// expected hitTheDataBase as api output is transaction list
    /// </summary>
    public class TransactionHistoryDto : BaseOutputDto
    {
        /// <summary>
        /// Transactions are cached in TransactionJsonString, not as rows.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<TransactionDetailsOutputDto> transactionDetailsOutputDtoList { get; set; }

        public string TransactionJsonString { get; set; }
        /// <summary>
        /// The list starts empty so an empty history needs no null check.
        /// </summary>
        public TransactionHistoryDto()
        {
            transactionDetailsOutputDtoList = new List<TransactionDetailsOutputDto>();
        }
    }
}
