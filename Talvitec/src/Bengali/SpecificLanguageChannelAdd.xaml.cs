/*
 * Shows the à la carte channels of one genre and lets the user add each to, or remove it from, the
 * shopping cart kept in App.Database, with the cart badge and item count kept current. The genre
 * passed to the constructor is both the binding context and the shared state: each handler finds a
 * channel in its channels list by name, puts it back at the same position with its selection flags
 * flipped, then binds the list view to a fresh ObservableCollection copy. OnAppearing sets every
 * flag again from the stored cart rows. Channels that have billing cycles go through a popup,
 * which posts the chosen channel back through MessagingCenter. IsInBusyState makes add and remove
 * taps wait for one another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Bengali
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecificLanguageChannelAdd : ContentPage
    {
        public bool isvisible;
        /// <summary>
        /// Holds the genre whose channels list every handler reads and changes in place; the
        /// constructor that takes a genre swaps in the caller's instance.
        /// </summary>
        private readonly Model.GenreDetails GenreDetails = new Model.GenreDetails();
        private System.Resources.ResourceManager resourceManager
            = new System.Resources.ResourceManager("Talvitec.Resource.Resources",
                                                    System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// With this constructor the default GenreDetails instance is kept, so OnAppearing's list
        /// work runs only if that instance already has a non-empty channels list.
        /// </summary>
        public SpecificLanguageChannelAdd()
        {
            InitializeComponent();
        }

        public SpecificLanguageChannelAdd(Model.GenreDetails genreDetails)
        {
            GenreDetails = new Model.GenreDetails();
            resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources",
                                                       System.Reflection.Assembly.GetExecutingAssembly());
            InitializeComponent();
            // Assigned after InitializeComponent and before BindingContext, so the XAML bindings
            // resolve against the caller's genre and not the placeholder.
            GenreDetails = genreDetails;
            BindingContext = GenreDetails;
            // The cycle popup posts the channel with its term: it is added to the cart and
            // OnAppearing re-runs, so the rows and cart count reflect it.
            MessagingCenter.Unsubscribe<App, Model.AlacarteChannelDetail>(Application.Current, "OnAlacarteMonthSelected");
            MessagingCenter.Subscribe<App, Model.AlacarteChannelDetail>(Application.Current, "OnAlacarteMonthSelected", async (sender, value) =>
            {
                // The popup gets this same list and channel object, so IndexOf finds the channel's
                // slot in that list.
                await AddPackageToCart(GenreDetails.channels, value, GenreDetails.channels.IndexOf(value));
                OnAppearing();
            });

        }

        #region EVENTS

        /// <summary>
        /// Brings the list back in line with the database each time the page shows, because the
        /// cart can change on the cart page or through the cycle popup.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            List<Model.ShoppingCart> addedItems = App.Database.Cart_GetAllCartItems();

            if (GenreDetails != null && GenreDetails.channels != null && GenreDetails.channels.Count > 0)
            {
                // channel monthly use or not
                foreach (var item in GenreDetails.channels.Where(a => !a.month.StartsWith("For")))
                {
                    item.month = "For " + item.month;
                }

                List<Model.AlacarteChannelDetail> items = GenreDetails.channels;


                // A non-empty cart means each channel has to be checked against the stored rows.
                if (addedItems.Count > 0)
                {
                    foreach (var item1 in items)
                    {
                        foreach (var item2 in addedItems)
                        {
                            // A channel counts as in the cart only if a row matches both its name
                            // and its Poid. The break stops at the first match, so a later row
                            // that doesn't match can't clear the flags again.
                            if (item2.PackageName.Equals(item1.ChannelName) && item2.Poid.Equals(item1.Poid))
                            {
                                // set unselected button visibility
                                item1.IsNotSelected = false;
                                item1.IsSelected = true;
                                break;
                            }
                            else
                            {
                                // set selected button visibility
                                item1.IsNotSelected = true;
                                item1.IsSelected = false;
                            }
                        }
                    }
                    SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(items);
                    // One cart row gives the bare "Label_Item" text, and two or more add an "s";
                    // the same wording is built again after add and after remove.
                    var val1 = addedItems.Count > 1 ? resourceManager.GetString("Label_Item") + "s": resourceManager.GetString("Label_Item");
                    PackCount.Text = addedItems.Count.ToString() + " " + val1 +" in the cart";
                    ShowCartButton.IsVisible = true;
                }
                else 
                { 
                    // Empty cart: every channel shows its add button, and the floating cart button
                    // is hidden.
                    foreach (var item1 in items)
                    {                       
                                // set unselected button visibility
                                item1.IsNotSelected = true;
                                item1.IsSelected = false;
                    
                    }
                    SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(items);
                    ShowCartButton.IsVisible= false;
                }
            }

            setCartBadge();

        }

        /// <summary>
        /// Reads the cart from the database again and shows the count on the badge, or hides the
        /// badge when the cart is empty.
        /// </summary>
        private void setCartBadge()
        {
            List<Model.ShoppingCart> addedItems = App.Database.Cart_GetAllCartItems();

            if (addedItems.Count > 0)
            {
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(addedItems.Count);
            }
            else
            {
                Cartbadge.IsVisible = false;
            }
        }

        //BackButton
        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // The button stays disabled while the pop is awaited, so a double tap can't pop twice.
            Back_Button.IsEnabled = false;
            await Navigation.PopModalAsync();
            Back_Button.IsEnabled = true;
        }

        //CartButton
        private void CartButton_Clicked(object sender, EventArgs e)
        {
            Cart.IsEnabled = false;
            // The cart page opens only when there is something in it; otherwise the user gets a
            // "NoItem" toast.
            if (App.Database.Cart_GetAllCartItems().Count == 0)
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                // Clears and hides any open search before leaving the page. The push is not
                // awaited, so Cart is enabled again right away.
                if (SearchText.IsVisible)
                {
                    SearchText.Text = "";
                    SearchText.IsVisible = false;
                }
                var shoppingcartpage = new Shoppingcart.ShoppingCart();
                Navigation.PushModalAsync(shoppingcartpage);
            }
            Cart.IsEnabled = true;
        }

        // Search button
        private void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            SearchBar.IsEnabled = false;
            SearchText.Text = "";
            // Each tap shows or hides the search field and always starts it with empty text.
            SearchText.IsVisible = !SearchText.IsVisible;
            SearchBar.IsEnabled = true;
        }

        /// <summary>
        /// Always filters the full channels list, not the rows on screen, so deleting characters
        /// widens the results again.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            List<Model.AlacarteChannelDetail> list = new List<Model.AlacarteChannelDetail>();
            list = GenreDetails.channels;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                NoPackage.IsVisible = false;
                SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(list);
                return;
            }
            // Contains already covers the StartsWith and Equals cases, so any case-insensitive
            // substring matches: "star" matches both "Star Sports" and "Gold Star".
            var resultList = list.Where(x => x.ChannelName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.ChannelName.ToLower().Equals(e.NewTextValue.ToLower()) || x.ChannelName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();

            if (resultList.Count > 0)
            {
                NoPackage.IsVisible = false;
                SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(resultList);
                return;
            }
            else
            {
                // When nothing matches, the list is unbound and the "NoPackage" message is shown
                // instead.
                SpecificChannelList.ItemsSource = null;
                NoPackage.IsVisible = true;
            }
        }
        //Add - Button
        bool IsInBusyState = false;
        async void AddButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    List<Model.AlacarteChannelDetail> items = GenreDetails.channels;
                    // The tapped button's binding context is the row's channel object.
                    Model.AlacarteChannelDetail obj = (Model.AlacarteChannelDetail)((ImageButton)sender).BindingContext;
                    var index = -1;
                    // Finds the first channel with the same name; -1 means no match and leads to
                    // the "TryAgain" toast.
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (obj.ChannelName == items[i].ChannelName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {

                        // A channel with cycles is not saved here. The popup gets the list, the
                        // channel and its index, and posts the user's choice as
                        // OnAlacarteMonthSelected, which the constructor's handler adds to the
                        // cart.
                        if (obj.Cycle != null && obj.Cycle.Count > 0)
                        {
                            var pg = new Talvitec.Views.Popups.MutipleCyclePopup(obj.Cycle, items, obj, index, 0);
                            await PopupNavigation.Instance.PushAsync(pg, true);
                        }
                        else
                        {
                            // With no cycle to pick, the channel's current price is also stored as
                            // its base price.
                            obj.baseprice = obj.ChannelPrice.ToString();
                            await AddPackageToCart(items, obj, index);
                            List<Model.ShoppingCart> addedItems = App.Database.Cart_GetAllCartItems();
                            var val1 = addedItems.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                            PackCount.Text = addedItems.Count.ToString() + " " + val1 + " in the cart";
                            ShowCartButton.IsVisible = true;
                        }                      

                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    // In the popup path this is cleared once the popup has been pushed, not when a
                    // cycle is chosen.
                    IsInBusyState = false;
                }
                SpecificChannelList.HeightRequest = 200;
            }
            catch (Exception ex)
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Saves the channel, then puts the same object back at index with selected flags, and
        /// binds a new collection so the row redraws. If the save fails, the list is left
        /// untouched.
        /// </summary>
        public async Task AddPackageToCart(List<Model.AlacarteChannelDetail> items, Model.AlacarteChannelDetail obj, int index)
        {
            bool result = await AddPacktoCart(obj);
            if (result)
            {
                items.RemoveAt(index);      
                obj.IsSelected = true;
                obj.IsNotSelected = false;
                items.Insert(index, obj);
                SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(items);
                setCartBadge();
            }
            else
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        //UnSelect
        async void UnSelectButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    List<Model.AlacarteChannelDetail> items = GenreDetails.channels;
                    ImageButton imgbtn = (ImageButton)sender;
                    Model.AlacarteChannelDetail obj = (Model.AlacarteChannelDetail)imgbtn.BindingContext;
                    var index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (obj.ChannelName == items[i].ChannelName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        // This runs before month and price are rewritten below, so the lookup row
                        // carries the values the channel had while it was in the cart.
                        bool result = await RemovePackfromCart(obj);
                        if (result)
                        {

                            items.RemoveAt(index);

                            obj.IsSelected = false;
                            obj.IsNotSelected = true;
                            items.Insert(index, obj);

                            // channel monthly use or not
                            if (!string.IsNullOrEmpty(items[index].month) && System.Text.RegularExpressions.Regex.IsMatch(items[index].month, @"\d+") && !items[index].month.Contains("Unlimited"))
                            {
                                items[index].month = System.Text.RegularExpressions.Regex.Match(items[index].month, @"\d+").Value;

                                int Month = Convert.ToInt32(items[index].month);
                                double Price = Convert.ToDouble(items[index].ChannelPrice);
                                items[index].ChannelPrice = Price / Month;
                                items[index].month = "For 1 month";
                            }
                            else if (items[index].month.Contains("Unlimited"))
                            {
                                // "Unlimited" terms only get their text reset; the price is kept
                                // as it is.
                                items[index].month = "For 1 month";
                            }

                            SpecificChannelList.ItemsSource = new ObservableCollection<Model.AlacarteChannelDetail>(items);
                            setCartBadge();
                        }
                        else
                        {
                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }
                    }
                    else
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    IsInBusyState = false;
                }
                SpecificChannelList.HeightRequest = 200;
                
                // Runs even when the tap was ignored as busy, so the count label always matches
                // the database.
                var cartcheck = App.Database.Cart_GetAllCartItems();  
                if (cartcheck.Count>0)
                {
                    var val1 = cartcheck.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                    PackCount.Text = cartcheck.Count.ToString() + " " + val1 + " in the cart";
                    ShowCartButton.IsVisible = true;
                }
                else
                {
                    ShowCartButton.IsVisible = false;
                }
                              
            }
            catch (Exception ex)
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Builds a cart row from the channel, storing Cycle both as a property and as JSON in
        /// CycleJsonString. The result is true when Cart_SavePackge returns a positive value.
        /// </summary>
        public async Task<bool> AddPacktoCart(Model.AlacarteChannelDetail obj)
        {
            var addPack = new Model.ShoppingCart
            {
                PackageName = obj.ChannelName,
                BasePrice = obj.baseprice,
                Price = obj.ChannelPrice.ToString(),
                PackageId = obj.ChannelId,
                Month = obj.month,
                Poid = obj.Poid,
                IsAlacarte = true,
                Cycle = obj.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(obj.Cycle)
            };
            var result = await App.Database.Cart_SavePackge(addPack);

            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a lookup row from the channel's name, price, id, month and Poid. If the database
        /// returns a stored row for it, that row is deleted and the result is true; otherwise
        /// nothing is deleted and the result is false.
        /// </summary>
        public async Task<bool> RemovePackfromCart(Model.AlacarteChannelDetail obj)
        {
            var removePack = new Model.ShoppingCart
            {
                PackageName = obj.ChannelName,
                Price = obj.ChannelPrice.ToString(),
                PackageId = obj.ChannelId,
                Month = obj.month,
                Poid = obj.Poid
            };
            var checkpack = App.Database.Cart_GetRemovingPack(removePack);
            if (checkpack != null)
            {
                await App.Database.Cart_DeletePackage(checkpack);
                return true;
            }
            return false;
        }

        async void CartNavigation_ButtonClicked(object sender, EventArgs e)
        {
            // The floating cart button is hidden before the check, so it stays hidden even when
            // the cart is empty and only the toast shows.
            ShowCartButton.IsVisible = false;
            if (App.Database.Cart_GetAllCartItems().Count == 0)
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                if (SearchText.IsVisible)
                {
                    SearchText.Text = "";
                    SearchText.IsVisible = false;
                }
                var shoppingcartpage = new Shoppingcart.ShoppingCart();
                Navigation.PushModalAsync(shoppingcartpage);
            }
        }


        // BackButtonPressed from phone navigation service            
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's default back handling. The async method is
            // started but not awaited.
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            ///Current PopupPage
            if (PopupNavigation.PopupStack.Count > 0)
            {
                // An open popup, such as the cycle picker, is closed first; only when none is open
                // does back close this page.
                PopupNavigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }
        #endregion
    }
}
