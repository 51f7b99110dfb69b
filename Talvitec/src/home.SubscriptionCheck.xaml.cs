/*
 * Decides what a tap on the current-pack control opens, based on the subscription state of the
 * smartcard number stored in preferences. It first asks the packages API for subscription details
 * and opens the current-subscription page if that call succeeds with at least one entry. Otherwise
 * it uses the flags in the stored login record. For an inactive user who is on neither an offer
 * nor a market pack, the user's previous add-ons are loaded into the local cart and the summary
 * page opens. Offer-pack users and all remaining cases get a popup, after a "NavToPackages"
 * handler is registered that opens the package list.
 */
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Views.Home;
using Talvitec.Views.Popups;
using Talvitec.Views.Shoppingcart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec
{
    public partial class home : ContentPage
    {
        private async void CurrentPack_Tapped(object sender, EventArgs e)
        {
            // Reads the stored login record, then passes its package id and name along with the
            // whole record, because the check also needs its churn, market and disabled flags.
            var loginDetailOutput = await App.Database.GetLoginDetails();
            await SubscriptionCheckAsync(loginDetailOutput.Package_ID, loginDetailOutput.Package_Name, loginDetailOutput);
        }

        private async Task SubscriptionCheckAsync(string PackageId, string PackageName, LoginDetailsOutputDto loginDetailOutput)
        {
            // The smartcard number comes from preferences and defaults to an empty string if none
            // was saved.
            var detailsDto = await _packagesAPIService.GetSubscriptionDetails(Preferences.Get("smartcard", ""));
            // Both the post status and a non-empty list are required. A successful call with no
            // entries falls through to the login-flag checks.
            if (detailsDto.PostStatus == true && detailsDto.subscriptionlist.Any())
            {
                MainThread.BeginInvokeOnMainThread(() => this.Navigation.PushModalAsync(new CurrentSubscription()));
            }
            else
            {
                // This branch runs only when both package fields are non-empty, neither the churn
                // nor the market flag is set, and the disabled flag is exactly 1.
                if (!string.IsNullOrEmpty(PackageId) && !string.IsNullOrEmpty(PackageName) && loginDetailOutput.IsChurnPack == 0 && loginDetailOutput.IsMarketPack == 0 && loginDetailOutput.IsPackDisabled == 1) //Inactive
                {
                    List<ShoppingCart> cartData = new List<ShoppingCart>();
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        var detailsDto1 = new SubscriptionDetailsDto();
                        // The loader is switched on before the inactive-user API call and off
                        // after it. The call itself is awaited inside Task.Run.
                        await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                        await Task.Run(async () =>
                        {
                            detailsDto1 = await _packagesAPIService.InactiveUserSubscriptioDetail(Preferences.Get("smartcard", ""));
                        });
                        await Task.Run(() => { ProgressBarLoader.SetBusyStateOff(); });
                        if (detailsDto1.PostStatus == true)
                        {
                            foreach (var item in detailsDto1.subscriptionlist)
                            {
                                // A null cycle becomes an empty string before formatting. "0"
                                // becomes "Unlimited", "1" becomes "1 month" and "3" becomes "3
                                // months". An empty cycle ends up as " months".
                                item.Addon_Cycle = (item.Addon_Cycle == null) ? "" : item.Addon_Cycle;
                                if (item.Addon_Cycle == "0")
                                {
                                    item.Addon_Cycle = "Unlimited";
                                }
                                else
                                {
                                    item.Addon_Cycle = item.Addon_Cycle + (item.Addon_Cycle.Equals("1") ? " month" : " months");
                                }
                                cartData.Add(new ShoppingCart
                                {
                                    PackageName = item.Addon_Name,
                                    PackageId = item.PackageID,
                                    Price = item.Addon_Amount,
                                    Month = item.Addon_Cycle,
                                    Poid = item.Addon_Poid,
                                    IsAlacarte = (item.Addon_type == "Bouquet" ? 0 : 1) == 1
                                });
                            }
                            if (cartData.Count > 0)
                            {
                                // Existing cart items are deleted before the rebuilt items are
                                // saved, so the cart afterwards holds only the add-ons returned
                                // here.
                                await App.Database.Cart_DeleteAllCartItems();
                                foreach (var item in cartData)
                                {
                                    await App.Database.Cart_SavePackge(item);
                                }
                                // The flag is stored as the string "true" right before the summary
                                // page is pushed.
                                Preferences.Set("IsQuickRecharge", "true");
                                Device.BeginInvokeOnMainThread(async () => await Navigation.PushModalAsync(new SummaryPage()));
                            }
                            else
                            {
                                // Unsubscribing first means repeated taps do not add another
                                // handler. After this, a "NavToPackages" message sent by the App
                                // instance pushes the package list.
                                MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages");
                                MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages", (sender2) =>
                                {
                                    Device.BeginInvokeOnMainThread(() => Navigation.PushAsync(new Views.Package.ViewPackage.ViewPackage()));
                                });
                                var popupPage = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                            }
                        }
                        else
                        {
                            // A failed inactive-user lookup shows the same inactive warning popup
                            // as an empty result does.
                            MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages");
                            MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages", (sender2) =>
                            {
                                Device.BeginInvokeOnMainThread(() => Navigation.PushAsync(new Views.Package.ViewPackage.ViewPackage()));
                            });
                            var popupPage = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                            await PopupNavigation.Instance.PushAsync(popupPage, true);
                        }
                        await Task.Run(() => { ProgressBarLoader.SetBusyStateOff(); });
                    }
                    else
                    {
                        // With no internet access, only a toast is shown and nothing is navigated.
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
                else if (loginDetailOutput.IsChurnPack == 1 || loginDetailOutput.IsMarketPack == 1)
                {
                    MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages");
                    MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages", (sender2) =>
                    {
                        Navigation.PushAsync(new Views.Package.ViewPackage.ViewPackage());
                    });
                    var popupPage = new InActiveAndForceUpdatePopup(resourceManager.GetString("OfferPack"), resourceManager.GetString("ActiveOfferPack"), "bt_ok.png");
                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                }
                else
                {
                    MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages");
                    MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "NavToPackages", (sender2) =>
                    {
                        Navigation.PushAsync(new Views.Package.ViewPackage.ViewPackage());
                    });
                    var popupPage = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                }
            }

        }
    }
}
