/*
 * Defines a cart row for SQLite, whose ID the library assigns on insert because of PrimaryKey and
 * AutoIncrement, and a plain name, description and price record in ShoppingCartDto. Ids, prices
 * and month are all strings. Each cart row also carries two cycle lists, marked as cascading
 * one-to-many relations, next to their own string fields.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
namespace Talvitec.Model
{
    public class ShoppingCart : SelectionDto
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string Month { get; set; }
        public string Price { get; set; }
        public string BasePrice { get; set; }
        public string Poid { get; set; }
        public bool IsBasepack { get; set; }
        public bool IsAlacarte { get; set; }
        public string CycleJsonString { get; set; }
        public string BasePackCycleJsonString { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]//Created to store in SQLite
        public List<string> Cycle { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]//Created to store in SQLite
        public List<ByMonthDetails> BasePackCycle { get; set; }
        public ShoppingCart()
        {
            // Both cycle lists start empty so callers can add to them without null checks.
            Cycle = new List<string>();
            BasePackCycle= new List<ByMonthDetails>();
        }
    }

    public class ShoppingCartDto
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
    }
}
