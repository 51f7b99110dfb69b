/*
 * Complaint result: BaseOutputDto status and PostMessage, plus a separate message string.
 */
namespace Talvitec.Model
{
    public class ComplaintManagementOutputDto : BaseOutputDto
    {
        public string message { get; set; }
    }
}
