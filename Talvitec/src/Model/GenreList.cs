/*
 * One genre with its id, name and channel list; the constructor allocates the list, so a genre
 * with no channels has an empty list rather than null.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Talvitec.Model
{
    public class Genrelist
    {
        public int GenreId { get; set; }
        public string GenreName { get; set; }
        public List<ChannelDetail> Channels { get; set; }

        public Genrelist()
        {
            this.Channels = new List<ChannelDetail>();
        }
    }
}
