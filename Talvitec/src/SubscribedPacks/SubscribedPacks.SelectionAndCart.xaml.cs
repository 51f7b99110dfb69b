/*
 * Handles selection and cart syncing for the subscribed-packs page across three lists:
 * TalvitecBouqsList, BroadcasterBouqsList and AlacarteList. The per-row add and select buttons
 * only change each item's IsSelected and IsNotSelected pair in memory and rebind the matching list
 * view. Nothing reaches the cart until RepeatSubcribedClick compares those flags with the cart
 * rows from App.Database, adds or removes entries through ShoppingCartOperations, and then opens
 * the cart page. SetCartBadge reloads the shared cartlist field and redraws the badge count, which
 * cartButton_Clicked later reads back from the badge text. The row handlers share the
 * IsInBusyState flag to drop taps while one is running, and the plus and minus handlers expand one
 * section at a time while collapsing the others.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Shoppingcart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Internals.Profile;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using Talvitec.Views.Package.PackageDetailAnimationPage;

namespace Talvitec.SubscribedPacks
{
    public partial class SubscribedPacks : ContentPage
    {

        /// <summary>
        /// Syncs the cart with the selection flags. Each list item is looked up in the cart by name
        /// plus Poid; it is added when selected and absent, removed when marked not selected and
        /// present, and counted when selected in either case. Example: the cart holds A, and the
        /// list has A selected, B selected and absent, and C not selected and present. A counts, B
        /// is added and counts, and C is removed, so count is 2 and the cart page opens. Items with
        /// neither flag set, or not selected and absent, are left alone.
        /// </summary>
        async void RepeatSubcribedClick(System.Object sender, System.EventArgs e)
        {

            try
            {
                // The button stays disabled for the whole run so a second tap can't start a
                // parallel sync. It is re-enabled on the early return below and after the sync.
                SubmitBtn.IsEnabled = false;
                LoginDetailsOutputDto logindata = new LoginDetailsOutputDto();
                // Reads the stored login record. A null record or an empty CUST_STATUS skips the
                // check below and lets the sync proceed.
                logindata = await App.Database.GetLoginDetails();
                if (logindata != null && !string.IsNullOrEmpty(logindata.CUST_STATUS))
                {
                    // A status of "1" blocks the sync only when the record also has both a package
                    // id and a package name; with either one empty, the sync goes ahead.
                    if (logindata.CUST_STATUS.Equals("1")
                        && !string.IsNullOrEmpty(logindata.Package_ID)
                        && !string.IsNullOrEmpty(logindata.Package_Name))
                    {
                        // The alert is awaited, so the button is re-enabled only after the user
                        // dismisses it.
                        await DisplayAlert(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InActiveUser"), resourceManager.GetString("Click_Ok"));
                        SubmitBtn.IsEnabled = true;
                        return;
                    }
                }



                bool isExists = false;
                // Set here and cleared by the bouquet tap handler, so it reflects which of the two
                // actions ran last.
                IsRepeatButtonClicked = true;
                // Counts items that end up selected and in the cart, whether just added or already
                // there. Removals add nothing, so the total decides between opening the cart page
                // and showing the NoSelection toast.
                long count = 0;
                ShoppingCartOperations cartoperation = new ShoppingCartOperations();
                // The cart is read once before all three loops, so adds and removes made below are
                // not seen by later lookups. Each item is compared with the cart as it stood at
                // this point.
                cartlist = App.Database.Cart_GetAllCartItems();

                #region Sun_Bouqest
                if (TalvitecBouqsList != null && TalvitecBouqsList.Count > 0)
                {
                    foreach (var item in TalvitecBouqsList)
                    {
                        // Reset for each item so a match from the previous item can't carry over
                        // into this one.
                        isExists = false;
                        foreach (var cartitem in cartlist)
                        {
                            // Cart rows keep Poid as a string, so the item's Poid is converted
                            // with ToString before comparing. Both name and Poid must match for a
                            // hit.
                            if (item.PackageName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                isExists = true;
                                break;
                            }
                        }

                        if (!isExists && item.IsSelected) //item not exists insert into database
                        {
                            // Price is taken from PackageExistPrice, and every value is stored as
                            // a string in the cart row.
                            Model.ShoppingCart cartentity = new Model.ShoppingCart()//add package to cart
                            {
                                PackageName = item.PackageName,
                                Price = Convert.ToString(item.PackageExistPrice),
                                PackageId = Convert.ToString(item.PackageId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            // The item is counted before the add is awaited.
                            count++;
                            await cartoperation.AddPacktoCart(cartentity);
                        }
                        else if (isExists && item.IsNotSelected) //item already exists delete to database
                        {
                            // The row built for removal carries the same fields as the add path.
                            Model.ShoppingCart cartentity = new Model.ShoppingCart() //delete package from cart
                            {
                                PackageName = item.PackageName,
                                Price = Convert.ToString(item.PackageExistPrice),
                                PackageId = Convert.ToString(item.PackageId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            // Removals never add to count, so a run that only drops packages ends
                            // with the NoSelection toast instead of the cart page.
                            await cartoperation.RemovePackfromCart(cartentity);
                        }
                        else if (isExists && item.IsSelected)//check repeat bouquest exists or not
                        {
                            // The item is already in the cart and still selected, so nothing is
                            // written, but it still counts toward opening the cart.
                            count++;
                        }
                    }
                }
                #endregion

                #region Non_Sun_Bouqest
                // Same add, remove and count rules as the block above, applied to
                // BroadcasterBouqsList against the same cart snapshot.
                if (BroadcasterBouqsList != null && BroadcasterBouqsList.Count > 0)
                {
                    foreach (var item in BroadcasterBouqsList)
                    {
                        isExists = false;
                        foreach (var cartitem in cartlist)
                        {
                            if (item.PackageName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                isExists = true;
                                break;
                            }
                        }

                        if (!isExists && item.IsSelected) //item not exists insert into database
                        {
                            Model.ShoppingCart cartentity = new Model.ShoppingCart()//add package to cart
                            {
                                PackageName = item.PackageName,
                                Price = Convert.ToString(item.PackageExistPrice),
                                PackageId = Convert.ToString(item.PackageId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            count++;
                            await cartoperation.AddPacktoCart(cartentity);


                        }
                        else if (isExists && item.IsNotSelected) //item already exists delete to database
                        {
                            Model.ShoppingCart cartentity = new Model.ShoppingCart() //delete package from cart
                            {
                                PackageName = item.PackageName,
                                Price = Convert.ToString(item.PackageExistPrice),
                                PackageId = Convert.ToString(item.PackageId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            await cartoperation.RemovePackfromCart(cartentity);


                        }
                        else if (isExists && item.IsSelected)//check repeat bouquest exists or not
                        {
                            count++;
                        }
                    }
                }
                #endregion

                #region Alacarte
                // Channels match cart rows by ChannelName against PackageName plus Poid. They are
                // stored with ChannelPrice and ChannelId in the cart's price and id fields.
                if (AlacarteList != null && AlacarteList.Count > 0)
                {
                    foreach (var item in AlacarteList)
                    {
                        isExists = false;
                        foreach (var cartitem in cartlist)
                        {
                            if (item.ChannelName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                isExists = true;
                                break;
                            }
                        }

                        if (!isExists && item.IsSelected) //item not exists insert into database
                        {
                            Model.ShoppingCart cartentity = new Model.ShoppingCart()//add package to cart
                            {
                                PackageName = item.ChannelName,
                                Price = Convert.ToString(item.ChannelPrice),
                                PackageId = Convert.ToString(item.ChannelId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            count++;
                            await cartoperation.AddPacktoCart(cartentity);

                        }
                        else if (isExists && item.IsNotSelected) //item already exists delete to database
                        {
                            Model.ShoppingCart cartentity = new Model.ShoppingCart() //delete package from cart
                            {
                                PackageName = item.ChannelName,
                                Price = Convert.ToString(item.ChannelPrice),
                                PackageId = Convert.ToString(item.ChannelId),
                                Poid = Convert.ToString(item.Poid)
                            };
                            await cartoperation.RemovePackfromCart(cartentity);

                        }
                        else if (isExists && item.IsSelected)//check repeat bouquest exists or not
                        {
                            count++;
                        }
                    }
                }
                #endregion
                // Reloads cartlist from the database so the badge reflects the adds and removes
                // just made.
                SetCartBadge();

                // Example: two items selected, one newly added and one already present, gives
                // count 2 and opens the cart page. Nothing selected gives 0 and only the toast.
                if (count > 0)
                {
                    Shoppingcart.ShoppingCart ss = new Shoppingcart.ShoppingCart();
                    await Navigation.PushModalAsync(ss);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoSelection"));
                }
                SubmitBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // A failure anywhere in the sync is shown to the user as the raw exception
                // message.
                string msg3 = ex.Message;
                DependencyService.Get<IMessage>().ToastMessage(msg3);
            }
        }

        /// <summary>
        /// Opens a detail popup for the tapped bouquet row using a copy of its bound AddOnDetail.
        /// IsInBusyState guards the handler so repeated taps during loading are ignored.
        /// </summary>
        async void TalvitecBouquets_TapGestureRecognizer(System.Object sender, System.EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                IsRepeatButtonClicked = false;
                // The busy indicator is switched on from a pool thread through Task.Run, and the
                // handler awaits that call before continuing.
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                IsMove = true;
                // The Frame's BindingContext is the row's AddOnDetail; the cast throws if the
                // sender or its context is another type.
                AddOnDetail details = (AddOnDetail)((Frame)sender).BindingContext;

                //Converting a type to a new type without refering refence ie., creating a new object from another object

                //COnverting as a String 
                string newSource = JsonConvert.SerializeObject(details);

                //Now creating a object from created string
                AddOnDetail newAddOnVar = new AddOnDetail();
                // Round-tripping through JSON gives a separate object, so the price and flag edits
                // below don't change the row still shown in the list. Only members Newtonsoft
                // serializes and reads back are carried into the copy.
                newAddOnVar = JsonConvert.DeserializeObject<AddOnDetail>(newSource);

                // The popup receives the current price as the new price, and the copy is marked as
                // not a base plan with both selection flags cleared.
                newAddOnVar.PackageNewPrice = details.PackageExistPrice;
                newAddOnVar.ISBasePlan = false;
                newAddOnVar.IsSelected = false;
                newAddOnVar.IsNotSelected = false;
                newAddOnVar.Cycle = details.Cycle;
                if (newAddOnVar != null)
                {
                    if (newAddOnVar.PacksNamesList != null && newAddOnVar.PacksNamesList.Count > 0)
                    {
                        foreach (var item in newAddOnVar.PacksNamesList)
                        {
                            // Date is overwritten on every pass, so only the last PacksNamesList
                            // entry ends up in it; with two entries, the validity text shows the
                            // second. The text is built as the Validity resource, then start date
                            // part and year, a dash, and end date part and year.
                            newAddOnVar.Date = (resourceManager.GetString("Validity") +
                                                         " " + item.startDateFormat + "-" + item.startYear + " - " + item.endDateFormat + "-" + item.endYear);
                        }
                    }
                }
                // The three false arguments are passed to PackageDetailAnimationPage as they
                // stand.
                PackageDetailAnimationPage popup = new PackageDetailAnimationPage(newAddOnVar,
                    false, false, false);
                await Navigation.PushModalAsync(popup);



                // Busy state is cleared only after the awaited modal push returns, so a new tap is
                // not accepted while the popup is being opened.
                ProgressBarLoader.SetBusyStateOff();
                IsInBusyState = false;
            }
        }

        /// <summary>
        /// Opens the cart page when the badge shows at least one item; otherwise it shows the
        /// NoItem toast.
        /// </summary>
        private void cartButton_Clicked(object sender, EventArgs e)
        {
            CartBtn.IsEnabled = false;
            // The count comes from the badge text, not the database, so it is only as current as
            // the last SetCartBadge call. SetCartBadge writes either the cart count or "0", which
            // Convert.ToInt64 parses.
            if (Convert.ToInt64(Cartbadgevalue.Text) > 0)
            {
                Shoppingcart.ShoppingCart ss = new Shoppingcart.ShoppingCart();
                // The push is not awaited, so the button is re-enabled straight away rather than
                // after the page opens.
                Navigation.PushModalAsync(ss);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            CartBtn.IsEnabled = true;
        }

        /// <summary>
        /// Reloads the shared cartlist field from the database. It shows the badge with the row
        /// count, or hides it and writes "0" when the cart is empty. Other methods that read
        /// cartlist, such as refreshAlllist, see whatever this call last loaded.
        /// </summary>
        void SetCartBadge()
        {
            cartlist = App.Database.Cart_GetAllCartItems();
            if (cartlist.Count > 0)
            {
                Cartbadge.IsVisible = true;

                Cartbadgevalue.Text = Convert.ToString(cartlist.Count);
            }
            else
            {
                Cartbadgevalue.Text = "0";
                Cartbadge.IsVisible = false;
            }

        }

        #region Alacarte Button Clicks
        /// <summary>
        /// Marks the tapped channel as selected in AlacarteList only; the cart itself changes
        /// later, in RepeatSubcribedClick.
        /// </summary>
        private void AddButton_Clicked_Alacarte(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    // The button's BindingContext is the row's ChannelDetail.
                    ChannelDetail details = (ChannelDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    // Channels are matched by ChannelName and the string form of ChannelPrice,
                    // whereas the bouquet lists use Poid. The first match wins.
                    for (int i = 0; i < AlacarteList.Count; i++)
                    {
                        if (AlacarteList[i].ChannelName.Equals(details.ChannelName))
                        {
                            if (AlacarteList[i].ChannelPrice.ToString().Equals(details.ChannelPrice.ToString()))
                            {
                                index = i;
                                break;
                            }
                        }
                    }

                    if (index > -1)
                    {
                        // The row is removed and the updated object reinserted at the same index,
                        // so list order is kept.
                        AlacarteList.RemoveAt(index);
                        details.IsSelected = true;
                        details.IsNotSelected = false;
                        AlacarteList.Insert(index, details);
                        // A new ObservableCollection is assigned so the list view rebinds every
                        // row and shows the changed flags.
                        AlacartePacksList.ItemsSource = new ObservableCollection<ChannelDetail>(AlacarteList);
                    }
                    else
                    {
                        // No match means the tapped row is not in AlacarteList, so only the
                        // TryAgain toast is shown.
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    // The cart was not changed here; this call only reloads the badge and cartlist
                    // from the database.
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }
        /// <summary>
        /// Uses the same lookup as the add handler, but sets IsSelected false and IsNotSelected
        /// true. RepeatSubcribedClick treats that as a request to drop the channel if it is in the
        /// cart.
        /// </summary>
        private void SelectButton_Clicked_Alacarte(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    ChannelDetail details = (ChannelDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    for (int i = 0; i < AlacarteList.Count; i++)
                    {
                        if (AlacarteList[i].ChannelName.Equals(details.ChannelName))
                        {
                            if (AlacarteList[i].ChannelPrice.ToString().Equals(details.ChannelPrice.ToString()))
                            {
                                index = i;
                                break;
                            }
                        }
                    }

                    if (index > -1)
                    {
                        AlacarteList.RemoveAt(index);
                        details.IsSelected = false;
                        details.IsNotSelected = true;
                        AlacarteList.Insert(index, details);
                        AlacartePacksList.ItemsSource = new ObservableCollection<ChannelDetail>(AlacarteList);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }
        #endregion

        #region BroadcasterBouquests
        /// <summary>
        /// Marks the tapped broadcaster bouquet as selected, matching rows by PackageName plus the
        /// string form of Poid, and then rebinds BroadcasterPacksList.
        /// </summary>
        private void AddButton_Clicked_BroadcasterBouquets(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    AddOnDetail details = (AddOnDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    for (int i = 0; i < BroadcasterBouqsList.Count; i++)
                    {
                        if (BroadcasterBouqsList[i].PackageName.Equals(details.PackageName) &&
                            BroadcasterBouqsList[i].Poid.ToString().Equals(details.Poid.ToString()))
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        BroadcasterBouqsList.RemoveAt(index);
                        details.IsSelected = true;
                        details.IsNotSelected = false;
                        BroadcasterBouqsList.Insert(index, details);
                        BroadcasterPacksList.ItemsSource = new ObservableCollection<AddOnDetail>(BroadcasterBouqsList);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Flags the tapped broadcaster bouquet as not selected, so the next sync removes it from
        /// the cart if it is there. The lookup and rebind follow the add handler.
        /// </summary>
        private void SelectButton_Clicked_BroadcasterBouquets(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    AddOnDetail details = (AddOnDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    for (int i = 0; i < BroadcasterBouqsList.Count; i++)
                    {
                        if (BroadcasterBouqsList[i].PackageName.Equals(details.PackageName) &&
                            BroadcasterBouqsList[i].Poid.ToString().Equals(details.Poid.ToString()))
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        // The flags are set on the bound object itself before it is reinserted, so
                        // the list entry and the row's BindingContext stay the same instance.
                        BroadcasterBouqsList.RemoveAt(index);
                        details.IsSelected = false;
                        details.IsNotSelected = true;
                        BroadcasterBouqsList.Insert(index, details);
                        BroadcasterPacksList.ItemsSource = new ObservableCollection<AddOnDetail>(BroadcasterBouqsList);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        #endregion

        #region SundircectBouquests

        /// <summary>
        /// Marks an own bouquet to keep. It is matched by name plus Poid and redrawn through
        /// TalvitecBouquestlist.
        /// </summary>
        private void AddButton_Clicked_SundircetBouquet(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    AddOnDetail details = (AddOnDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    // Both PackageName and Poid must agree, and the first such row is used.
                    for (int i = 0; i < TalvitecBouqsList.Count; i++)
                    {
                        if (TalvitecBouqsList[i].PackageName.Equals(details.PackageName) &&
                            TalvitecBouqsList[i].Poid.ToString().Equals(details.Poid.ToString()))
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        TalvitecBouqsList.RemoveAt(index);
                        details.IsSelected = true;
                        details.IsNotSelected = false;
                        TalvitecBouqsList.Insert(index, details);
                        // Reassigning ItemsSource with a fresh copy makes the row redraw with its
                        // new flags.
                        TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(TalvitecBouqsList);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Counterpart of the add handler for TalvitecBouqsList. The matched row is set to
        /// IsNotSelected, so RepeatSubcribedClick removes it from the cart when present.
        /// </summary>
        private void SelectButton_Clicked_SundircetBouquet(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    AddOnDetail details = (AddOnDetail)((ImageButton)sender).BindingContext;

                    int index = -1;
                    for (int i = 0; i < TalvitecBouqsList.Count; i++)
                    {
                        if (TalvitecBouqsList[i].PackageName.Equals(details.PackageName) &&
                            TalvitecBouqsList[i].Poid.ToString().Equals(details.Poid.ToString()))
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        TalvitecBouqsList.RemoveAt(index);
                        details.IsSelected = false;
                        details.IsNotSelected = true;
                        TalvitecBouqsList.Insert(index, details);
                        TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(TalvitecBouqsList);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    SetCartBadge();
                    IsInBusyState = false;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }
        #endregion

        /// <summary>
        /// Resets the selection flags of all three lists from cartlist and then rebinds each list
        /// view. cartlist is not reloaded here, so its contents come from the last SetCartBadge
        /// call or sync.
        /// </summary>
        public void refreshAlllist()
        {
            #region Talvitec_Bouquest
            foreach (var item in TalvitecBouqsList)
            {
                // Items with both flags false are skipped and stay untouched.
                if (item.IsNotSelected || item.IsSelected)
                {
                    if (cartlist.Count > 0)
                    {
                        // Each non-matching cart row marks the item as not selected, and a match
                        // marks it as selected and stops the loop, so the item ends selected
                        // exactly when some cart row matches. Example: with cart rows X then A and
                        // item A, X first marks it not selected, then A marks it selected and
                        // breaks.
                        foreach (var cartitem in cartlist)
                        {
                            if (item.PackageName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                item.IsSelected = true;
                                item.IsNotSelected = false;
                                break;
                            }
                            else
                            {
                                item.IsSelected = false;
                                item.IsNotSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // An empty cart marks every flagged item as not selected.
                        item.IsSelected = false;
                        item.IsNotSelected = true;
                    }
                }
            }
            TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(TalvitecBouqsList);
            #endregion

            #region Non_Talvitec_Bouqest
            // Same rules as above for BroadcasterBouqsList, matching by PackageName and Poid.
            foreach (var item in BroadcasterBouqsList)
            {
                if (item.IsNotSelected || item.IsSelected)
                {
                    if (cartlist.Count > 0)
                    {
                        foreach (var cartitem in cartlist)
                        {
                            if (item.PackageName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                item.IsSelected = true;
                                item.IsNotSelected = false;
                                break;
                            }
                            else
                            {
                                item.IsSelected = false;
                                item.IsNotSelected = true;
                            }
                        }
                    }
                    else
                    {
                        item.IsSelected = false;
                        item.IsNotSelected = true;
                    }
                }
            }
            BroadcasterPacksList.ItemsSource = new ObservableCollection<AddOnDetail>(BroadcasterBouqsList);
            #endregion

            #region Alacarte
            // Channels match here by ChannelName and Poid, whereas the alacarte buttons match by
            // ChannelName and price.
            foreach (var item in AlacarteList)
            {
                if (item.IsNotSelected || item.IsSelected)
                {
                    if (cartlist.Count > 0)
                    {
                        foreach (var cartitem in cartlist)
                        {
                            if (item.ChannelName.Equals(cartitem.PackageName) && item.Poid.ToString().Equals(cartitem.Poid))//chk for package exists
                            {
                                item.IsSelected = true;
                                item.IsNotSelected = false;
                                break;
                            }
                            else
                            {
                                item.IsSelected = false;
                                item.IsNotSelected = true;
                            }
                        }
                    }
                    else
                    {
                        item.IsSelected = false;
                        item.IsNotSelected = true;
                    }
                }
            }
            AlacartePacksList.ItemsSource = new ObservableCollection<ChannelDetail>(AlacarteList); //I want to refresh alacarte list
            #endregion
        }

        #region Expand and Collapse Buttons
        /// <summary>
        /// Expands the alacarte section and collapses the two bouquet sections. For each section,
        /// the count decides which element is touched: the list when its count is above zero,
        /// otherwise its no-data label.
        /// </summary>
        void AlacartePlusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // The three ExpandCollapse flags are set so that only alacarte is marked expanded.
            AlacarteStackExpandCollapse = true;
            TalvitecBouquetsStackExpandCollapse = false;
            BroadCasterBouquetsStackExpandCollapse = false;
            AlacartePlusButton.IsVisible = false;
            AlacarteMinusButton.IsVisible = true;
            // BroadcasterAlacartecount, not BroadcasterBouquetscount, decides between the alacarte
            // list and its no-data label.
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = true;
            }
            else
            {
                AlacarteNOData.IsVisible = true;
            }
            BroadcasterBouquetsPlusButton.IsVisible = true;
            BroadcasterBouquetsMinusButton.IsVisible = false;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = false;
            }
            else
            {
                BouquetsNOData.IsVisible = false;
            }
            TalvitecBouquetsPlusButton.IsVisible = true;
            TalvitecBouquetsMinusButton.IsVisible = false;
            if (TalvitecBouquetscount > 0)
            TalvitecBouquestlist.IsVisible = false;
            else 
                SunBouquetsNOData.IsVisible = false;
        }

        /// <summary>
        /// Collapses every section: all three flags go false, every plus button shows, and each
        /// section's list or no-data label is hidden according to its count.
        /// </summary>
        void AlacarteMinusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            AlacarteStackExpandCollapse = false;
            TalvitecBouquetsStackExpandCollapse = false;
            BroadCasterBouquetsStackExpandCollapse = false;
            AlacartePlusButton.IsVisible = true;
            AlacarteMinusButton.IsVisible = false;
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = false;
            }
            else
            {
                AlacarteNOData.IsVisible = false;
            }
            BroadcasterBouquetsPlusButton.IsVisible = true;
            BroadcasterBouquetsMinusButton.IsVisible = false;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = false;
            }
            else
            {
                BouquetsNOData.IsVisible = false;
            }
            TalvitecBouquetsPlusButton.IsVisible = true;
            TalvitecBouquetsMinusButton.IsVisible = false;
            if (TalvitecBouquetscount > 0)
                TalvitecBouquestlist.IsVisible = false;
            else
                SunBouquetsNOData.IsVisible = false;

        }

        /// <summary>
        /// Expands the broadcaster bouquet section, showing its list or its no-data label by
        /// BroadcasterBouquetscount, and collapses alacarte and the Talvitec bouquets.
        /// </summary>
        void BroadcasterBouquetsPlusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            BroadCasterBouquetsStackExpandCollapse = true;
            TalvitecBouquetsStackExpandCollapse = false;
            AlacarteStackExpandCollapse = false;
            BroadcasterBouquetsPlusButton.IsVisible = false;
            BroadcasterBouquetsMinusButton.IsVisible = true;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = true;
            }
            else
            {
                BouquetsNOData.IsVisible = true;
            }

            AlacartePlusButton.IsVisible = true;
            AlacarteMinusButton.IsVisible = false;
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = false;
            }
            else
            {
                AlacarteNOData.IsVisible = false;
            }
            TalvitecBouquetsPlusButton.IsVisible = true;
            TalvitecBouquetsMinusButton.IsVisible = false;
            if (TalvitecBouquetscount > 0)
                TalvitecBouquestlist.IsVisible = false;
            else
                SunBouquetsNOData.IsVisible = false;
        }

        /// <summary>
        /// Collapses all three sections and sets the same state as AlacarteMinusButton_Clicked.
        /// </summary>
        void BroadcasterBouquetsMinusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            BroadCasterBouquetsStackExpandCollapse = false;
            TalvitecBouquetsStackExpandCollapse = false;
            AlacarteStackExpandCollapse = false;
            BroadcasterBouquetsPlusButton.IsVisible = true;
            BroadcasterBouquetsMinusButton.IsVisible = false;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = false;
            }
            else
            {
                BouquetsNOData.IsVisible = false;
            }
            AlacartePlusButton.IsVisible = true;
            AlacarteMinusButton.IsVisible = false;
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = false;
            }
            else
            {
                AlacarteNOData.IsVisible = false;
            }
            TalvitecBouquetsPlusButton.IsVisible = true;
            TalvitecBouquetsMinusButton.IsVisible = false;
            if (TalvitecBouquetscount > 0)
                TalvitecBouquestlist.IsVisible = false;
            else
                SunBouquetsNOData.IsVisible = false;

        }

        /// <summary>
        /// Expands the Talvitec bouquet section, showing TalvitecBouquestlist or SunBouquetsNOData
        /// by TalvitecBouquetscount, and collapses the other two sections.
        /// </summary>
        void TalvitecBouquetsPlusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            TalvitecBouquetsStackExpandCollapse = true;
            BroadCasterBouquetsStackExpandCollapse = false;
            AlacarteStackExpandCollapse = false;
            TalvitecBouquetsPlusButton.IsVisible = false;
            TalvitecBouquetsMinusButton.IsVisible = true;
            if (TalvitecBouquetscount > 0)
                TalvitecBouquestlist.IsVisible = true;
            else
                SunBouquetsNOData.IsVisible = true;

            AlacartePlusButton.IsVisible = true;
            AlacarteMinusButton.IsVisible = false;
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = false;
            }
            else
            {
                AlacarteNOData.IsVisible = false;
            }
            BroadcasterBouquetsPlusButton.IsVisible = true;
            BroadcasterBouquetsMinusButton.IsVisible = false;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = false;
            }
            else
            {
                BouquetsNOData.IsVisible = false;
            }
        }
        #endregion

    }
}
