/*
 * Extends BaseOutputDto with a single message string.
 */
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class RefreshOk : BaseOutputDto
    {
        public string message { get; set; }
    }
}
