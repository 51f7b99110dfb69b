/*
 * Shows a page of à la carte channel genres that GetAlacarteListAsync loads from the packages API
 * when the device has internet, and from the local database otherwise. The loaded list is bound to
 * BroadCasteAlacartelist and also kept in Application.Current.Properties, so Channel_Tapped can
 * rebind it and undo any search filter. Search filters the genres stored in the local database on
 * each keystroke, matching on channel or genre names. The cart badge and cart button read cart
 * items from App.Database, and IsInBusyState stops channel taps from overlapping.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Shoppingcart;

namespace Talvitec.BroadCasterAlacarte
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadCasterAlacarte : ContentPage
    {
        /// <summary>
        /// Created in the constructor and used only by GetAlacarteDetails for the online fetch.
        /// </summary>
        private readonly PackagesAPIServices _PackagesAPIServices;
        /// <summary>
        /// Looks up the localized toast texts TryAgain, NoItem and NoInternetConnection from the
        /// Talvitec.Resource.Resources table in this assembly.
        /// </summary>
        System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        public bool isvisible;
        /// <summary>
        /// Set while a channel tap is being handled; any further tap that arrives before it is
        /// cleared is ignored.
        /// </summary>
        bool IsInBusyState;
        /// <summary>
        /// True only when GetAlacarteDetails finds no network and no stored details, and set back
        /// to false whenever stored or online details are read. While it is true, Channel_Tapped
        /// does not open the channel page.
        /// </summary>
        public bool internetConnection;
        public BroadCasterAlacarte()
        {
            InitializeComponent();
            this._PackagesAPIServices = new PackagesAPIServices();
        }
        /// <summary>
        /// Called when [appearing].
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Refreshed on every appearance so the badge matches the cart rows currently in the
            // database.
            this.setCartBadge();
        }
        /// <summary>
        /// Sets the cart badge.
        /// </summary>
        private void setCartBadge()
        {
            var cartItemCount = App.Database.Cart_GetAllCartItems();
            // The badge shows the number of cart rows, so three stored items display "3"; an empty
            // cart hides the badge.
            if (cartItemCount.Count > 0)
            {
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(cartItemCount.Count);
            }
            else
            {
                Cartbadge.IsVisible = false;
            }
        }
        /// <summary>
        /// Backbuttons the clicked.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="eventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled during the animated pop so a second tap cannot start another pop.
            Back_Button.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            Back_Button.IsEnabled = true;
        }
        /// <summary>
        /// Channel s the tapped.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="eventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        async void Channel_Tapped(object e, EventArgs eventArgs)
        {
            try
            {
                // Taps that arrive while IsInBusyState is set fall through and do nothing.
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    // The sender is the tapped Frame, and its BindingContext is the GenreDetails
                    // row it was bound to.
                    GenreDetails item = (GenreDetails)((Frame)e).BindingContext;
                    // Hides and clears an open search before leaving the page.
                    if (SearchText.IsVisible)
                    {
                        SearchText.Text = "";
                        SearchText.IsVisible = false;
                    }
                    if (!internetConnection)
                    {
                        Talvitec.Bengali.SpecificLanguageChannelAdd specificLanguageChannelAdd = new Talvitec.Bengali.SpecificLanguageChannelAdd(item);
                        await Navigation.PushModalAsync(specificLanguageChannelAdd);
                    }
                    // Rebinds the full list that GetAlacarteListAsync stored, which replaces any
                    // filtered result. If that key was never stored, the lookup throws and the
                    // catch below handles it.
                    BroadCasteAlacartelist.ItemsSource = (List<GenreDetails>)Application.Current.Properties["BroadCasteAlacartelist"];
                    ProgressBarLoader.SetBusyStateOff();
                    IsInBusyState = false;
                }
            }
            catch (Exception)
            {
                // Turns off the loader and clears the busy flag so later taps work again, then
                // shows the TryAgain message.
                ProgressBarLoader.SetBusyStateOff();
                IsInBusyState = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                return;
            }
        }
        /// <summary>
        /// Carts the button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void CartButton_Clicked(object sender, EventArgs e)
        {
            CartBtn.IsEnabled = false;
            // When the cart is empty, the NoItem toast is shown instead of opening the cart.
            var cartItemDetails = App.Database.Cart_GetAllCartItems();
            if (cartItemDetails.Count == 0)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                SearchText.IsVisible = false;
                SearchText.Text = ""; // clear searchbar text
                var shoppingcart = new Talvitec.Shoppingcart.ShoppingCart();
                // This call is not awaited, so CartBtn is enabled again as soon as the push
                // starts.
                Navigation.PushModalAsync(shoppingcart);
            }
            CartBtn.IsEnabled = true;
        }
        /// <summary>
        /// Searchbuttons the clicked.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="eventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            SearchBtn.IsEnabled = false;
            SearchText.Text = "";
            // Clearing the text first raises SearchBar_TextChanged with an empty value when the
            // bar held text, and that rebinds the unfiltered list.
            SearchText.IsVisible = !SearchText.IsVisible;
            SearchBtn.IsEnabled = true;
        }
        /// <summary>
        /// Searches the bar text changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Starts empty, so if the stored details are missing, failed or hold no genres, an
            // empty search shows an empty list.
            var genreFilterDetails = new List<GenreDetails>();
            AlacarteDetailsListDto alacarteDetails = new AlacarteDetailsListDto();
            // Reads the stored details from the local database on every keystroke, not from the
            // list bound by GetAlacarteListAsync. A null result skips everything below and leaves
            // the list unchanged.
            alacarteDetails = await App.Database.GetAlacarteDetails();
            if (alacarteDetails != null)
            {
                internetConnection = false;
                if (alacarteDetails.PostStatus)
                {
                    if (!string.IsNullOrEmpty(alacarteDetails.GenreJsonString) && alacarteDetails.GenreJsonString != "")
                    {
                        alacarteDetails.GenreDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GenreDetails>>(alacarteDetails.GenreJsonString);
                        if (alacarteDetails != null && alacarteDetails.GenreDetailsList != null && alacarteDetails.GenreDetailsList.Count > 0)
                        {
                            genreFilterDetails = alacarteDetails.GenreDetailsList;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(alacarteDetails.PostMessage);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(alacarteDetails.PostMessage);
                }
                // Empty text shows every stored genre.
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    NoPackage.IsVisible = false;
                    BroadCasteAlacartelist.ItemsSource = genreFilterDetails;
                }
                else
                {
                    // Pairs each genre with each of its channels and keeps the pairs where the
                    // channel or genre name contains the text, ignoring case (Contains also covers
                    // the StartsWith and Equals tests). It then keeps each genre once. For
                    // example, "sp" matches a genre named "Sports" and also any genre holding a
                    // channel named "Spark". Genres with no channels produce no pairs and never
                    // match.
                    var getAllChannel = genreFilterDetails
                          .SelectMany(x => x.channels.Select(inner => new { outerloop = x, innerloop = inner }))
                          .Where(c => (c.innerloop.ChannelName.ToLower().StartsWith(e.NewTextValue.ToLower())) || (c.innerloop.ChannelName.ToLower().Equals(e.NewTextValue.ToLower())) || (c.innerloop.ChannelName.ToLower().Contains(e.NewTextValue.ToLower())) || (c.outerloop.GenreName.ToLower().StartsWith(e.NewTextValue.ToLower())) || (c.outerloop.GenreName.ToLower().Equals(e.NewTextValue.ToLower())) || (c.outerloop.GenreName.ToLower().Contains(e.NewTextValue.ToLower())))
                          .Select(x => x.outerloop).Distinct().ToList();
                    var getGenreByChannel = new GenreDetails();
                    // When nothing matches, the list is unbound and NoPackage is shown.
                    if (getAllChannel.Count > 0)
                    {
                        NoPackage.IsVisible = false;
                        BroadCasteAlacartelist.ItemsSource = getAllChannel;
                    }
                    else
                    {
                        BroadCasteAlacartelist.ItemsSource = null;
                        NoPackage.IsVisible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the genres from the API when the device has internet and from the local database
        /// otherwise. The result is an empty list whenever the chosen source reports failure or
        /// holds no genres.
        /// </summary>
        private async Task<List<GenreDetails>> GetAlacarteDetails()
        {
            List<GenreDetails> genreDetails = new List<GenreDetails>();
            AlacarteDetailsListDto alacarteDetails = new AlacarteDetailsListDto();
            AlacarteChannelDetail alacarteChannelDetail = new AlacarteChannelDetail();
            // The login details supply CUST_ACCOUNT_ADDON for the API request.
            LoginDetailsOutputDto loginData = await App.Database.GetLoginDetails();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                internetConnection = false;
                alacarteDetails = await _PackagesAPIServices.GetAlacarteDetailsList(loginData.CUST_ACCOUNT_ADDON);
                // The online response is used only when PostStatus is true and the JSON is
                // non-empty; otherwise the empty list is returned with no message.
                if (alacarteDetails.PostStatus && !string.IsNullOrEmpty(alacarteDetails.GenreJsonString))
                {
                    alacarteDetails.GenreDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GenreDetails>>(alacarteDetails.GenreJsonString);
                    if (alacarteDetails != null && alacarteDetails.GenreDetailsList != null && alacarteDetails.GenreDetailsList.Count > 0)
                    {
                        genreDetails = alacarteDetails.GenreDetailsList;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(alacarteDetails.PostMessage);
                    }
                }
            }
            else
            {
                // The offline path parses the stored details the same way SearchBar_TextChanged
                // does.
                alacarteDetails = await App.Database.GetAlacarteDetails();
                if (alacarteDetails != null)
                {
                    internetConnection = false;
                    if (alacarteDetails.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(alacarteDetails.GenreJsonString) && alacarteDetails.GenreJsonString != "")
                        {
                            alacarteDetails.GenreDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GenreDetails>>(alacarteDetails.GenreJsonString);
                            if (alacarteDetails != null && alacarteDetails.GenreDetailsList != null && alacarteDetails.GenreDetailsList.Count > 0)
                            {
                                genreDetails = alacarteDetails.GenreDetailsList;
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(alacarteDetails.PostMessage);
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(alacarteDetails.PostMessage);
                    }
                }
                else
                {
                    // Null here means there is no network and nothing stored, and this flag stops
                    // Channel_Tapped from navigating.
                    internetConnection = true;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            return genreDetails;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; the list appears once the fetch
        /// completes.
        /// </summary>
        public async void GetAlacarteListAsync()
        {
            var response = await GetAlacarteDetails();
            BroadCasteAlacartelist.ItemsSource = response;
            // Stored so that Channel_Tapped can rebind the full list after a search has filtered
            // it.
            Application.Current.Properties["BroadCasteAlacartelist"] = response;
        }
    }
}
