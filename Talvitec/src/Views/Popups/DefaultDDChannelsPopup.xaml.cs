/*
 * Shows a popup page whose XAML is compiled at build time; its OK handler closes it by popping the
 * shared popup navigation stack.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultDDChannelsPopup : PopupPage
    {
        public DefaultDDChannelsPopup()
        {
            InitializeComponent();
        }
        private void ok_Button_Clicked(object sender, EventArgs e)
        {
            // Pops whichever popup is topmost, which is this page only when nothing was pushed
            // above it.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
