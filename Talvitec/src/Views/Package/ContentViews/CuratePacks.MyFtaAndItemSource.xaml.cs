/*
 * Works the curated-pack screen in three ways: undoing a pending base-pack unsubscribe, opening
 * the My FTA pack detail page, and building the pack list that the view binds to. The methods
 * share state through App.Database tables (shopping cart, unsubscribe cart, subscription and login
 * details), through Application.Current.Properties keys "PackageList", "Package1" and "Package2",
 * and through Preferences such as "MyFtaSelected", "smartcard", "PlanExpires" and "LanguageId".
 * ItemSourceBuilder flags each package by its cart and subscription state and may broadcast
 * "BasePackChanged" through MessagingCenter. It then caches the list back under "PackageList". The
 * ButtonClicked flag stops a handler from running again while one call is still in progress.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    public partial class CuratePacks : ContentView
    {
        /// <summary>
        /// Tap handler on an Image whose BindingContext is the pack. It removes that pack's
        /// base-pack entry from the unsubscribe cart, so the pack counts as kept again. On success
        /// it sends "ComparePackChanged" so that listeners can refresh.
        /// </summary>
        private async void UnsubscribeUndoButton_Clicked(System.Object sender, EventArgs e)
        {
            // ButtonClicked ignores repeat taps while the first tap is still awaiting the database
            // delete. Every path out of the block sets it back to false.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    TalvitecBouquetsDto _package = (TalvitecBouquetsDto)((Image)sender).BindingContext;
                    var shoppingCartItems = App.Database.Cart_GetAllCartItems();
                    // A base pack already in the shopping cart means a different curated pack has
                    // been chosen. Undoing this removal would then leave two base packs, so the
                    // request is refused.
                    if (shoppingCartItems.FirstOrDefault(a => a.IsBasepack == true) != null)
                    {
                        DependencyService.Get<IMessage>().ToastMessage("You have selected another Curated Pack");
                        ButtonClicked = false;
                        return;
                    }

                    // This lookup object uses the same fixed month text and IsBasepack flag as the
                    // removal entries that ItemSourceBuilder sends with "BasePackChanged". The
                    // stored entry is found through UnsubscribeCart_GetRemovingPack.
                    UnsubscribeShoppingCart removePackage = new UnsubscribeShoppingCart
                    {
                        PackageName = _package.PackageName,
                        PackageId = _package.PackageId,
                        Poid = _package.Poid,
                        Price = _package.Packprice.ToString(),
                        Month = "For 1 Month",
                        IsBasepack = true
                    };

                    var result = App.Database.UnsubscribeCart_GetRemovingPack(removePackage);
                    // A null result means no pending removal matched this pack. The user gets a
                    // retry toast and nothing is deleted.
                    if (result != null)
                    {
                        await App.Database.UnsubscribeCart_DeletePackage(result);
                        MessagingCenter.Send((App)Application.Current, "ComparePackChanged");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                }
                catch (Exception exp)
                {
                    ButtonClicked = false;
                    await log.AddExceptionLog(exp);
                }
                // Reached after both success and a caught exception. The early return above resets
                // the flag itself before leaving.
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Loads the package list, finds the pack named Constants.MYFTA and opens
        /// MyFTAPackageDetailAnimationPage modally with that pack's genres. When offline, it reads
        /// channel details stored locally by App.Database. When online, it fetches them through
        /// _packagesAPIService using the smartCard field.
        /// </summary>
        private async void AddMyFTAPack()
        {
            await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
            await Task.Run(() => { });
            try
            {
                var loginDetails = await App.Database.GetLoginDetails();
                List<TalvitecBouquetsDto> ProductsList = new List<TalvitecBouquetsDto>();
                var productType = "";
                // If CUST_TYPE is empty or matches neither SD nor HD, ProductsList stays empty.
                // The flow then ends at the "not found" toast.
                if (!string.IsNullOrEmpty(loginDetails.CUST_TYPE))
                {
                    if (loginDetails.CUST_TYPE.Equals(Enums.ProductType.SD.ToString()))
                    {
                        SDColorChange.TextColor = Color.FromHex("#EE3823");
                        HDColorChange.TextColor = Color.FromHex("#B9B9B9");
                        productType = Enums.GetEnumDescription(Enums.ProductType.SD);
                        // SD customers reuse the list cached under "PackageList". The API is
                        // called only when that key is missing or holds null.
                        if (Application.Current.Properties.ContainsKey("PackageList") && Application.Current.Properties["PackageList"] != null)
                        {
                            ProductsList = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                        }
                        else
                        {
                            var result = await GetPackageList(Preferences.Get("LanguageId", 1).ToString(), productType);
                            packageList = result;
                            // Only a successful response is cached and used. Otherwise there is no
                            // list to search, so the method stops here.
                            if (packageList.PostStatus)
                            {
                                Application.Current.Properties["PackageList"] = packageList.PackagesList;
                                ProductsList = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                            }
                            else
                            {
                                // When the fetch fails, the loader is turned off before
                                // returning.
                                ProgressBarLoader.SetBusyStateOff();
                                return;
                            }
                        }
                    }
                    else if (loginDetails.CUST_TYPE.Equals(Enums.ProductType.HD.ToString()))
                    {
                        // The HD branch always fetches again and overwrites the "PackageList"
                        // cache. It also records the product type in sessionProductId.
                        productType = Enums.GetEnumDescription(Enums.ProductType.SD);
                        sessionProductId = productType;
                        if (!string.IsNullOrEmpty(productType))
                        {
                            var result = await GetPackageList(Preferences.Get("LanguageId", 1).ToString(), productType);
                            packageList = result;
                            Application.Current.Properties["PackageList"] = packageList.PackagesList;
                        }
                        ProductsList = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                    }
                }
                // Matches PackageName exactly and case-sensitively against Constants.MYFTA. If
                // several entries match, the first one wins.
                var myFTAPack = ProductsList.FirstOrDefault(a => a.PackageName.Equals(Constants.MYFTA));
                if (myFTAPack != null)
                {
                    AddOnDetail packItem = new AddOnDetail
                    {
                        PackageName = myFTAPack.PackageName,
                        AddonChannelCount = Convert.ToInt32(myFTAPack.ChannelCount),
                        PackageNewPrice = Convert.ToDouble(myFTAPack.Packprice),
                        PackageId = Convert.ToInt32(myFTAPack.PackageId),
                        Poid = myFTAPack.Poid
                    };
                    // Without internet access, only channel details saved earlier in the local
                    // database can be shown.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        var MyFTAPackageDetail = await App.Database.GetMyFTaChannelDetails();
                        if (MyFTAPackageDetail != null)
                        {
                            if (MyFTAPackageDetail.PostStatus)
                            {
                                if (!string.IsNullOrEmpty(MyFTAPackageDetail.GenreJsonString))
                                {
                                    // GenreJsonString holds a JSON array of PackChannelsListDto.
                                    // Only the Genres of its first element are used.
                                    MyFTAPackageDetail.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(MyFTAPackageDetail.GenreJsonString).FirstOrDefault().Genres;
                                    packItem.Genres = MyFTAPackageDetail.Genres;
                                    MyFTAPackageDetailAnimationPage myFTA = new MyFTAPackageDetailAnimationPage(packItem, false, false);
                                    await Navigation.PushModalAsync(myFTA);
                                    ProgressBarLoader.SetBusyStateOff();
                                    return;
                                }
                            }
                            else
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                DependencyService.Get<IMessage>().ToastMessage(MyFTAPackageDetail.PostMessage);
                                return;

                            }

                        }
                        else
                        {
                            // With no stored details and no connection there is nothing to show,
                            // so the toast reports the missing connection.
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            return;
                        }



                    }
                    else
                    {
                        PackChannelsListDto MyFTAPackageDetail = new PackChannelsListDto();
                        ProgressBarLoader.SetBusyStateOn("Loading");
                        // Passes the pack id as text along with the name and the smartCard field.
                        // The result's PostStatus decides between showing the page and showing
                        // PostMessage.
                        MyFTAPackageDetail = await _packagesAPIService.GetFTAPackChannelDetailsList(myFTAPack.PackageId.ToString(), myFTAPack.PackageName, smartCard);
                        if (MyFTAPackageDetail.PostStatus)
                        {
                            if (!string.IsNullOrEmpty(MyFTAPackageDetail.GenreJsonString))
                            {
                                // Same unpacking as the offline path: only the first element's
                                // Genres reach the page.
                                MyFTAPackageDetail.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(MyFTAPackageDetail.GenreJsonString).FirstOrDefault().Genres;
                                packItem.Genres = MyFTAPackageDetail.Genres;
                                MyFTAPackageDetailAnimationPage myFTA = new MyFTAPackageDetailAnimationPage(packItem, false, false);
                                await Navigation.PushModalAsync(myFTA);
                                ProgressBarLoader.SetBusyStateOff();
                                return;
                            }

                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(MyFTAPackageDetail.PostMessage);
                            ProgressBarLoader.SetBusyStateOff();
                            return;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage("My FTA pack not found");
                    ProgressBarLoader.SetBusyStateOff();
                }
            }
            catch (Exception exp)
            {
                // Resets the click flag and the loader so the screen does not stay blocked after a
                // failure.
                ButtonClicked = false;
                ProgressBarLoader.SetBusyStateOff();
                log.AddExceptionLog(exp);
            }
        }
        /// <summary>
        /// Runs synchronously, waiting on async database and API calls through .Result. Each
        /// package is flagged as subscribed, in the cart, pending unsubscribe or picked for
        /// comparison, and Preferences "MyFtaSelected" is updated along the way. If the cart
        /// implies the current base pack must go, "BasePackChanged" is sent with a removal entry.
        /// </summary>
        private ObservableCollection<TalvitecBouquetsDto> ItemSourceBuilder(List<TalvitecBouquetsDto> PackagesList)
        {
            try
            {
                var shoppingCartItems = App.Database.Cart_GetAllCartItems();
                var unsubscribeCartItems = App.Database.UnsubscribeCart_GetAllCartItems();
                var subscriptionDetails = App.Database.GetSubscriptionDetails().Result;
                if (subscriptionDetails != null)
                {
                    if (!string.IsNullOrEmpty(subscriptionDetails.SubscriptionListString))
                    {
                        // The local row keeps the subscription list as a JSON string. It is
                        // expanded into subscriptionlist before the matching below.
                        subscriptionDetails.subscriptionlist = JsonConvert.DeserializeObject<List<SubscriptionDetails>>(subscriptionDetails.SubscriptionListString);
                    }

                }

                // If nothing usable is stored locally, subscriptions are fetched from the API
                // using the smartcard saved in Preferences. When offline, an empty DTO lets the
                // loop below still run.
                if (subscriptionDetails == null || !subscriptionDetails.subscriptionlist.Any())
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        var smartCard = Preferences.Get("smartcard", "");
                        subscriptionDetails = _packagesAPIService.GetSubscriptionDetails(smartCard).Result;
                    }
                    else
                    {
                        subscriptionDetails = new SubscriptionDetailsDto();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }

                // For each package the regions run in this order: subscription, shopping cart,
                // unsubscribe cart, selection. A later region overwrites the Month text set by an
                // earlier one. For example, a subscribed pack with cycle 3 that is also pending
                // unsubscribe ends up with "For 1 Month".
                foreach (var item in PackagesList)
                {
                    #region Subscription
                    if (subscriptionDetails.PostStatus)
                    {
                        // A match needs the same package id and an Addon_Name that contains the
                        // package name. This is a substring test, so a name contained in a longer
                        // add-on name also matches.
                        var isInSubscription = subscriptionDetails.subscriptionlist.FirstOrDefault(a => a.PackageID == item.PackageId && a.Addon_Name.Contains(item.PackageName));
                        if (isInSubscription != null)
                        {
                            // Builds the month text from the subscription cycle. For example, an
                            // Addon_Cycle of "3" gives "For 3 Month".
                            item.Month = "For " + subscriptionDetails.subscriptionlist.FirstOrDefault(a => a.PackageID == item.PackageId.ToString() && a.Addon_Name.Contains(item.PackageName)).Addon_Cycle + " Month";
                            item.IsInSubscription = true;
                            if (item.PackageName.Contains(Constants.MYFTA))
                            {
                                // MyFtaSelected records whether My FTA counts as the customer's
                                // active base pack.
                                Preferences.Set("MyFtaSelected", true);
                            }
                        }
                        else
                        {
                            item.IsInSubscription = false;
                        }
                    }
                    else
                    {
                        item.IsInSubscription = false;
                    }
                    #endregion
                    #region Shopping Cart
                    // Cart matching uses the same id-plus-substring rule as the subscription
                    // check. The Month text is the cart entry's Month with "For " in front.
                    var isInCart = shoppingCartItems.FirstOrDefault(a => a.PackageId == item.PackageId && a.PackageName.Contains(item.PackageName));
                    if (isInCart != null)
                    {
                        item.Month = "For " + shoppingCartItems.FirstOrDefault(a => a.PackageId == item.PackageId && a.PackageName.Contains(item.PackageName)).Month;
                        item.IsInCart = true;
                        // Every cart hit overwrites MyFtaSelected: true for My FTA, false for any
                        // other pack. The last cart match in list order therefore decides the
                        // value.
                        if (item.PackageName.Contains(Constants.MYFTA))
                        {
                            Preferences.Set("MyFtaSelected", true);

                        }
                        else
                        {
                            Preferences.Set("MyFtaSelected", false);
                        }
                    }
                    else
                    {
                        item.IsInCart = false;
                    }
                    #endregion
                    #region Unsubscribe Cart
                    var isInUnsubscribeCart = unsubscribeCartItems.FirstOrDefault(a => a.PackageId == item.PackageId && a.PackageName.Contains(item.PackageName));
                    if (isInUnsubscribeCart != null)
                    {
                        // A pack pending unsubscribe is shown for one month. If it is My FTA, it
                        // clears MyFtaSelected.
                        item.Month = "For 1 Month";
                        item.IsInUnsubscribeCart = true;
                        if (item.PackageName.Contains(Constants.MYFTA))
                        {
                            Preferences.Set("MyFtaSelected", false);
                        }
                    }
                    else
                    {
                        item.IsInUnsubscribeCart = false;
                    }
                    #endregion
                    #region Package Selection
                    // Package1 and Package2 hold the packs picked for comparison. IsSelected is
                    // only ever set here, never cleared, so flags left from earlier runs stay on
                    // the objects.
                    if (Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2"))
                    {
                        if (Application.Current.Properties["Package1"] != null || Application.Current.Properties["Package2"] != null)
                        {
                            if (Application.Current.Properties["Package1"] != null)
                            {
                                var package1 = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
                                if (package1.PackageId == item.PackageId && package1.PackageName.Contains(item.PackageName))
                                {
                                    item.IsSelected = true;
                                    item.IsNotSelected = false;
                                }
                            }
                            if (Application.Current.Properties["Package2"] != null)
                            {
                                var package2 = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];
                                if (package2.PackageId == item.PackageId && package2.PackageName.Contains(item.PackageName))
                                {
                                    item.IsSelected = true;
                                    item.IsNotSelected = false;
                                }
                            }
                        }
                    }
                    #endregion

                }
                // A pack in the cart that differs from the first subscribed pack means the
                // subscribed pack must be removed. The removal is skipped if a base-pack removal
                // is already queued. Example: subscribed A, cart B, no queued base pack, so
                // "BasePackChanged" carries a removal entry for A.
                if (PackagesList.FirstOrDefault(a => a.IsInCart) != null)
                {
                    if (PackagesList.FirstOrDefault(a => a.IsInSubscription) != null)
                    {
                        if (!(PackagesList.FirstOrDefault(a => a.IsInCart).PackageName == PackagesList.FirstOrDefault(a => a.IsInSubscription).PackageName
                            || unsubscribeCartItems.FirstOrDefault(a => a.IsBasepack == true) != null))
                        {
                            var basePack = PackagesList.FirstOrDefault(a => a.IsInSubscription);
                            UnsubscribeShoppingCart removePackage = new UnsubscribeShoppingCart
                            {
                                PackageName = basePack.PackageName,
                                PackageId = basePack.PackageId,
                                Poid = basePack.Poid,
                                Price = basePack.Packprice.ToString(),
                                Month = "For 1 Month",
                                IsBasepack = true,
                                PackStatus = 1
                            };
                            MessagingCenter.Send((App)Application.Current, "BasePackChanged" , removePackage);
                        }
                    }
                }
                // Handles a pack in the cart when no listed pack is subscribed. The customer's
                // current plan from the login details is then queued for removal instead. This
                // happens only if "PlanExpires" is today or later and no base-pack removal is
                // queued yet.
                if (PackagesList.FirstOrDefault(a => a.IsInCart) != null)
                {
                    if (PackagesList.FirstOrDefault(a => a.IsInSubscription) == null)
                    {
                        if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date >= DateTime.Now.Date)
                        {
                            if (unsubscribeCartItems.FirstOrDefault(a => a.IsBasepack) == null)
                            {
                                var CustomerDetails = App.Database.GetLoginDetails().Result;
                                UnsubscribeShoppingCart removePackage = new UnsubscribeShoppingCart
                                {
                                    PackageName = CustomerDetails.Package_Name,
                                    PackageId = CustomerDetails.Package_ID,
                                    Poid = string.Empty,
                                    Price = CustomerDetails.CUST_PLAN_AMOUNT,
                                    Month = int.Parse(CustomerDetails.CUST_PLAN_MONTH.Split(' ')[0]).ToString() + " Month",
                                    IsBasepack = true,
                                    PackStatus = 1
                                };
                                MessagingCenter.Send((App)Application.Current, "BasePackChanged", removePackage);
                            }
                        }
                    }
                }
                // Login details are read again here, apart from the copy read above, which was
                // only used inside the plan-expiry branch.
                var CustomerDetailsRefresh = App.Database.GetLoginDetails().Result;
                if (!Preferences.Get("MyFtaSelected", false))
                {
                    // Fallback when MyFtaSelected is still false. A customer whose status is "0"
                    // and whose plan is "NCF 1" or My FTA (case-insensitive) counts as having My
                    // FTA selected. This applies only if no base pack waits in the cart.
                    if (CustomerDetailsRefresh.CUST_STATUS.Equals(0.ToString()) && !string.IsNullOrEmpty(CustomerDetailsRefresh.Package_Name))
                    {
                        if (CustomerDetailsRefresh.Package_Name.ToLower().Equals("NCF 1".ToLower()) || CustomerDetailsRefresh.Package_Name.ToLower().Equals(Constants.MYFTA.ToLower()))
                        {
                            if (shoppingCartItems.FirstOrDefault(a => a.IsBasepack == true) == null)
                            {
                                Preferences.Set("MyFtaSelected", true);
                            }
                        }
                    }
                }
                if (!Preferences.Get("MyFtaSelected", false))
                {
                    // A second fallback: a base pack in the cart named "NCF 1" or My FTA, compared
                    // case-insensitively, also marks My FTA as selected.
                    if (shoppingCartItems.Where(a => a.IsBasepack == true && (a.PackageName.ToLower().Equals("NCF 1".ToLower()) || a.PackageName.ToLower().Equals(Constants.MYFTA.ToLower()))).Any())
                    {
                        Preferences.Set("MyFtaSelected", true);
                    }
                }
            }
            catch (Exception exp)
            {
                log.AddExceptionLog(exp);
            }
            // Runs even after a caught exception, so the cache holds whatever flags were set
            // before the failure.
            Application.Current.Properties["PackageList"] = PackagesList;
            // Descending order on a bool puts subscribed packs first. LINQ ordering is stable, so
            // each group keeps its original list order.
            return new ObservableCollection<TalvitecBouquetsDto>(PackagesList.OrderByDescending(a => a.IsInSubscription));
        }
    }
}
