/*
 * Cart request item: an add-on id, its cycle as a whole number, and a type string.
 */
using System;

namespace Talvitec.Model
{
    public class CartInputDto
    {
        public int Addon_id { get; set; }
        public int Addon_cycle { get; set; }
        public string Type { get; set; }
    }
}
