/*
 * Plain product record with an integer id, a name, a float cost and a description.
 */
namespace Talvitec.Model
{
    public class ProductsDto
    {
        public int IPRODUCTID { get; set; }
        public string DPRODUCTNAME { get; set; }
        public float DPRODUCTCOST { get; set; }
        public string DPRODUCTDESCRIPTION { get; set; }
    }
}
