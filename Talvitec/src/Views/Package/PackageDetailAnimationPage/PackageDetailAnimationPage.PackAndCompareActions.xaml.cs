/*
 * Handles the user actions on a pack detail page: choosing a pack to buy or recharge, filling a
 * two-slot package comparison, moving packs in and out of the shopping cart and the unsubscribe
 * cart, switching the genre tab behind the channel icon scroller, and pulling that scroller up
 * with a pan gesture. Genre headings and channel icons are collected into a StackBindingContent
 * and assigned to StackLayoutChannelIcon, and InitializeContent turns each genre's channels into
 * itemsets. Comparison state is shared through Application.Current.Properties under the keys
 * PackageList, Package1 and Package2. Cart changes go through App.Database and show up through
 * re-bound layouts or button visibility. Failures are reported as localized toasts from
 * resourceManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.ComparePage;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.PackageDetailAnimationPage
{
    /// <summary>
    /// Code Behind to Craete Dynamic Content(Controls) for PackageDetailAnimationPage.Xaml
    /// </summary>
    public partial class PackageDetailAnimationPage : ContentPage
    {
        /// <summary>
        /// Picks one of four outcomes. A MYFTA pack loads its genre data and opens
        /// MyFTAPackageDetailAnimationPage. A recommended pack fetches fresh price rows and opens
        /// RechargePopup with them. Any other pack opens RechargePopup with its existing Pricelist.
        /// When SDcustomer is true, only an upgrade alert is shown.
        /// </summary>
        private async void SelectButton_Clicked(object e, EventArgs eventArgs)
        {
            // A second tap while this handler is still awaiting does nothing, because
            // IsInBusyState stays true until the end of this block.
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                selectButton2.IsEnabled = false;
                selectButton.IsEnabled = false;
                // The loader is switched on through Task.Run, and that call is awaited before any
                // network or database work starts.
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });

                //if account sp not itself
                if (!SDcustomer)
                {
                    // MYFTA packs are recognised by the package name matching Constants.MYFTA, not
                    // by the package id.
                    if (addOnDetailsList.PackageName.Equals(Constants.MYFTA))
                    {
                        PackChannelsListDto PackChannelsList = new PackChannelsListDto();
                        // When online, the API is queried with the package id, the package name
                        // and smartCard. When offline, the MyFTA channel details stored in
                        // App.Database are used instead.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            //connect to api for content
                            await Task.Run(async () =>
                            {
                                var _ReturnValuePackChannelsList = await _packagesAPIService.GetFTAPackChannelDetailsList(addOnDetailsList.PackageId.ToString(),
                                                               addOnDetailsList.PackageName, smartCard);
                                PackChannelsList = _ReturnValuePackChannelsList;
                            });
                            // A null API result stops the loader and shows TryAgain. The null test
                            // in the PostStatus check below then skips navigation.
                            if (PackChannelsList == null)
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                            }
                        }
                        else
                        {
                            //database content:
                            await Task.Run(async () =>
                            {
                                PackChannelsList = await App.Database.GetMyFTaChannelDetails();
                            });
                            // When offline with nothing stored, the user sees NoInternetConnection
                            // rather than TryAgain.
                            if (PackChannelsList == null)
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            }
                        }
                        // Navigation needs both a result and PostStatus true. A result with
                        // PostStatus false shows the server's PostMessage in the branch below.
                        if (PackChannelsList != null && PackChannelsList.PostStatus)
                        {
                            // GenreJsonString holds a JSON array. Only the first element's Genres
                            // are used, and an empty array would make FirstOrDefault return null.
                            //serializing with Json convert 
                            var firstGenreList = !string.IsNullOrEmpty(PackChannelsList.GenreJsonString)
                                ? JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString)?.FirstOrDefault() : null;
                            if (firstGenreList != null)
                            {
                                // The genres of the first deserialized element are copied onto the
                                // result, so the new page receives them through
                                // AddOnDetail.Genres.
                                PackChannelsList.Genres= firstGenreList.Genres;
                                //Navigating to  MYFTA details page
                                MyFTAPackageDetailAnimationPage myFTAPackageDetailAnimationPage = new MyFTAPackageDetailAnimationPage(
                               new AddOnDetail()
                               {
                                   PackageName = addOnDetailsList.PackageName,
                                   AddonChannelCount = ChannelsCount,
                                   PackageNewPrice = Convert.ToDouble(PackageNewPrice.Text),
                                   Genres = PackChannelsList.Genres
                               }, IsBasePlanNavigation, false);
                                // The loader is stopped before the modal is pushed, so it does not
                                // stay over the new page. The PackageNewPrice label text is parsed
                                // with the current culture, so the label must hold a number
                                // readable that way.
                                ProgressBarLoader.SetBusyStateOff();
                                await Navigation.PushModalAsync(myFTAPackageDetailAnimationPage);
                            }
                            else
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                            }
                        }
                        else if (PackChannelsList != null)
                        {
                            DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }
                    else if (addOnDetailsList.IsRecommendedPackNavigation)
                    {
                        // Recommended packs need a live connection. Price rows are always fetched
                        // again, using the displayed PackName text as the key, and no local
                        // fallback exists.
                        var result = Connectivity.NetworkAccess;
                        var response = new RecommendedPackPriceListDto();

                        if (result == NetworkAccess.Internet)
                        {
                            
                            response = await _homeAPIService.GetRecommendedPacksLDRListAsync(PackName.Text);

                            // PostStatus false shows the server's PostMessage. PostStatus true
                            // with an empty or null price list shows TryAgain instead.
                            if (response.PostStatus)
                            {
                                if(response.RecommendedPackPriceList != null && response.RecommendedPackPriceList.Count > 0)
                                {
                                    // Each recommended price row becomes a PriceListDto. Pack_rate
                                    // and PackageTotalPrice arrive as strings and are parsed with
                                    // the invariant culture, so "199.50" reads as 199.5 whatever
                                    // the device locale. A non-numeric string throws
                                    // FormatException at this point.
                                    addOnDetailsList.Pricelist = response.RecommendedPackPriceList.Select(a => new PriceListDto()
                                    {
                                        PriceDescription = a.PriceDescription,
                                        PackagePrice = float.Parse(a.Pack_rate, System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                                        PackageTotalPrice = float.Parse(a.PackageTotalPrice, System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                                        Poid = a.Poid
                                    }).ToList();
                                    // Unlike the plain branch below, this popup gets false for the
                                    // base-plan flag, and it takes the package id and Poid from
                                    // adddetails rather than from addOnDetailsList.
                                    await PopupNavigation.Instance.PushAsync(new RechargePopup(PackName.Text, addOnDetailsList.Pricelist, false, adddetails.PackageId.ToString(), adddetails.Poid));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(response.PostMessage);
                                ProgressBarLoader.SetBusyStateOff();
                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }
                    else
                    {
                        // Packs that are neither MYFTA nor recommended open RechargePopup with the
                        // Pricelist they already carry, with empty strings in place of the package
                        // id and Poid.
                        await PopupNavigation.Instance.PushAsync(new RechargePopup(PackName.Text, addOnDetailsList.Pricelist, IsBasePlanNavigation, "", ""));
                        ProgressBarLoader.SetBusyStateOff();
                    }
                }
                else
                {
                    // When SDcustomer is true, no pack is loaded. The loader is stopped first so
                    // the alert is not hidden behind it.
                    ProgressBarLoader.SetBusyStateOff();
                    await DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"),
                          resourceManager.GetString("Click_Ok"));
                }

                // Every branch above reaches this point without returning early, so both select
                // buttons and the busy flag are restored however the branch ended.
                selectButton.IsEnabled = true;
                selectButton2.IsEnabled = true;
                IsInBusyState = false;
            }
        }

        /// <summary>
        /// Disabling the back button until the modal pop finishes stops a double tap from popping a
        /// second page. The pop runs without animation.
        /// </summary>
        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            BackBtn.IsEnabled = false;
            await Navigation.PopModalAsync(false);
            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// InitializeContent of TextImage Stack scroller
        /// </summary>
        protected List<itemsets> InitializeContent(List<ChannelDetail> channelDetails)
        {
            // Always returns a list, which is empty when channelDetails is null or has no items.
            // Each channel becomes one itemsets, whose image is ChannelLogo when that is non-empty
            // and DisplayChannelLogoName otherwise. For example, a channel with an empty
            // ChannelLogo and a DisplayChannelLogoName of "logo1" gets ImageUrl "logo1".
            List<itemsets> BindingContext = new List<itemsets>();
            if (channelDetails != null)
            {
                if (channelDetails.Count() > 0)
                {
                    foreach (var Channel in channelDetails)
                    {
                        BindingContext.Add(new itemsets()
                        {
                            //Image URL   & ChannelName
                            ImageUrl = !string.IsNullOrEmpty(Channel.ChannelLogo) ? Channel.ChannelLogo : Channel.DisplayChannelLogoName,
                            ChannelName = Channel.ChannelName
                        });
                    }
                }
            }
            return BindingContext;

        }

        /// <summary>
        /// Heading connect to View
        /// </summary>
        public void InitializeHeading()
        {
            // Builds the initial heading strip into the shared obj: the first genre is marked
            // selected and its channels fill obj.ChannelDetail, while the rest get headings only.
            // Entries are appended without clearing obj first, so a second call on the same obj
            // adds the headings again. With no genres, only IsgenresCountZero is set and the
            // binding context is left untouched.
            if (Genrelists != null && Genrelists.Count() > 0)
            {
                //Making Along with the selected as false and 1st channel of response as selected channel   
                foreach (Genrelist genre in Genrelists)
                {
                    // The selected genre is decided by list position through IndexOf. Only the
                    // genre at index 0 gets IsSelected true and IsNotSelected false.
                    if (genre != null && Genrelists.IndexOf(genre) == 0)
                    {
                        obj.GenreDetail.Add(
                                  new HeadingScroll
                                  {
                                      genreName = genre.GenreName,
                                      IsSelected = true,
                                      IsNotSelected = false
                                  });

                        List<itemsets> itemsetdetail = InitializeContent(genre.Channels);
                        // InitializeContent never returns null, so the Count test decides this
                        // branch. When the first genre has no channels, ChannelDetail is replaced
                        // by null and the NoChannel message is set for the view to show.
                        if (itemsetdetail.Count > 0 && itemsetdetail != null)
                        {
                            foreach (itemsets item in itemsetdetail)
                            {
                                obj.ChannelDetail.Add(item);
                            }

                        }
                        else
                        //Checks content if it is null
                        {
                            obj.ChannelDetail = null;
                            obj.Message = resourceManager.GetString("NoChannel");
                        }
                    }
                    else
                    {
                        // Headings other than the first get only a name, so their IsSelected and
                        // IsNotSelected keep whatever defaults HeadingScroll gives them.
                        obj.GenreDetail.Add(
                                 new HeadingScroll
                                 {
                                     genreName = genre.GenreName
                                 });
                    }
                }
                // The binding context is assigned only after obj is complete, so the view binds
                // once to the filled object. The icon strip also gets a minimum width of 100.
                StackLayoutChannelIcon.BindingContext = obj;
                StackLayWidth.MinimumWidthRequest = 100;
            }
            else
            {
                IsgenresCountZero = true;
            }
        }

        #region SERVICE HANDLING

        /// <summary>
        /// Changes the Context of Bindable object for Text-Image Scroller
        /// </summary>
        private void GenreSelected(object sender, EventArgs e)
        {

            // Each tap builds a brand-new StackBindingContent instead of editing obj. Headings are
            // rebuilt with every genre marked unselected except the tapped one, and channels are
            // loaded only for the tapped genre.
            StackBindingContent stackBinding = new StackBindingContent();
            // The sender must be a StackLayout whose BindingContext is a HeadingScroll, or the
            // cast throws InvalidCastException.
            HeadingScroll BindingObject = (HeadingScroll)((StackLayout)sender).BindingContext;
            if (Genrelists != null)
            {
                if (Genrelists.Count() > 0)
                {
                    foreach (Genrelist genre in Genrelists)
                    {
                        // The tapped heading is matched to its genre by GenreName. Every genre
                        // sharing that name is marked selected and has its channels appended.
                        if (genre != null && genre.GenreName == BindingObject.genreName)
                        {
                            stackBinding.GenreDetail.Add(
                                new HeadingScroll
                                {
                                    genreName = genre.GenreName,
                                    IsSelected = true,
                                    IsNotSelected = false
                                });


                            List<itemsets> itemsetdetail = InitializeContent(genre.Channels);
                            if (itemsetdetail.Count > 0 && itemsetdetail != null)
                            {
                                foreach (itemsets item in itemsetdetail)
                                {
                                    stackBinding.ChannelDetail.Add(item);
                                }

                            }
                            else
                            {
                                // A tapped genre without channels clears ChannelDetail to null and
                                // sets the NoChannel message, the same as the first genre in
                                // InitializeHeading.
                                stackBinding.ChannelDetail = null;
                                stackBinding.Message = resourceManager.GetString("NoChannel");
                            }


                        }
                        else
                        {
                            stackBinding.GenreDetail.Add(
                                new HeadingScroll
                                {
                                    genreName = genre.GenreName,
                                    IsSelected = false,
                                    IsNotSelected = true
                                });
                        }
                    }

                }
            }
            //Resetting the bind data 
            StackLayoutChannelIcon.BindingContext = null;
            // The old StackBindingContent is dropped, so the heading and channel views bind only
            // to the list rebuilt above.
            StackLayoutChannelIcon.BindingContext = stackBinding;
        }

        /// <summary>
        /// Compare Package Add Button
        /// </summary>
        /// <param name="sender">AddcompareButton</param>
        /// <param name="e">Event Args</param>
        private async void AddtoCompareButton_Clicked(object sender, System.EventArgs e)
        {
            // The compare button stays disabled until this handler reaches its last line.
            addcompare.IsEnabled = false;
            // The shared package list and the two compare slots live in Application.Properties.
            // This code assumes "PackageList" is already stored and is a List of
            // TalvitecBouquetsDto.
            items = (List<TalvitecBouquetsDto>)Xamarin.Forms.Application.Current.Properties["PackageList"];
            // PackageHasDetails ends up true only when a slot was already filled before this tap
            // and another slot gets filled now. That case opens ComparePage.
            bool PackageHasDetails = false;//to not Navigate into Compare Logic(Stop App-Start-Navigating)
            //Gettting the index of the package
            int i = -1;//-1 = null
            // The pack is found by matching both its name and its id as a string. If no item
            // matches, i stays -1, and both the slot logic and the navigation below are skipped.
            foreach (var item in items)
            {
                if (packagename.Equals(item.PackageName) && id.ToString() == item.PackageId)
                {
                    i = items.IndexOf(item);
                    break;
                }
            }
            //To Add Package1 or Package2
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Package1") && Xamarin.Forms.Application.Current.Properties.ContainsKey("Package2") &&
                i > -1)
            {
                // This block runs only when both slot keys already exist. For example: both slots
                // empty fills Package1 and just swaps to the go-compare button; Package1 set and
                // Package2 empty fills Package2 and opens ComparePage; both slots set opens
                // ComparePackagePopup and does not navigate.
                if (Xamarin.Forms.Application.Current.Properties["Package1"] != null ||
                    Xamarin.Forms.Application.Current.Properties["Package2"] != null)
                {
                    PackageHasDetails = true;
                }
                if (Xamarin.Forms.Application.Current.Properties["Package1"] == null)
                {
                    // The chosen item is flagged as selected in the shared list, and the list is
                    // stored back under PackageList along with the slot.
                    items[i].IsSelected = true;
                    items[i].IsNotSelected = false;
                    addcompare.IsVisible = false;
                    gocompare.IsVisible = true;
                    Xamarin.Forms.Application.Current.Properties["Package1"] = items[i];
                    Xamarin.Forms.Application.Current.Properties["PackageList"] = items;
                }
                else if (Xamarin.Forms.Application.Current.Properties["Package2"] == null)
                {
                    items[i].IsSelected = true;
                    items[i].IsNotSelected = false;
                    addcompare.IsVisible = false;
                    gocompare.IsVisible = true;
                    Xamarin.Forms.Application.Current.Properties["Package2"] = items[i];
                    Xamarin.Forms.Application.Current.Properties["PackageList"] = items;
                }
                else
                {
                    //Now two packages are in Compare class so we need to handle the logic
                    PackageHasDetails = false;
                    // The popup is pushed without awaiting, so this handler carries on to
                    // re-enable the button while the popup opens. The popup gets the newly chosen
                    // item and SDcustomer.
                    PopupNavigation.Instance.PushAsync(new ComparePackagePopup(items[i], SDcustomer));
                }
            }

            // Navigation repeats the key and index checks and also needs PackageHasDetails. It is
            // therefore skipped on the first fill and in the popup case.
            if ((Xamarin.Forms.Application.Current.Properties.ContainsKey("Package1") && Xamarin.Forms.Application.Current.Properties.ContainsKey("Package2")) &&
                 i > -1 && PackageHasDetails)
            {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                //Calling ComparePage only when the user has succesfully entered all two packages
                Talvitec.ComparePage.ComparePage comparePage = new Talvitec.ComparePage.ComparePage(true, SDcustomer);
                // GetCompareDetails and then Comparelogic(true) run on a worker thread, in that
                // order. The page is pushed only after both finish.
                await Task.Run(() =>
                {
                    comparePage.GetCompareDetails();
                    comparePage.Comparelogic(true);
                });
                await Navigation.PushModalAsync(comparePage);
                ProgressBarLoader.SetBusyStateOff();
            }
            addcompare.IsEnabled = true;
        }

        /// <summary>
        ///  Go to  compare Package Button
        /// </summary>
        /// <param name="sender">GotoButoon</param>
        /// <param name="e">Pressed Event Args</param>
        private async void GotoCompareButton_Clicked(object sender, System.EventArgs e)
        {
            // Unlike the add handler, this opens ComparePage without checking which compare slots
            // are filled. It uses the same prepare-then-push sequence.
            gocompare.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            Talvitec.ComparePage.ComparePage comparePage = new Talvitec.ComparePage.ComparePage(true, SDcustomer); ;
            await Task.Run(() =>
            {
                comparePage.GetCompareDetails();
                comparePage.Comparelogic(true);
            });
            await Navigation.PushModalAsync(comparePage);
            ProgressBarLoader.SetBusyStateOff();
            gocompare.IsEnabled = true;
        }

        #endregion



        /// <summary>
        /// Remove Package from the Cart
        /// </summary>
        private async void cartSelectButton_Clicked(object sender, EventArgs e)
        {
            // Only a successful cart removal restores the add buttons and resets the pricing to
            // one month. When nothing matching is found, the user sees TryAgain and the page is
            // left unchanged.
            if (await RemovePackfromCart(adddetails))
            {
                adddetails.IsSelected = false;
                adddetails.IsNotSelected = true;
                addButton.IsVisible = true;
                addButton2.IsVisible = true;
                //To consider additional packs as One month
                if (!string.IsNullOrEmpty(adddetails.Month) && System.Text.RegularExpressions.Regex.IsMatch(adddetails.Month, @"\d+")
                    && !adddetails.Month.Contains("Unlimited"))
                {
                    // Only the first run of digits in Month is kept, and the price is divided by
                    // it. For example, "For 3 months" with PackageNewPrice 600 becomes 3, giving a
                    // price of 200, Month "For 1 month" and the label "200.00". A value already
                    // reading "For 1 month" divides by 1 and keeps its price.
                    adddetails.Month = System.Text.RegularExpressions.Regex.Match(adddetails.Month, @"\d+").Value;
                    int MonthCalculation = Convert.ToInt32(adddetails.Month);
                    double price = Convert.ToDouble(adddetails.PackageNewPrice);
                    adddetails.PackageNewPrice = price / MonthCalculation;
                    adddetails.Month = "For 1 month";
                    // The N2 format gives two decimals with group separators in the current
                    // culture. A null price leaves the label empty.
                    PackageNewPrice.Text = adddetails.PackageNewPrice.HasValue ? string.Format($"{adddetails.PackageNewPrice:N2}") : "";
                    Month.Text = adddetails.Month;
                }
                else if (!string.IsNullOrEmpty(adddetails.Month) && adddetails.Month.Contains("Unlimited"))
                {
                    // Unlimited packs keep their price, and only the month text is reset to one
                    // month.
                    adddetails.Month = "For 1 month";
                    Month.Text = adddetails.Month;
                }
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("RemovedCart"));
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }



        /// <summary>
        /// Remove a particular pack from shopping cart
        /// </summary>
        /// <param name="obj">The pack to remove from the shopping cart</param>
        /// <returns>True if the pack was found and removed</returns>
        public async Task<bool> RemovePackfromCart(AddOnDetail obj)
        {
            // Builds a cart lookup key from the pack. The price is rounded to two decimals before
            // being turned into text, so 199.456 becomes "199.46". A null PackageNewPrice throws
            // InvalidOperationException at the cast. Returns true only when the database finds a
            // matching entry and the delete has been awaited.
            var removingPack = new ShoppingCart
            {
                PackageName = obj.PackageName,
                Price = Convert.ToString(Math.Round((double)obj.PackageNewPrice, 2)),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid)
            };
            var cart = App.Database.Cart_GetRemovingPack(removingPack);
            if (cart != null)
            {
                await App.Database.Cart_DeletePackage(cart);
                return true;
            }
            return false;
        }




        /// <summary>
        /// Used for pulling the scroller up and down based on TranslationXY value and opacity effect
        /// </summary>
        private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // y holds the translation left by the last completed pan, so each drag continues from
            // where the previous one stopped.
            switch (e.StatusType)
            {
                // Gesture Running
                case GestureStatus.Running:
                    // The new offset is y plus the drag distance, kept between 0 and the distance
                    // from HorizontalScroll's resting Y up to 10 units below the title bar. For
                    // example, with Y 400 and a title bar height of 50, the limit is -340: a drag
                    // of -500 stops at -340, and a drag of +30 stops at 0.
                    var pannedTranslation = Math.Min(0, y + e.TotalY);
                    var minTranslation = -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10));
                    var updateTranslation = Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10)));
                    HorizontalScroll.TranslationY =
                        Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10)));

                    // The detail elements fade and shrink in proportion to the share of
                    // Relatelay's height that the panel has moved. For example, an offset of -340
                    // on a height of 800 gives 1 - 0.425 = 0.575.
                    TitleDescription.FadeTo(1 + updateTranslation / Relatelay.Height, 100);
                    DetailGrid.ScaleTo(1 + updateTranslation / Relatelay.Height, 100);
                    StackLayoutDetail.FadeTo(1 + updateTranslation / Relatelay.Height, 100);
                    StackLayoutDetail.ScaleTo(1 + updateTranslation / Relatelay.Height, 100, Easing.Linear);
                    // ChannelCount fades in as the panel rises, with its target opacity growing by
                    // 0.01 per unit of upward travel, so 1 is reached after 100 units.
                    ChannelCount.FadeTo((-updateTranslation) / 100, 100);
                    addButton.FadeTo(1 + updateTranslation / Relatelay.Height, 100);
                    // buttonvalue decides which compact button fades in: addButton2 when it is
                    // false, and selectButton2 when it is true.
                    if (!buttonvalue)
                    {
                        addButton2.FadeTo((-updateTranslation) / 100, 100);
                    }
                    else
                    {
                        selectButton2.FadeTo((-updateTranslation) / 100, 100);
                    }

                    // pannedTranslation is not clamped from below, so this test passes only when
                    // the finger drags past the upper limit. The first time that happens, the
                    // scroller is stretched to fill the space under the title bar. Channel
                    // scrolling is enabled only when the icon layout is taller than the room left
                    // after ScrollviewWidth and a 50-unit margin. isscrollEnable stops this from
                    // repeating until the panel returns to rest.
                    if (isscrollEnable == false && pannedTranslation < minTranslation)
                    {
                        HorizontalScroll.HeightRequest = _height - (TitleBar.Height + 10);
                        if (_height - (TitleBar.Height + 10) - ScrollviewWidth.Height - 50 < ChannelFlexLAyout.Height)
                        {
                            ChannelScrollview.IsEnabled = true;
                            ChannelScrollview.Scrolled += ChannelScrollview_Scrolled;
                        }
                        isscrollEnable = true;

                    }
                    break;
                // Gesture Completed

                case GestureStatus.Completed:
                    // On release, the final offset is saved to y. If the panel is back at 0, its
                    // height is reset to fill the space below its own Y, channel scrolling is
                    // turned off, and isscrollEnable is cleared so the expansion step can run
                    // again.
                    y = HorizontalScroll.TranslationY;

                    if (y == 0)
                    {

                        HorizontalScroll.HeightRequest = _height - HorizontalScroll.Y;
                        isscrollEnable = false;
                        ChannelScrollview.IsEnabled = false;
                    }
                    break;



            }
        }

        /// <summary>
        /// Remove Package from Unsubcribe Page
        /// </summary>
        private async void NewaddButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The sender must be an ImageButton bound to an AddOnDetail. The checks and the
                // cart work below use adddetails, not this BindingObject.
                BindingObject = (AddOnDetail)((ImageButton)sender).BindingContext;
                addButton2.IsEnabled = false;
                addButton.IsEnabled = false;

                // When SpecificCustomer is true, every purchase is refused with a fixed alert.
                // Otherwise, packs with billing cycles go through MutipleCyclePopup, and packs
                // without cycles are added to the cart directly.
                if (!SpecificCustomer)
                {
                    if (adddetails.Cycle != null && adddetails.Cycle.Count > 0)
                    {
                        // When MyFtaSelected is stored as true and the pack is not a broadcaster
                        // bouquet, an alert is shown and the handler returns without adding the
                        // pack.
                        if (Xamarin.Essentials.Preferences.Get("MyFtaSelected", false) && !IsBroadcasterBouquet)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("MyFta_JodiPack"),
                                resourceManager.GetString("Click_Ok"));
                            return;
                        }
                        else
                        {
                            // Both values are upper-cased, so any letter case of "sd" in
                            // Customer_Type and "hd" in HDorSD triggers the upgrade alert. A null
                            // HDorSD throws here and ends in the catch below, which shows
                            // TryAgain.
                            if (Xamarin.Essentials.Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && adddetails.HDorSD.ToUpper().Contains("HD"))
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"),
                                   resourceManager.GetString("Click_Ok"));
                                return;
                            }
                            else
                            {
                                MutipleCyclePopup mutipleCyclePopup = new MutipleCyclePopup(adddetails.Cycle, adddetails);
                                await PopupNavigation.Instance.PushAsync(mutipleCyclePopup);
                            }
                        }

                        
                    }
                    else
                    {
                        //single cycle
                        adddetails.baseprice = adddetails.PackageNewPrice.ToString();
                        // baseprice was set just above from the current price text, so a null
                        // price stores an empty string.
                        await AddPackageToCart(adddetails);
                    }
                }
                else
                {
                    await DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet", "OK");
                }
                addButton.IsEnabled = true;
                addButton2.IsEnabled = true;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }



        /// <summary>
        /// Renewing re-checks the MyFta and SD/HD rules, removes any matching unsubscribe-cart
        /// entry, and then runs the normal add flow. That flow repeats the same checks before
        /// adding the pack.
        /// </summary>
        private async void RenewewButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var obj = (AddOnDetail)((ImageButton)sender).BindingContext;
                if (Xamarin.Essentials.Preferences.Get("MyFtaSelected", false) && !IsBroadcasterBouquet)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("MyFta_JodiPack"),
                         resourceManager.GetString("Click_Ok"));
                }
                else
                {
                    if (Xamarin.Essentials.Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && adddetails.HDorSD.ToUpper().Contains("HD"))
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"),
                            resourceManager.GetString("Click_Ok"));
                    }
                    else
                    {
                        //delete from unsubscribe cart
                        var cartitem = new UnsubscribeShoppingCart
                        {
                            PackageName = obj.PackageName,
                            PackageId = obj.PackageId.ToString(),
                            Poid = obj.Poid,
                            Price = obj.PackageNewPrice.ToString(),
                            Month = obj.Month,
                            IsBasepack = false
                        };
                        // A missing unsubscribe-cart entry is not an error, and the add flow below
                        // still runs.
                        var cart = App.Database.UnsubscribeCart_GetRemovingPack(cartitem);
                        if (cart != null)
                        {
                            await App.Database.UnsubscribeCart_DeletePackage(cart);
                        }
                        // NewaddButton_Clicked is async void and is called without awaiting, so
                        // this handler returns while the add continues. Exceptions from the add
                        // are handled by that method's own catch.
                        NewaddButton_Clicked(sender, e);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }


        /// <summary>
        /// Unselect Action for removing package from cart
        /// </summary>
        /// <param name="sender">TextImage button In Cart</param>
        /// <param name="e">Pressed EventArgs</param>
        private async void NewselectButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The sender must be an ImageButton bound to an AddOnDetail. The lookup key uses
                // the price text without rounding and the cycles as JSON, unlike
                // RemovePackfromCart, which rounds to two decimals.
                ImageButton btn = (ImageButton)sender;
                var removingPack = (AddOnDetail)btn.BindingContext;

                ShoppingCart shopCart = new ShoppingCart
                {
                    PackageName = removingPack.PackageName,
                    Price = Convert.ToString(removingPack.PackageNewPrice),
                    PackageId = Convert.ToString(removingPack.PackageId),
                    Poid = Convert.ToString(removingPack.Poid),
                    BasePrice = removingPack.baseprice,
                    Cycle = removingPack.Cycle,
                    CycleJsonString = JsonConvert.SerializeObject(removingPack.Cycle),
                    Month = removingPack.Month
                };
                var cart = App.Database.Cart_GetRemovingPack(shopCart);
                if (cart != null)
                {
                    await App.Database.Cart_DeletePackage(cart);
                    removingPack.IsInCart = false;
                    // Setting the same AddOnDetail again would not change the property, so the
                    // context is cleared first. That forces every binding under OuterStackLayout
                    // to read the new IsInCart value.
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = removingPack;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }


        /// <summary>
        /// Event Handler for Remove Action
        /// </summary>
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Moves the pack from the purchase side to the unsubscribe side. Any shopping-cart
                // item with the same name is deleted first, and then an unsubscribe-cart entry is
                // saved with IsBasepack false.
                ImageButton btn = (ImageButton)sender;
                var removingPack = (AddOnDetail)btn.BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart
                {
                    PackageName = removingPack.PackageName,
                    PackageId = removingPack.PackageId.ToString(),
                    Poid = removingPack.Poid,
                    Price = removingPack.PackageNewPrice.ToString(),
                    Month = removingPack.Month,
                    IsBasepack = false
                };
                //delete from cart
                var shopcartitems = App.Database.Cart_GetAllCartItems();
                // Only the first cart item with a matching PackageName is removed. The match
                // ignores id, price and Poid.
                var cartitem = shopcartitems.FirstOrDefault(a => a.PackageName == removingPack.PackageName);
                if (cartitem != null)
                {
                    removingPack.IsInCart = false;
                    await App.Database.Cart_DeletePackage(cartitem);
                }

                // A positive return from the save counts as success and re-binds the layout. Any
                // other value shows TryAgain, and a cart deletion done above is not undone.
                var cartdetail = await App.Database.UnsubscribeCart_SavePackge(cart);
                if (cartdetail > 0)
                {
                    removingPack.IsInUnsubscribeCart = true;
                    // As in the cart removal above, clearing the context before setting the same
                    // object makes the bindings pick up IsInUnsubscribeCart and IsInCart.
                    OuterStackLayout.BindingContext = null;
                    OuterStackLayout.BindingContext = removingPack;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }
    }
}
