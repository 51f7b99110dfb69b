/*
 * Shows a popup after a password change, whose OK button closes the popup and replaces the app's
 * root page with the landing page.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessChangePasswordPopup : PopupPage
    {
        public SuccessChangePasswordPopup()
        {
            InitializeComponent();
        }

        void ok_Button_Clicked(object sender, EventArgs e)
        {
            OkBtn.IsEnabled = false;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            // Assigning MainPage swaps the application's root page, so earlier pages are no longer
            // the root.
            Application.Current.MainPage = new LandingPage();
            OkBtn.IsEnabled = true;
        }
    }
}
