/*
 * Describes one store's contact record on top of BaseOutputDto: company, a person's first and last
 * name, two address lines, city, state, country, and mobile and contact numbers, all as strings.
 */
namespace Talvitec.Model
{
    public class SunShineStoreOutputDto : BaseOutputDto
    {
        public string fld_id { get; set; }
        public string fld_company { get; set; }
        public string fld_address1 { get; set; }
        public string fld_mobile { get; set; }
        public string fld_firstname { get; set; }
        public string fld_lastname { get; set; }
        public string fld_address2 { get; set; }
        public string fld_city { get; set; }
        public string fld_state { get; set; }
        public string fld_country { get; set; }
        
        public string fld_contact_no { get; set; }
    }

}
