/*
 * Shows a list of broadcaster networks, a cart badge and a text filter, and loads a tapped
 * network's packages before opening them in a modal page. GetBroadcasterListAsync fills the list
 * from the packages API when online, or from the locally stored network record when offline. It
 * also saves the list in Application.Current.Properties under "BroadCasteBouquestlist", which
 * Channel_Click reads back to reset the list. Channel_Click fetches packages through
 * GetNetworkPackages, which sets the shared InternetConnection flag that Channel_Click then checks
 * to choose between navigating and showing a toast. The search handler filters only the locally
 * stored network record, and the cart badge is recounted from the local cart each time the page
 * appears.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.BroadcasterBouquest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcasterBouquest : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used for both the network list call and the
        /// per-network package call.
        /// </summary>
        private readonly PackagesAPIServices _PackagesAPIServices;

        public bool isvisible;
        /// <summary>
        /// Guards Channel_Click against re-entry: a tap while a load is running is ignored, and
        /// each exit path of that handler sets it back to false.
        /// </summary>
        bool IsInBusyState = false;
        /// <summary>
        /// Set only by GetNetworkPackages, and true only when the device is offline and the cached
        /// package record is missing or belongs to another network; Channel_Click opens the package
        /// page only while it is false.
        /// </summary>
        public bool InternetConnection = false;

        //ResourceManager
        private System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources",
                                                     System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Back View Constructor
        /// </summary>
        public BroadcasterBouquest()
        {
            InitializeComponent();

            _PackagesAPIServices = new PackagesAPIServices();

        }
        /// <summary>
        /// On Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Recounted on every appearance rather than once in the constructor, so the badge
            // follows changes made to the local cart elsewhere.
            setCartBadge();
        }
        /// <summary>
        /// On back button
        /// </summary>
        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled while the modal pop runs so a double tap cannot pop twice.
            Back_Btn.IsEnabled = false;
            await Navigation.PopModalAsync();
            Back_Btn.IsEnabled = true;

        }
        /// <summary>
        /// Set badge
        /// </summary>
        private void setCartBadge()
        {
            List<ShoppingCart> shoppingcartList = App.Database.Cart_GetAllCartItems();
            // An empty cart hides the badge; otherwise the count is shown as text, e.g. 3 items
            // gives "3".
            if (shoppingcartList.Count > 0)
            {
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(shoppingcartList.Count);
            }
            else
            {
                Cartbadge.IsVisible = false;
            }
        }
        /// <summary>
        /// Redirect to package details list
        /// </summary>
        async void Channel_Click(object e, EventArgs eventArgs)
        {
            NetworkPackagesDto NetworkPackages = new NetworkPackagesDto();

            // Taps that arrive while a previous load is still in progress fall through and do
            // nothing.
            if (!IsInBusyState)
            {
                try
                {
                    IsInBusyState = true;

                    // The loader is switched on from a thread-pool task, which is awaited before
                    // the load continues.
                    await Task.Run(() =>
                    {

                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    // The tapped Frame's BindingContext is the NetworkDetails row; a sender that
                    // is not a Frame, or a context of another type, throws and lands in the catch
                    // below.
                    var NetworkPackageDetails = (NetworkDetails)((Frame)e).BindingContext;
                    // Hides and clears the search field before leaving the page.
                    if (SearchText.IsVisible)
                    {
                        SearchText.Text = "";
                        SearchText.IsVisible = !SearchText.IsVisible;
                    }

                    // If the row has no context, the DTO keeps its default fields and no packages
                    // are requested.
                    if (NetworkPackageDetails != null)
                    {
                        NetworkPackages.NetworkId = Convert.ToString(NetworkPackageDetails.NetworkID);
                        NetworkPackages.NetworkName = NetworkPackageDetails.NetworkName;
                        // GetNetworkPackages also sets InternetConnection, so this await must
                        // finish before the flag is checked below.
                        NetworkPackages.PackageList = await GetNetworkPackages(Convert.ToString(NetworkPackageDetails.NetworkID));
                    }

                    if (NetworkPackages != null)
                    {
                        if (!InternetConnection)
                        {
                            // PushModalAsync completes once the page is shown, not when it is
                            // closed, so the lines after it run straight away.
                            BroadCasterBouquetsAdd broadCasterBouquestslist = new BroadCasterBouquetsAdd(NetworkPackages);
                            await Navigation.PushModalAsync(broadCasterBouquestslist);


                            // Resets the list to the full set saved by GetBroadcasterListAsync,
                            // dropping any search filter; if that key was never stored, the
                            // indexer throws and the catch shows the TryAgain toast.
                            BroadCasteBouquestlist.ItemsSource = Application.Current.Properties["BroadCasteBouquestlist"] as List<NetworkDetails>;
                            ProgressBarLoader.SetBusyStateOff();
                            IsInBusyState = false;
                        }
                        else
                        {
                            // Reached when offline and the cached record did not belong to the
                            // tapped network.
                            ProgressBarLoader.SetBusyStateOff();
                            IsInBusyState = false;
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }

                    }
                }

                catch (Exception)
                {
                    // Any exception in the cast, load or navigation ends here; the busy flag and
                    // loader are reset so later taps work again.
                    IsInBusyState = false;
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
        }
        /// <summary>
        /// Get network package details
        /// </summary>
        public async Task<List<Packages>> GetNetworkPackages(string networkId)
        {
            // The returned list stays empty when the status is false, the JSON is empty, or the
            // offline record does not match the requested network.
            NetworkPackagesDto networkPackage = new NetworkPackagesDto();
            List<Packages> packageLists = new List<Packages>();
            networkPackage.PackageJsonString = "";

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                InternetConnection = false;
                // The account value from the stored login record is sent with the network id to
                // the packages API.
                LoginDetailsOutputDto loginDetails = await App.Database.GetLoginDetails();

                networkPackage = await _PackagesAPIServices.GetPackageNetworkChannelsList(networkId, loginDetails.CUST_ACCOUNT_ADDON);
                // A false PostStatus shows the service's own message rather than a resource
                // string.
                if (networkPackage.PostStatus)
                {
                    if (!String.IsNullOrEmpty(networkPackage.PackageJsonString))
                    {
                        packageLists = JsonConvert.DeserializeObject<List<Packages>>(networkPackage.PackageJsonString);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(networkPackage.PostMessage);
                }
            }
            else
            {
                InternetConnection = false;
                // The offline path reads the one cached package network record; it is used only
                // when it holds this broadcaster's packages.
                networkPackage = await App.Database.GetPackageNetworksDetails();

                // Example: with a cached record for network "12" and a tap on network "15", the
                // ids differ, so InternetConnection becomes true and an empty list is returned.
                if (networkPackage != null && networkPackage.NetworkId == networkId)
                {
                    if (networkPackage.PostStatus)
                    {
                        if (!String.IsNullOrEmpty(networkPackage.PackageJsonString))
                        {
                            packageLists = JsonConvert.DeserializeObject<List<Packages>>(networkPackage.PackageJsonString);
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(networkPackage.PostMessage);
                    }

                }
                else
                {
                    InternetConnection = true;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }

              
            }
            return packageLists;
        }
       
        /// <summary>
        /// Redirect to cart list
        /// </summary>
        void CartButton_Clicked(object sender, EventArgs e)
        {
            // The push below is not awaited, so the button is re-enabled as soon as navigation
            // starts rather than when the cart page closes.
            CartBtn.IsEnabled = false;
            var NoOfCartItems = App.Database.Cart_GetAllCartItems().Count;
        
                // An empty cart only shows the NoItem toast and opens nothing.
                if (NoOfCartItems == 0)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
                }
                else
                {
                    SearchText.IsVisible = false;
                    Shoppingcart.ShoppingCart shoppingcartpage = new Shoppingcart.ShoppingCart();
                    Navigation.PushModalAsync(shoppingcartpage);
                }
                CartBtn.IsEnabled = true;
       
        }
        /// <summary>
        /// Seacre optionclick
        /// </summary>
        void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            // Each tap flips the search field's visibility and clears its text, so reopening it
            // always starts empty.
            SearchBtn.IsEnabled = false;
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible;
            SearchBtn.IsEnabled = true;
        }
        /// <summary>
        /// Search Tranding action
        /// </summary>
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke reloads the stored network record from the local database, even when
            // online, so the filter works on the cached record and not on an API result
            // GetBroadcasterListAsync may have loaded.
            List<NetworkDetails> networkpackagelist = new List<NetworkDetails>();
            NetworkDetailsListDto networkDetails = new NetworkDetailsListDto();
                networkDetails = await App.Database.GetNetworksDetails();
                if (networkDetails != null)
                {
                    if (networkDetails.PostStatus)
                    {

                        if (!string.IsNullOrEmpty(networkDetails.NetworkJsonString) && networkDetails.NetworkJsonString != "")
                        {
                            networkDetails.NetworkDetailsList = JsonConvert.DeserializeObject<List<NetworkDetails>>(networkDetails.NetworkJsonString);

                            if (networkDetails != null && networkDetails.NetworkDetailsList != null && networkDetails.NetworkDetailsList.Count > 0)
                            {
                                networkpackagelist = networkDetails.NetworkDetailsList;
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(networkDetails.PostMessage);
                    }

                }
            

            // Empty or cleared text restores the whole cached list and hides the no-result label.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                NoPackage.IsVisible = false;
                BroadCasteBouquestlist.ItemsSource = networkpackagelist;
            }
            else
            {
                // Matching ignores case, and Contains already covers the StartsWith and Equals
                // tests, e.g. "sport" matches both "Star Sports" and "Sports 1".
                var searchData = networkpackagelist.Where(x => x.NetworkName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.NetworkName.ToLower().Equals(e.NewTextValue.ToLower()) || x.NetworkName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();

                if (searchData.Count > 0)
                {
                    NoPackage.IsVisible = false;
                    BroadCasteBouquestlist.ItemsSource = searchData;

                }
                else
                {
                    // When nothing matches, the list is cleared and the NoPackage label is shown
                    // instead.
                    BroadCasteBouquestlist.ItemsSource = null;
                    NoPackage.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Get boradcastert packages list
        /// </summary>
        public async void GetBroadcasterListAsync()
        {            
            // Being async void, this cannot be awaited by a caller; the list appears only once the
            // fetch completes.
            List<NetworkDetails> networkpackagelist =await GetBroadcasterDetails();
            
            // Stored under the key that Channel_Click reads back to reset the list after a search.
            Application.Current.Properties["BroadCasteBouquestlist"] = networkpackagelist;
            BroadCasteBouquestlist.ItemsSource = networkpackagelist;
        }

        private async Task<List<NetworkDetails>> GetBroadcasterDetails()
        {
            List<NetworkDetails> networkpackagelist = new List<NetworkDetails>();
            NetworkDetailsListDto networkDetails = new NetworkDetailsListDto();
            // Online, a false status or empty JSON yields an empty list with no toast; offline,
            // the local record is used and its failures are toasted.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                networkDetails = await _PackagesAPIServices.GetNetworksDetailsList();
                if (networkDetails.PostStatus && !string.IsNullOrEmpty(networkDetails.NetworkJsonString))
                {
                    networkDetails.NetworkDetailsList = JsonConvert.DeserializeObject<List<NetworkDetails>>(networkDetails.NetworkJsonString);

                    if (networkDetails != null && networkDetails.NetworkDetailsList != null && networkDetails.NetworkDetailsList.Count > 0)
                    {
                        networkpackagelist = networkDetails.NetworkDetailsList;
                    }
                }
            }
            else
            {
                networkDetails = await App.Database.GetNetworksDetails();
                // A missing local record means nothing was ever stored, and it is reported as
                // NoInternetConnection.
                if (networkDetails !=null)
                {
                    if (networkDetails.PostStatus)
                    {

                        if (!string.IsNullOrEmpty(networkDetails.NetworkJsonString) && networkDetails.NetworkJsonString != "")
                        {
                            networkDetails.NetworkDetailsList = JsonConvert.DeserializeObject<List<NetworkDetails>>(networkDetails.NetworkJsonString);

                            if (networkDetails != null && networkDetails.NetworkDetailsList != null && networkDetails.NetworkDetailsList.Count > 0)
                            {
                                networkpackagelist = networkDetails.NetworkDetailsList;
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(networkDetails.PostMessage);
                    }

                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }

            }
            return networkpackagelist;
        }
    }
}
