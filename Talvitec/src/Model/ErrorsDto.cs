/*
 * Holds one error message string.
 */
namespace Talvitec.Model
{
    public class ErrorsDto
    {
        public string message { get; set; }
    }
}
