/*
 * Shows a searchable list of add-on packs and moves them in and out of a local shopping cart and a
 * local unsubscribe cart. PackList decides whether to load online or from the cached record,
 * GetAddOnDetailsListAsync fills the static items list, and setCartBadge merges each item with the
 * stored subscriptions, cart rows and unsubscribe rows before binding either the first three items
 * or all of them. The button handlers change the carts through AddPacktoCart, RemovePackfromCart
 * or direct database calls, then call setCartBadge again to redraw. Packs with cycles go through
 * MutipleCyclePopup, while other packs are sent as the OnTalvitecBouqMonthSelected message, which
 * the handler registered in the constructor saves. The ButtonClicked flag keeps the handlers from
 * overlapping, and ViewMoreClicked plus the list stored in Application.Current.Properties drive
 * the show-more toggle.
 */
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Resources = Talvitec.Resource.Resources;
using System.Reflection;
using System.Resources;

namespace Talvitec.Views.Package.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class TalvitecBouquet : ContentView
    {
        /// <summary>
        /// True while the full list is shown. setCartBadge and Button_Clicked read it to choose
        /// between the first three items and all of them.
        /// </summary>
        private bool ViewMoreClicked;
        /// <summary>
        /// Re-entry guard shared by the add, select, delete, undelete and renew handlers. Each one
        /// sets it on entry and clears it on every exit path, so a second tap during a pending
        /// await is ignored.
        /// </summary>
        private bool ButtonClicked = false;
        private readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Holds the latest API response or cached record. Each load in GetAddOnDetailsListAsync
        /// replaces it.
        /// </summary>
        private AddOnDetailsListDto addOnDetailsListDto = new AddOnDetailsListDto();
       
        /// <summary>
        /// Static, so every instance of this view shares one list. The handlers find entries here
        /// by name and id and replace them in place, and setCartBadge rewrites their Month, price
        /// and flags.
        /// </summary>
        private static List<AddOnDetail> items;
        /// <summary>
        /// Set by OnTextChanged and cleared by SearchBarVisiblity. It is only sent with online
        /// loads; the offline path ignores it.
        /// </summary>
        string SearchKey = string.Empty;
        /// <summary>
        /// Looks up localized alert and toast strings by key from the shared Resources file.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(Talvitec.Resource.Resources).GetTypeInfo().Assembly);
        /// <summary>
        /// Builds the view and registers the handler that saves packs arriving through the
        /// OnTalvitecBouqMonthSelected message.
        /// </summary>
        public TalvitecBouquet()
        {
           
            InitializeComponent();
            _packagesAPIServices = new PackagesAPIServices();
            // Both calls use the App object as the subscriber. Unsubscribing first drops any
            // handler left by an earlier instance; without it, each new view would add another
            // handler and one message would save the pack once per handler.
            MessagingCenter.Unsubscribe<App, AddOnDetail>((App)Application.Current, "OnTalvitecBouqMonthSelected");
            MessagingCenter.Subscribe<App, AddOnDetail>((App)Application.Current, "OnTalvitecBouqMonthSelected", async (sender, value) =>
            {
                // The message carries the pack with its chosen Month and price already set. On
                // success the list is redrawn so the item shows as in the cart.
                bool results = await AddPacktoCart(value);
                if (results)
                {
                    setCartBadge(items);
                }
                else
                {
                 
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            });
        }
        /// <summary>
        /// With internet the list always loads. Without it, the list loads from the cache only when
        /// a cached add-on record exists and its IsSubscribedPack is false; otherwise only a
        /// no-connection toast appears. The cached record is read even when online.
        /// </summary>
        public async void PackList()
        {
            var networkAccess1 = Connectivity.NetworkAccess;
            AddOnDetailsListDto addonDetails = await App.Database.GetAddonDetails();
            if (networkAccess1 == NetworkAccess.Internet)
            {
                // GetAddOnDetailsList is async void and is not awaited, so PackList returns before
                // the data arrives.
                GetAddOnDetailsList();
            }
            else if (networkAccess1 != NetworkAccess.Internet && addonDetails != null && !addonDetails.IsSubscribedPack)
            {
                GetAddOnDetailsList();
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }
        /// <summary>
        /// Awaits the load, then redraws with whatever items holds afterwards. This is also the
        /// path taken by each search keystroke.
        /// </summary>
        public async void GetAddOnDetailsList()
        {
          
            await GetAddOnDetailsListAsync();
            setCartBadge(items);
        }
        /// <summary>
        /// Needs stored login details, whose CUST_ACCOUNT_ADDON picks the account. Online it asks
        /// the API with the current SearchKey; offline it parses the cached record. Either way it
        /// leaves its result in items.
        /// </summary>
        private async Task GetAddOnDetailsListAsync()
        {
            LoginDetailsOutputDto login = await App.Database.GetLoginDetails();
            if (login != null)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    addOnDetailsListDto = await _packagesAPIServices.GetAddOnDetailsListWithSearch(login.CUST_ACCOUNT_ADDON,SearchKey);
                    if (addOnDetailsListDto.PostStatus)
                    {
                        // Only a non-empty JSON string is parsed. Otherwise PostMessage is shown
                        // and items takes AddOnDetailsList exactly as the service returned it.
                        if (addOnDetailsListDto.AddonJsonString != string.Empty && addOnDetailsListDto.AddonJsonString!=null)
                        {
                            addOnDetailsListDto.AddOnDetailsList = JsonConvert.DeserializeObject<List<AddOnDetail>>(addOnDetailsListDto.AddonJsonString);
                        }
                        else
                        {
                            // Marshals the toast onto the UI thread, since this code runs after
                            // awaits.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DependencyService.Get<IMessage>().ToastMessage(addOnDetailsListDto.PostMessage);
                            });
                        }
                        items = addOnDetailsListDto.AddOnDetailsList;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ToastMessage(addOnDetailsListDto.PostMessage);
                        });

                        // A failed response leaves an empty list, so setCartBadge then binds
                        // nothing instead of old results.
                        items = new List<AddOnDetail>();
                    }
                }
                else
                {
                    // Offline path. The cached record holds the last list as a JSON string and is
                    // used only for packs that are not subscribed packs.
                    addOnDetailsListDto = await App.Database.GetAddonDetails();
                    // When the cache is missing or IsSubscribedPack is true, items stays as it was
                    // and no message is shown.
                    if (addOnDetailsListDto!=null && !addOnDetailsListDto.IsSubscribedPack)
                    {
                                if (addOnDetailsListDto.PostStatus)
                        {
                            if (!String.IsNullOrEmpty(addOnDetailsListDto.AddonJsonString))
                            {
                                addOnDetailsListDto.AddOnDetailsList = JsonConvert.DeserializeObject<List<AddOnDetail>>(addOnDetailsListDto.AddonJsonString);
                            }
                            items = addOnDetailsListDto.AddOnDetailsList;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            items = new List<AddOnDetail>();
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        /// <summary>
        /// Reads the cart, the unsubscribe cart and the subscriptions, then sets each item's Month
        /// label, PackageNewPrice and the IsInSubscription, IsInCart and IsInUnsubscribeCart flags.
        /// It sorts subscribed items first, stores and binds the list, and returns the same list it
        /// was given after editing it.
        /// </summary>
        public List<AddOnDetail> setCartBadge(List<AddOnDetail> itemlist)
        {
            // Both cart reads are synchronous, unlike the subscription read below.
            var cartitems = App.Database.Cart_GetAllCartItems();
            List<UnsubscribeShoppingCart> unsubscribelist = App.Database.UnsubscribeCart_GetAllCartItems();

            // Blocks on the async database call because this method is synchronous. It is called
            // from async handlers on the UI thread.
            SubscriptionDetailsDto Allsubscriptionlist = App.Database.GetSubscriptionDetails().Result;
            // The stored subscription record keeps its list as a JSON string, so it is parsed into
            // subscriptionlist before matching.
            if (Allsubscriptionlist!=null && !string.IsNullOrEmpty(Allsubscriptionlist.SubscriptionListString))
            {
                Allsubscriptionlist.subscriptionlist = JsonConvert.DeserializeObject<List<SubscriptionDetails>>(Allsubscriptionlist.SubscriptionListString);
            }
            // With no usable local subscriptions it asks the API, using the smartcard preference.
            // Offline it falls back to a new empty record and shows a toast.
            if (Allsubscriptionlist == null || !Allsubscriptionlist.subscriptionlist.Any())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    string smartCard = Preferences.Get("smartcard", "");
                    Allsubscriptionlist = _packagesAPIServices.GetSubscriptionDetails(smartCard).Result;
                }
                else
                {
                    Allsubscriptionlist = new SubscriptionDetailsDto();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            // The three checks run in order, and later matches overwrite Month and price. For
            // example, a pack subscribed at 300 that is also in the cart at 540 ends with price
            // 540 and both IsInSubscription and IsInCart true. If it is also in the unsubscribe
            // cart, the label resets to one month and the price comes from that row.
            foreach (var item in itemlist)
            {
                item.Month = "For 1 Month";
                // A match needs the same id as a string and a subscription Addon_Name that
                // contains the item's PackageName as a substring, not an equal one. Subscribed
                // items start from the subscription's cycle and amount.
                if (Allsubscriptionlist.PostStatus && Allsubscriptionlist.subscriptionlist.FirstOrDefault(a => a.PackageID == item.PackageId.ToString() && a.Addon_Name.Contains(item.PackageName)) != null)
                {
                    SubscriptionDetails subcriptionData = Allsubscriptionlist.subscriptionlist.FirstOrDefault(a => a.PackageID == item.PackageId.ToString() && a.Addon_Name.Contains(item.PackageName));
                    item.Month = "For " + subcriptionData.Addon_Cycle + " Month";
                    // Addon_Amount is stored as text and parsed here as the displayed price.
                    item.PackageNewPrice = double.Parse(subcriptionData.Addon_Amount);
                    item.IsInSubscription = true;
                }
                else
                {
                    item.IsInSubscription = false;
                }
                // Cart rows win over the subscription values. Their Month and Price text come from
                // what AddPacktoCart saved.
                if (cartitems.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)) != null)
                {
                    ShoppingCart tem = cartitems.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName));
                    item.Month = "For " + tem.Month;
                    item.PackageNewPrice = double.Parse(tem.Price);
                    item.IsInCart = true;
                }
                else
                {
                    item.IsInCart = false;
                }
                // The unsubscribe cart resets the label to one month and takes the price saved by
                // DeleteButton_Clicked.
                if (unsubscribelist.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName)) != null)
                {
                    UnsubscribeShoppingCart tem = unsubscribelist.FirstOrDefault(a => a.PackageId == item.PackageId.ToString() && a.PackageName.Contains(item.PackageName));
                    item.Month = "For 1 Month";
                    item.PackageNewPrice = double.Parse(tem.Price);
                    item.IsInUnsubscribeCart = true;
                }
                else
                {
                    item.IsInUnsubscribeCart = false;
                }
            }
            // OrderByDescending on a bool puts true first, so subscribed packs lead, and the
            // stable sort keeps the original order within each group. The stored copy lets
            // Button_Clicked switch between views without reloading.
            Application.Current.Properties["TalvitecBouquestlist"] = itemlist.OrderByDescending(a => a.IsInSubscription).ToList();
            if (!ViewMoreClicked)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Collapsed view: only the first three items of the sorted list.
                    TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(itemlist.OrderByDescending(a => a.IsInSubscription)).Take(3);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(itemlist.OrderByDescending(a => a.IsInSubscription));
                });
            }
            // Turns off the loader, including the one started by the tap handler or other callers
            // before a load.
            ProgressBarLoader.SetBusyStateOff();
            // Same height that Button_Clicked uses for the three-item view.
            TalvitecBouquestlist.HeightRequest = 370;
            return itemlist;
        }
        /// <summary>
        /// Opens the detail page for the tapped pack's binding context, marking it as not a base
        /// plan. When CUST_STATUS is "0" and Package_Name matches one of two names compared
        /// case-insensitively, SpecificUser is copied from the MyFtaSelected preference.
        /// </summary>
        async void BouquetsTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            ProgressBarLoader.SetBusyStateOn("Loading");
            Frame item = (Frame)sender;
            AddOnDetail selectedBouqet =(AddOnDetail)item.BindingContext;
            selectedBouqet.ISBasePlan = false;
            LoginDetailsOutputDto login = new LoginDetailsOutputDto();
            login = await App.Database.GetLoginDetails();
            if (login != null && !string.IsNullOrEmpty(login.CUST_STATUS))
            {
                if(login.CUST_STATUS.Equals("0") && !string.IsNullOrEmpty(login.Package_Name) && (login.Package_Name.ToLower().Equals("NCF 1".ToLower()) || login.Package_Name.ToLower().Equals(Common.Constants.MYFTA.ToLower())))
                {
                    selectedBouqet.SpecificUser = Preferences.Get("MyFtaSelected", false);
                }
            }
           
            Talvitec.Views.Package.PackageDetailAnimationPage.PackageDetailAnimationPage PackageDetailAnimationPage = new Talvitec.Views.Package.PackageDetailAnimationPage.PackageDetailAnimationPage(selectedBouqet,false,false,false);
            // Modal push; the loader is turned off after the push completes.
            await Navigation.PushModalAsync(PackageDetailAnimationPage);

            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Adds a pack after several checks. It stops with an alert when MyFtaSelected is set, and
        /// with another alert for an SD customer choosing an HD pack. With a login status, packs
        /// that have cycles open the cycle popup and others go through the message handler. Without
        /// a login status, the pack is saved directly and marked selected here.
        /// </summary>
        async void addButton_Clicked(object sender, System.EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    if (Preferences.Get("MyFtaSelected", false))
                    {
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet", resourceManager.GetString("Click_Ok"));
                        ButtonClicked = false;
                        return;
                    }
                    LoginDetailsOutputDto login = new LoginDetailsOutputDto();
                    login = await App.Database.GetLoginDetails();
                    if (login != null && !string.IsNullOrEmpty(login.CUST_STATUS))
                    {
                        AddOnDetail selectedItem = (AddOnDetail)((ImageButton)sender).BindingContext;
                        // Both strings are upper-cased, so a Customer_Type of "sd" combined with
                        // an HDorSD of "hd" is blocked too.
                        if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && selectedItem.HDorSD.ToUpper().Contains("HD"))
                        {
                            await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                            ButtonClicked = false;
                            return;
                        }
                        // Finds the tapped item in items by name and id. pos stays -1 when the
                        // list no longer holds it, and that case only shows a toast.
                        int pos = -1;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].PackageName.Equals(selectedItem.PackageName))
                            {
                                if (items[i].PackageId.Equals(selectedItem.PackageId))
                                {
                                    pos = i;
                                    break;
                                }
                            }
                        }
                        if (pos > -1)
                        {
                            if (selectedItem.Cycle != null && selectedItem.Cycle.Count > 0)
                            {
                                // The popup receives the cycles, the list and the index; no cart
                                // change happens here.
                                MutipleCyclePopup newPopUp = new MutipleCyclePopup(selectedItem.Cycle, items, selectedItem, pos);
                                await PopupNavigation.Instance.PushAsync(newPopUp);
                            }
                            else
                            {                             
                                // Records the current price as baseprice. AddPacktoCart saves it
                                // as BasePrice, which DeleteButton_Clicked later uses as the
                                // unsubscribe price.
                                selectedItem.baseprice = selectedItem.PackageNewPrice + "";
                                // Handled by the constructor's subscription, which saves the pack
                                // and redraws the list.
                                MessagingCenter.Send<App, AddOnDetail>((App)Application.Current, "OnTalvitecBouqMonthSelected", selectedItem);
                            }
                        }

                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }
                    }
                    else
                    {
                        TalvitecBouquestlist.HeightRequest = 200;
                        ImageButton digiButton = (ImageButton)sender;
                        AddOnDetail selectedItem = (AddOnDetail)digiButton.BindingContext;
                        if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && selectedItem.HDorSD.ToUpper().Contains("HD"))
                        {
                            await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                            ButtonClicked = false;
                            return;
                        }
                        int index = -1;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].PackageName.Equals(selectedItem.PackageName))
                            {
                                if (items[i].PackageId.Equals(selectedItem.PackageId))
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                        if (index > -1)
                        {
                            // Same base-price step as above, but the pack is saved here directly
                            // instead of through the message.
                            selectedItem.baseprice = selectedItem.PackageNewPrice.ToString();
                            bool results = await AddPacktoCart(selectedItem);
                            if (results)
                            {
                                // Removes and reinserts at the same index, so the item keeps its
                                // place in the list while its selection flags flip.
                                items.RemoveAt(index);
                                selectedItem.IsSelected = true;
                                selectedItem.IsNotSelected = false;
                                items.Insert(index, selectedItem);
                                setCartBadge(items);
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
                }
                catch (Exception ex)
                {
                   // Any failure in the steps above ends in the same toast. The flag is then
                   // cleared below so later taps work again.
                   DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Removes a pack from the cart and turns its price back into a one-month price before
        /// redrawing.
        /// </summary>
        private async void selectButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    ImageButton selectButton = (ImageButton)sender;
                    AddOnDetail selectedItem = (AddOnDetail)selectButton.BindingContext;

                    int index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].PackageName.Equals(selectedItem.PackageName))
                        {
                            if (items[i].PackageId.Equals(selectedItem.PackageId))
                            {
                                index = i;
                                break;
                            }
                        }
                    }
                    if (index > -1)
                    {
                        // Fails when no cart row matches, and then the list is left as it was.
                        bool results = await RemovePackfromCart(selectedItem);
                        if (results)
                        {
                            items.RemoveAt(index);
                            selectedItem.IsSelected = false;
                            selectedItem.IsNotSelected = true;
                            items.Insert(index, selectedItem);
                            // Turns a multi-month price into a per-month price. For "For 3 Month"
                            // at 300, the first run of digits is "3", so the price becomes 100 and
                            // the label becomes "For 1 month". Unlimited labels only get the label
                            // reset.
                            if (!string.IsNullOrEmpty(items[index].Month) && Regex.IsMatch(items[index].Month, @"\d+") && !items[index].Month.Contains("Unlimited"))
                            {
                                items[index].Month = Regex.Match(items[index].Month, @"\d+").Value;
                                int months = Convert.ToInt32(items[index].Month);
                                double price = Convert.ToDouble((items[index].PackageNewPrice));
                                items[index].PackageNewPrice = price / months;
                                items[index].Month = "For 1 month";
                            }
                            else if (items[index].Month.Contains("Unlimited"))
                            {
                                items[index].Month = "For 1 month";
                            }
                            setCartBadge(items);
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
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Builds a lookup record from the pack, removes the cart row the database finds for it,
        /// and returns true. It returns false when there is no such row.
        /// </summary>
        public async Task<bool> RemovePackfromCart(AddOnDetail obj)
        {
            ShoppingCart package = new ShoppingCart()
            {
                PackageName = obj.PackageName,
                Price = Convert.ToString(obj.PackageNewPrice),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid)
            };

            ShoppingCart item = App.Database.Cart_GetRemovingPack(package);
            if (item != null)
            {
                await App.Database.Cart_DeletePackage(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes any existing matching row first so the pack has only one cart row, then saves a
        /// new one. It returns true only when the save yields an id above zero. The cycle list is
        /// saved both as-is and as JSON in CycleJsonString.
        /// </summary>
        public async Task<bool> AddPacktoCart(AddOnDetail obj)
        {
            var PackageCart = new ShoppingCart()
            {
                PackageName = obj.PackageName,
                Price = Convert.ToString(obj.PackageNewPrice),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid),
                BasePrice = obj.baseprice,
                Cycle = obj.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(obj.Cycle),
                Month = obj.Month
            };

            ShoppingCart item = App.Database.Cart_GetRemovingPack(PackageCart);
            if (item != null)
            {
                await App.Database.Cart_DeletePackage(item);
            }
            int id = await App.Database.Cart_SavePackge(PackageCart);
            if (id > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles between the three-item and the full view using the sorted list that setCartBadge
        /// stored. It does nothing until that list exists or when the sender is not a Button.
        /// </summary>
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Button selectButton = sender as Button;
            if (selectButton != null && Application.Current.Properties.ContainsKey("TalvitecBouquestlist"))
            {
                if (!ViewMoreClicked)
                {
                    ViewMoreClicked = true;
                    selectButton.Text = "Show less";
                    // Expanded view: the whole stored list at height 1000.
                    TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>((List<AddOnDetail>)Application.Current.Properties["TalvitecBouquestlist"]);
                    TalvitecBouquestlist.HeightRequest = 1000;
                }
                else
                {
                    ViewMoreClicked = false;
                    selectButton.Text = "Show more";
                    TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>((List<AddOnDetail>)Application.Current.Properties["TalvitecBouquestlist"]).Take(3);
                    TalvitecBouquestlist.HeightRequest = 370;
                }
            }
        }

        /// <summary>
        /// Stores the new search text and starts a reload.
        /// </summary>
        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchBar searchEntry = (SearchBar)sender;
            SearchKey = searchEntry.Text;
            // PackList is async void and runs on the UI thread, so loads started by quick typing
            // take turns writing the shared items list.
            PackList();
        }
        /// <summary>
        /// Shows or hides the search bar and clears both the bar text and the key, so the next load
        /// is unfiltered.
        /// </summary>
        public void SearchBarVisiblity()
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
            SearchBar.Text = string.Empty;
            SearchKey = string.Empty;
        }

        /// <summary>
        /// Puts a pack into the unsubscribe cart. If a cart row has exactly the same PackageName,
        /// that row is deleted and its BasePrice becomes the unsubscribe price, so the pack cannot
        /// stay in both carts.
        /// </summary>
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                ImageButton selectButton = (ImageButton)sender;
                AddOnDetail selectedItem = (AddOnDetail)selectButton.BindingContext;
                UnsubscribeShoppingCart package = new UnsubscribeShoppingCart()
                {
                    PackageName = selectedItem.PackageName,
                    PackageId = selectedItem.PackageId.ToString(),
                    Poid = selectedItem.Poid,
                    Price = selectedItem.PackageNewPrice.ToString(),
                    Month = selectedItem.Month,
                    IsBasepack = false
                };

                var results = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageName == selectedItem.PackageName);


                if (results != null)
                {
                    package.Price = results.BasePrice;
                    await App.Database.Cart_DeletePackage(results);
                }
                // A saved id above zero counts as success, followed by a redraw.
                int id = await App.Database.UnsubscribeCart_SavePackge(package);
                if (id > 0)
                {
                    setCartBadge(items);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }

        /// <summary>
        /// Takes a pack back out of the unsubscribe cart. If no matching row is found, only a toast
        /// appears.
        /// </summary>
        private async void UndeleteButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                ImageButton selectButton = (ImageButton)sender;
                AddOnDetail selectedItem = (AddOnDetail)selectButton.BindingContext;
                UnsubscribeShoppingCart package = new UnsubscribeShoppingCart()
                {
                    PackageName = selectedItem.PackageName,
                    PackageId = selectedItem.PackageId.ToString(),
                    Poid = selectedItem.Poid,
                    Price = selectedItem.PackageNewPrice.ToString(),
                    Month = selectedItem.Month,
                    IsBasepack = false
                };

                var results = App.Database.UnsubscribeCart_GetRemovingPack(package);

                if (results != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(results);
                    setCartBadge(items);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                ButtonClicked = false;
            }
        }
        /// <summary>
        /// Renews a pack. It runs the MyFta and SD/HD checks with its own alert text, removes any
        /// unsubscribe-cart row for the pack, and then hands off to addButton_Clicked with the same
        /// sender.
        /// </summary>
        private async void RenewewButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                if (Preferences.Get("MyFtaSelected", false))
                {
                    await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("MyFta_JodiPack"), resourceManager.GetString("Click_Ok"));
                    ButtonClicked = false;
                    return;
                }
                ImageButton selectButton = (ImageButton)sender;
                AddOnDetail selectedItem = (AddOnDetail)selectButton.BindingContext;
                if (Preferences.Get("Customer_Type", "").ToUpper().Contains("SD") && selectedItem.HDorSD.ToUpper().Contains("HD"))
                {
                    await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                    ButtonClicked = false;
                    return;
                }
                UnsubscribeShoppingCart package = new UnsubscribeShoppingCart()
                {
                    PackageName = selectedItem.PackageName,
                    PackageId = selectedItem.PackageId.ToString(),
                    Poid = selectedItem.Poid,
                    Price = selectedItem.PackageNewPrice.ToString(),
                    Month = selectedItem.Month,
                    IsBasepack = false
                };

                var results = App.Database.UnsubscribeCart_GetRemovingPack(package);

                if (results != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(results);
                }
                // Cleared before the call because addButton_Clicked does nothing while
                // ButtonClicked is true. It then sets and clears the flag itself.
                ButtonClicked = false;
                addButton_Clicked(sender, e);
            }
        }
    }
}
