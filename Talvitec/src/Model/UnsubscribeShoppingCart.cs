/*
 * Defines a SQLite row for the unsubscribe cart. SQLite assigns its ID on insert, and prices, ids
 * and month are kept as strings.
 */
using SQLite;

namespace Talvitec.Model
{
    public class UnsubscribeShoppingCart
    {

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string Price { get; set; }
        public string BasePrice { get; set; }
        public string Poid { get; set; }
        public string Month { get; set; }
        public bool IsBasepack { get; set; }
        public bool IsAlacarte { get; set; }
        /// <summary>
        /// Reads as 0 when not set.
        /// </summary>
        public int PackStatus { get; set; }
        //Package Status 0-Add, 1-unsubscribe
    }
}
