/*
 * Extends BaseOutputDto with a message and a TAT string.
 */
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class StatusOk : BaseOutputDto
    {
        public string message { get; set; }
        public string TAT { get; set; }
    }
}
