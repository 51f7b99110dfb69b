/*
 * Lists states as StateDto entries, whose id, contact number and state name are all strings. They
 * are held in a cascading one-to-many child list that the constructor starts empty.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class StateListDto : BaseOutputDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<StateDto> stateDtos { get; set; }
        public string stateJsonString { get; set; }
        public StateListDto()
        {
            stateDtos = new List<StateDto>();
        }
    }

    public class StateDto
    {
        public string fld_id { get; set; }
        public string fld_contact_no { get; set; }
        public string fld_state { get; set; }
    }
}
