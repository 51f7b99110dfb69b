/*
 * A Xamarin.Forms page that lists one network's broadcaster bouquet packs and lets the user add or
 * remove them from the local cart, search them by name, open a pack's channel and genre details,
 * and go to the cart. The constructor binds the page to the given NetworkPackagesDto and
 * subscribes to the month-selection message. OnAppearing syncs each pack's
 * IsSelected/IsNotSelected flags with the stored cart and publishes the list under an application
 * property. The add and unselect handlers find the pack's index in PackagesDetails.PackageList,
 * call ShoppingCartOperations, then swap the flagged pack back in place and rebind. IsInBusyState
 * keeps the tap, add and unselect handlers from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Shoppingcart;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.BroadcasterBouquest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadCasterBouquetsAdd : ContentPage
    {
        /// <summary>
        /// Used only by Broadcasters_Tapped to fetch a pack's channel and genre details online.
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIService;
        /// <summary>
        /// The page's master data; its PackageList is changed in place by OnAppearing and the add
        /// and unselect handlers. The parameterless constructor leaves it as a fresh DTO.
        /// </summary>
        NetworkPackagesDto PackagesDetails = new NetworkPackagesDto();
        /// <summary>
        /// Holds the result of the latest detail fetch and is replaced on every tap.
        /// </summary>
        PackChannelsListDto PackChannelsList = new PackChannelsListDto();
        List<Genrelist> Genrelists = new List<Genrelist>();
        public bool isvisible;
        readonly System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Reassigned in OnAppearing to the same list object as PackagesDetails.PackageList, not a
        /// copy.
        /// </summary>
        List<Packages> packages = new List<Packages>();
        ShoppingCartOperations cartoperation = new ShoppingCartOperations();
        /// <summary>
        /// Set on entry to the tap, add and unselect handlers and cleared on their exit and in
        /// their catch blocks, so a second tap while one is still awaiting is ignored.
        /// </summary>
        bool IsInBusyState;
        /// <summary>
        /// True only when the device is offline and no cached details match the tapped pack; in
        /// that case the detail page is not opened.
        /// </summary>
        public bool internetConnection;

        public BroadCasterBouquetsAdd()
        {
            InitializeComponent();
            _packagesAPIService = new PackagesAPIServices();

        }
        public BroadCasterBouquetsAdd(NetworkPackagesDto packageDetails)
        {
            InitializeComponent();
            _packagesAPIService = new PackagesAPIServices();
            PackagesDetails = packageDetails;
            NetworkName.Text = packageDetails.NetworkName;
            // packages is still empty here, so the list shows nothing until OnAppearing binds the
            // real packs.
            ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(packages);
            // A billing-cycle choice in the popup is broadcast under this message with the pack; it
            // is added to the cart, and rerunning OnAppearing rebuilds the selection flags from it.
            MessagingCenter.Unsubscribe<App, Packages>((App)Application.Current, "OnBouquetMonthSelected");
            MessagingCenter.Subscribe<App, Packages>((App)Application.Current, "OnBouquetMonthSelected", async (sender, value) =>
            {
                // The pack's position is looked up with IndexOf so AddPackageToCart can replace it
                // at the same index.
                await AddPackageToCart(PackagesDetails.PackageList, value, PackagesDetails.PackageList.IndexOf(value));
                // Called directly so that the selection flags, item count text and badge are
                // rebuilt from the cart after the add.
                OnAppearing();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var cart = App.Database.Cart_GetAllCartItems();
            List<Packages> PackageList = new List<Packages>();
            // Adds the "For " prefix only once. For example, a Month of "1 month" becomes "For 1
            // month", and later appearances skip it because it already starts with "For".
            foreach (var package in PackagesDetails.PackageList.Where(a => !a.Month.StartsWith("For")))
                package.Month = "For " + package.Month;
            PackageList = PackagesDetails.PackageList;
            // Stores the same list reference. The cart and tap handlers rebind from this entry, so
            // they see later in-place changes to the pack flags.
            Application.Current.Properties["BroadCasteBouquetsAdd"] = PackageList;
            if (cart.Count > 0)
            {
                foreach (var pack in PackageList)
                {
                    // Each cart item that doesn't match marks the pack unselected. A match on both
                    // PackageName and Poid marks it selected and breaks, so later items can't
                    // reset it. For example, with cart [A, B], pack B is marked unselected by A,
                    // then selected by B.
                    foreach (var item in cart)
                    {
                        if (item.PackageName.Equals(pack.PackageName) && item.Poid.Equals(pack.Poid))
                        {
                            pack.IsNotSelected = false;
                            pack.IsSelected = true;
                            break;
                        }

                        pack.IsNotSelected = true;
                        pack.IsSelected = false;
                    }
                }
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(PackageList);
                // Pluralises by appending "s" to the localized label. A cart of 3 gives "3 " +
                // label + "s in the cart", and a cart of 1 leaves the label as it is.
                string item_ = cart.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                PackCount.Text = cart.Count.ToString() + " " + item_ + " in the cart";
                ShowCartButton.IsVisible = true;
            }
            else
            {
                foreach (var pack in PackageList)
                {

                    pack.IsNotSelected = true;
                    pack.IsSelected = false;
                }
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(PackageList);
                ShowCartButton.IsVisible = false;
            }

            packages = PackageList;
            // Refreshes the badge from a fresh cart read, separate from the count label above.
            setCartBadge();

        }

        /// <summary>
        /// Reads the cart again and shows its count on the badge, or hides the badge when the cart
        /// is empty.
        /// </summary>
        private void setCartBadge()
        {
            var cart = App.Database.Cart_GetAllCartItems();
            if (cart.Count > 0)
            {
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(cart.Count);
            }

            else
                Cartbadge.IsVisible = false;

        }

        private void CartButton_Clicked(object sender, EventArgs e)
        {
            // The button is disabled against double taps. PushModalAsync is not awaited, so the
            // button is enabled again as soon as the push starts.
            CartBtn.IsEnabled = false;
            if (App.Database.Cart_GetAllCartItems().Count == 0)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
                CartBtn.IsEnabled = true;
            }
            else
            {
                // Rebinds the list to the stored packs before leaving, which drops any search
                // filter.
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>((List<Packages>)App.Current.Properties["BroadCasteBouquetsAdd"]);
                Shoppingcart.ShoppingCart shoppingCart = new Shoppingcart.ShoppingCart();
                Navigation.PushModalAsync(shoppingCart);
                CartBtn.IsEnabled = true;
            }
        }

        async private void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            Back_Btn.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            Back_Btn.IsEnabled = true;
        }

        private void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            Search_Btn.IsEnabled = false;
            // Clearing the text raises TextChanged with an empty value when there was text, which
            // restores the full list and hides NoPackage before the bar is toggled.
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible; ;
            Search_Btn.IsEnabled = true;
        }

        async void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // ToList makes a separate list so filtering never changes PackageList, but the
            // Packages objects themselves are shared.
            List<Packages> items1 = PackagesDetails.PackageList.ToList();
            if (string.IsNullOrEmpty(e.NewTextValue))
            {

                NoPackage.IsVisible = false;
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(items1);
            }
            else
            {
                // Contains already covers the StartsWith and Equals tests, so this is a
                // case-insensitive substring match on PackageName. For example, "sport" matches
                // "Star Sports Pack".
                var items = items1.Where((x, i) => x.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Equals(e.NewTextValue.ToLower()) || (x.PackageName.ToLower().Contains(e.NewTextValue.ToLower()))).ToList();
                if (items.Count > 0)
                {
                    NoPackage.IsVisible = false;
                    ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(items);
                }
                else
                {
                    // The list is emptied while the NoPackage message is shown.
                    ChannelList.ItemsSource = null;
                    NoPackage.IsVisible = true;
                }
            }

        }

        async void Broadcasters_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!IsInBusyState)
            {
                try
                {
                    IsInBusyState = true;
                    await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
                    // The tapped Frame's BindingContext is the Packages row it displays.
                    Frame btn = (Frame)sender;
                    var bouquetsData = (Packages)btn.BindingContext;
                    // Reset on every tap, so if no genre JSON arrives the detail page gets an
                    // empty genre list.
                    Genrelists = new List<Genrelist>();
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        internetConnection = false;
                        // The detail kind is passed as the int parsed from the description of the
                        // BroadcasterBouquets enum value.
                        PackChannelsList = await _packagesAPIService.GetPackChannelDetailsList(bouquetsData.PackageID.ToString(), bouquetsData.PackageName, Convert.ToInt32(Enums.GetEnumDescription(Enums.PackChannelDetails.BroadcasterBouquets)));
                        if (PackChannelsList.PostStatus)
                        {
                            var brodcaster = PackChannelsList.Broadcasterbouquets;
                            if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                            {
                                // The DTO is replaced by the first object in the genre JSON.
                                // Broadcasterbouquets is saved beforehand and restored, so the
                                // value from the API response survives the replacement.
                                PackChannelsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString).FirstOrDefault();
                                PackChannelsList.Broadcasterbouquets = brodcaster;
                                Genrelists = PackChannelsList.Genres;
                            }
                        }
                        else
                            DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);

                    }
                    else
                    {
                        // Offline, the cached details are used only if they belong to the same
                        // PackageID as the tapped pack. Otherwise the no-internet toast is shown
                        // and the detail page is skipped.
                        PackChannelsList = await App.Database.GetBroadcasterBouquestPackChannelDetails();
                        if (PackChannelsList != null && PackChannelsList.PackageId == bouquetsData.PackageID)
                        {
                            internetConnection = false;
                            if (PackChannelsList.PostStatus)
                            {
                                if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                                {
                                    PackChannelsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString).FirstOrDefault();
                                    Genrelists = PackChannelsList.Genres;
                                }
                            }
                            else
                                DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);
                        }
                        else
                        {
                            internetConnection = true;
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    // The loader is turned off before the detail page opens, on every path that
                    // doesn't throw.
                    ProgressBarLoader.SetBusyStateOff();
                    // The detail model copies the tapped row's selection flags, so the detail page
                    // starts with the pack's current cart state.
                    var AddOnPackages = new AddOnDetail()
                    {
                        PackageName = bouquetsData.PackageName,
                        PackageNewPrice = bouquetsData.Price,
                        PackageSmsCode = bouquetsData.SMSCode,
                        AddonChannelCount = bouquetsData.NoofchannelCount,
                        Genres = Genrelists,
                        IsNotSelected = bouquetsData.IsNotSelected,
                        IsSelected = bouquetsData.IsSelected,
                        ISBasePlan = false,
                        PacksNamesList = bouquetsData.packsnameslist,
                        Poid = bouquetsData.Poid,
                        PackageId = bouquetsData.PackageID,
                        Cycle
                        = bouquetsData.Cycle
                    };
                    if (!internetConnection)
                    {
                        var page = new PackageDetailAnimationPage(AddOnPackages, false, true, false);
                        await Navigation.PushModalAsync(page);
                    }
                    // Runs once the modal push completes, not when the detail page is closed. It
                    // also clears any search filter and hides the search bar.
                    ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>((List<Packages>)App.Current.Properties["BroadCasteBouquetsAdd"]);
                    if (SearchText.IsVisible)
                    {
                        SearchText.Text = "";
                        SearchText.IsVisible = false;
                    }
                    IsInBusyState = false;
                }
                catch (Exception)
                {
                    IsInBusyState = false;
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
        }

        async void AddButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    // items is PackagesDetails.PackageList itself, so AddPackageToCart's RemoveAt
                    // and Insert change the page's master list.
                    List<Packages> items = PackagesDetails.PackageList;
                    Packages obj = (Packages)((ImageButton)sender).BindingContext;
                    // The index is the first pack with the same PackageName and NetworkName. If it
                    // stays at -1, a TryAgain toast is shown and nothing is added.
                    int index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (obj.PackageName == items[i].PackageName && obj.NetworkName == items[i].NetworkName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        // Packs with billing cycles go through MutipleCyclePopup. The cart add for
                        // this path is handled by the constructor's OnBouquetMonthSelected
                        // subscription, not here.
                        if (obj.Cycle != null && obj.Cycle.Count > 0)
                        {
                            var popup = new MutipleCyclePopup(obj.Cycle, items, obj, index);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        }
                        else
                        {
                            // Packs without cycles take their current price as the base price
                            // stored in the cart entry.
                            obj.baseprice = Convert.ToString(obj.Price);
                            await AddPackageToCart(items, obj, index);
                            var cart = App.Database.Cart_GetAllCartItems();
                            string item_ = cart.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                            PackCount.Text = cart.Count.ToString() + " " + item_ + " in the cart";
                            ShowCartButton.IsVisible = true;
                        }
                    }
                    else
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    IsInBusyState = false;
                }
                // Set on every call, even when the handler was skipped because the page was busy.
                ChannelList.HeightRequest = 200;

            }
            catch (Exception)
            {
                IsInBusyState = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Builds a cart record from the pack, storing Cycle both as the object and as a JSON
        /// string. If the cart operation succeeds, the pack at index is replaced by obj flagged as
        /// selected, the list is rebound and the badge refreshed. If it fails, only a toast is
        /// shown and items stays as it was. index must be valid for items.
        /// </summary>
        public async Task AddPackageToCart(List<Packages> items, Packages obj, int index)
        {
            var addPack = new Model.ShoppingCart()
            {
                PackageName = obj.PackageName,
                BasePrice = obj.baseprice,
                Price = Convert.ToString(obj.Price),
                PackageId = Convert.ToString(obj.PackageID),
                Poid = Convert.ToString(obj.Poid),
                Month = obj.Month,
                Cycle = obj.Cycle,
                CycleJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(obj.Cycle)
            };
            if (await cartoperation.AddPacktoCart(addPack))
            {
                items.RemoveAt(index);
                obj.IsSelected = true;
                obj.IsNotSelected = false;
                // Remove then insert at the same index keeps the pack's position. When obj is
                // already items[index], the list simply ends unchanged except for the flags.
                items.Insert(index, obj);
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(items);
                setCartBadge();
            }
            else
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
        }

        async void UnSelectButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    List<Packages> items = PackagesDetails.PackageList;
                    var unselctedbtn = (ImageButton)sender;
                    Packages obj = (Packages)unselctedbtn.BindingContext;
                    int index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (obj.PackageName == items[i].PackageName && obj.NetworkName == items[i].NetworkName)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        // The removal record carries only the identifying fields and the price,
                        // with no cycle or month data.
                        var removePack = new Model.ShoppingCart()
                        {
                            PackageName = obj.PackageName,
                            Price = Convert.ToString(obj.Price),
                            PackageId = Convert.ToString(obj.PackageId),
                            Poid = Convert.ToString(obj.Poid)
                        };
                        if (await cartoperation.RemovePackfromCart(removePack))
                        {
                            items.RemoveAt(index);
                            obj.IsSelected = false;
                            obj.IsNotSelected = true;
                            items.Insert(index, obj);
                            // Undoes a multi-month cycle price after removal. The first number in
                            // Month is taken as the cycle length and the price is divided by it.
                            // For example, "For 3 months" at 300 becomes "For 1 month" at 100.
                            // "Unlimited" only resets the label and keeps the price.
                            if (!string.IsNullOrEmpty(items[index].Month) && System.Text.RegularExpressions.Regex.IsMatch(items[index].Month, @"\d+") && !items[index].Month.Contains("Unlimited"))
                            {
                                items[index].Month = System.Text.RegularExpressions.Regex.Match(items[index].Month, @"\d+").Value;
                                var month = Convert.ToInt32(items[index].Month);
                                var price = Convert.ToDouble(items[index].Price);
                                items[index].Price = price / month;
                                items[index].Month = "For 1 month";
                            }
                            else if (items[index].Month.Contains("Unlimited"))
                                items[index].Month = "For 1 month";
                            // Rebinds from the edited master list and refreshes the badge only
                            // after a successful removal.
                            ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>(items);
                            setCartBadge();
                        }
                        else
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    }
                    else
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                    IsInBusyState = false;
                }
                ChannelList.HeightRequest = 200;
                // The count text and cart button are recomputed after every tap, hiding the button
                // once the cart is empty.
                var cart = App.Database.Cart_GetAllCartItems();
                if (cart.Count > 0)
                {
                    string item_ = cart.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                    PackCount.Text = cart.Count.ToString() + " " + item_ + " in the cart";
                    ShowCartButton.IsVisible = true;
                }
                else
                    ShowCartButton.IsVisible = false;

            }
            catch (Exception)
            {
                IsInBusyState = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        async void CartNavigation_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // The floating cart button is hidden before the check and is shown again only when a
            // later handler finds items in the cart.
            ShowCartButton.IsVisible = false;
            if (App.Database.Cart_GetAllCartItems().Count == 0)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                ChannelList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Packages>((List<Packages>)App.Current.Properties["BroadCasteBouquetsAdd"]);
                Shoppingcart.ShoppingCart shoppingCart = new Shoppingcart.ShoppingCart();
                // The push is not awaited, so the handler returns while the cart page is still
                // opening.
                Navigation.PushModalAsync(shoppingCart);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            // Returning true consumes the hardware back press. BackButtonPressed runs without
            // being awaited.
            return true;
        }

        public async Task BackButtonPressed()
        {
            // An open popup, such as the billing-cycle popup, is closed first. Only when no popup
            // is open is this modal page closed.
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            else
                await Navigation.PopModalAsync(true);
        }
    }
}
