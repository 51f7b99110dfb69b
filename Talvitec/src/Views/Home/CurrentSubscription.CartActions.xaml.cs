/*
 * Handles the cart actions on the current-subscription page. These cover adding packs to the
 * shopping cart through cycle popups, queuing subscribed packs for removal in a separate
 * unsubscribe cart, undoing those removals, and opening pack details. Both carts are read from and
 * written to App.Database. After each change, the visible active or inactive list is rebound
 * through setCartBadge, which re-reads both carts and sets each pack's IsInCart and
 * IsInUnsubscribeCart flags. CheckMYFTA recomputes the "MyFtaSelected" preference from the login
 * details and the cart's base pack, and addButton_Clicked uses that preference to refuse bouquet
 * packs.
 */
namespace Talvitec.Views.Home
{
    using Newtonsoft.Json;
    using Rg.Plugins.Popup.Services;
    using Talvitec.Common;
    using Talvitec.Model;
    using Talvitec.Resource;
    using Talvitec.Services;
    using Talvitec.Views.Package.PackageDetailAnimationPage;
    using Talvitec.Views.Package.ViewPackage;
    using Talvitec.Views.Popups;
    using Talvitec.Views.Shoppingcart;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Resources;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class CurrentSubscription : ContentPage
    {
        #region Events
        /// <summary>
        /// Undoes a queued removal for the tapped pack. For a base pack, and only after the user
        /// confirms, it clears the base-pack entry from both the cart and the unsubscribe cart, so
        /// a replacement choice and the removal are dropped together. For any other pack, only the
        /// matching unsubscribe entry is deleted.
        /// </summary>
        async void UndeleteButton_Clicked(object sender, EventArgs e)
        {
            // The sender must be an ImageButton whose BindingContext is an AddOnDetail, otherwise
            // these casts throw.
            var button = (ImageButton)sender;
            var obj = (AddOnDetail)button.BindingContext;

            if (obj.IsBasepack)
            {
                var mainSettings = Application.Current.MainPage;
                var Answer = await mainSettings.DisplayAlert("Alert !", "You are requested to cancel deletion of pack, Kindly confirm", "Confirm", "Cancel");
                if (Answer)
                {
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    await Task.Run(() =>
                    {
                    });
                    var UnsubscribeClearCart = App.Database.Cart_GetAllCartItems();
                    var UnsubscribeCartList = App.Database.UnsubscribeCart_GetAllCartItems();
                    // Only the first base-pack entry found in each cart is deleted, and a cart
                    // with no base pack is left untouched.
                    if (UnsubscribeClearCart.FirstOrDefault(a => a.IsBasepack != false) != null)
                    {
                        await App.Database.Cart_DeletePackage(UnsubscribeClearCart.FirstOrDefault(a => a.IsBasepack != false));
                    }
                    if (UnsubscribeCartList.FirstOrDefault(a => a.IsBasepack != false) != null)
                    {
                        await App.Database.UnsubscribeCart_DeletePackage(UnsubscribeCartList.FirstOrDefault(a => a.IsBasepack != false));
                    }

                    // Only a list that is currently shown is rebound here; a hidden list gets
                    // fresh badges when its plus handler expands it.
                    if (Activelist.IsVisible)
                    {
                        Activelist.ItemsSource = setCartBadge(ActiveList);
                    }

                    if (Inactivelist.IsVisible)
                    {
                        Inactivelist.ItemsSource = setCartBadge(InactiveList);
                    }
                    // The base pack has just left the cart, so the MY FTA preference is recomputed
                    // before the loader is turned off.
                    CheckMYFTA();
                    ProgressBarLoader.SetBusyStateOff();
                }
            }
            else
            {
                // Built with the same fields as the non-base entry that DeleteButton_Clicked saves
                // (Month "1 Month", IsBasepack false), and used as the key to look up the stored
                // removal.
                var item = new UnsubscribeShoppingCart() { PackageName = obj.PackageName, PackageId = obj.PackageId.ToString(), Poid = obj.Poid, Price = obj.PackageNewPrice.ToString(), Month = "1 Month", IsBasepack = false };
                var UnsubscribeCartItems = App.Database.UnsubscribeCart_GetRemovingPack(item);
                if (UnsubscribeCartItems != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(UnsubscribeCartItems);

                    if (Activelist.IsVisible)
                    {
                        Activelist.ItemsSource = setCartBadge(ActiveList);
                    }

                    if (Inactivelist.IsVisible)
                    {
                        Inactivelist.ItemsSource = setCartBadge(InactiveList);
                    }
                }
                else
                {
                    // Reached when no stored removal was returned for this pack.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
        }

        /// <summary>
        /// Adds the tapped pack to the cart through a cycle-selection popup. Two guards run first:
        /// bouquet packs are refused while MyFtaSelected is true, and a second base pack is refused
        /// when the cart already holds one.
        /// </summary>
        async void addButton_Clicked(object sender, EventArgs e)
        {
            var button = (ImageButton)sender;
            var obj = (AddOnDetail)button.BindingContext;
            if (obj.IsTalvitecBouquet && Preferences.Get("MyFtaSelected", false))
            {
                await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet", resourceManager.GetString("Click_Ok"));
                return;
            }
            if (App.Database.Cart_GetAllCartItems().Any(a => a.IsBasepack) && (obj.IsBasepack))
            {
                await Application.Current.MainPage.DisplayAlert("Alert !", "Subscriber is allowed to select one pack from Curated Packs", "Ok");
                return;
            }
            // The cycle lists are carried both as objects and as JSON strings; the popups below
            // are fed from the deserialized strings.
            var item = new CartDto()
            {
                BasePackCycle = obj.BasepackCycle,
                BasePrice = obj.baseprice,
                BasePackCycleJsonString = JsonConvert.SerializeObject(obj.BasepackCycle),
                IsBasepack = obj.IsBasepack,
                IsAlacarte = obj.IsAlacarte,
                ID = obj.PackageId,
                Cycle = obj.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(obj.Cycle),
                PackageId = obj.PackageId.ToString(),
                PackageName = obj.PackageName,
                Poid = obj.Poid,
                Price = obj.PackageNewPrice.ToString(),
                Month = obj.Month
            };
            if (obj != null)
            {
                if (obj.IsBasepack)
                {
                    // A base pack needs a non-empty list of ByMonthDetails cycles to open
                    // RechargePopup; a missing or empty list shows the TryAgain toast instead.
                    if (item.BasePackCycle != null && item.BasePackCycleJsonString != null && JsonConvert.DeserializeObject<List<ByMonthDetails>>(item.BasePackCycleJsonString).Count > 0)
                    {
                        // The popup receives a ShoppingCart built from the CartDto by
                        // SetShoppingCart.
                        var RechargePopup = new RechargePopup(JsonConvert.DeserializeObject<List<ByMonthDetails>>(item.BasePackCycleJsonString), SetShoppingCart(item), true);
                        await PopupNavigation.Instance.PushAsync(RechargePopup, true);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                }
                else
                {
                    // Non-base packs use plain string cycles and MutipleCyclePopup; when the cycle
                    // list is null or empty, nothing happens and no toast is shown.
                    if (item.Cycle != null && JsonConvert.DeserializeObject<List<string>>(item.CycleJsonString).Count > 0)
                    {
                        var RechargePopup = new MutipleCyclePopup(JsonConvert.DeserializeObject<List<string>>(item.CycleJsonString), SetShoppingCart(item), true);
                        await PopupNavigation.Instance.PushAsync(RechargePopup, true);
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Queues a removal. A base pack is not queued here: instead BasePackChangePopup opens and
        /// a handler is registered for "NavToPackagesFromCurrentSubscription". For any other pack,
        /// a same-named cart entry is dropped and a removal entry is saved to the unsubscribe cart.
        /// </summary>
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            var button = (ImageButton)sender;
            var obj = (AddOnDetail)button.BindingContext;
            if (obj.IsBasepack)
            {
                var item = new UnsubscribeShoppingCart() { PackageName = obj.PackageName, PackageId = obj.PackageId.ToString(), Poid = obj.Poid, Price = obj.PackageNewPrice.ToString(), Month = "For 1 Month", IsBasepack = true };
                // Unsubscribing first means repeated taps leave a single handler for this message
                // and sender, rather than stacking handlers that would each navigate again.
                MessagingCenter.Unsubscribe<App, UnsubscribeShoppingCart>(Application.Current as App, "NavToPackagesFromCurrentSubscription");
                MessagingCenter.Subscribe<App, UnsubscribeShoppingCart>(Application.Current as App, "NavToPackagesFromCurrentSubscription", async (sender2, unsubscribecart) =>
                {
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    await Task.Run(() =>
                    {
                    });
                    // On iOS a new LandingPage wrapping ViewPackage is pushed modally. On other
                    // platforms every modal except the bottom one is popped, and a
                    // "PageNavigation" message asks for the package page. With three modal pages,
                    // the loop runs for i = 0 and 1 and pops two.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        var viewPages = new ViewPackage();
                        await Navigation.PushModalAsync(new LandingPage(viewPages));
                    }
                    else
                    {
                        List<Page> existingPages = Navigation.ModalStack.ToList();
                        for (int i = 0; i < existingPages.Count() - 1; i++)
                        {
                            Navigation.PopModalAsync();
                        }
                        MessagingCenter.Send(Application.Current as App, "PageNavigation", new NavigationPageModel()
                        {
                            pageItem = new PageItem { Title = resourceManager.GetString("Menu_package"), Icon = "Viewpackages.png", PageType = typeof(ViewPackage) },
                            pages = Navigation.ModalStack.ToList()
                        });
                    }
                    // Sent on both platforms after navigation starts, carrying the removal entry
                    // the handler received.
                    MessagingCenter.Send(Application.Current as App, "BasePackChanged", unsubscribecart);


                });
                // The handler is registered before the popup is pushed, so it is in place for the
                // whole time the popup is open.
                await PopupNavigation.Instance.PushAsync(new BasePackChangePopup(item, true), true);
            }
            else
            {
                var item = new UnsubscribeShoppingCart() { PackageName = obj.PackageName, PackageId = obj.PackageId.ToString(), Poid = obj.Poid, Price = obj.PackageNewPrice.ToString(), Month = "1 Month", IsBasepack = false };
                // The cart entry is matched by package name alone, unlike setCartBadge, which
                // matches on id plus name containment.
                var CartItem = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageName == obj.PackageName);
                if (CartItem != null)
                {
                    await App.Database.Cart_DeletePackage(CartItem);
                }
                // A save result above zero counts as success; anything else shows the TryAgain
                // toast and leaves the lists as they are.
                if (await App.Database.UnsubscribeCart_SavePackge(item) > 0)
                {
                    if (Activelist.IsVisible)
                    {
                        Activelist.ItemsSource = setCartBadge(ActiveList);
                    }

                    if (Inactivelist.IsVisible)
                    {
                        Inactivelist.ItemsSource = setCartBadge(InactiveList);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
        }

        /// <summary>
        /// Marks each pack with its cart state and returns it for binding. A pack counts as in a
        /// cart when an entry there has a PackageId string equal to the pack's id and a PackageName
        /// containing the pack's name. For example, pack 12 "Kids" matches cart entry "12" "Kids
        /// HD". Cart matches also copy Month and the parsed Price onto the pack, so the list shows
        /// the chosen cycle. The items are changed in place, and the returned collection holds
        /// those same objects.
        /// </summary>
        public ObservableCollection<AddOnDetail> setCartBadge(List<AddOnDetail> itemlist)
        {
            var CartList = App.Database.Cart_GetAllCartItems();
            var UnsubscribeCartList = App.Database.UnsubscribeCart_GetAllCartItems();
            foreach (var item in itemlist)
            {
                if (CartList.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)) != null)
                {
                    item.Month = CartList.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)).Month;
                    // The cart's price string must parse as a double, otherwise double.Parse
                    // throws.
                    item.PackageNewPrice = double.Parse(CartList.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)).Price);
                    item.IsInCart = true;
                }
                else
                {
                    item.IsInCart = false;
                }

                if (UnsubscribeCartList.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)) != null)
                {
                    item.IsInUnsubscribeCart = true;
                }
                else
                {
                    item.IsInUnsubscribeCart = false;
                }
            }

            return new ObservableCollection<AddOnDetail>(itemlist);
        }
        /// <summary>
        /// Opens the summary only when at least one cart holds an entry. If a base pack is queued
        /// for removal, the cart must also hold a base pack: a removed base pack with only add-ons
        /// in the cart shows a toast and stays on this page.
        /// </summary>
        async void ProceedButton_Clicked(object sender, EventArgs e)
        {
            var CartList = App.Database.Cart_GetAllCartItems();
            var UnsubscribeList = App.Database.UnsubscribeCart_GetAllCartItems();
            if (CartList.Any() || UnsubscribeList.Any())
            {
                if (UnsubscribeList.Any(a => a.IsBasepack))
                {
                    if (!CartList.Any(a => a.IsBasepack))
                    {
                        DependencyService.Get<IMessage>().ToastMessage("Select Curate pack to proceed");
                        return;
                    }
                }
                var ShoppingcartPage = new SummaryPage();
                await Navigation.PushModalAsync(ShoppingcartPage);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage("Select packages to proceed");
            }
        }

