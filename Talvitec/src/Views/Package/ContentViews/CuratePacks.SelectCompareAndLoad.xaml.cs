/*
 * Handles the curated-pack list: it loads it, lets the user pick a pack to recharge, picks two
 * packs to compare, and removes packs from the cart. GetLanguagePackageList chooses SD or HD from
 * the login record or the session. GetPackageList then fetches the list from the API, or from the
 * local database when offline. The full list is stored in
 * Application.Current.Properties["PackageList"], and the view shows three rows or all of them.
 * Compare picks fill the app-wide "Package1" and "Package2" slots, and once both hold a pack the
 * compare page is built off the UI thread. The handlers share the ButtonClicked flag, which drops
 * a tap while another handler is still running.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.ComparePage;
using Talvitec.Model;
using Talvitec.Services;
using Talvitec.Views.Popups;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    public partial class CuratePacks : ContentView
    {
        #region Start
        /// <summary>
        /// Decides whether the tapped pack may be selected, then sends it to one of three screens:
        /// the My FTA detail page, a recharge popup with the pack's own prices, or a recharge popup
        /// with recommended prices fetched by pack name.
        /// </summary>
        async void RechargeSelectButton_Clicked(object sender, EventArgs e)
        {
            // ButtonClicked is shared by the tap handlers in this view. A second tap that arrives
            // while any of them is running is dropped instead of queued.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    // The sender is the row's Image, and its BindingContext is the
                    // TalvitecBouquetsDto that the row was built from.
                    Image itemsource = (Image)sender;

                    var TodoItem = (TalvitecBouquetsDto)itemsource.BindingContext;


                    bool answer = false;
                    // Subscription details are read from the local database first. The
                    // subscription list is stored there as a JSON string and turned back into
                    // objects on the next line.
                    SubscriptionDetailsDto objsubscriptiondetail = App.Database.GetSubscriptionDetails().Result;
                    if (objsubscriptiondetail != null && !string.IsNullOrEmpty(objsubscriptiondetail.SubscriptionListString))
                    {
                        objsubscriptiondetail.subscriptionlist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubscriptionDetails>>(objsubscriptiondetail.SubscriptionListString);
                    }
                    // When there is no local record or its list is empty, the details come from
                    // the API by smartcard. Offline, an empty DTO is used and a toast is shown.
                    if (objsubscriptiondetail == null || objsubscriptiondetail.subscriptionlist.Any() == false)
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            objsubscriptiondetail = _packagesAPIService.GetSubscriptionDetails(Preferences.Get("smartcard", "")).Result;
                        }
                        else
                        {
                            objsubscriptiondetail = new SubscriptionDetailsDto();
                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    // The result depends on whether the cart already holds a base pack. In both of
                    // the first two branches, the condition that decides is that no cart item has
                    // IsBasepack set. So with one base pack in the cart, the alert below is shown
                    // whether or not the tapped pack is in the subscription list.
                    var cart = App.Database.Cart_GetAllCartItems();
                    if (objsubscriptiondetail.subscriptionlist.Any(a => a.PackageID == TodoItem.PackageId) && !cart.Any(a => a.IsBasepack == true))
                    {
                        answer = true;
                    }
                    else if (!cart.Any(a => a.IsBasepack == true))
                    {
                        answer = true;
                    }
                    else
                    {
                        answer = false;
                        await Application.Current.MainPage.DisplayAlert("Alert !", "Subscriber is allowed to select one pack from Curated Packs", "Ok");

                    }
                    if (answer)
                    {
                        // A second network check guards the pack fetches below. Without internet
                        // only a toast is shown, and the loader was never turned on on this path.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            // packagedetails is a field, so the chosen pack stays available to the
                            // rest of the view after this handler returns.
                            packagedetails = (TalvitecBouquetsDto)((Image)sender).BindingContext;
                            // An HD pack tapped by a customer whose stored type contains "SD" gets
                            // the set-top-box upgrade alert instead of any popup.
                            if (channeltype.Equals("HD") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
                            {
                                await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                            }
                            else
                            {

                                // My FTA packs open a genre-based detail page. Every other pack
                                // goes to a recharge popup.
                                if (packagedetails.PackageName.Equals(Constants.MYFTA))
                                {
                                    // The bouquet DTO is mapped into the AddOnDetail the detail
                                    // page takes. The Convert calls throw on a count, price or id
                                    // that is not numeric, and the outer catch then shows
                                    // "TryAgain".
                                    AddOnDetail addOnDetail = new AddOnDetail()
                                    {
                                        PackageName = packagedetails.PackageName,
                                        AddonChannelCount = Convert.ToInt32(packagedetails.ChannelCount),
                                        PackageNewPrice = Convert.ToDouble(packagedetails.Packprice),
                                        PackageId = Convert.ToInt32(packagedetails.PackageId),
                                        Poid = packagedetails.Poid
                                    };
                                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                    {
                                        var packchannel = new PackChannelsListDto();
                                        ProgressBarLoader.SetBusyStateOn("Loading");
                                        // The channel list is fetched by package id, name and the
                                        // smartCard field. The loader turned on just above is
                                        // turned off in each of the three outcomes below.
                                        packchannel = await this._packagesAPIService.GetFTAPackChannelDetailsList(packagedetails.PackageId.ToString(), packagedetails.PackageName, smartCard);
                                        if (packchannel.PostStatus)
                                        {
                                            if (!string.IsNullOrEmpty(packchannel.GenreJsonString))
                                            {
                                                // GenreJsonString holds a list of
                                                // PackChannelsListDto, and only the first entry's
                                                // Genres are used.
                                                packchannel.Genres = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(packchannel.GenreJsonString).FirstOrDefault().Genres;
                                                addOnDetail.Genres = packchannel.Genres;
                                                MyFTAPackageDetailAnimationPage packageDetailPage = new MyFTAPackageDetailAnimationPage(addOnDetail, false);
                                                await Navigation.PushModalAsync(packageDetailPage);
                                                // The loader is turned off only after the modal is
                                                // pushed. If PostStatus is true but GenreJsonString
                                                // is empty, the else branch below turns it off.
                                                ProgressBarLoader.SetBusyStateOff();
                                            }
                                            else
                                            {
                                                ProgressBarLoader.SetBusyStateOff();
                                                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                                            }
                                        }
                                        else
                                        {
                                            DependencyService.Get<Resource.IMessage>().ToastMessage(packchannel.PostMessage);
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                    else
                                    {
                                        // Offline, the My FTA channel details come from the local
                                        // database, with the same PostStatus and GenreJsonString
                                        // checks as the online path.
                                        var packChannelDto = await App.Database.GetMyFTaChannelDetails();
                                        if (packChannelDto != null)
                                        {
                                            if (packChannelDto.PostStatus)
                                            {
                                                if (!string.IsNullOrEmpty(packChannelDto.GenreJsonString))
                                                {
                                                    packChannelDto.Genres = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(packChannelDto.GenreJsonString).FirstOrDefault().Genres;
                                                    addOnDetail.Genres = packChannelDto.Genres;
                                                    MyFTAPackageDetailAnimationPage packageDetailPage = new MyFTAPackageDetailAnimationPage(addOnDetail, false);
                                                    await Navigation.PushModalAsync(packageDetailPage);
                                                    ProgressBarLoader.SetBusyStateOff();
                                                }
                                            }
                                            else
                                            {
                                                ProgressBarLoader.SetBusyStateOff();
                                                DependencyService.Get<Resource.IMessage>().ToastMessage(packChannelDto.PostMessage);
                                            }
                                        }
                                        else
                                        {
                                            ProgressBarLoader.SetBusyStateOff();
                                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain curated packs open RechargePopup with the pack and
                                    // channel type. Recommended packs first fetch a price list by
                                    // pack name.
                                    if (!IsRecommendedPacks)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new RechargePopup(packagedetails, channeltype));
                                    }
                                    else
                                    {
                                        // The loader is switched on through Task.Run before the
                                        // network check, so each branch below turns it off again.
                                        await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                                        var networkaccess = Connectivity.NetworkAccess;
                                        var recommendedPacks = new RecommendedPackPriceListDto();
                                        var recemmpacklist = new List<PriceListDto>();
                                        if (networkaccess == NetworkAccess.Internet)
                                        {
                                            recommendedPacks = await this._homeAPIService.GetRecommendedPacksLDRListAsync(packagedetails.PackageName);
                                            if (recommendedPacks.PostStatus)
                                            {
                                                if (recommendedPacks.RecommendedPackPriceList != null && recommendedPacks.RecommendedPackPriceList.Count > 0)
                                                {
                                                    // Each price string is parsed with the invariant
                                                    // culture, so "12.50" gives 12.5 whatever the device
                                                    // locale is. A value that cannot be parsed throws
                                                    // FormatException, and the outer catch turns it into
                                                    // the "TryAgain" toast.
                                                    recemmpacklist = recommendedPacks.RecommendedPackPriceList.Select(a => new PriceListDto
                                                    {
                                                        PriceDescription = a.PriceDescription,
                                                        PackagePrice = float.Parse(a.Pack_rate, System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                                                        PackageTotalPrice = float.Parse(a.PackageTotalPrice, System.Globalization.CultureInfo.InvariantCulture.NumberFormat)
                                                    }).ToList();
                                                    // The popup gets the mapped price rows rather than
                                                    // the bouquet DTO, along with a false flag.
                                                    await PopupNavigation.Instance.PushAsync(new RechargePopup(packagedetails.PackageName, recemmpacklist, false));
                                                    ProgressBarLoader.SetBusyStateOff();
                                                }
                                                else
                                                {
                                                    ProgressBarLoader.SetBusyStateOff();
                                                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                                                }
                                            }
                                            else
                                            {
                                                DependencyService.Get<Resource.IMessage>().ToastMessage(recommendedPacks.PostMessage);
                                                ProgressBarLoader.SetBusyStateOff();
                                            }
                                        }
                                        else
                                        {
                                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    else
                    {
                        // The selection was refused by the cart check. The alert has already been
                        // shown, so only the loader is reset here.
                        ProgressBarLoader.SetBusyStateOff();
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    ProgressBarLoader.SetBusyStateOff();
                    await this.log.AddExceptionLog(ex);
                }
                // The flag is cleared after both the try and the catch, so any path through this
                // handler re-enables taps.
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Puts the tapped pack into the first empty compare slot. Once both slots hold a pack, it
        /// builds the compare page, and if both were already full it opens ComparePackagePopup
        /// instead.
        /// </summary>
        async void CompareButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    NetworkAccess accessType = Connectivity.NetworkAccess;

                    // Sdcustomer is passed to ComparePackagePopup and ComparePage, and it is set
                    // only when an HD list is shown to a customer whose type contains "SD".
                    if (channeltype.Equals("HD") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
                    {
                        Sdcustomer = true;
                    }
                    if (accessType == NetworkAccess.Internet)
                    {
                        // The list stored by GetLanguagePackageList is used, so the index found
                        // below matches the order of the rows on screen.
                        items = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];

                        var TodoItem = (TalvitecBouquetsDto)((StackLayout)sender).BindingContext;
                        TodoItem.ProductTypeName = channeltype;
                        int index = -1;
                        bool IsContainsSinglePackage = false;
                        // A row matches on both PackageName and PackageId. When nothing matches,
                        // index stays -1 and no slot is filled.
                        foreach (var item in items)
                        {
                            if (TodoItem.PackageName.Equals(item.PackageName) && TodoItem.PackageId == item.PackageId)
                            {
                                index = items.IndexOf(item);
                                break;
                            }
                        }
                        // Slots are only filled when both property keys exist and the pack was
                        // found in the list.
                        if (Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2") && index > -1)
                        {
                            // The flag becomes true when one slot was already in use before this
                            // tap. For example, with Package1 = A and Package2 = null, tapping B
                            // sets the flag, puts B into Package2 and goes to the compare page.
                            // With both slots empty, tapping A fills Package1 and the flag stays
                            // false, so nothing is navigated.
                            if (Application.Current.Properties["Package1"] != null || Application.Current.Properties["Package2"] != null)
                            {
                                IsContainsSinglePackage = true;
                            }
                            if (Application.Current.Properties["Package1"] == null)
                            {
                                Application.Current.Properties["Package1"] = TodoItem;

                                TodoItem.IsSelected = true;
                                TodoItem.IsNotSelected = false;
                                // The item is removed and put back at the index found above, so
                                // its position is kept. The list is then rebuilt so the row shows
                                // as selected.
                                items.Remove(TodoItem);
                                items.Insert(index, TodoItem);
                                Application.Current.Properties["PackageList"] = items;
                                TalviTecCuratePackage.ItemsSource = ItemSourceBuilder(items);
                            }
                            else if (Application.Current.Properties["Package2"] == null)
                            {
                                Application.Current.Properties["Package2"] = TodoItem;

                                TodoItem.IsSelected = true;
                                TodoItem.IsNotSelected = false;
                                items.Remove(TodoItem);
                                items.Insert(index, TodoItem);
                                Application.Current.Properties["PackageList"] = items;
                                TalviTecCuratePackage.ItemsSource = ItemSourceBuilder(items);
                            }
                            else
                            {
                                // Both slots are already full, so this tap opens the popup and
                                // must not trigger the navigation below.
                                IsContainsSinglePackage = false;
                                await PopupNavigation.Instance.PushAsync(new ComparePackagePopup(TodoItem, Sdcustomer));
                            }
                        }

                        if (Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2") && index > -1 && IsContainsSinglePackage)
                        {
                            // The page is built on a worker thread. ComparePageNavigation clears
                            // ButtonClicked and the loader on the main thread once the modal is
                            // pushed, so the flag is not reset here.
                            await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                            await Task.Run(async () =>
                            {
                                await ComparePageNavigation();
                            });
                        }
                        else
                        {
                            // No navigation happens on this path, so the flag and loader are reset
                            // right away.
                            ProgressBarLoader.SetBusyStateOff();
                            ButtonClicked = false;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        ProgressBarLoader.SetBusyStateOff();
                        ButtonClicked = false;
                    }
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    ButtonClicked = false;
                    log.AddExceptionLog(ex);
                }
            }
        }
        /// <summary>
        /// Opens the compare page with whatever the two slots hold, without changing them. The
        /// success path leaves ButtonClicked set until ComparePageNavigation clears it on the main
        /// thread.
        /// </summary>
        async void GotoCompareButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    if (channeltype.Equals("HD") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
                    {
                        Sdcustomer = true;
                    }
                    await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                    await Task.Run(async () =>
                    {
                        await ComparePageNavigation();
                    });
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    await this.log.AddExceptionLog(ex);
                    ButtonClicked = false;
                }
            }
        }

        /// <summary>
        /// Builds the compare page, which can run off the UI thread. The modal push, the loader
        /// reset and the ButtonClicked reset are marshalled to the main thread. If the build
        /// throws, the catch block runs these resets on the main thread.
        /// </summary>
        private async Task ComparePageNavigation()
        {
            // Declared outside the try so the page is not used after a failed build, since all
            // later use sits inside the try.
            ComparePage.ComparePage page;
            try
            {
                page = new ComparePage.ComparePage(false, Sdcustomer);
                // Compare details are loaded before Comparelogic(true) runs, and the page is
                // pushed only after both calls return.
                page.GetCompareDetails();
                page.Comparelogic(true);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushModalAsync(page);
                    ProgressBarLoader.SetBusyStateOff();
                    ButtonClicked = false;
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProgressBarLoader.SetBusyStateOff();
                    ButtonClicked = false;
                });
                await this.log.AddExceptionLog(ex);
            }
        }
        #endregion

        #region Common for All smartcardstatus
        /// <summary>
        /// Each call to GetLanguagePackageList raises this counter. A call whose response comes
        /// back after a newer call started does not touch the list.
        /// </summary>
        private int packageListRequestId;
        public async void GetLanguagePackageList(string languageId)
        {
            try
            {
                // The id is taken before the first await, so calls started in order get increasing
                // ids even when their responses finish out of order.
                int requestId = ++packageListRequestId;
                var logindetail = await App.Database.GetLoginDetails();
                string productId = "";
                if (!string.IsNullOrEmpty(sessionProductId))
                {
                    // A product id kept from an earlier call wins over the login record. It is
                    // parsed as an integer and cast to Enums.ProductType, and the enum name
                    // replaces CUST_TYPE on the in-memory login object. This only works while the
                    // stored description is numeric text.
                    logindetail.CUST_TYPE = ((Enums.ProductType)int.Parse(sessionProductId)).ToString();
                }
                if (!String.IsNullOrEmpty(logindetail.CUST_TYPE))
                {
                    // SD and HD each highlight their own label and grey out the other. Only the HD
                    // branch sets channeltype, which the recharge and compare handlers check.
                    if (logindetail.CUST_TYPE.Equals(Enums.ProductType.SD.ToString()))
                    {

                        SDColorChange.TextColor = Color.FromHex("#EE3823");
                        HDColorChange.TextColor = Color.FromHex("#B9B9B9");
                        productId = Enums.GetEnumDescription(Enums.ProductType.SD);
                    }
                    else if (logindetail.CUST_TYPE.Equals(Enums.ProductType.HD.ToString()))
                    {
                        HDColorChange.TextColor = Color.FromHex("#EE3823");
                        SDColorChange.TextColor = Color.FromHex("#B9B9B9");
                        productId = Enums.GetEnumDescription(Enums.ProductType.HD);
                        channeltype = "HD";
                    }
                }
                else
                {

                    // With no customer type at all, the view falls back to SD.
                    SDColorChange.TextColor = Color.FromHex("#EE3823");
                    HDColorChange.TextColor = Color.FromHex("#B9B9B9");
                    productId = Enums.GetEnumDescription(Enums.ProductType.SD);
                }


                sessionLanguageId = languageId;
                sessionProductId = productId;
                // A CUST_TYPE that is neither SD nor HD leaves productId empty. No list is fetched
                // then, but the height is still reset below.
                if (!string.IsNullOrEmpty(productId))
                {
                    packageList = await GetPackageList(languageId, productId);
                    // A newer search or language change has started since this request, so its
                    // result is dropped.
                    if (requestId != packageListRequestId)
                    {
                        return;
                    }
                    if (!ViewMoreClicked)
                    {
                        // While collapsed, only the first three packs are shown, matching the 460
                        // height set below.
                        TalviTecCuratePackage.ItemsSource = ItemSourceBuilder(packageList.PackagesList).Take(3);
                    }
                    else
                    {
                        TalviTecCuratePackage.ItemsSource = ItemSourceBuilder(packageList.PackagesList);
                    }
                    // The full list is stored for the compare handlers and the show-more toggle,
                    // even when only three rows are shown.
                    Application.Current.Properties["PackageList"] = packageList.PackagesList;
                }
                TalviTecCuratePackage.HeightRequest = 460;
            }
            catch (Exception ex)
            {
                ButtonClicked = false;
                await this.log.AddExceptionLog(ex);
            }
        }

        /// <summary>
        /// Returns the package list for the language and product. Online it comes from the API,
        /// filtered by SearchKey. Offline it comes from the cached record in the local database,
        /// and the search key is not applied. On an exception it returns an empty DTO, so the
        /// caller never gets null from the catch path.
        /// </summary>
        private async Task<PackDetailsListDto> GetPackageList(string languageId, string productID)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The result is also written to the packageList and items fields, so the other
                    // handlers see the latest fetch.
                    packageList = await _packagesAPIService.GetPackDetailsListWithSearch(languageId, productID, SearchKey);
                    if (packageList.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(packageList.PackageJsonString))
                        {
                            packageList.PackagesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(packageList.PackageJsonString);
                            items = packageList.PackagesList;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(packageList.PostMessage);
                    }
                }
                else
                {
                    packageList = await App.Database.GetPackageDetails();
                    // The cached record is used only when it was saved for the same language and
                    // product id. Otherwise the no-internet toast is shown.
                    if (packageList != null && packageList.LanguageId.Equals(languageId) && packageList.ProductId.Equals(productID))
                    {
                        if (packageList.PostStatus)
                        {
                            if (!string.IsNullOrEmpty(packageList.PackageJsonString))
                            {
                                packageList.PackagesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(packageList.PackageJsonString);
                                items = packageList.PackagesList;
                                // The cached list seeds the app-wide "PackageList" only when the
                                // stored list is present but empty and the cache has at least one
                                // pack.
                                List<TalvitecBouquetsDto> apppackageList = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                                if (apppackageList != null && apppackageList.Count == 0 && items.Count > 0)
                                {
                                    Application.Current.Properties["PackageList"] = items;
                                }
                            }
                        }
                        else
                        {
                            DependencyService.Get<Resource.IMessage>().ToastMessage(packageList.PostMessage);
                        }
                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
                return packageList;
            }
            catch (Exception ex)
            {
                ButtonClicked = false;
                await this.log.AddExceptionLog(ex);
                return new PackDetailsListDto();
            }
        }
        /// <summary>
        /// Maps an à la carte channel onto a cart row. Cycle is stored both as an object and as a
        /// JSON string so the database can keep it. The result is true when the save reports more
        /// than zero rows written.
        /// </summary>
        public async Task<bool> AddPacktoCart(AlacarteChannelDetail obj)
        {
            ShoppingCart cart = new ShoppingCart()
            {
                PackageName = obj.ChannelName,
                Price = obj.ChannelPrice.ToString(),
                BasePrice = obj.baseprice,
                PackageId = obj.ChannelId,
                Month = obj.month,
                Poid = obj.Poid,
                Cycle = obj.Cycle,
                CycleJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(obj.Cycle)
            };
            if (await App.Database.Cart_SavePackge(cart) > 0)
                return true;
            else return false;
        }

        #endregion
        /// <summary>
        /// Toggles between the first three packs at height 460 and the full stored list at height
        /// 1000. The button label switches between "Show more" and "Show less" to match.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var viewMoreButton = sender as Button;
                if (viewMoreButton != null)
                {
                    if (!ViewMoreClicked)
                    {
                        ViewMoreClicked = true;
                        viewMoreButton.Text = "Show less";
                        TalviTecCuratePackage.ItemsSource = ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
                        TalviTecCuratePackage.HeightRequest = 1000;
                    }
                    else
                    {
                        ViewMoreClicked = false;
                        viewMoreButton.Text = "Show more";
                        TalviTecCuratePackage.ItemsSource = ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]).Take(3);
                        TalviTecCuratePackage.HeightRequest = 460;
                    }
                }
            }
            catch (Exception exc)
            {
                await log.AddExceptionLog(exc);
            }
        }

        /// <summary>
        /// Each keystroke triggers a reload with the new search key. The loader method is async
        /// void, so responses can arrive out of order; only the latest request updates the list.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            SearchBar searchBar = (SearchBar)sender;
            SearchKey = searchBar.Text;
            GetLanguagePackageList(sessionLanguageId);
        }

        public void SearchBarVisiblity()
        {
            // Each call flips the search bar's visibility and clears both the bar text and the key
            // that GetPackageList sends to the API.
            SearchBar.IsVisible = !SearchBar.IsVisible;
            SearchBar.Text = string.Empty;
            SearchKey = string.Empty;
        }
        /// <summary>
        /// Opens BasePackChangePopup for the tapped pack as a base-pack unsubscribe item, with a
        /// fixed one-month label. The flag is cleared once the popup push returns.
        /// </summary>
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    Image item = (Image)sender;

                    var TodoItem = (TalvitecBouquetsDto)item.BindingContext;
                    UnsubscribeShoppingCart obj = new UnsubscribeShoppingCart()
                    {
                        PackageName = TodoItem.PackageName,
                        PackageId = TodoItem.PackageId,
                        Poid = TodoItem.Poid,
                        Price = TodoItem.Packprice.ToString(),
                        Month = "For 1 Month",
                        IsBasepack = true
                    };
                    await PopupNavigation.Instance.PushAsync(new BasePackChangePopup(obj, false));
                }
                catch (Exception ex)
                {
                    ButtonClicked = false;
                    await log.AddExceptionLog(ex);
                }
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Removes the tapped base pack from the cart. For My FTA, the "MyFtaSelected" preference
        /// is cleared before the lookup, so it is reset even when no matching cart row is found.
        /// </summary>
        async void SubscribeUndoButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    Image item = (Image)sender;
                    var TodoItem = (TalvitecBouquetsDto)item.BindingContext;
                    if (TodoItem.PackageName.Equals(Constants.MYFTA))
                    {
                        Preferences.Set("MyFtaSelected", false);
                    }
                    ShoppingCart shoppingcart = new ShoppingCart()
                    {
                        PackageName = TodoItem.PackageName,
                        Price = Convert.ToString(TodoItem.Packprice),
                        PackageId = Convert.ToString(TodoItem.PackageId),
                        Poid = Convert.ToString(TodoItem.Poid),
                        IsBasepack = true,
                    };
                    // The temporary ShoppingCart only carries the fields used to find the matching
                    // stored row, which is then deleted.
                    ShoppingCart objpack = App.Database.Cart_GetRemovingPack(shoppingcart);
                    if (objpack != null)
                    {

                        await App.Database.Cart_DeletePackage(objpack);
                        // The "ComparePackChanged" message is sent only after the delete finishes,
                        // so subscribers read the updated cart.
                        MessagingCenter.Send((App)App.Current, "ComparePackChanged");
                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));

                    }
                }
                catch (Exception ex)
                {
                    ButtonClicked = false;
                    await log.AddExceptionLog(ex);
                }
                ButtonClicked = false;
            }
        }
        #region End
        #endregion

    }
}
