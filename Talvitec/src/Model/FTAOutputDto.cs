/*
 * Result holding the BaseOutputDto fields and a status string.
 */
using Xamarin.Forms;

namespace Talvitec.Model
{
    public class FTAOutputDto : BaseOutputDto
    {
        public string status { get; set; }
    }
}
