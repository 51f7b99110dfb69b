using System;

namespace Talvitec.Common
{
    public class PageItem
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public string Tag { get; set; }

        public Type PageType { get; set; }

        public NavAction Action { get; set; }
    }

    /// <summary>
    /// LogOut marks a menu entry whose Action is handled, not just PageType.
    /// </summary>
    public enum NavAction
    {
        None, LogOut
    }

}
