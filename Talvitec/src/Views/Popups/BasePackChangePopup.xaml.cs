/*
 * Shows a choice popup for a cart's base pack: cancel, change pack, or change to the MYFTA pack.
 * Each button writes a code into the cart's PackStatus (0, 1 or 2) and broadcasts the same cart
 * object through MessagingCenter. The constructor flag picks the message name:
 * "NavToPackagesFromCurrentSubscription" when set, otherwise "BasePackChanged". Every button
 * closes the popup.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePackChangePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Sent as the message payload itself, so subscribers read the PackStatus set here.
        /// </summary>
        UnsubscribeShoppingCart unsubscribecart;
        bool isNotFromPackages = false;
        public BasePackChangePopup(UnsubscribeShoppingCart cart, bool IsNotFromPackages = false)
        {
            InitializeComponent();
            unsubscribecart = cart;
            isNotFromPackages = IsNotFromPackages;
            ChangeMyFTABtn.IsVisible = true;
            // The MyFTA option is hidden when the cart already holds the MYFTA pack. A null
            // PackageName would throw here.
            if (cart.PackageName.Equals(Constants.MYFTA))
            {
                ChangeMyFTABtn.IsVisible = false;
            }
        }

        private void Cancel_Button_Clicked(object sender, EventArgs e)
        {
            // Status 0 tells "BasePackChanged" subscribers that nothing was chosen.
            unsubscribecart.PackStatus = 0;
            MessagingCenter.Send<App, UnsubscribeShoppingCart>((App)Application.Current, "BasePackChanged", unsubscribecart);

            PopupNavigation.Instance.PopAsync(true);
        }

        private async void ChangePack_Clicked(object sender, EventArgs e)
        {
            if (isNotFromPackages)
            {
                unsubscribecart.PackStatus = 1;
                // In this branch the popup closes before the message is sent, so the navigation
                // handler runs with the popup already gone.
                await PopupNavigation.Instance.PopAsync(true);
                MessagingCenter.Send<App, UnsubscribeShoppingCart>((App)Application.Current, "NavToPackagesFromCurrentSubscription", unsubscribecart);
            }
            else
            {
                unsubscribecart.PackStatus = 1;
                MessagingCenter.Send<App, UnsubscribeShoppingCart>((App)Application.Current, "BasePackChanged", unsubscribecart);
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        private async void ChangeMyFTA_Clicked(object sender, EventArgs e)
        {
            if (isNotFromPackages)
            {
                // Status 2 marks the MyFTA choice. Status 1 is the plain pack change.
                unsubscribecart.PackStatus = 2;
                MessagingCenter.Send<App, UnsubscribeShoppingCart>((App)Application.Current, "NavToPackagesFromCurrentSubscription", unsubscribecart);
                await PopupNavigation.Instance.PopAsync(true);
            }
            else
            {
                unsubscribecart.PackStatus = 2;
                MessagingCenter.Send<App, UnsubscribeShoppingCart>((App)Application.Current, "BasePackChanged", unsubscribecart);
                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
