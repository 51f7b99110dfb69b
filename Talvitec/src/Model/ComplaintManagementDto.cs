/*
 * Complaint categories held as a nested tree. The result holds service types and SR types; each SR
 * type holds call types, each call type holds sub-types, and each sub-type holds symptoms. Two
 * string fields sit beside the two lists.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class ComplaintManagementDto : BaseOutputDto
    {
        [OneToMany]
        public List<Service_Type> Service_Type { get; set; }
        [OneToMany]
        public List<SR_Type> SR_Type { get; set; }
        public string CMService_TypeListString { get; set; }
        public string CMSR_TypeListString { get; set; }
        /// <summary>
        /// Only the two top-level lists are allocated; Call_Type, Call_SubType and Call_Sympton
        /// have no constructors, so the lower levels may be null and need null checks when walking
        /// down.
        /// </summary>
        public ComplaintManagementDto()
        {
            this.Service_Type = new List<Service_Type>();
            this.SR_Type = new List<SR_Type>();
        }
    }

    /// <summary>
    /// Service_Type has the same id and name shape as SR_Type, but it has no child list.
    /// </summary>
    public class Service_Type
    {
        public string SRID { get; set; }
        public string SRName { get; set; }
    }

    public class SR_Type
    {
        public string SRID { get; set; }
        public string SRName { get; set; }
        public List<Call_Type> Call_Type { get; set; }
    }

    public class Call_Type
    {
        public string CallID { get; set; }
        public string CallName { get; set; }
        public List<Call_SubType> Call_SubType { get; set; }
    }

    public class Call_SubType
    {
        public string CallSubID { get; set; }
        public string CallSubName { get; set; }
        public List<Call_Sympton> Call_Sympton { get; set; }
    }
    public class Call_Sympton
    {
        public string CallSymID { get; set; }
        public string CallSymName { get; set; }
    }

}
