/*
 * Pairs a PageItem with a list of Xamarin.Forms pages; neither is set by default.
 */
using System.Collections.Generic;
using Talvitec.Common;
using Xamarin.Forms;

namespace Talvitec.Model
{
    public class NavigationPageModel
    {
        public PageItem pageItem { get; set; }
        public IList<Page> pages { get; set; }
    }
}