        /// <summary>
        /// Copies each CartDto field into a new ShoppingCart, which is the type the cycle popups
        /// take.
        /// </summary>
        private ShoppingCart SetShoppingCart(CartDto cart)
        {
            ShoppingCart item = new ShoppingCart()
            {
                BasePackCycle = cart.BasePackCycle,
                BasePrice = cart.BasePrice,
                BasePackCycleJsonString = cart.BasePackCycleJsonString,
                IsBasepack = cart.IsBasepack,
                IsAlacarte = cart.IsAlacarte,
                ID = cart.ID,
                Cycle = cart.Cycle,
                CycleJsonString = cart.CycleJsonString,
                PackageId = cart.PackageId,
                PackageName = cart.PackageName,
                Poid = cart.Poid,
                Price = cart.Price,
                Month = cart.Month
            };
            return item;
        }

        /// <summary>
        /// IsInBusyState stops repeated taps from opening several detail pages while one is
        /// loading. It is reset after the try/catch, so a thrown exception does not leave taps
        /// blocked.
        /// </summary>
        async void Pack_TapGestureRecognizer(object sender, System.EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                try
                {
                    var button = (Frame)sender;
                    var bouquetsData = (AddOnDetail)button.BindingContext;
                    // The tapped pack is marked selected before the detail page receives it.
                    bouquetsData.IsSelected = true;
                    bouquetsData.IsNotSelected = false;
                    bouquetsData.ISBasePlan = false;

                    // Packs that are neither base nor alacarte open the detail page at once;
                    // alacarte packs that are not base packs open nothing.
                    if (!bouquetsData.IsBasepack && !bouquetsData.IsAlacarte)
                    {
                        var Pagenavigation = new PackageDetailAnimationPage(bouquetsData, false, false, false);
                        await Navigation.PushModalAsync(Pagenavigation);
                    }

                    if (bouquetsData.IsBasepack)
                    {
                        var Get_ViewPackage = new PackChannelsListDto();
                        // Online, genres come from the pack channel API, with the BasePlan enum
                        // description converted to an int. Offline, the cached curated pack
                        // details are used only when their PackageId matches this pack; otherwise
                        // a no-internet toast is shown.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            Get_ViewPackage = await _packagesAPIService.GetPackChannelDetailsList(bouquetsData.PackageId.ToString(), bouquetsData.PackageName, Convert.ToInt32(Enums.GetEnumDescription(Enums.PackChannelDetails.BasePlan)));
                            if (Get_ViewPackage.PostStatus)
                            {
                                if (!string.IsNullOrEmpty(Get_ViewPackage.GenreJsonString))
                                {
                                    // GenreJsonString holds a list of PackChannelsListDto, and
                                    // only the first entry's Genres are used.
                                    Get_ViewPackage.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(Get_ViewPackage.GenreJsonString).FirstOrDefault().Genres;
                                    bouquetsData.Genres = Get_ViewPackage.Genres;
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(Get_ViewPackage.PostMessage);
                            }
                        }
                        else
                        {
                            Get_ViewPackage = await App.Database.GetCuratePackChannelDetails();
                            if (Get_ViewPackage != null && Get_ViewPackage.PackageId == Convert.ToInt32(bouquetsData.PackageId))
                            {
                                if (Get_ViewPackage.PostStatus)
                                {
                                    if (!string.IsNullOrEmpty(Get_ViewPackage.GenreJsonString))
                                    {
                                        Get_ViewPackage.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(Get_ViewPackage.GenreJsonString).FirstOrDefault().Genres;
                                        bouquetsData.Genres = Get_ViewPackage.Genres;
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(Get_ViewPackage.PostMessage);
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            }
                        }
                        // The detail page opens for every base pack, including when genres could
                        // not be loaded and a toast was shown.
                        var Pagenavigation = new PackageDetailAnimationPage(bouquetsData, false, false, false);
                        await Navigation.PushModalAsync(Pagenavigation);
                    }
                }
                catch
                {
                }
                IsInBusyState = false;
            }
        }

        #endregion
        #region Menu
        /// <summary>
        /// Tapping the header toggles the section: a visible plus button means it is collapsed, so
        /// it expands; otherwise it collapses.
        /// </summary>
        void ActivePackTapped(object sender, EventArgs e)
        {
            if (ActivePackPlusButton.IsVisible)
            {
                ActivePackPlusButton_Clicked(sender, e);
            }
            else
            {
                ActivePackMinusButton_Clicked(sender, e);
            }
        }
        void InactivePackTapped(object sender, EventArgs e)
        {
            if (InactivePackPlusButton.IsVisible)
            {
                InactivePackPlusButton_Clicked(sender, e);
            }
            else
            {
                InactivePackMinusButton_Clicked(sender, e);
            }
        }
        /// <summary>
        /// Expanding the active section collapses the inactive one, so at most one list or
        /// placeholder is shown. The list is rebound with fresh badges, or NoactiveList is shown
        /// when there are no active packs.
        /// </summary>
        private void ActivePackPlusButton_Clicked(object sender, EventArgs e)
        {
            ActivePackPlusButton.IsVisible = false;
            ActivePackMinusButton.IsVisible = true;

            if (ActiveList.Any())
            {
                Activelist.ItemsSource = setCartBadge(ActiveList);
                Activelist.IsVisible = true;
                NoactiveList.IsVisible = false;
            }
            else
            {
                Activelist.IsVisible = false;
                NoactiveList.IsVisible = true;
            }
            InactivePackPlusButton.IsVisible = true;
            InactivePackMinusButton.IsVisible = false;
            Inactivelist.IsVisible = false;
            NoinactiveList.IsVisible = false;
        }
        /// <summary>
        /// Collapsing hides both the list and its empty placeholder.
        /// </summary>
        private void ActivePackMinusButton_Clicked(object sender, EventArgs e)
        {
            ActivePackPlusButton.IsVisible = true;
            ActivePackMinusButton.IsVisible = false;
            Activelist.IsVisible = false;
            NoactiveList.IsVisible = false;
        }
        /// <summary>
        /// Mirrors the active expand: it collapses the active section and shows the inactive list,
        /// or NoinactiveList when it is empty.
        /// </summary>
        private void InactivePackPlusButton_Clicked(object sender, EventArgs e)
        {
            ActivePackPlusButton.IsVisible = true;
            ActivePackMinusButton.IsVisible = false;
            Activelist.IsVisible = false;
            NoactiveList.IsVisible = false;
            InactivePackPlusButton.IsVisible = false;
            InactivePackMinusButton.IsVisible = true;
            if (InactiveList.Any())
            {
                Inactivelist.ItemsSource = setCartBadge(InactiveList);
                Inactivelist.IsVisible = true;
                NoinactiveList.IsVisible = false;
            }
            else
            {
                Inactivelist.IsVisible = false;
                NoinactiveList.IsVisible = true;
            }
        }

        private void InactivePackMinusButton_Clicked(object sender, EventArgs e)
        {
            InactivePackPlusButton.IsVisible = true;
            InactivePackMinusButton.IsVisible = false;
            Inactivelist.IsVisible = false;
            NoinactiveList.IsVisible = false;
        }

        #endregion
        #region MY FTA verifying

        /// <summary>
        /// Sets MyFtaSelected to true in two cases. The first is when the login's CUST_STATUS is
        /// "0", its package name equals "NCF 1" or Constants.MYFTA ignoring case, and the cart
        /// holds no base pack. The second is when a base pack in the cart has one of those names.
        /// Example: status "0", package "ncf 1" and an empty cart gives true. Status "1" with a
        /// cart base pack "NCF 1" also gives true.
        /// </summary>
        void CheckMYFTA()
        {
            var CartList = App.Database.Cart_GetAllCartItems();
            var details = App.Database.GetLoginDetails().Result;
            if (details.CUST_STATUS.Equals(0.ToString()))
            {
                if (!string.IsNullOrEmpty(details.Package_Name))
                {
                    // Both sides are lowercased, so the comparison ignores case.
                    if (details.Package_Name.ToLower().Equals("NCF 1".ToLower()) || details.Package_Name.ToLower().Equals(Constants.MYFTA.ToLower()))
                    {
                        if (!(CartList.FirstOrDefault(a => a.IsBasepack != false) != null))
                        {
                            Preferences.Set("MyFtaSelected", true);
                            return;
                        }
                    }
                }
            }

            // This also covers a status-"0" subscriber whose cart holds a base pack: the flag then
            // follows that cart pack's name, not the login package.
            if (CartList.Where(a => a.IsBasepack != false).Any(a => a.PackageName.ToLower().Equals("NCF 1".ToLower()) || a.PackageName.ToLower().Equals(Constants.MYFTA.ToLower())))
            {
                Preferences.Set("MyFtaSelected", true);
            }
            else
            {
                Preferences.Set("MyFtaSelected", false);
            }
        }

        #endregion
    }
}
