/*
 * Add-on purchase shapes. PurAddonDto collects each add-on's name and result text in an allocated
 * list. AddOnInputDto carries one add-on request with every value, amount included, as text.
 * AddonResultDto holds header text and background, its own allocated list, and success and failure
 * counts as strings.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class PurAddonDto : BaseOutputDto
    {
        public List<AddOnDto> AddOnOutputDtoList { get; set; }

        public PurAddonDto()
        {
            AddOnOutputDtoList = new List<AddOnDto>();
        }
    }


    public class AddOnDto
    {
        public string Addon_Name { get; set; }
        public string Result { get; set; }
    }

    public class AddOnInputDto
    {
        public string Addon_name { get; set; }
        public string Addon_poid { get; set; }
        public string Addon_Cycle { get; set; }
        public string Addon_amount { get; set; }
    }

    public class AddonResultDto
    {
        public string HeaderLabel { get; set; }
        public string HeaderBackground { get; set; }

        public List<AddOnDto> addonlist { get; set; } = new List<AddOnDto>();

        public string SuccessfullAddonCount { get; set; }
        public string FailureAddonCount { get; set; }
    }
}
