/*
 * Extends BaseOutputDto with an integer status, which is zero unless set.
 */
namespace Talvitec.Model
{
    public class UnsubscribeResponse:BaseOutputDto
    {
        public int status { get; set; }
    }
}
