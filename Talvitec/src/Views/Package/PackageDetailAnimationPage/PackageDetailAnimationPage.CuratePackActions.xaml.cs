/*
 * Handles the curated-pack buttons on the package detail page (add, renew, unselect, delete and
 * undo delete), along with page sizing and the back button. Each button handler reads the tapped
 * AddOnDetail from the button's BindingContext and builds a cart record from it. The remove and
 * undo handlers look that record up in the local database, delete the match, clear the item's flag
 * and rebind OuterStackLayout so the view redraws. Adding a pack first checks the cart for a base
 * pack. It then takes the page's shared IsInBusyState flag, loader and two select buttons while it
 * opens the free-to-air page, a recommended-pack price popup or a bouquet recharge popup; renew
 * reruns that add path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.PackageDetailAnimationPage
{
    public partial class PackageDetailAnimationPage : ContentPage
    {
        /// <summary>
        /// Removes a non-base pack from the unsubscribe cart, undoing an earlier removal. The
        /// stored row is found by matching a record built from the tapped item. Only when a row
        /// exists is it deleted and IsInUnsubscribeCart cleared; otherwise a retry toast is shown
        /// and the flag is left as it was.
        /// </summary>
        private async void UndeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var button = (ImageButton)sender;
                var curItem = (AddOnDetail)button.BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = curItem.PackageName,
                    PackageId = curItem.PackageId.ToString(),
                    Poid = curItem.Poid,
                    Price = curItem.PackageNewPrice.ToString(),
                    Month = curItem.Month,
                    IsBasepack = false
                };
                UnsubscribeShoppingCart info = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                if (info != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(info);
                    curItem.IsInUnsubscribeCart = false;
                    // Clearing the binding context before setting the same item again makes the
                    // layout re-read every binding, because assigning the unchanged object alone
                    // would not count as a change.
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = curItem;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            catch (Exception ex)
            {

                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }


        }

        /// <summary>
        /// Offers the tapped curated pack for purchase or recharge, but only when no shopping cart
        /// item is a base pack.
        /// </summary>
        private async void AddCuratePackButton_Clicked(object sender, EventArgs e)
        {
            // Set only by the call that takes the busy flag. The catch block then resets the
            // loader, buttons and flag only for the call that changed them, not for a tap that
            // arrived while another was running.
            bool ownsBusyState = false;
            try
            {
                var button = (ImageButton)sender;
                var curItem = (AddOnDetail)button.BindingContext;
                bool answer = false;
                // The cart is read once here and used only for the base-pack check below.
                var shoppingCart = App.Database.Cart_GetAllCartItems();
                // The database read runs before any busy indicator is shown.
                var currentPacks = await App.Database.GetSubscriptionDetails();
                // The stored record keeps its subscriptions as a JSON string, so the list is
                // filled from that string before it is checked.
                if (currentPacks != null && !string.IsNullOrEmpty(currentPacks.SubscriptionListString))
                {
                    currentPacks.subscriptionlist =
                        JsonConvert.DeserializeObject<List<SubscriptionDetails>>(currentPacks.SubscriptionListString);
                }

                // When nothing is stored, or the stored list is empty, the details are fetched
                // from the server using the smartcard saved in preferences. Offline, an empty DTO
                // is used with a toast, and the flow still continues.
                if (currentPacks == null || !currentPacks.subscriptionlist.Any())
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        currentPacks = await _packagesAPIService
                            .GetSubscriptionDetails(Preferences.Get("smartcard", ""));
                    }
                    else
                    {
                        currentPacks = new SubscriptionDetailsDto();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }

                // Both of the first two branches only require that no cart item be a base pack, so
                // answer is true exactly when no cart item has IsBasepack, whether or not the pack
                // is already owned. Example: a cart holding one base pack leads to the alert and
                // nothing else.
                if (currentPacks.subscriptionlist.Any(a => a.PackageID == curItem.PackageId.ToString())
                    && shoppingCart.Any(a => a.IsBasepack) == false)
                {
                    answer = true;
                }
                else if (shoppingCart.Any(a => a.IsBasepack) == false)
                {
                    answer = true;
                }
                else
                {
                    answer = false;
                    await Application.Current.MainPage.DisplayAlert("Alert !",
                        "Subscriber is allowed to select one pack from Curated Packs", "Ok");
                }

                if (answer == true)
                {
                    // Keeps the tapped item in BindingObject before any route is chosen.
                    BindingObject = curItem;
                    // A tap that arrives while the page is busy does nothing and shows no message.
                    if (!IsInBusyState)
                    {
                        IsInBusyState = true;
                        ownsBusyState = true;
                        selectButton2.IsEnabled = false;
                        selectButton.IsEnabled = false;
                        await Task.Run(() =>
                        {
                            ProgressBarLoader.SetBusyStateOn("Loading");
                        });
                        // For SD customers no popup or page opens; the loader is turned off and an
                        // upgrade alert is shown instead.
                        if (!SDcustomer)
                        {
                            // This route uses the page's own addOnDetailsList and smartCard field,
                            // not the tapped item, to load the free-to-air channel list.
                            if (addOnDetailsList.PackageName.Equals(Constants.MYFTA))
                            {
                                var responce = new PackChannelsListDto();
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    // The API call runs on a background task that is awaited, so
                                    // responce holds the result before it is read below.
                                    await Task.Run(async () =>
                                    {
                                        var PackChannelsList = await _packagesAPIService.GetFTAPackChannelDetailsList(addOnDetailsList.PackageId.ToString(),
                                           addOnDetailsList.PackageName, smartCard);
                                        responce= PackChannelsList;
                                    });
                                }
                                else
                                {
                                    await Task.Run(async () =>
                                    {
                                        responce = await App.Database.GetMyFTaChannelDetails();
                                    });
                                    // When offline with no stored channel data, this path resets
                                    // the loader, buttons and busy flag itself before returning,
                                    // because the shared reset at the end is skipped.
                                    if (responce == null)
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                        selectButton.IsEnabled = true;
                                        selectButton2.IsEnabled = true;
                                        IsInBusyState = false;
                                        return;
                                    }
                                }
                                
                                if (responce.PostStatus == true)
                                {
                                    if (!string.IsNullOrEmpty(responce.GenreJsonString))
                                    {
                                        // The stored genre JSON is a list of channel-list DTOs,
                                        // and only the first entry's genres are used. The page
                                        // opens only when that string is present; otherwise the
                                        // loader is turned off.
                                        responce.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(responce.GenreJsonString).FirstOrDefault().Genres;
                                        MyFTAPackageDetailAnimationPage packageDetailAnimation = new MyFTAPackageDetailAnimationPage(new AddOnDetail
                                        {
                                            PackageName = addOnDetailsList.PackageName,
                                            AddonChannelCount = ChannelsCount,
                                            PackageNewPrice = Convert.ToDouble(PackageNewPrice.Text),
                                            Genres = responce.Genres
                                        }, IsBasePlanNavigation,false);
                                        // The loader is turned off before the modal page is
                                        // pushed, so it does not stay over the new page.
                                        ProgressBarLoader.SetBusyStateOff();

                                        await Navigation.PushModalAsync(packageDetailAnimation);
                                    }
                                    else
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                    }
                                }
                                else
                                {
                                    // When PostStatus is false, the server's own message is shown
                                    // as the toast.
                                    DependencyService.Get<IMessage>().ToastMessage(responce.PostMessage);
                                    ProgressBarLoader.SetBusyStateOff();

                                }
                            }
                            else if ((addOnDetailsList.IsRecommendedPackNavigation))
                            {
                                switch (Connectivity.NetworkAccess)
                                {
                                    case NetworkAccess.Internet:
                                        RecommendedPackPriceListDto recommendedPackPriceList =
                                            new RecommendedPackPriceListDto();
                                        // The price list is requested by the pack name shown in
                                        // the PackName label.
                                        recommendedPackPriceList = await _homeAPIService.GetRecommendedPacksLDRListAsync(PackName.Text);

                                        if (recommendedPackPriceList.PostStatus == true)
                                        {
                                            if (recommendedPackPriceList.RecommendedPackPriceList != null && recommendedPackPriceList.RecommendedPackPriceList.Count > 0)
                                            {
                                                // Rates are parsed with the invariant culture, so
                                                // "149.50" gives 149.5 even on a device that writes
                                                // decimals with a comma. Each row's Poid is carried
                                                // over unchanged.
                                                addOnDetailsList.Pricelist =
                                                    recommendedPackPriceList.RecommendedPackPriceList.Select(a => new PriceListDto
                                                    {
                                                        PriceDescription = a.PriceDescription,
                                                        PackagePrice = float.Parse(a.Pack_rate,
                                                            System.Globalization.CultureInfo.InvariantCulture
                                                                .NumberFormat),
                                                        PackageTotalPrice = float.Parse(a.PackageTotalPrice,
                                                            System.Globalization.CultureInfo.InvariantCulture
                                                                .NumberFormat),
                                                        Poid = a.Poid

                                                    }).ToList();
                                                // The popup takes the package id and Poid from
                                                // adddetails rather than from the tapped item.
                                                await PopupNavigation.Instance.PushAsync(new RechargePopup(PackName.Text, addOnDetailsList.Pricelist, false,adddetails.PackageId.ToString(),adddetails.Poid),
                                                    true);
                                                ProgressBarLoader.SetBusyStateOff();

                                            }

                                            else
                                            {
                                                ProgressBarLoader.SetBusyStateOff();
                                            }

                                            // Leaves the switch whether or not any price rows came
                                            // back. With an empty list no popup opens and the
                                            // loader is turned off above.
                                            break;
                                        }
                                        else
                                        {
                                            DependencyService.Get<IMessage>().ToastMessage(recommendedPackPriceList.PostMessage);
                                            ProgressBarLoader.SetBusyStateOff();
                                        }

                                        break;
                                    // Any network state other than full internet access, such as
                                    // Local or None, ends here with a toast.
                                    default:
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                        ProgressBarLoader.SetBusyStateOff();
                                        break;
                                }
                            }
                            else
                            {

                                // Default route: a recharge popup for a bouquet built from the
                                // tapped item and the page's price list. The customer type comes
                                // from preferences and is upper-cased, giving an empty string when
                                // it is not set.
                                var bouquetdetails = new TalvitecBouquetsDto
                                {
                                    PackageName = curItem.PackageName,
                                    PackageId = curItem.PackageId.ToString(),
                                    Poid = curItem.Poid,
                                    listprice = addOnDetailsList.Pricelist
                                };
                                await PopupNavigation.Instance.PushAsync(new RechargePopup(bouquetdetails, Preferences.Get("Customer_Type", "").ToUpper()),
                                    true);
                                ProgressBarLoader.SetBusyStateOff();
                            }
                        }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            await DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"),resourceManager.GetString("Click_Ok"));

                        }

                        // This shared reset runs after every route that completes, which is every
                        // route except the early offline return above.
                        selectButton.IsEnabled = true;
                        selectButton2.IsEnabled = true;
                        IsInBusyState = false;
                    }

                }


            }
            catch (Exception ex)
            {
                if (ownsBusyState)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    selectButton.IsEnabled = true;
                    selectButton2.IsEnabled = true;
                    IsInBusyState = false;
                }
                // The retry toast appears for any exception, including when this call never took
                // the busy state.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }


        }

        /// <summary>
        /// Removes the tapped pack from the shopping cart. Cycle is also stored as JSON in the
        /// record used to find the matching row. Unlike the undo handlers, this one clears IsInCart
        /// and refreshes the view even when no row matched, and then shows a retry toast.
        /// </summary>
        private async void UnselectCuratePackButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var button = (ImageButton)sender;
                var curItem = (AddOnDetail)button.BindingContext;
                ShoppingCart cart = new ShoppingCart()
                {
                    PackageName = curItem.PackageName,
                    Price = Convert.ToString(curItem.PackageNewPrice),
                    PackageId = Convert.ToString(curItem.PackageId),
                    Poid = Convert.ToString(curItem.Poid),
                    BasePrice = curItem.baseprice,
                    Cycle = curItem.Cycle,
                    CycleJsonString = JsonConvert.SerializeObject(curItem.Cycle),
                    Month = curItem.Month
                };
                var item = App.Database.Cart_GetRemovingPack(cart);

                if (item != null)
                {
                    await App.Database.Cart_DeletePackage(item);
                    curItem.IsInCart = false;
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = curItem;
                }
                else
                {
                    curItem.IsInCart = false;
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = curItem;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            catch (Exception ex)
            {

                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }


        }

        /// <summary>
        /// Reruns the add handler with the same sender, so the same BindingContext item goes
        /// through the same checks. The call is not awaited, so this method returns immediately.
        /// </summary>
        private void RenewewCuratePackButton_Clicked(object sender, EventArgs e)
        {
            AddCuratePackButton_Clicked(sender, e);
        }

        /// <summary>
        /// Starts a base-pack change by building a record with IsBasepack true and showing
        /// BasePackChangePopup without animation. It then drops this page's month-tap subscription
        /// and closes the modal page.
        /// </summary>
        private async void DeleteCuratePackButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var button = (ImageButton)sender;
                var curItem = (AddOnDetail)button.BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = curItem.PackageName,
                    PackageId = curItem.PackageId.ToString(),
                    Poid = curItem.Poid,
                    Price = curItem.PackageNewPrice.ToString(),
                    Month = curItem.Month,
                    IsBasepack = true,
                    
                };
                // Both tasks run on the main thread: the popup push finishes before the modal
                // pop starts, and both are awaited so their errors reach the catch below.
                Task task1 = Device.InvokeOnMainThreadAsync(async () =>
                            {

                                await
                                    PopupNavigation.Instance.PushAsync(new BasePackChangePopup(cart, false), false);
                            });
                await task1;
                Task task2 = Device.InvokeOnMainThreadAsync(async () =>
                  {
                      // Unsubscribing before the page closes means OnPackageDetailMonthTapClicked
                      // messages from App are no longer delivered to it.
                      MessagingCenter.Unsubscribe<App, AddOnDetail>(Application.Current, "OnPackageDetailMonthTapClicked");
                      await Navigation.PopModalAsync();

                  });
                await task2;
            }
            catch (Exception ex)
            {

                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Works like UndeleteButton_Clicked, except the record it matches is a base pack
        /// (IsBasepack true).
        /// </summary>
        private async void UndeleteCuratePackButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var button = (ImageButton)sender;
                var curItem = (AddOnDetail)button.BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = curItem.PackageName,
                    PackageId = curItem.PackageId.ToString(),
                    Poid = curItem.Poid,
                    Price = curItem.PackageNewPrice.ToString(),
                    Month = curItem.Month,
                    IsBasepack = true,
                   
                };
                UnsubscribeShoppingCart info = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                if (info != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(info);
                    curItem.IsInUnsubscribeCart = false;
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = curItem;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            catch (Exception ex)
            {

                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }


        }

        /// <summary>
        /// On every layout pass, stores the allocated size in _width and _height and stretches
        /// OuterStackLayout to the full page width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            _width = width;
            _height = height;
            OuterStackLayout.WidthRequest = width;
        }

        /// <summary>
        /// Returning true stops the platform's default back handling. BackButtonPressed is started
        /// without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        /// <summary>
        /// An open popup is closed first. Only when the popup stack is empty does a back press
        /// close this modal page, without animation.
        /// </summary>
        public async Task BackButtonPressed()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync(false);
            }
        }
    }
}
