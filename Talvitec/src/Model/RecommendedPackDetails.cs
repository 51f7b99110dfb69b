/*
 * Describes one recommended pack with an id, a name, an identifier string, a float rate and a
 * channel count.
 */
namespace Talvitec.Model
{
    public class RecommendedPackDetails : SelectionDto
    {
        public int PackageID { get; set; }
        public string packageName { get; set; }
        public string poid { get; set; }
        public float Pack_rate { get; set; }
        public int No_of_Channels { get; set; }
        /// <summary>
        /// Appends " Channels" with no singular form: 1 gives "1 Channels" and 25 gives "25
        /// Channels".
        /// </summary>
        public string ChannelsCount { get { return No_of_Channels.ToString() + " Channels"; } }
    }
}
