/*
 * Shows broadcaster networks as expandable group headers, each able to list that network's bouquet
 * packages marked with subscription, add-cart and unsubscribe-cart state. Networks are loaded
 * online or from the local database, and GroupingListView builds the groups, fetching packages
 * only for expanded networks. It stores the full network list in
 * Application.Current.Properties["BroadCasteBouquestlist"], which every later handler reads back
 * to rebuild, so GetBroadcasterListAsync must run before any of them. Shared fields hold the
 * network filter, the pack search text and the pack search mode, and each rebuild reads them. Cart
 * handlers write to the local database tables and then rebuild; adding a pack goes through the
 * "OnBouquetMonthSelected" message handled in the constructor.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Login;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcasterBouquet : ContentView
    {
        /// <summary>
        /// Toggled by the search icon and reset by expanding a network; each rebuild copies it into
        /// isSearchEnabled of every expanded network, so pack search mode applies to all of them at
        /// once.
        /// </summary>
        bool IsPackSearchClicked = false;
        /// <summary>
        /// Created in the constructor and used for the network, package, genre and subscription
        /// requests.
        /// </summary>
        readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Overwritten by every GetNetworkPackages call inside GroupingListView, so with several
        /// expanded networks it holds the packages fetched last. The add and remove handlers look
        /// up the tapped package here by PackageName and NetworkName, and a package missing from it
        /// gets the TryAgain toast.
        /// </summary>
        private List<Packages> packageslist;
        /// <summary>
        /// One flag shared by the detail, add, remove, renew, delete and undelete handlers, so only
        /// one of these runs at a time. Every path that sets it also resets it, including the catch
        /// blocks.
        /// </summary>
        private bool ButtonClicked = false;
        private bool InnerSearchClicked = false;
        /// <summary>
        /// Static, so every instance sees the same value. It is the name of the network last
        /// expanded, and GetBroadcasterListAsync passes it to GroupingListView, which toggles that
        /// network's expanded state.
        /// </summary>
        public static string ActivePackName;
        /// <summary>
        /// Reads localized strings such as TryAgain and NoInternetConnection from the
        /// Talvitec.Resource.Resources set in the assembly that holds TranslateExtension.
        /// </summary>
        readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TranslateExtension).GetTypeInfo().Assembly);
        /// <summary>
        /// Network name filter. It is matched case-insensitively as a substring, so an empty key
        /// matches every network.
        /// </summary>
        string SearchKey = string.Empty;
        /// <summary>
        /// Pack search text. OnEnterPressed sets it, and expanding a network or pressing the search
        /// icon clears it.
        /// </summary>
        string PackSearchKey = string.Empty;
        /// <summary>
        /// Used only by UnSelectButton_Clicked to take a pack out of the add cart.
        /// </summary>
        readonly ShoppingCartOperations cartoperation = new ShoppingCartOperations();

        public BroadcasterBouquet()
        {
            InitializeComponent();
            _packagesAPIServices = new PackagesAPIServices();
            packageslist = new List<Packages>();
            // The subscription is keyed on Application.Current, not on this view. Unsubscribing
            // first means a newly built instance replaces the earlier handler instead of adding a
            // second one, which would save the pack twice per message.
            MessagingCenter.Unsubscribe<App, Packages>(Application.Current, "OnBouquetMonthSelected");
            MessagingCenter.Subscribe<App, Packages>(Application.Current, "OnBouquetMonthSelected", async (sender, value) =>
            {
                // The package arrives with its chosen Month and Cycle and is saved as a cart row.
                var check = await AddPacktoCart(value);
                if (check)
                {
                    // ToList copies the list but not the NetworkDetails objects, so isVisible
                    // flags carry over. The rebuild with no active network therefore refetches
                    // packages for every network still expanded, and the new cart state shows at
                    // once.
                    var List = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                    GroupingListView(List.ToList());
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            });
        }
        /// <summary>
        /// Declared async void, so callers cannot await it. GroupingListView turns the busy
        /// indicator off when it finishes.
        /// </summary>
        public async void GetBroadcasterListAsync()
        {
            var networkList = await GetBroadcasterDetails();
            // Passing ActivePackName toggles that network, as described in GroupingListView.
            GroupingListView(networkList.ToList(), ActivePackName);
        }
        /// <summary>
        /// Fills packageslist without being awaited by its caller, so the list changes whenever the
        /// request completes.
        /// </summary>
        public async void GetpackagesList(string NetworkId)
        {
            packageslist = await GetNetworkPackages(NetworkId);
        }
        /// <summary>
        /// Gets networks from the API when online, or from the cached database record otherwise.
        /// Any failure returns an empty list, and GroupingListView then shows the NotAvailable
        /// toast and an empty list.
        /// </summary>
        async Task<List<NetworkDetails>> GetBroadcasterDetails()
        {
            List<NetworkDetails> networkList = new List<NetworkDetails>();
            NetworkDetailsListDto query = new NetworkDetailsListDto { };
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Online, the service's PostStatus decides between deserializing the JSON payload
                // and showing the server's PostMessage.
                query = await _packagesAPIServices.GetNetworksDetailsList();
                if (query.PostStatus)
                {
                    if (!string.IsNullOrEmpty(query.NetworkJsonString))
                    {
                        query.NetworkDetailsList = JsonConvert.DeserializeObject<List<NetworkDetails>>(query.NetworkJsonString);
                        // An empty or null deserialized list leaves networkList empty, not null.
                        if (query != null && query.NetworkDetailsList != null && query.NetworkDetailsList.Count > 0)
                        {
                            networkList = query.NetworkDetailsList;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                }
            }
            else
            {
                // Offline, a null record means nothing was cached, and the user gets the
                // NoInternetConnection toast.
                query = await App.Database.GetNetworksDetails();
                if (query != null)
                {
                    if (query.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(query.NetworkJsonString))
                        {
                            query.NetworkDetailsList = JsonConvert.DeserializeObject<List<NetworkDetails>>(query.NetworkJsonString);
                            if (query != null && query.NetworkDetailsList != null && query.NetworkDetailsList.Count > 0)
                            {
                                networkList = query.NetworkDetailsList;
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            return networkList;
        }
        /// <summary>
        /// PackSearchKey is sent only on the online call, so offline results ignore the pack search
        /// text. Offline, the one cached package network record is used only when it holds this
        /// network's packages.
        /// </summary>
        public async Task<List<Packages>> GetNetworkPackages(string networkId)
        {
            // Starts from an empty DTO so both branches share the same parsing shape.
            NetworkPackagesDto query = new NetworkPackagesDto();
            List<Packages> packageLists = new List<Packages>();
            query.PackageJsonString = "";
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The login record supplies CUST_ACCOUNT_ADDON, which is sent with the network id
                // and pack search text.
                var data = await App.Database.GetLoginDetails();
                query = await _packagesAPIServices.GetPackageNetworkChannelsListWithSearch(networkId,data.CUST_ACCOUNT_ADDON, PackSearchKey);
                if (query.PostStatus)
                {
                    if (!string.IsNullOrEmpty(query.PackageJsonString))
                    {
                        // The payload is a JSON array of packages. An empty string leaves the
                        // empty list.
                        packageLists = JsonConvert.DeserializeObject<List<Packages>>(query.PackageJsonString);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                }
            }
            else
            {
                query = await App.Database.GetPackageNetworksDetails();
                // A null record or a cached record for another network both end in the
                // NoInternetConnection toast and an empty list.
                if (query != null && query.NetworkId == networkId)
                {
                    if (query.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(query.PackageJsonString))
                        {
                            packageLists = JsonConvert.DeserializeObject<List<Packages>>(query.PackageJsonString);
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            return packageLists;
        }
        /// <summary>
        /// Rebuilds the whole grouped source from datalist. With no ActiveNetwork, each network
        /// keeps its expanded state and expanded ones refetch packages. With an ActiveNetwork, only
        /// that network is toggled and every other network is collapsed. Example: A is expanded, B
        /// is collapsed, and B is tapped: A collapses and B fetches; with 3 packages B expands
        /// showing them, and with 0 it stays collapsed. Tapping B again collapses it.
        /// </summary>
        async void GroupingListView(List<NetworkDetails> datalist, string ActiveNetwork = "")
        {
            ObservableCollection<Grouping<NetworkDetails, Packages>> NetworkData = new ObservableCollection<Grouping<NetworkDetails, Packages>>();
            // Only networks whose names contain SearchKey get a group, so filtered-out networks
            // vanish from the list but stay in the stored list.
            foreach (var singleitem in datalist.Where(a => a.NetworkName.ToLower().Contains(SearchKey.ToLower())).ToList())
            {

                if (string.IsNullOrEmpty(ActiveNetwork))
                {

                    if (singleitem.isVisible)
                    {
                        // Packages are fetched one network at a time, awaiting each request before
                        // the next.
                        var packages = await GetNetworkPackages(singleitem.NetworkID.ToString());
                        packageslist = packages;
                        singleitem.isSearchEnabled = IsPackSearchClicked;
                        singleitem.SearchString = PackSearchKey;
                        // SubscribedChannels marks each package's cart and subscription state and
                        // puts subscribed packages first.
                        NetworkData.Add(new Grouping<NetworkDetails, Packages>(singleitem, SubscribedChannels(packageslist)));
                    }
                    else
                    {
                        singleitem.isSearchEnabled = false;
                        // Collapsed networks get an empty package list, so only their header row
                        // shows.
                        NetworkData.Add(new Grouping<NetworkDetails, Packages>(singleitem, new List<Packages>()));
                    }

                }
                else if (ActiveNetwork.Equals(singleitem.NetworkName))
                {
                    if (singleitem.isVisible)
                    {
                        // Tapping an expanded network collapses it without any request.
                        singleitem.isVisible = false;
                        singleitem.isSearchEnabled = false;
                        NetworkData.Add(new Grouping<NetworkDetails, Packages>(singleitem, new List<Packages>()));
                    }
                    else
                    {
                        var packages = await GetNetworkPackages(singleitem.NetworkID.ToString());
                        packageslist = packages;
                        // A network is marked expanded only when it has packages. Its group is
                        // still added either way.
                        if (packageslist.Any())
                        {
                            singleitem.isVisible = true;
                        }
                        singleitem.isSearchEnabled = IsPackSearchClicked;
                        singleitem.SearchString = PackSearchKey;
                        NetworkData.Add(new Grouping<NetworkDetails, Packages>(singleitem, SubscribedChannels(packageslist)));
                    }
                }
                else
                {
                    // Every other network is collapsed, so at most one network is expanded after a
                    // toggle.
                    singleitem.isVisible = false;
                    singleitem.isSearchEnabled = false;
                    NetworkData.Add(new Grouping<NetworkDetails, Packages>(singleitem, new List<Packages>()));
                }
            }
            // The unfiltered list is stored, so a later search or toggle starts from every network
            // again.
            Application.Current.Properties["BroadCasteBouquestlist"] = datalist;
            // The list is assigned on the main thread because this method can be started from
            // Task.Run in OnTextChanged.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A filter that matches nothing still assigns the empty collection, clearing the
                // list, and shows the NotAvailable toast.
                if (!NetworkData.Any())
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NotAvailable"));
                }
                BroadCasteBouquestlist.ItemsSource = NetworkData;
            });
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Toggles the network search bar and clears its text and SearchKey, so the next rebuild
        /// shows every network.
        /// </summary>
        public void SearchBarVisiblity()
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
            SearchBar.Text = string.Empty;
            SearchKey = string.Empty;
        }
        /// <summary>
        /// Updates the network filter on each keystroke and rebuilds from the stored list off the
        /// UI thread.
        /// </summary>
        private async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textValue = (SearchBar)sender;
                if (SearchBar.Text != null)
                {
                    SearchKey = textValue.Text;
                }
                else
                    SearchKey = "";
                var data = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                await Task.Run(() => { GroupingListView(data); });
            }
            catch (Exception)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// Opens the package detail page for a tapped package, first loading its genre breakdown
        /// online or from the cache. Any failure to load leaves the genre list empty, and the page
        /// still opens without genres.
        /// </summary>
        private async void Broadcasters_Tapped(object sender, EventArgs e)
        {
            PackChannelsListDto query = new PackChannelsListDto { };
            List<Genrelist> Genrelists = new List<Genrelist>();
            if (!ButtonClicked)
            {
                try
                {
                    ButtonClicked = true;
                    await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                    var data = (Frame)sender;
                        Packages bouquetsData = (Packages)data.BindingContext;
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            // The request code is the numeric description of the
                            // BroadcasterBouquets enum value, converted with Convert.ToInt32.
                            query = await _packagesAPIServices.GetPackChannelDetailsList(bouquetsData.PackageID.ToString(),bouquetsData.PackageName, Convert.ToInt32(Enums.GetEnumDescription(Enums.PackChannelDetails.BroadcasterBouquets)));
                            if (query.PostStatus)
                            {
                                var value = query.Broadcasterbouquets;
                                if (!string.IsNullOrEmpty(query.GenreJsonString))
                                {
                                    // GenreJsonString holds an array whose first element replaces
                                    // query, so Broadcasterbouquets is copied over from the outer
                                    // response. An empty array gives null here, the next line
                                    // throws, and the catch shows TryAgain.
                                    query = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(query.GenreJsonString).FirstOrDefault();
                                    query.Broadcasterbouquets = value;
                                    Genrelists = query.Genres;
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                            }
                        }
                        else
                        {
                        query = await App.Database.GetBroadcasterBouquestPackChannelDetails();
                        // The cached record is used only when it belongs to the tapped package,
                        // otherwise the NoInternetConnection toast is shown.
                        if(query != null && query.PackageId == bouquetsData.PackageID)
                        {
                            if (query.PostStatus)
                            {
                                if (!string.IsNullOrEmpty(query.GenreJsonString))
                                {
                                    query = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(query.GenreJsonString).FirstOrDefault();
                                    Genrelists = query.Genres;
                                }

                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(query.PostMessage);
                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                        
                        }
                        // The detail carries the package's cart, subscription and unsubscribe
                        // flags as set by SubscribedChannels, so the page opens in the state the
                        // list showed.
                        var details = new PackageDetailAnimationPage.PackageDetailAnimationPage(new AddOnDetail { PackageName = bouquetsData.PackageName, PackageNewPrice = bouquetsData.Price, PackageSmsCode = bouquetsData.SMSCode, AddonChannelCount = bouquetsData.NoofchannelCount, Genres = Genrelists, IsNotSelected = bouquetsData.IsNotSelected, IsSelected = bouquetsData.IsSelected, ISBasePlan = false, PacksNamesList = bouquetsData.packsnameslist, Poid = bouquetsData.Poid, PackageId = bouquetsData.PackageID, Cycle = bouquetsData.Cycle, IsInCart = bouquetsData.IsInCart, IsInSubscription = bouquetsData.IsInSubscription, IsInUnsubscribeCart = bouquetsData.IsInUnsubscribeCart,HDorSD = bouquetsData.HDorSD }, false, true);
                        await Navigation.PushModalAsync(details);
                        // The flag and the loader are cleared only after the modal push completes.
                        ButtonClicked = false;
                        ProgressBarLoader.SetBusyStateOff();
                }
                catch (Exception)
                {
                    ButtonClicked = false;
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
        }
        /// <summary>
        /// Expands or collapses the network whose arrow button was pressed, taking the group from
        /// the button's CommandParameter.
        /// </summary>
        private async void Expand_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                await Task.Run(() => { });
                // Pack search is reset, so the expanded network loads its packages without a
                // search filter.
                IsPackSearchClicked = false;
                PackSearchKey = string.Empty;
                var item = (Grouping<NetworkDetails, Packages>)((ImageButton)sender).CommandParameter;
                var data = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                // Saved so that a later GetBroadcasterListAsync toggles the same network.
                ActivePackName = item.Key.NetworkName;
                GroupingListView(data, item.Key.NetworkName);
            }
            catch (Exception)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// Same as Expand_Clicked, but for a tap on the header layout, taking the group from its
        /// BindingContext.
        /// </summary>
        private async void Expand_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                await Task.Run(() => { });
                IsPackSearchClicked = false;
                PackSearchKey = string.Empty;
                var item = (Grouping<NetworkDetails, Packages>)((StackLayout)sender).BindingContext;
                var data = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                ActivePackName = item.Key.NetworkName;
                GroupingListView(data, item.Key.NetworkName);
            }
            catch (Exception)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// Starts adding a package to the cart. A pack with cycle options opens MutipleCyclePopup.
        /// Otherwise the "OnBouquetMonthSelected" message goes straight to the constructor handler,
        /// which saves the pack with its current Month.
        /// </summary>
        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    List<Packages> pageData = packageslist;
                    var parameterValue = (Packages)((ImageButton)sender).BindingContext;
                    // Both tests are case-insensitive substring checks. Example: Customer_Type
                    // "SD" with HDorSD "HD" shows the upgrade alert and stops here, while a
                    // customer whose type lacks "SD" passes for any pack.
                    if (Preferences.Get("Customer_Type","").ToUpper().Contains("SD") && parameterValue.HDorSD.ToUpper().Contains("HD"))
                    {
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                        ButtonClicked = false;
                        return;
                    }
                    int index = -1;
                    // Finds the tapped package in packageslist by name and network. The index is
                    // passed to the popup, and -1 ends in the TryAgain toast.
                    for (int i = 0; i < pageData.Count; i++)
                    {
                        if (parameterValue.PackageName == pageData[i].PackageName && parameterValue.NetworkName == pageData[i].NetworkName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        if (parameterValue.Cycle != null && parameterValue.Cycle.Count > 0)
                        {
                            MutipleCyclePopup MyExamplePopup = new MutipleCyclePopup(parameterValue.Cycle, pageData, parameterValue, index);
                            await PopupNavigation.Instance.PushAsync(MyExamplePopup, true);
                        }
                        else
                            MessagingCenter.Send(Application.Current as App, "OnBouquetMonthSelected", parameterValue);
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
        /// Removes a package from the add cart through ShoppingCartOperations, matched on name,
        /// price, id and Poid. A successful removal rebuilds so the package shows as unselected.
        /// </summary>
        private async void UnSelectButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    List<Packages> pageData = packageslist;
                    var parameterValue = (Packages)((ImageButton)sender).BindingContext;
                    int index = -1;
                    for (int i = 0; i < pageData.Count; i++)
                    {
                        if (parameterValue.PackageName == pageData[i].PackageName && parameterValue.NetworkName == pageData[i].NetworkName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        ShoppingCart cart = new ShoppingCart
                        {
                            PackageName = parameterValue.PackageName,
                            Price = Convert.ToString(parameterValue.Price),
                            PackageId = Convert.ToString(parameterValue.PackageID),
                            Poid = Convert.ToString(parameterValue.Poid)
                        };
                        var check = await cartoperation.RemovePackfromCart(cart);
                        if (check)
                        {
                            var List = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                            GroupingListView(List.ToList());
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
        /// Saves a package as an add-cart row, with its Cycle list also serialized into
        /// CycleJsonString. Any matching existing row is deleted first, so adding a pack again with
        /// another month replaces the row instead of duplicating it. Returns true only when the
        /// save reports at least one row, and false on any exception.
        /// </summary>
        public async Task<bool> AddPacktoCart(Packages obj)
        {
            try
            {
                ShoppingCart cart = new ShoppingCart
                {
                    PackageName = obj.PackageName,
                    BasePrice = obj.baseprice,
                    Price = Convert.ToString(obj.Price),
                    PackageId = Convert.ToString(obj.PackageID),
                    Poid = Convert.ToString(obj.Poid),
                    Month = obj.Month,
                    Cycle = obj.Cycle,
                    CycleJsonString = JsonConvert.SerializeObject(obj.Cycle)
                };
                var removeCheckOnExisit = App.Database.Cart_GetRemovingPack(cart);
                if (removeCheckOnExisit != null)
                {
                    await App.Database.Cart_DeletePackage(removeCheckOnExisit);
                }
                if (await App.Database.Cart_SavePackge(cart) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Deletes the matching add-cart row. Returns true only when a row was found and deleted,
        /// false when none matched or an exception occurred.
        /// </summary>
        public async Task<bool> RemovePackfromCart(Packages obj)
        {
            try
            {
                ShoppingCart cart = new ShoppingCart
                {
                    PackageName = obj.PackageName,
                    Price = Convert.ToString(obj.Price),
                    PackageId = Convert.ToString(obj.PackageID),
                    Month = obj.Month,
                    Poid = Convert.ToString(obj.Poid)
                };
                var removeCheckOnExisit = App.Database.Cart_GetRemovingPack(cart);
                if (removeCheckOnExisit != null)
                {
                    await App.Database.Cart_DeletePackage(removeCheckOnExisit);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Prefixes "For " to each Month that lacks it: "3 Month" becomes "For 3 Month", while "For
        /// 3 Month" is left alone. Then it marks each package selected or not from the cart,
        /// matching on PackageName and Poid. The list it returns is the same instance stored under
        /// "BroadCasteBouquetsAdd".
        /// </summary>
        public List<Packages> SetCart(List<Packages> data)
        {
            var cartList = App.Database.Cart_GetAllCartItems();
            foreach (var item in data.Where(a => !a.Month.StartsWith("For")))
            {
                item.Month = "For " + item.Month;
            }
            var FinalList = data;
            Application.Current.Properties["BroadCasteBouquetsAdd"] = FinalList;
            if (cartList.Count > 0)
            {
                foreach (var item in FinalList)
                {
                    // A non-matching cart item marks the package unselected, but a later match
                    // overwrites that and breaks. Example: with cart [X, Y], package Y is first
                    // marked unselected by X, then selected by Y.
                    foreach (var cartitem in cartList)
                    {
                        if (cartitem.PackageName.Equals(item.PackageName) && cartitem.Poid.Equals(item.Poid))
                        {
                            // A matched package takes its month and price from the cart row.
                            item.Month = "For " + cartitem.Month;
                            item.Price = Convert.ToDouble(cartitem.Price);
                            item.IsNotSelected = false;
                            item.IsSelected = true;                         
                            break;
                        }
                        else
                        {
                            item.IsNotSelected = true;
                            item.IsSelected = false;
                        }
                    }
                }
            }
            else
            {
                foreach (var item in FinalList)
                {
                    item.IsNotSelected = true;
                    item.IsSelected = false;
                }
            }
            return FinalList;
        }
        /// <summary>
        /// Cancels a pending unsubscription by deleting the matching unsubscribe-cart row, then
        /// adds the pack to the cart through AddButton_Clicked. It applies the same SD/HD check
        /// first.
        /// </summary>
        private async void RenewewButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    var parameterValue = (Packages)((ImageButton)sender).BindingContext;
                    if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && parameterValue.HDorSD.ToUpper().Contains("HD"))
                    {
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                        ButtonClicked = false;
                        return;
                    }
                    UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart
                    {
                        PackageName = parameterValue.PackageName,
                        PackageId = parameterValue.PackageID.ToString(),
                        Poid = parameterValue.Poid,
                        Price = parameterValue.Price.ToString(),
                        Month = parameterValue.Month,
                        IsBasepack = false
                    };
                    var removeCheckOnExisit = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                    if (removeCheckOnExisit != null)
                    {
                        await App.Database.UnsubscribeCart_DeletePackage(removeCheckOnExisit);
                    }
                    // Cleared before the call because AddButton_Clicked does nothing while the
                    // flag is set. It is not awaited, since AddButton_Clicked is async void.
                    ButtonClicked = false;
                    AddButton_Clicked(sender,e);
                }
            }
            catch (Exception ex)
            {
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Queues a package for unsubscription as a one-month unsubscribe-cart row. If the add cart
        /// holds a row with the same PackageName, that row's BasePrice becomes the price and the
        /// row is deleted, so a pack is not both in the add and unsubscribe carts.
        /// </summary>
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    var data = (ImageButton)sender;
                    Packages obj = (Packages)data.BindingContext;
                    UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart
                    {
                        PackageName = obj.PackageName,
                        PackageId = obj.PackageID.ToString(),
                        Poid = obj.Poid,
                        Price = obj.Price.ToString(),
                        Month = "For 1 Month",
                        IsBasepack = false
                    };
                    // Matched on PackageName alone, unlike the id and Poid match used elsewhere.
                    var cartList = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageName == obj.PackageName);
                    if (cartList != null)
                    {
                        cart.Price = cartList.BasePrice;
                        await App.Database.Cart_DeletePackage(cartList);
                    }
                    if (await App.Database.UnsubscribeCart_SavePackge(cart) > 0)
                    {
                        var List = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                        GroupingListView(List.ToList());
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    ButtonClicked = false;
                }
            }
            catch (Exception ex)
            {
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Undoes a queued unsubscription by deleting the matching unsubscribe-cart row. When none
        /// matches, it shows TryAgain and does not rebuild.
        /// </summary>
        private async void UndeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    var parameterValue = (Packages)((ImageButton)sender).BindingContext;
                    UnsubscribeShoppingCart cart = new UnsubscribeShoppingCart
                    {
                        PackageName = parameterValue.PackageName,
                        PackageId = parameterValue.PackageID.ToString(),
                        Poid = parameterValue.Poid,
                        Price = parameterValue.Price.ToString(),
                        Month = "For 1 Month",
                        IsBasepack = false
                    };
                    var removeCheckOnExisit = App.Database.UnsubscribeCart_GetRemovingPack(cart);
                    if (removeCheckOnExisit != null)
                    {
                        await App.Database.UnsubscribeCart_DeletePackage(removeCheckOnExisit);
                        var List = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                        GroupingListView(List.ToList());
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    ButtonClicked = false;
                }
            }
            catch (Exception ex)
            {
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Marks each package's month, price and three state flags from the subscription, add cart
        /// and unsubscribe cart, in that order, so later sources override month and price. Example:
        /// subscribed at cycle 3 for "150" and in the cart with "6 Month" at "290" gives "For 6
        /// Month", price 290, and both IsInSubscription and IsInCart true.
        /// </summary>
        List<Packages> SubscribedChannels(List<Packages> data)
        {
            var cartList = App.Database.Cart_GetAllCartItems();
            var UnsubscribecartList = App.Database.UnsubscribeCart_GetAllCartItems();
            // Blocks on the database task with .Result, as does the API call below.
            var subscribedList = App.Database.GetSubscriptionDetails().Result;
            if (subscribedList != null && !string.IsNullOrEmpty(subscribedList.SubscriptionListString))
            {
                subscribedList.subscriptionlist = JsonConvert.DeserializeObject<List<SubscriptionDetails>>(subscribedList.SubscriptionListString);
            }
            // With no cached subscriptions it asks the API for the smartcard stored in
            // preferences. Offline, it uses an empty DTO and shows the NoInternetConnection toast.
            if (subscribedList == null || !subscribedList.subscriptionlist.Any())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    subscribedList = _packagesAPIServices.GetSubscriptionDetails(Preferences.Get("smartcard", "")).Result;
                }
                else
                {
                    subscribedList = new SubscriptionDetailsDto { };
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            foreach (var item in data)
            {
                try
                {
                    // Every package starts at "For 1 Month" before the three lookups.
                    item.Month = "For 1 Month";
                    // Matched by PackageID as a string and Addon_Poid, and only when the
                    // subscription response reports PostStatus.
                    if (subscribedList.PostStatus && subscribedList.subscriptionlist.FirstOrDefault(a => (a.PackageID == item.PackageID.ToString()) && (a.Addon_Poid == item.Poid)) != null)
                    {
                        var subvalue = subscribedList.subscriptionlist.FirstOrDefault(a => (a.PackageID == item.PackageID.ToString()) && (a.Addon_Poid == item.Poid));
                        item.Month = "For " + subvalue.Addon_Cycle + " Month";
                        item.Price = Convert.ToDouble(Double.Parse(subvalue.Addon_Amount));
                        item.IsInSubscription = true;
                    }
                    else
                    {
                        item.IsInSubscription = false;
                    }
                    if (cartList.FirstOrDefault(a => (a.PackageId == item.PackageID.ToString()) && (a.Poid == item.Poid)) != null)
                    {
                        var addCartValue = cartList.FirstOrDefault(a => (a.PackageId == item.PackageID.ToString()) && (a.Poid == item.Poid));
                        item.Month = "For " + addCartValue.Month;
                        item.Price = Convert.ToDouble(Double.Parse(addCartValue.Price));
                        item.IsInCart = true;
                    }
                    else
                    {
                        item.IsInCart = false;
                    }
                    // A pending unsubscription shows one month at the unsubscribe row's price,
                    // overriding the cart and subscription values.
                    if (UnsubscribecartList.FirstOrDefault(a => (a.PackageId == item.PackageID.ToString()) && (a.Poid == item.Poid)) != null)
                    {
                        var removeCartValue = UnsubscribecartList.FirstOrDefault(a => (a.PackageId == item.PackageID.ToString()) && (a.Poid == item.Poid));
                        item.Month = "For 1 Month";
                        item.Price = Convert.ToDouble(Double.Parse(removeCartValue.Price));
                        item.IsInUnsubscribeCart = true;
                    }
                    else
                    {
                        item.IsInUnsubscribeCart = false;
                    }
                }
                catch (Exception ex)
                {
                }

            }
            // OrderByDescending is stable, so subscribed packages come first and each group keeps
            // its fetched order.
            return data.OrderByDescending(a => a.IsInSubscription).ToList();
        }

        /// <summary>
        /// Switches pack search mode for all expanded networks, clears the pack search text and
        /// rebuilds.
        /// </summary>
        private async void SearchIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                await Task.Run(() => { });
                IsPackSearchClicked = !IsPackSearchClicked;
                PackSearchKey = string.Empty;
                var data = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                GroupingListView(data);
                // On iOS, the tapped header's SearchStack visibility is also set directly, and
                // SelectedIcon is kept visible.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var iconStack = (StackLayout)((ImageButton)sender).Parent;
                    var searchStack = iconStack.Parent.FindByName<StackLayout>("SearchStack");
                    var img = iconStack.FindByName<ImageButton>("SelectedIcon");
                    var namestack = iconStack.FindByName<StackLayout>("NameStack");
                    var nameLabel = namestack.FindByName<Label>("NetworkNameLabel");
                    data.FirstOrDefault(a => a.NetworkName == nameLabel.Text);
                    searchStack.IsVisible = IsPackSearchClicked;
                    img.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }

        /// <summary>
        /// Runs on each text change, not on Enter. It only stores the text, and the search applies
        /// when InnerSearchButton_Clicked rebuilds.
        /// </summary>
        private void OnEnterPressed(object sender, TextChangedEventArgs e)
        {
            var value = (CustomEntry)sender;
            PackSearchKey = value.Text;

        }
        /// <summary>
        /// Rebuilds with no active network, so each expanded network refetches its packages with
        /// the current PackSearchKey. Offline, the search text is not applied.
        /// </summary>
        private async void InnerSearchButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                InnerSearchClicked = true;
                await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                await Task.Run(() => { });
                var data = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                GroupingListView(data);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// On iOS, sizes each group header from its network's isSearchEnabled flag: 100 with the
        /// search row, 50 with the search row hidden. It looks the network up by name in the stored
        /// list, whose objects GroupingListView updated, so the flags match the last rebuild.
        /// </summary>
        void OnGroupHeaderCellBindingContextChanged(object sender, EventArgs e)
        {
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                var MyCell = sender as ViewCell;
                try
                {
                    var List = (List<NetworkDetails>)Application.Current.Properties["BroadCasteBouquestlist"];
                    var cellData = (Grouping<NetworkDetails, Packages>)MyCell.BindingContext;
                    var data = List.FirstOrDefault(a => a.NetworkName == cellData.Key.NetworkName);
                    var name = MyCell.View.FindByName<Label>("NetworkNameLabel");
                    name.Text = data.NetworkName;
                    var parentstack = MyCell.View.FindByName<StackLayout>("HeaderStack");
                    var searchStack = MyCell.View.FindByName<StackLayout>("SearchStack");

                    if (data.isSearchEnabled)
                    {
                        MyCell.Height = 100;
                        parentstack.HeightRequest = 100;
                    }
                    else
                    {
                        searchStack.IsVisible = false;
                        searchStack.HeightRequest = 0;
                        MyCell.Height = 50;
                        parentstack.HeightRequest = 50;
                    }
                }
                catch (Exception ex)
                {
                    // Failures such as a missing named element are written to the console, and the
                    // cell keeps its current size.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
