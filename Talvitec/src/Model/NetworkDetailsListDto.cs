/*
 * List of networks in a [OneToMany] list that is allocated empty, plus a separate string. Each
 * NetworkDetails has an id, name, priority and package count, an expand flag that picks an icon
 * name, and search flag and text.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class NetworkDetailsListDto : BaseOutputDto
    {
        [OneToMany]
        public List<NetworkDetails> NetworkDetailsList { get; set; }
        public string NetworkJsonString { get; set; }
        public NetworkDetailsListDto()
        {
            this.NetworkDetailsList = new List<NetworkDetails>();
        }
    }
    public class NetworkDetails
    {
        public int NetworkID { get; set; }
        public string NetworkName { get; set; }
        public int Priority { get; set; }
        public int Noofpackages { get; set; }
        public bool isVisible { get; set; }
        /// <summary>
        /// Same mapping as GenreDetails.selectedIcon: isVisible true gives "ic_minus.png", and
        /// false gives "ic_plus.png".
        /// </summary>
        public string selectedIcon
        {
            get
            {
                if (isVisible)
                {
                    return "ic_minus.png";
                }
                else
                {
                    return "ic_plus.png";
                }
            }
        }

        public bool isSearchEnabled { get; set; }
        public string SearchString { get; set; }
    }
}
