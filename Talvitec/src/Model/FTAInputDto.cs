/*
 * Request carrying a smart card, a button type and a list of channels, each with a logo, poid,
 * name and status as strings.
 */
using System.Collections.Generic;

namespace Talvitec.Model
{
    public class FTAInputDto
    {
        public string Smartcard { get; set; }
        public string ButtonType { get; set; }
        public List<FTAChannelsList> fTAChannels { get; set; }
        /// <summary>
        /// Allocated so that channels can be added without a null check.
        /// </summary>
        public FTAInputDto()
        {
            this.fTAChannels = new List<FTAChannelsList>();
        }
    }
    public class FTAChannelsList
    {
        public string Logo { get; set; }
        public string ChannelPoid { get; set; }
        public string ChannelName { get; set; }
        public string ChannelStatus { get; set; }
    }
}
