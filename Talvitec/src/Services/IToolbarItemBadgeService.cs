using Xamarin.Forms;

namespace Talvitec.Services
{
    public interface IToolbarItemBadgeService
    {
        /// <summary>
        /// The value is text, so the caller formats any count before passing it.
        /// </summary>
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
