/*
 * Draws a badge with text and colors on the native Android toolbar icon that corresponds to a
 * Xamarin.Forms ToolbarItem. A static context given once through Init is shared by every instance,
 * so Init must run before SetBadge.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Talvitec.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Talvitec.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        static Context _context;

        public static void Init(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The Forms item's position in page.ToolbarItems is used as the native menu position, so
        /// both lists are assumed to be in the same order; for example, the third ToolbarItem
        /// badges toolbar.Menu.GetItem(2).
        /// </summary>
        public void SetBadge(Page page, ToolbarItem item, string value,Color backgroundColor,Color textColor)
        {
            var action = new Action(() => {
                var activity = (_context as Android.App.Activity);
                var toolbar = activity.FindViewById(Resource.Id.toolbar) as Android.Support.V7.Widget.Toolbar;
                // A missing toolbar or an empty value leaves the badge unchanged.
                if (toolbar != null &&
                    !String.IsNullOrEmpty(value))
                {
                    var index = page.ToolbarItems.IndexOf(item);

                    // Skips items whose position is past the end of the native menu, such as items
                    // not yet inflated.
                    if (toolbar.Menu.Size() > index)
                    {
                        var menuItem = toolbar.Menu.GetItem(index);

                        BadgeDrawable.SetBadgeText(activity, menuItem, value,backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }
            });

            // Queued on the UI thread, because views may only be changed there.
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
