/*
 * Base for result objects: a success flag, and a message that starts as an empty string rather
 * than null.
 */
namespace Talvitec.Model
{
    public class BaseOutputDto
    {
        public bool PostStatus { get; set; }
        public string PostMessage { get; set; } = string.Empty;
    }


}
