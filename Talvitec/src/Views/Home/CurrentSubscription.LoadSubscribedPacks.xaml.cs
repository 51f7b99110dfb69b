/*
 * Builds the current-subscription screen by collecting the subscriber's active and inactive packs
 * into two lists and binding them to two list views. When the device is online,
 * GetUserSubscribedPacks calls the packages and recharge services. When it is offline, it reads
 * the same data from the local database. It then turns the base pack, curated packs, bouquets,
 * broadcaster bouquets and a-la-carte channels into AddOnDetail rows. The page fields ActiveList,
 * InactiveList, addOnDetailsList and basepackCycle carry the data between these steps. The button
 * handlers then work on those rows: they renew a pack through the unsubscribe cart or remove it
 * from the shopping cart, and they redraw the cart badges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Talvitec.Model;
using Talvitec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Resource;
using Newtonsoft.Json;
using Talvitec.Common;

namespace Talvitec.Views.Home
{
    public partial class CurrentSubscription : ContentPage
    {
        /// <summary>
        /// Loads every pack for the logged-in subscriber in three stages: fetch the data, build the
        /// rows, then show the lists. The stored login record supplies the account add-on string,
        /// the plan, the pack id and the churn, market and disabled flags. Rows are added to
        /// ActiveList and InactiveList and are never cleared here, so calling this twice on one
        /// page adds every row a second time.
        /// </summary>
        public async void GetUserSubscribedPacks()
        {
            var login = await App.Database.GetLoginDetails();
            LoginDetailsOutputDto ou = login;

            // Starts as an empty instance and is replaced inside the background lambdas below. The
            // later subscriptionlist check reads this variable after those lambdas finish.
            SubscriptionDetailsDto subscriptionDetails = new SubscriptionDetailsDto();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The Android branch and the other branch contain the same steps, so any change to
                // the request has to be made in both.
                if (Device.RuntimePlatform == "Android")
                {
                    await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                    await Task.Run(async () =>
                    {
                        // The request string has the form plan|expiry|expiry|0, with the expiry
                        // date given twice in d/M/yyyy form, which has no leading zeros. When the
                        // account has an add-on string, a comma and that string are appended after
                        // the 0. In that case the plan expiry is not compared with today. The
                        // stored PlanExpires value must parse as a date, because DateTime.Parse
                        // throws on the empty default.
                        if (!string.IsNullOrEmpty(ou.CUST_ACCOUNT_ADDON))
                        {
                            addOnDetailsList = await _packagesAPIService.GetUserSubscribedPacksDetails(Preferences.Get("plan", "") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|0,"+  ou.CUST_ACCOUNT_ADDON);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Preferences.Get("plan", "")))
                            {
                                // Without an add-on string, the service is called only when a plan
                                // is stored and its expiry date is today or later. Otherwise the
                                // code falls through to an empty result. The return below leaves
                                // only the lambda, not the method.
                                if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date >= DateTime.Now.Date)
                                {
                                    addOnDetailsList = await _packagesAPIService.GetUserSubscribedPacksDetails(Preferences.Get("plan", "") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|0");
                                    return;
                                }
                            }

                            // An empty DTO, rather than null, makes the later IsSubscribedPack
                            // check go to the no-data toast and not to a null path.
                            addOnDetailsList = new AddOnDetailsListDto();
                        }
                    });
                }
                else
                {
                    await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                    await Task.Run(async () =>
                    {
                        // Same request logic as the Android branch: add-on accounts always query,
                        // and plain accounts query only while the plan has not expired.
                        if (!string.IsNullOrEmpty(ou.CUST_ACCOUNT_ADDON))
                        {
                            addOnDetailsList = await _packagesAPIService.GetUserSubscribedPacksDetails(Preferences.Get("plan", "") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|0," + ou.CUST_ACCOUNT_ADDON);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Preferences.Get("plan", "")))
                            {
                                if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date >= DateTime.Now.Date)
                                {
                                    addOnDetailsList = await _packagesAPIService.GetUserSubscribedPacksDetails(Preferences.Get("plan", "") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|" + DateTime.Parse(Preferences.Get("PlanExpires", "")).ToString("d'/'M'/'yyyy") + "|0");
                                    return;
                                }
                            }

                            addOnDetailsList = new AddOnDetailsListDto();
                        }
                    });
                }

                // Subscription details are looked up by the stored smartcard value. Month options
                // are looked up by the plan on the login record. The month JSON is deserialized
                // only when a result with a non-empty rechargeMonthString comes back; otherwise
                // basepackCycle keeps its earlier value.
                await Task.Run(async () =>
                {
                    subscriptionDetails = await _packagesAPIService.GetSubscriptionDetails(Preferences.Get("smartcard", ""));
                    var result = await _rechargeAPIService.GetBYMonthDetails(ou.CUST_PLAN);
                    if (result != null && !string.IsNullOrEmpty(result.rechargeMonthString))
                    {
                        basepackCycle = JsonConvert.DeserializeObject<List<ByMonthDetails>>(result.rechargeMonthString);
                    }
                });

                await Task.Run(() => ProgressBarLoader.SetBusyStateOff());
            }
            else
            {
                // Offline path: the add-on list, subscription details and month details all come
                // from the local database, so the screen shows the data saved at the last online
                // load.
                await Task.Run(async () =>
                {
                    var addonDetails = await App.Database.GetAddonSubscribedDetails();
                    addOnDetailsList = addonDetails;

                    subscriptionDetails = await App.Database.GetSubscriptionDetails();
                    var result = await App.Database.GetMonthDetailAsync();
                    if (result != null && !string.IsNullOrEmpty(result.rechargeMonthString))
                    {
                        basepackCycle = JsonConvert.DeserializeObject<List<ByMonthDetails>>(result.rechargeMonthString);
                    }
                });

                await Task.Run(() => ProgressBarLoader.SetBusyStateOff());
            }
            

            // The base pack is added only when the subscription list has entries, one of the login
            // flags holds, and an entry's PackageID matches the login Package_ID. Any() here needs
            // subscriptionlist to be non-null.
            if (subscriptionDetails.subscriptionlist.Any())
            {
                if (ou.IsChurnPack == 1 || ou.IsMarketPack == 1 || ou.IsPackDisabled == 0)
                {
                    var sub = subscriptionDetails.subscriptionlist.FirstOrDefault(a => a.PackageID == ou.Package_ID);
                    // The expiry string is reformatted from yyyy-MM-dd to dd/MM/yyyy, and an empty
                    // CUST_EXP becomes an empty end date. ParseExact throws if the stored value
                    // has any other layout.
                    var endDate = string.IsNullOrEmpty(ou.CUST_EXP) ? string.Empty : DateTime.ParseExact(ou.CUST_EXP, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dd'/'MM'/'yyyy");
                    if (sub != null)
                    {
                        // The IsNotValidForRenew expression repeats the condition of the enclosing
                        // if, so a base pack added here is always marked as not valid for renewal.
                        // The renew button then shows a warning instead of adding the pack to the
                        // cart. The price, id and channel count are parsed from strings, so
                        // non-numeric values throw.
                        var basepack = new AddOnDetail
                        {
                            PackageId = int.Parse(sub.PackageID),
                            PackageName = ou.Package_Name,
                            IsInSubscription = true,
                            Poid = sub.Addon_Poid,
                            PackageNewPrice = double.Parse(sub.Addon_Amount),
                            AddonChannelCount = int.Parse(ou.Channel_Count),
                            Month = sub.Addon_Cycle,
                            baseprice = sub.Addon_Amount,
                            IsBasepack = true,
                            Enddate = endDate,
                            IsNotValidForRenew = ou.IsChurnPack == 1 || ou.IsMarketPack == 1 || ou.IsPackDisabled == 0,
                            BasepackCycle = basepackCycle
                        };

                        ActiveList.Add(basepack);
                    }
                }
            }

            // A null result or one not marked as a subscribed pack falls to the no-data toast. A
            // subscribed result with PostStatus false only shows the service message.
            if (addOnDetailsList != null && addOnDetailsList.IsSubscribedPack)
            {
                if (addOnDetailsList.PostStatus)
                {

                    if (!string.IsNullOrEmpty(addOnDetailsList.CuratedJsonString))
                    {
                        // The curated JSON becomes bouquet DTOs. Each entry in a DTO's
                        // PacksNamesList produces one row, so a bouquet listed under two names
                        // gives two rows. A false flagdata sends the row to ActiveList and a true
                        // one sends it to InactiveList.
                        TalvitecCuratedList = JsonConvert.DeserializeObject<ObservableCollection<TalvitecBouquetsDto>>(addOnDetailsList.CuratedJsonString);

                        if (TalvitecCuratedList != null && TalvitecCuratedList.Count > 0)
                        {
                            foreach (var item in TalvitecCuratedList)
                            {
                                if (item.PacksNamesList != null && item.PacksNamesList.Count > 0)
                                {
                                    foreach (var datas in item.PacksNamesList)
                                    {
                                        if (!datas.flagdata)
                                        {
                                            // Active curated rows take their renewal flag from the
                                            // login flags, and their month options come from the
                                            // item's listprice entries. The price and channel
                                            // count go through ToString and then Parse, so these
                                            // values must be numeric.
                                            var basepack = new AddOnDetail
                                            {
                                                PackageId = int.Parse(item.PackageId),
                                                PackageName = item.PackageName,
                                                IsInSubscription = true,
                                                Poid = item.Poid,
                                                PackageNewPrice = double.Parse(item.Packprice.ToString()),
                                                AddonChannelCount = int.Parse(item.ChannelCount.ToString()),
                                                Month = "1 Month",
                                                baseprice = item.Packprice.ToString(),
                                                IsBasepack = true,
                                                Enddate = datas.Enddate,
                                                IsNotValidForRenew = ou.IsChurnPack == 1 || ou.IsMarketPack == 1 || ou.IsPackDisabled == 0,
                                                BasepackCycle = (from n in item.listprice
                                                                 select new ByMonthDetails
                                                                 {
                                                                     fld_poid = n.Poid,
                                                                     fld_month = n.PriceDescription,
                                                                     fld_amount = n.PackagePrice.ToString(),
                                                                     fld_amount_gst = n.PackageTotalPrice.ToString()
                                                                 }).ToList()
                                            };

                                            ActiveList.Add(basepack);
                                        }
                                        else
                                        {
                                            // Inactive curated rows are never blocked from renewal
                                            // and keep the pack-name entry's end date. They are
                                            // otherwise built the same way as the active curated
                                            // rows.
                                            var basepack = new AddOnDetail
                                            {
                                                PackageId = int.Parse(item.PackageId),
                                                PackageName = item.PackageName,
                                                IsInSubscription = false,
                                                Poid = item.Poid,
                                                PackageNewPrice = double.Parse(item.Packprice.ToString()),
                                                AddonChannelCount = int.Parse(item.ChannelCount.ToString()),
                                                Month = "1 Month",
                                                baseprice = item.Packprice.ToString(),
                                                IsBasepack = true,
                                                Enddate = datas.Enddate,
                                                IsNotValidForRenew = false,
                                                BasepackCycle = (from n in item.listprice
                                                                 select new ByMonthDetails
                                                                 {
                                                                     fld_poid = n.Poid,
                                                                     fld_month = n.PriceDescription,
                                                                     fld_amount = n.PackagePrice.ToString(),
                                                                     fld_amount_gst = n.PackageTotalPrice.ToString()
                                                                 }).ToList()
                                            };

                                            InactiveList.Add(basepack);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(addOnDetailsList.TalvitecBouqJsonString))
                    {
                        // Bouquet rows take the pack name and cycle from each PacksNamesList
                        // entry, and the shared id, price and genres from the parent item. The
                        // price is rounded to two places, and a missing price counts as 0.
                        // IsTalvitecBouquet marks these rows for the MyFta check in the renew
                        // handler.
                        TalvitecBouqsList = JsonConvert.DeserializeObject<ObservableCollection<AddOnDetail>>(addOnDetailsList.TalvitecBouqJsonString);
                        if (TalvitecBouqsList != null && TalvitecBouqsList.Count > 0)
                        {

                            foreach (var item in TalvitecBouqsList)
                            {

                                if (item.PacksNamesList != null && item.PacksNamesList.Count > 0)
                                {
                                    foreach (var datas in item.PacksNamesList)
                                    {
                                        if (!datas.flagdata)
                                        {
                                            // Active bouquet rows keep their start and end dates.
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.PackageId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = true,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round(item.PackageExistPrice.GetValueOrDefault(),2),
                                                AddonChannelCount = item.AddonChannelCount,
                                                Month = "1 Month",
                                                baseprice = item.PackageExistPrice.ToString(),
                                                startdate = datas.startdate,
                                                Enddate = datas.Enddate,
                                                Genres = item.Genres,
                                                IsTalvitecBouquet = true
                                            };
                                            
                                            ActiveList.Add(preview);
                                        }
                                        else
                                        {
                                            // Inactive bouquet rows carry no start or end date.
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.PackageId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = false,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round(item.PackageExistPrice.GetValueOrDefault(), 2),
                                                AddonChannelCount = item.AddonChannelCount,
                                                Month = "1 Month",
                                                baseprice = item.PackageExistPrice.ToString(),
                                                Genres = item.Genres,
                                                IsTalvitecBouquet = true
                                            };

                                            InactiveList.Add(preview);
                                        }
                                    }
                                }
                            }





                        }
                    }

                    if (!string.IsNullOrEmpty(addOnDetailsList.AddonJsonString))
                    {
                        // Clear empties the old collection only if it exists, because the next
                        // line replaces the field with a new deserialized collection. A null field
                        // would throw here.
                        BroadcasterBouqsList.Clear();
                        BroadcasterBouqsList = JsonConvert.DeserializeObject<ObservableCollection<AddOnDetail>>(addOnDetailsList.AddonJsonString);
                        if (BroadcasterBouqsList != null && BroadcasterBouqsList.Count > 0)
                        {


                            foreach (var item in BroadcasterBouqsList)
                            {

                                if (item.PacksNamesList != null && item.PacksNamesList.Count > 0)
                                {
                                    foreach (var datas in item.PacksNamesList)
                                    {
                                        if (!datas.flagdata)
                                        {
                                            // Broadcaster rows are built like bouquet rows but
                                            // without the IsTalvitecBouquet flag, so the MyFta
                                            // restriction does not apply to them. Only active rows
                                            // carry dates.
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.PackageId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = true,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round(item.PackageExistPrice.GetValueOrDefault(), 2),
                                                AddonChannelCount = item.AddonChannelCount,
                                                Month = "1 Month",
                                                baseprice = item.PackageExistPrice.ToString(),
                                                startdate = datas.startdate,
                                                Enddate = datas.Enddate,
                                                Genres = item.Genres,
                                            };

                                            ActiveList.Add(preview);
                                        }
                                        else
                                        {
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.PackageId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = false,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round(item.PackageExistPrice.GetValueOrDefault(), 2),
                                                AddonChannelCount = item.AddonChannelCount,
                                                Month = "1 Month",
                                                baseprice = item.PackageExistPrice.ToString(),
                                                Genres = item.Genres,
                                            };

                                            InactiveList.Add(preview);
                                        }
                                    }
                                }
                            }


                        }
                    }

                    if (!string.IsNullOrEmpty(addOnDetailsList.AlacarteJsonString))
                    {
                        AlacarteList.Clear();
                        // A-la-carte rows come from channel details. The channel id stands in as
                        // PackageId and the channel count is fixed at 1, so the later PackageId
                        // grouping treats a channel id and a pack id with the same number as the
                        // same item.
                        AlacarteList = JsonConvert.DeserializeObject<ObservableCollection<ChannelDetail>>(addOnDetailsList.AlacarteJsonString);
                        if (AlacarteList != null && AlacarteList.Count > 0)
                        {

                            foreach (var item in AlacarteList)
                            {

                                if (item.PacksNamesList != null && item.PacksNamesList.Count > 0)
                                {
                                    foreach (var datas in item.PacksNamesList)
                                    {
                                        if (!datas.flagdata)
                                        {
                                            // The channel price is cast to double and rounded to
                                            // two places, and a missing price becomes 0. The
                                            // IsAlacarte flag tells these rows apart from pack
                                            // rows.
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.ChannelId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = true,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round((double)item.ChannelPrice.GetValueOrDefault(), 2),
                                                AddonChannelCount = 1,
                                                Month = "1 Month",
                                                baseprice = item.ChannelPrice.ToString(),
                                                IsAlacarte = true,
                                                startdate = datas.startdate,
                                                Enddate = datas.Enddate,
                                            };
                                            ActiveList.Add(preview);
                                        }
                                        else
                                        {
                                            var preview = new AddOnDetail
                                            {
                                                PackageId = item.ChannelId,
                                                PackageName = datas.PackageName,
                                                Cycle = datas.Cycle,
                                                IsInSubscription = false,
                                                Poid = item.Poid,
                                                PackageNewPrice = Math.Round((double)item.ChannelPrice.GetValueOrDefault(), 2),
                                                AddonChannelCount = 1,
                                                Month = "1 Month",
                                                baseprice = item.ChannelPrice.ToString(),
                                                IsAlacarte = true,
                                            };
                                            InactiveList.Add(preview);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The service message is shown only when nothing was loaded, which is the case
                    // for a first call on a fresh page.
                    if (!ActiveList.Any() && !InactiveList.Any())
                        DependencyService.Get<IMessage>().ToastMessage(addOnDetailsList.PostMessage);
                }

            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoData"));
            }

            if (InactiveList.Any())
            {
                // Inactive rows are first reduced to one per PackageId, keeping the first. A left
                // join against ActiveList then drops every inactive row whose id is also active.
                // For example, inactive ids [5, 5, 7] with active ids [7] become [5]. The result
                // is a new List assigned back to InactiveList.
                InactiveList = InactiveList.GroupBy(a => a.PackageId).Select(a => a.FirstOrDefault()).ToList();
                InactiveList = InactiveList.GroupJoin(ActiveList, inactive => inactive.PackageId, active => active.PackageId, (inactive, temp) => new { inactive, temp }).SelectMany(a => a.temp.DefaultIfEmpty(), (a, active) => new { a, active }).Where(a => a.active == null).Select(a => a.a.inactive).ToList();
                Inactivelist.ItemsSource = setCartBadge(InactiveList);
            }


            // The screen opens on the active tab when any active row exists and otherwise on the
            // inactive tab. It does this by calling the tab button handlers directly with
            // placeholder arguments.
            if (ActiveList.Any())
            {
                Activelist.ItemsSource = setCartBadge(ActiveList);
                ActivePackPlusButton_Clicked(new Object(), new EventArgs());
            }
            else
                InactivePackPlusButton_Clicked(new Object(), new EventArgs());

            // Turns the loader off again; both branches above have already done this once.
            await Task.Run(() => ProgressBarLoader.SetBusyStateOff());
        }

        /// <summary>
        /// The button stays disabled while the modal page is being popped, so a second tap cannot
        /// start another pop. It is enabled again after the await finishes.
        /// </summary>
        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            BackBtn.IsEnabled = false;
            await Navigation.PopModalAsync();
            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// Renews the tapped pack. It runs three checks, in order, that can each end the handler
        /// with an alert. If all pass, it takes the pack out of the unsubscribe cart and passes the
        /// same sender to the add handler. The row comes from the tapped ImageButton's
        /// BindingContext, so the sender must be an ImageButton bound to an AddOnDetail.
        /// </summary>
        private async void RenewewButton_Clicked(object sender, EventArgs e)
        {
            
                        // Logic for Add Package
                        ImageButton typeTextlabel = (ImageButton)sender;
                        var package = (AddOnDetail)typeTextlabel.BindingContext;



                        // Bouquet packs are refused while the MyFtaSelected preference is true.
                        // The preference defaults to false when it is missing.
                        if (package.IsTalvitecBouquet && Preferences.Get("MyFtaSelected", false))
                        {
                            await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet", resourceManager.GetString("Click_Ok"));
                            return;
                        }
            // Only one base pack is allowed in the cart. A base-pack row is refused when any cart
            // item is already a base pack, whichever pack that item is.
            if (App.Database.Cart_GetAllCartItems().Any(a => a.IsBasepack) && package.IsBasepack)
            {
                await Application.Current.MainPage.DisplayAlert("Alert !", "Subscriber is allowed to select one pack from Curated Packs", "Ok");
                return;
            }

                        // The login record is read again so the alert can say why renewal is
                        // blocked. The churn and market flags are checked first, then the disabled
                        // flag equal to 0, and the generic alert is shown for any other
                        // combination.
                        if (package.IsNotValidForRenew)
                        {
                            var item = await App.Database.GetLoginDetails();
                            if(item.IsChurnPack ==1|| item.IsMarketPack == 1)
                            {
                                await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("OfferPack"), resourceManager.GetString("ActiveOfferPack"), "Ok");
                            }
                            else if (item.IsPackDisabled == 0)
                            {
                                await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "Ok");
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert !", "Unable to renew Churn pack/Market pack/Old Pack", "Ok");
                            }

                            return;
                        }
                        // This cart entry is used only to find a matching row in the unsubscribe
                        // cart. IsBasepack is always false and Month is always "1 Month" here,
                        // whatever the tapped row holds.
                        var shopCart = new UnsubscribeShoppingCart
                        {
                            PackageName = package.PackageName,
                            PackageId = package.PackageId.ToString(),
                            Poid = package.Poid,
                            Price = package.PackageNewPrice.ToString(),
                            Month = "1 Month",
                            IsBasepack = false
						};

                        // Removing any matching unsubscribe entry first means the pack is not
                        // queued for removal and for purchase at the same time. The removal is
                        // awaited before the add handler runs.
                        var removingPackage = App.Database.UnsubscribeCart_GetRemovingPack(shopCart);
                        if (removingPackage != null)
                        {
                            await App.Database.UnsubscribeCart_DeletePackage(removingPackage);
                        }

                        addButton_Clicked(sender, e);
                   
               




        }

        /// <summary>
        /// Removes the tapped pack from the shopping cart. The search entry is built from the bound
        /// row: numbers are converted to strings and the cycle is stored both as an object and as
        /// serialized JSON, so the database lookup can match a cart row built the same way.
        /// </summary>
        private async void selectButton_Clicked(object sender, EventArgs e)
        {
            ImageButton olabel = (ImageButton)sender;
            var package = (AddOnDetail)olabel.BindingContext;
            var shopCart = new ShoppingCart
            {
                PackageName = package.PackageName,
                Price = Convert.ToString(package.PackageNewPrice),
                PackageId = Convert.ToString(package.PackageId),
                Poid = Convert.ToString(package.Poid),
                BasePrice = package.baseprice,
                Cycle = package.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(package.Cycle),
                Month = package.Month
            };


            var removingPackage = App.Database.Cart_GetRemovingPack(shopCart);
            // After a delete, only the list views that are visible get their badges recalculated.
            // A hidden list shows its old badges until it is bound again. When nothing matches,
            // the user is asked to try again.
            if (removingPackage != null)
            {
                await App.Database.Cart_DeletePackage(removingPackage);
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
}
