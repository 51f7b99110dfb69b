/*
 * Fields of one complaint request: smart card, type id, call type, sub-type, symptom, service
 * type, message, mobile number, user id and display name. Every field, ids included, is a string.
 */
namespace Talvitec.Model
{
    public class ComplaintManagementInputDto
    {
        public string Smc { get; set; }
        public string TypeID { get; set; }
        public string Fld_CallType { get; set; }
        public string Fld_CallSubType { get; set; }
        public string Fld_Symptom { get; set; }
        public string SVCType { get; set; }
        public string message { get; set; }
        public string My_MobileNo { get; set; }
        public string Auth_User_ID { get; set; }
        public string Auth_Display_Name { get; set; }
    }
}
