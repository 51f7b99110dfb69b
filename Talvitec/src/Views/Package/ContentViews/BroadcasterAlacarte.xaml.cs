/*
 * A Xamarin.Forms view that lists à la carte channels grouped by genre and lets the user add
 * channels to the shopping cart, take them out, renew them, or mark subscribed ones for
 * unsubscription. The channel list is fetched from the API, or from the local database when
 * offline, and kept in Application.Current.Properties["BroadCasteAlacartelist"]. Every handler
 * reads that shared list and rebuilds the screen through GroupingListView, which stores the list
 * back. For expanded genres, SubscribedChannels sets each channel's month, price and state flags
 * from the subscription, cart and unsubscribe-cart data. Adding always ends at the
 * "OnAlacarteMonthSelected" message handler; a channel with billing cycles opens a cycle popup
 * first.
 */
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcasterAlacarte : ContentView
    {
        /// <summary>
        /// Service used for the online channel-list search and for subscription details when none
        /// are cached.
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Re-entry guard shared by the tap handlers: each sets it on entry and clears it when
        /// done, so a second tap during an await is ignored.
        /// </summary>
        bool ButtonClicked = false;
        /// <summary>
        /// Source of the localised strings used in toasts and alerts.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Current search text; it is sent with the API request and compared after each fetch to
        /// drop results from an older search.
        /// </summary>
        string SearchKey = "";
        public BroadcasterAlacarte()
        {
            InitializeComponent();
            _packagesAPIServices = new PackagesAPIServices();
            // The subscriber is the App object, not this view, so each new view would stack
            // another callback on it; unsubscribing first keeps exactly one handler and stops a
            // pack being added twice.
            MessagingCenter.Unsubscribe<App, AlacarteChannelDetail>(Application.Current as App, "OnAlacarteMonthSelected");
            MessagingCenter.Subscribe<App, AlacarteChannelDetail>(Application.Current as App, "OnAlacarteMonthSelected", async (sender, value) =>
            {
                // Handles the message sent by AddButton_Clicked when a channel has no cycles; the
                // channel's current month and price go into the cart.
                bool addstatus = await AddPacktoCart(value);
                if (addstatus)
                {
                    // Regrouping the shared list keeps the current expanded genre, and
                    // SubscribedChannels re-reads the cart, so the added channel now shows as in
                    // the cart.
                    List<GenreDetails> Items = ((List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"]);
                    // The handler resumes after an await, so the ItemsSource assignment is posted
                    // to the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BroadCasteAlacartelist.ItemsSource = GroupingListView(Items);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            });
        }
        /// <summary>
        /// async void, started from OnTextChanged; nothing awaits it, so several calls can overlap
        /// while the user types.
        /// </summary>
        public async void GetAlacarteListAsync()
        {
            // Captures the key this request was made for, before the await lets SearchKey change.
            string requestedKey = SearchKey;
            List<GenreDetails> data = await GetAlacarteDetails();
            List<GenreDetails> gengridetails = data;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only the latest search may update the list: if "a" was typed and then "ab", the
                // "a" result arrives while SearchKey is "ab" and is dropped.
                if (requestedKey != SearchKey)
                {
                    return;
                }
                BroadCasteAlacartelist.ItemsSource = GroupingListView(gengridetails);
            });
        }
        /// <summary>
        /// Returns the genre list, or an empty list on any failure, showing a toast in most failure
        /// cases. Online, it searches through the API with SearchKey. Offline, it falls back to the
        /// cached list from the local database, which is not filtered by SearchKey.
        /// </summary>
        private async Task<List<GenreDetails>> GetAlacarteDetails()
        {
            List<GenreDetails> data = new List<GenreDetails>();
            AlacarteDetailsListDto apidata = new AlacarteDetailsListDto();
            AlacarteChannelDetail bcdetails = new AlacarteChannelDetail();
            // Login details are read in both branches but only the online call uses them, taking
            // the account add-on field.
            LoginDetailsOutputDto getloginuser = await App.Database.GetLoginDetails();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                apidata = await _packagesAPIServices.GetAlacarteDetailsListWithSearch(getloginuser.CUST_ACCOUNT_ADDON,SearchKey);
                if (apidata.PostStatus)
                {
                    // A successful response with empty JSON returns the empty list without a
                    // toast.
                    if (!string.IsNullOrEmpty(apidata.GenreJsonString))
                    {
                        // The channel list arrives as a JSON string and is turned into objects
                        // here.
                        apidata.GenreDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GenreDetails>>(apidata.GenreJsonString);
                        if (apidata != null && apidata.GenreDetailsList != null && apidata.GenreDetailsList.Count > 0)
                        {
                            data = apidata.GenreDetailsList;
                        }
                        else
                        {
                            // Parsed JSON that holds no genres is reported with the server's
                            // message.
                            DependencyService.Get<IMessage>().ToastMessage(apidata.PostMessage);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(apidata.PostMessage);
                }
            }
            else
            {
                // Offline path: use the copy kept in the local database.
                apidata = await App.Database.GetAlacarteDetails();
                if (apidata != null)
                {
                    if (apidata.PostStatus)
                    {
                        // Deserialisation runs only when JSON is present.
                        if (!string.IsNullOrEmpty(apidata.GenreJsonString))
                        {
                            apidata.GenreDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GenreDetails>>(apidata.GenreJsonString);
                            if (apidata != null && apidata.GenreDetailsList != null && apidata.GenreDetailsList.Count > 0)
                            {
                                data = apidata.GenreDetailsList;
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(apidata.PostMessage);
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(apidata.PostMessage);
                    }
                }
                else
                {
                    // No cached copy and no network: only the generic no-connection toast can be
                    // shown.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            return data;
        }
        /// <summary>
        /// Marks each channel as selected or not by matching it against the cart on both
        /// PackageName and Poid, then returns the same list after changing it in place.
        /// </summary>
        public List<GenreDetails> SetCart(List<GenreDetails> genreDetails)
        {
            List<ShoppingCart> getcartitems = App.Database.Cart_GetAllCartItems();
            foreach (var datas in genreDetails)
            {
                if (datas != null && datas.channels != null && datas.channels.Count > 0)
                {
                    // The StartsWith test makes the prefix step repeatable: "3 Month" becomes "For
                    // 3 Month", and a second call leaves it alone.
                    foreach (var channel_d in datas.channels.Where(a => !a.month.StartsWith("For")))
                    {
                        channel_d.month = "For " + channel_d.month;
                    }
                    List<AlacarteChannelDetail> alacartedetaillist = datas.channels;
                    if (getcartitems.Count > 0)
                    {
                        foreach (var channels in alacartedetaillist)
                        {
                            // Each cart row that does not match sets the channel to unselected,
                            // but a later match overrides that and breaks out. A channel that
                            // matches no row therefore ends unselected.
                            foreach (var item in getcartitems)
                            {
                                if (item.PackageName.Equals(channels.ChannelName) && item.Poid.Equals(channels.Poid))
                                {
                                    channels.month = "For " + item.Month;
                                    // The cart stores the price as a string; double.Parse throws
                                    // if it is not numeric.
                                    channels.ChannelPrice = double.Parse(item.Price);
                                    channels.IsNotSelected = false;
                                    channels.IsSelected = true;
                                    break;
                                }
                                else
                                {
                                    channels.IsNotSelected = true;
                                    channels.IsSelected = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty cart means no channel can be selected.
                        foreach (var channels in alacartedetaillist)
                        {
                            channels.IsNotSelected = true;
                            channels.IsSelected = false;
                        }
                    }
                }
            }
            return genreDetails;
        }
        /// <summary>
        /// Adds the tapped channel to the cart. The channel comes from the button's BindingContext
        /// and is located in the shared list before either the cycle popup opens or the add message
        /// is sent.
        /// </summary>
        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    List<GenreDetails> dataList = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                    AlacarteChannelDetail value = (AlacarteChannelDetail)((ImageButton)sender).BindingContext;
                    // An SD customer cannot take an HD channel. A missing Customer_Type preference
                    // reads as "", so the check passes.
                    if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && value.HDorSD.ToUpper().Contains("HD"))
                    {
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                        ButtonClicked = false;
                        return;
                    }
                    // Search by ChannelName only, stopping at the first match across all genres.
                    // For example, a match in the fourth channel of the second genre gives
                    // mainIndex 1 and index 3.
                    int mainIndex = -1;
                    int index = -1;
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        for (int j = 0; j < dataList[i].channels.Count; j++)
                        {
                            if (value.ChannelName == dataList[i].channels[j].ChannelName)
                            {
                                mainIndex = i;
                                index = j;
                                break;
                            }
                        }
                        // Stops the outer loop once the inner loop has found the channel.
                        if (mainIndex > -1)
                        {
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        if (value.Cycle != null && value.Cycle.Count > 0)
                        {
                            // The popup gets the genre's live channel list and both indices so it
                            // can work on the stored entry in place.
                            MutipleCyclePopup cyclePopup = new MutipleCyclePopup(value.Cycle, dataList[mainIndex].channels, value, index, mainIndex);
                            await PopupNavigation.Instance.PushAsync(cyclePopup, true);
                        }
                        else
                        {
                            // No cycle choice is needed, so the constructor's handler adds the
                            // channel as it is.
                            MessagingCenter.Send(Application.Current as App, "OnAlacarteMonthSelected", value);
                        }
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
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Takes the tapped channel out of the cart, returns its shared-list entry to the
        /// unselected state and converts its price back to a one-month figure before redrawing.
        /// </summary>
        private async void UnSelectButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    List<GenreDetails> dataList = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                    ImageButton imageButton = (ImageButton)sender;
                    AlacarteChannelDetail value = (AlacarteChannelDetail)imageButton.BindingContext;
                    int mainIndex = -1;
                    int index = -1;
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        for (int j = 0; j < dataList[i].channels.Count; j++)
                        {
                            if (value.ChannelName == dataList[i].channels[j].ChannelName)
                            {
                                mainIndex = i;
                                index = j;
                                break;
                            }
                        }
                        if (mainIndex > -1)
                        {
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        // The list is changed only after the database row is deleted, so a failed
                        // removal leaves the screen as it was.
                        bool removestatus = await RemovePackfromCart(value);
                        if (removestatus)
                        {
                            // Removing and reinserting at the same index puts the tapped object,
                            // now marked unselected, back in its original position.
                            dataList[mainIndex].channels.RemoveAt(index);
                            value.IsSelected = false;
                            value.IsNotSelected = true;
                            dataList[mainIndex].channels.Insert(index, value);
                            // Converts a multi-month price back to a monthly one. For "For 3
                            // Month" at 300, the first number is 3, so the price becomes 300 / 3 =
                            // 100 and the label "For 1 month". Labels containing "Unlimited" and
                            // labels with no digits skip the division.
                            if (!string.IsNullOrEmpty(dataList[mainIndex].channels[index].month) && Regex.IsMatch(dataList[mainIndex].channels[index].month, @"\d+") && !dataList[mainIndex].channels[index].month.Contains("Unlimited"))
                            {
                                dataList[mainIndex].channels[index].month = Regex.Match(dataList[mainIndex].channels[index].month, @"\d+").Value;
                                int month = Convert.ToInt32(dataList[mainIndex].channels[index].month);
                                double amount = Convert.ToDouble(dataList[mainIndex].channels[index].ChannelPrice);
                                dataList[mainIndex].channels[index].ChannelPrice = amount / month;
                                dataList[mainIndex].channels[index].month = "For 1 month";
                            }
                            else if (dataList[mainIndex].channels[index].month.Contains("Unlimited"))
                            {
                                // Unlimited labels keep their price; only the label is reset.
                                dataList[mainIndex].channels[index].month = "For 1 month";
                            }
                            // For expanded genres, SubscribedChannels rewrites the month labels
                            // again during regrouping. The per-month price stays unless the
                            // channel is subscribed or in a cart.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                BroadCasteAlacartelist.ItemsSource = GroupingListView(dataList);
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }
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
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Toggles the tapped genre open or closed. The loader is switched on here and switched off
        /// inside GroupingListView.
        /// </summary>
        private async void Expand_Clicked(object sender, EventArgs e)
        {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                // This empty Task.Run adds one more await before the list is rebuilt.
                await Task.Run(() =>
                {

                });
                ImageButton btn = (ImageButton)sender;
                // The button's CommandParameter carries the whole group, and its Key holds the
                // genre.
                Grouping<GenreDetails, AlacarteChannelDetail> data = (Grouping<GenreDetails, AlacarteChannelDetail>)btn.CommandParameter;
                List<GenreDetails> datalist = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                Device.BeginInvokeOnMainThread(() =>
                {
                    BroadCasteAlacartelist.ItemsSource = GroupingListView(datalist, data.Key.GenreName);
                });
        }
        /// <summary>
        /// Same toggle as Expand_Clicked for a tap on the header layout. Here the group comes from
        /// the layout's BindingContext instead of a command parameter.
        /// </summary>
        private async void Expand_Tapped(object sender, EventArgs e)
        {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                await Task.Run(() =>
                {

                });
                StackLayout btn = (StackLayout)sender;
                Grouping<GenreDetails, AlacarteChannelDetail> data = (Grouping<GenreDetails, AlacarteChannelDetail>)btn.BindingContext;
                List<GenreDetails> datalist = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                Device.BeginInvokeOnMainThread(() =>
                {
                    BroadCasteAlacartelist.ItemsSource = GroupingListView(datalist, data.Key.GenreName);
                });
        }
        /// <summary>
        /// Saves the channel as a cart row with its chosen month, price and cycles. The cycles are
        /// also serialised to JSON for storage. Returns true only when the save reports at least
        /// one row written.
        /// </summary>
        public async Task<bool> AddPacktoCart(AlacarteChannelDetail obj)
        {
            ShoppingCart cart = new ShoppingCart()
            {
                PackageName = obj.ChannelName,
                Price = obj.ChannelPrice.ToString(),
                IsAlacarte = true,
                PackageId = obj.ChannelId,
                BasePrice = obj.baseprice,
                Month = obj.month,
                Poid = obj.Poid,
                Cycle = obj.Cycle,
                CycleJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(obj.Cycle),
            };
            // Any row that Cart_GetRemovingPack finds for this entry is deleted first, so choosing
            // another cycle replaces the earlier row rather than adding a second one.
            var getprv_pkg = App.Database.Cart_GetRemovingPack(cart);
            if (getprv_pkg != null)
            {
                await App.Database.Cart_DeletePackage(getprv_pkg);
            }
            if (await App.Database.Cart_SavePackge(cart) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a lookup key from the channel and deletes the matching cart row. Returns false
        /// when no row is found, and callers then show the retry toast.
        /// </summary>
        public async Task<bool> RemovePackfromCart(AlacarteChannelDetail obj)
        {
            ShoppingCart cart = new ShoppingCart()
            {
                PackageName = obj.ChannelName,
                Price = obj.ChannelPrice.ToString(),
                PackageId = obj.ChannelId,
                Month = obj.month,
                Poid = obj.Poid,
            };
            var readycart = App.Database.Cart_GetRemovingPack(cart);
            if (readycart != null)
            {
                await App.Database.Cart_DeletePackage(readycart);
                return true;
            }
            return false;
        }
        /// <summary>
        /// SearchKey is set before the fetch starts, so the fetch sends the new text and its
        /// staleness check compares against it.
        /// </summary>
        private async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchBar searchBar = (SearchBar)sender;
            SearchKey = searchBar.Text;
            // GetAlacarteListAsync is async void, so this await covers only starting it, not the
            // fetch itself.
            await Task.Run(() =>
            {
                GetAlacarteListAsync();
            });
        }
        /// <summary>
        /// Builds the grouped source for the list, keeping only genres with ChannelsCount above
        /// zero. Every such genre gets a header; only expanded genres get their channels. Each call
        /// also re-saves the list and turns off the loader.
        /// </summary>
        private ObservableCollection<Grouping<GenreDetails, AlacarteChannelDetail>> GroupingListView(List<GenreDetails> datalist, string ActiveGenre = "")
        {
            var alacartedata = new ObservableCollection<Grouping<GenreDetails, AlacarteChannelDetail>>();
            foreach (GenreDetails item in datalist.Where(a => a.ChannelsCount > 0))
            {
                // Without an active genre, each genre keeps its current isVisible state, which is
                // the redraw used after cart changes.
                if (string.IsNullOrEmpty(ActiveGenre))
                {
                    if (item.isVisible)
                    {
                        alacartedata.Add(new Grouping<GenreDetails, AlacarteChannelDetail>(item, SubscribedChannels(item.channels)));
                    }
                    else
                    {
                        // A collapsed genre still gets a group with no rows, so its header stays
                        // on screen.
                        alacartedata.Add(new Grouping<GenreDetails, AlacarteChannelDetail>(item, new List<AlacarteChannelDetail>()));
                    }


                }
                else
                {
                    // With an active genre the view works as an accordion: the named genre flips
                    // and every other genre closes. If A is open and B is tapped, A closes and B
                    // opens; tapping B again closes everything.
                    if (ActiveGenre.Equals(item.GenreName))
                    {
                        if (item.isVisible)
                        {
                            item.isVisible = false;
                            alacartedata.Add(new Grouping<GenreDetails, AlacarteChannelDetail>(item, new List<AlacarteChannelDetail>()));
                        }
                        else
                        {
                            item.isVisible = true;
                            alacartedata.Add(new Grouping<GenreDetails, AlacarteChannelDetail>(item, SubscribedChannels(item.channels)));
                        }
                    }
                    else
                    {
                        item.isVisible = false;
                        alacartedata.Add(new Grouping<GenreDetails, AlacarteChannelDetail>(item, new List<AlacarteChannelDetail>()));
                    }

                }
            }
            // Saves the list, including the isVisible flags just changed, back to the shared key
            // that every handler reads.
            Application.Current.Properties["BroadCasteAlacartelist"] = datalist;
            ProgressBarLoader.SetBusyStateOff();
            Device.BeginInvokeOnMainThread(() =>
            {
                // The empty-result toast is posted to the UI thread because this method is also
                // reached from thread-pool work.
                if (!alacartedata.Any())
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NotAvailable"));
                }
            });
            return alacartedata;
        }
        /// <summary>
        /// Shows or hides the search bar and clears any text in it.
        /// </summary>
        public void SearchBarVisiblity()
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;

            SearchBar.Text = string.Empty;
            // Clearing the key makes the next fetch unfiltered and causes any pending fetch made
            // with the old key to be discarded.
            SearchKey = string.Empty;
        }
        /// <summary>
        /// Renews a channel: it takes the channel out of the unsubscribe cart and then runs the
        /// normal add flow.
        /// </summary>
        private async void RenewewButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                AlacarteChannelDetail obj = (AlacarteChannelDetail)((ImageButton)sender).BindingContext;
                // Same SD/HD check as the add flow, so the unsubscribe row is kept when the box
                // cannot show the channel.
                if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && obj.HDorSD.ToUpper().Contains("HD"))
                {
                    await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                    ButtonClicked = false;
                    return;
                }
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = obj.ChannelName,
                    PackageId = obj.ChannelId.ToString(),
                    Poid = obj.Poid,
                    Price = obj.ChannelPrice.ToString(),
                    Month = obj.month,
                    IsBasepack = false,
                };
                var readycart = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                if (readycart != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(readycart);
                }
                // The flag must be cleared first, or the guard in AddButton_Clicked would ignore
                // this call. That call is not awaited and runs the HD check again.
                ButtonClicked = false;
                AddButton_Clicked(sender, e);
            }
        }
        /// <summary>
        /// Marks a channel for unsubscription. Any cart row with the same name is dropped first,
        /// and an unsubscribe-cart row for one month is saved.
        /// </summary>
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                ImageButton imageButton = (ImageButton)sender;
                AlacarteChannelDetail obj = (AlacarteChannelDetail)imageButton.BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = obj.ChannelName,
                    PackageId = obj.ChannelId.ToString(),
                    Poid = obj.Poid,
                    Price = obj.ChannelPrice.ToString(),
                    Month = "For 1 Month",
                    IsBasepack = false,
                };
                // Unlike other cart lookups, this one matches on name only and takes the first row
                // found.
                var readycart = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageName == obj.ChannelName);
                if (readycart != null)
                {
                    // When the channel was in the cart, its base price replaces the current,
                    // possibly multi-month, price on the unsubscribe row.
                    cart.Price = readycart.BasePrice;
                    await App.Database.Cart_DeletePackage(readycart);
                }
                var status = await App.Database.UnsubscribeCart_SavePackge(cart);
                // The redraw lets SubscribedChannels find the new row and set IsInUnsubscribeCart.
                if (status > 0)
                {
                    List<GenreDetails> dataList = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BroadCasteAlacartelist.ItemsSource = GroupingListView(dataList);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Undoes a delete by removing the channel's row from the unsubscribe cart; shows the retry
        /// toast if no row is found.
        /// </summary>
        private async void UndeleteButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                AlacarteChannelDetail obj = (AlacarteChannelDetail)((ImageButton)sender).BindingContext;
                UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart()
                {
                    PackageName = obj.ChannelName,
                    PackageId = obj.ChannelId.ToString(),
                    Poid = obj.Poid,
                    Price = obj.ChannelPrice.ToString(),
                    Month = "For 1 Month",
                    IsBasepack = false,
                };
                var readycart = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                if (readycart != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(readycart);
                    List<GenreDetails> dataList = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BroadCasteAlacartelist.ItemsSource = GroupingListView(dataList);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Sets the month label, price and status flags on each channel of an expanded genre, and
        /// returns the channels with subscribed ones first. It blocks on .Result for both the
        /// database and the API calls.
        /// </summary>
        private List<AlacarteChannelDetail> SubscribedChannels(List<AlacarteChannelDetail> data)
        {
            var getcartitems = App.Database.Cart_GetAllCartItems();
            var getrenewitems = App.Database.UnsubscribeCart_GetAllCartItems();
            SubscriptionDetailsDto getsubscribedpkg = App.Database.GetSubscriptionDetails().Result;
            if (getsubscribedpkg != null && !string.IsNullOrEmpty(getsubscribedpkg.SubscriptionListString))
            {
                // The cached subscriptions are stored as JSON and parsed here before matching.
                getsubscribedpkg.subscriptionlist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubscriptionDetails>>(getsubscribedpkg.SubscriptionListString);
            }
            // With no cached subscriptions, they are fetched online using the stored smartcard
            // number. Offline, an empty result is used after the no-connection toast.
            if (getsubscribedpkg == null || !getsubscribedpkg.subscriptionlist.Any())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    getsubscribedpkg = _packagesAPIServices.GetSubscriptionDetails(Preferences.Get("smartcard", "")).Result;
                }
                else
                {
                    getsubscribedpkg = new SubscriptionDetailsDto();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            foreach (var item in data)
            {
                // Every channel starts at the one-month label. The three checks below may then
                // override it, in this order, with a later match winning. For example, a channel
                // subscribed for 3 months at 450 and in the cart as "6 Month" at 900 ends as "For
                // 6 Month" at 900, with both flags set.
                item.month = "For 1 Month";
                // Subscriptions are matched on the channel id as a string plus Poid, and only when
                // the subscription fetch succeeded.
                if (getsubscribedpkg.PostStatus && getsubscribedpkg.subscriptionlist.FirstOrDefault(a => a.PackageID == item.ChannelId.ToString() && a.Addon_Poid == item.Poid) != null)
                {
                    var getcart = getsubscribedpkg.subscriptionlist.FirstOrDefault(a => a.PackageID == item.ChannelId.ToString() && a.Addon_Poid == item.Poid);
                    item.month = "For " + getcart.Addon_Cycle + " Month";
                    item.ChannelPrice = double.Parse(getcart.Addon_Amount);
                    item.IsInSubscription = true;
                }
                else
                {
                    item.IsInSubscription = false;
                }
                // Cart rows match on PackageId and Poid, and the cart's month and price replace
                // the subscription ones.
                if (getcartitems.FirstOrDefault(a => a.PackageId == item.ChannelId.ToString() && a.Poid == item.Poid) != null)
                {
                    var getcart = getcartitems.FirstOrDefault(a => a.PackageId == item.ChannelId.ToString() && a.Poid == item.Poid);
                    item.month = "For " + getcart.Month;
                    item.ChannelPrice = double.Parse(getcart.Price);
                    item.IsInCart = true;
                }
                else
                {
                    item.IsInCart = false;
                }
                if (getrenewitems.FirstOrDefault(a => a.PackageId == item.ChannelId.ToString() && a.Poid == item.Poid) != null)
                {
                    var getcart = getrenewitems.FirstOrDefault(a => a.PackageId == item.ChannelId.ToString() && a.Poid == item.Poid);
                    // A channel marked for unsubscription always shows one month, priced from its
                    // unsubscribe row.
                    item.month = "For 1 Month";
                    item.ChannelPrice = double.Parse(getcart.Price);
                    item.IsInUnsubscribeCart = true;
                }
                else
                {
                    item.IsInUnsubscribeCart = false;
                }
            }
            // OrderByDescending is stable, so subscribed channels come first and each part keeps
            // its original order. The returned list is new, but it holds the same objects changed
            // above.
            return data.OrderByDescending(a => a.IsInSubscription).ToList();
        }
    }
}
