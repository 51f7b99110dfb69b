/*
 * Base for selectable items: IsSelected starts false and IsNotSelected starts true, but both are
 * independent settable properties, so nothing keeps them opposite.
 */
namespace Talvitec.Model
{
    public class SelectionDto : BaseOutputDto
    {
        public bool IsSelected { get; set; }
        public bool IsNotSelected { get; set; } = true;
        public bool IsUnSubscribed { get; set; }
    }
}
