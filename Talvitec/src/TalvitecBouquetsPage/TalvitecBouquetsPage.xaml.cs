/*
 * Shows a list of add-on packs that the user can put into a locally stored cart, with search, a
 * detail view and add and remove actions. GetAddOnDetailsListAsync loads the packs into the items
 * field, from the API when online or from the local database when offline. setCartBadge then
 * compares items with the stored cart rows, sets each pack's selected flags, prefixes Month with
 * "For ", publishes the list in Application.Current.Properties and rebinds the list view. The add
 * and select handlers find the tapped pack's index in items, change the database through
 * AddPacktoCart or RemovePackfromCart, replace that entry in place and call setCartBadge again.
 * IsInBusyState keeps these handlers from running while another one is in progress, and IsMove
 * decides whether OnAppearing refreshes the badge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.TalvitecBouquetsPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TalvitecBouquetsPage : ContentPage
	{
        /// <summary>
        /// Used only by GetAddOnDetailsListAsync, which fetches the pack list for the customer's
        /// CUST_ACCOUNT_ADDON value.
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Set before this page opens the cart or a detail page, and by the
        /// "OnTalvitecBouqMonthSelected" message. OnAppearing refreshes the badge only when it is
        /// set.
        /// </summary>
        bool IsMove;
        /// <summary>
        /// Guard against re-entry: the tap, add and select handlers set it on entry and clear it
        /// when they finish or in their catch blocks. AddPackageToCart also clears it after a
        /// successful save.
        /// </summary>
        bool IsInBusyState;
        /// <summary>
        /// The full pack list. Search filters it, add and remove swap entries at their index, and
        /// setCartBadge rewrites each entry's flags and Month. It stays empty until a load
        /// completes.
        /// </summary>
        List<AddOnDetail> items = new List<AddOnDetail>();
        /// <summary>
        /// Reads localized strings such as "Label_Item", "TryAgain" and "NoItem" from the
        /// "Talvitec.Resource.Resources" resource set in this assembly.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Holds the last response from the API or the database; each load overwrites it.
        /// </summary>
        AddOnDetailsListDto addOnDetailsListDto = new AddOnDetailsListDto();
        public TalvitecBouquetsPage ()
		{
			InitializeComponent ();
            _packagesAPIServices = new PackagesAPIServices();

			// The cycle popup's message carries the pack with its chosen term: it is added to the
			// cart, then IsMove and OnAppearing refresh the badge and tick marks.
			MessagingCenter.Unsubscribe<App, AddOnDetail> (Application.Current, "OnTalvitecBouqMonthSelected");
			MessagingCenter.Subscribe<App, AddOnDetail> (Application.Current, "OnTalvitecBouqMonthSelected", async (sender, value) => {
				// The index comes from items.IndexOf, so value must be an entry of the same list;
				// the cycle popup receives items and the index at the add step.
				await AddPackageToCart(items, value, items.IndexOf(value));
				IsMove = true;
				// OnAppearing is called directly to reuse its badge refresh, and IsMove is set
				// just before so that its check passes.
				OnAppearing();
			});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Skipped while no packs are loaded, so an empty list is never rebound over the view.
			if (items != null && items.Any() && IsMove)
			{
				setCartBadge(items);
			}
		}

        /// <summary>
        /// This is async void, so callers cannot await it; items is replaced only when the load
        /// finishes.
        /// </summary>
        public async void GetAddOnDetailsList()
        {
            items = await GetAddOnDetailsListAsync();
        }

        /// <summary>
        /// Here the local items holds the cart rows and shadows the pack field, while itemlist
        /// holds the packs. With 2 cart rows the badge shows "2" and the text reads the Label_Item
        /// string plus "s", then " in the cart"; with 1 row there is no "s". The same list instance
        /// it receives is returned.
        /// </summary>
        public List<AddOnDetail> setCartBadge(List<AddOnDetail> itemlist)
        {
			var items = App.Database.Cart_GetAllCartItems();
			if (items.Count > 0)
			{
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(items.Count);

                string itemText = items.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                PackCount.Text = items.Count.ToString() + " " + itemText + " in the cart";
                ShowCartButton.IsVisible = true;
            }
            else
            {
                Cartbadge.IsVisible = false;
                ShowCartButton.IsVisible = false;
            }

            // Entries already starting with "For" are skipped, so repeated calls don't stack
            // prefixes: "3 months" becomes "For 3 months" once.
            foreach (var package in itemlist.Where(a => !a.Month.StartsWith("For")))
            {
                package.Month = "For " + package.Month;
            }

            // A pack counts as in the cart when some cart row has the same name and id. Each pack
            // is checked against all cart rows, and the search stops at the first match.
            foreach (var item in itemlist)
			{
                bool isitempresent = false;
                foreach (ShoppingCart shortPack in items)
                {
                    // Cart rows store PackageId as a string, as AddPacktoCart writes it, so the
                    // pack's id is converted the same way before comparing.
                    if (shortPack.PackageName.Equals(item.PackageName) && shortPack.PackageId.Equals(Convert.ToString(item.PackageId)))
                    {
                        item.IsNotSelected = false;
                        item.IsSelected = true;
                        isitempresent = true;
                        break;
                    }

                }
                if (!isitempresent)
                {
                    item.IsNotSelected = true;
                    item.IsSelected = false;
                }
            }

            // The same list object is stored, not a copy, so later changes to the entries show
            // through this property.
            Application.Current.Properties["TalvitecBouquestlist"] = itemlist;

            // A new ObservableCollection is created each call, which makes the list view rebind
            // and redraw its tick marks.
            TalvitecBouquestlist.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<AddOnDetail>(itemlist);

            return itemlist;
        }

        /// <summary>
        /// Without stored login details it only shows a toast and returns items unchanged.
        /// Otherwise it loads and then refreshes the badge whether or not the load succeeded.
        /// </summary>
        private async Task<List<AddOnDetail>> GetAddOnDetailsListAsync()
        {
            LoginDetailsOutputDto loginDetails = await App.Database.GetLoginDetails();
            if (loginDetails != null)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    addOnDetailsListDto = await _packagesAPIServices.GetAddOnDetailsList(loginDetails.CUST_ACCOUNT_ADDON);
                    if (addOnDetailsListDto.PostStatus)
                    {
                        // When a JSON string is present it replaces any list already on the DTO.
                        if (!string.IsNullOrEmpty(addOnDetailsListDto.AddonJsonString))
                        {
                            addOnDetailsListDto.AddOnDetailsList = JsonConvert.DeserializeObject<List<AddOnDetail>>(addOnDetailsListDto.AddonJsonString);
                        }

                        // If neither the JSON nor the DTO yields a list, items keeps its previous
                        // contents.
                        if (addOnDetailsListDto.AddOnDetailsList != null)
                        {
                            items = addOnDetailsListDto.AddOnDetailsList;
                        }
                    }
                }
                else
                {
                    // Offline fallback to the cached response, which is used only when it is not
                    // marked as a subscribed pack and its PostStatus is set.
                    addOnDetailsListDto = await App.Database.GetAddonDetails();
                    if (addOnDetailsListDto != null && !addOnDetailsListDto.IsSubscribedPack && addOnDetailsListDto.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(addOnDetailsListDto.AddonJsonString))
                        {
                            addOnDetailsListDto.AddOnDetailsList = JsonConvert.DeserializeObject<List<AddOnDetail>>(addOnDetailsListDto.AddonJsonString);
                        }

                        if (addOnDetailsListDto.AddOnDetailsList != null)
                        {
                            items = addOnDetailsListDto.AddOnDetailsList;
                        }
                    }
                }
                // Runs after either source so the ticks and badge match the stored cart.
                setCartBadge(items);
            }
            else
            {
                // This toast is shown when no login details are stored, not when a request fails.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            // Task.FromResult just wraps the list that is already known.
            return await Task.FromResult(items);
        }

        private void CartButton_Clicked(object sender, EventArgs e)
        {
            // The button is disabled while the cart is checked. PushModalAsync is not awaited, so
            // it is re-enabled as soon as the push starts.
            CartBtn.IsEnabled = false;
            var items = App.Database.Cart_GetAllCartItems();

            if (items.Count == 0)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                // IsMove makes OnAppearing refresh the badge when the cart page closes, since that
                // page may have changed the cart.
                IsMove = true;
                SearchText.IsVisible = false;
                Shoppingcart.ShoppingCart cart = new Shoppingcart.ShoppingCart();
                Navigation.PushModalAsync(cart);

            }
            CartBtn.IsEnabled = true;

        }

        async void ImagebackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled around the pop so that a second tap cannot pop twice; false pops without
            // animation.
            BackBtn.IsEnabled = false;
            await Navigation.PopModalAsync(false);
            BackBtn.IsEnabled = true;
        }

        void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            Search_Btn.IsEnabled = false;
            // The text is cleared on every toggle, so the box always reopens empty.
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible;
            Search_Btn.IsEnabled = true;
        }

        void SearchBar_Clicked(object sender, TextChangedEventArgs e)
        {
            List<AddOnDetail> addOnDetails = new List<AddOnDetail>();
            // This refers to the same list as items, not a copy, so the filter always reads the
            // current packs.
            addOnDetails = items;

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                NoPackage.IsVisible = false;
                TalvitecBouquestlist.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<AddOnDetail>(addOnDetails);
                return;
            }
            // Flattens pack → genres → channels and keeps a pack when its name or any of its
            // channel names contains the text, ignoring case; the StartsWith and Equals tests are
            // already covered by Contains. Distinct removes a pack that matched through several
            // channels. A pack with no genres or channels produces no pairs, so it never appears
            // here, even by name.
            List<AddOnDetail> filteredData = addOnDetails.SelectMany(network => network.Genres,
            (network, genres) => new { network, genres }).SelectMany(a => a.genres.Channels, (network, channels) => new { network, channels })
            .Where(a => a.network.network.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower()) ||
                       a.network.network.PackageName.ToLower().Equals(e.NewTextValue.ToLower()) ||
                       a.network.network.PackageName.ToLower().Contains(e.NewTextValue.ToLower())
                       ||
                       a.channels.ChannelName.ToLower().StartsWith(e.NewTextValue.ToLower()) ||
                       a.channels.ChannelName.ToLower().Equals(e.NewTextValue.ToLower()) ||
                       a.channels.ChannelName.ToLower().Contains(e.NewTextValue.ToLower()))
            .Select(a => a.network.network).Distinct().ToList();

            if (filteredData.Count > 0)
            {
                NoPackage.IsVisible = false;
                TalvitecBouquestlist.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<AddOnDetail>(filteredData);
            }
            else
            {
                // With no match the list is cleared and the NoPackage label is shown.
                TalvitecBouquestlist.ItemsSource = null;
                NoPackage.IsVisible = true;
            }
        }

        async void BouquetsTapGestureRecognizer_Tapped(object sender, EventArgs eventArgs)
        {
            // A second tap is ignored until the detail page has been pushed and the flag is
            // cleared again.
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });

                // The tapped Frame's BindingContext is the pack's entry in the bound list.
                Frame img = (Frame)sender;

                AddOnDetail bouquetsData = (AddOnDetail)img.BindingContext;

                await Task.Run(() =>
                {
                    IsMove = true;
                });

                if (SearchText.IsVisible)
                {
                    SearchText.Text = "";
                    SearchText.IsVisible = false;
                }

                // This changes the shared entry itself, so the flag stays set on that pack after
                // the detail page closes.
                bouquetsData.ISBasePlan = false;

                LoginDetailsOutputDto loginDetailsOutputDto = new LoginDetailsOutputDto();
                loginDetailsOutputDto = await App.Database.GetLoginDetails();
                if (loginDetailsOutputDto != null && !string.IsNullOrEmpty(loginDetailsOutputDto.CUST_STATUS))
                {
                    // A customer with CUST_STATUS "0" whose package is one of two restricted names
                    // gets SpecificUser set on the pack before the detail page opens.
                    if (loginDetailsOutputDto.CUST_STATUS.Equals(0.ToString()) && !string.IsNullOrEmpty(loginDetailsOutputDto.Package_Name))
                    {
                        if (loginDetailsOutputDto.Package_Name.ToLower().Equals("NCF 1".ToLower()) || loginDetailsOutputDto.Package_Name.ToLower().Equals(Constants.MYFTA.ToLower()))
                        {
                            bouquetsData.SpecificUser = true;
                        }
                    }
                }

                PackageDetailAnimationPage detail = new PackageDetailAnimationPage(bouquetsData, false, false, false);
                await Navigation.PushModalAsync(detail);

                // The loader and the guard are reset only after the push completes.
                ProgressBarLoader.SetBusyStateOff();
                IsInBusyState = false;
            }
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                LoginDetailsOutputDto loginDetailsOutputDto = new LoginDetailsOutputDto();
                loginDetailsOutputDto = await App.Database.GetLoginDetails();
                // The first branch applies when stored login details have a CUST_STATUS. Without
                // them, the else branch adds the pack directly.
                if (loginDetailsOutputDto != null && !string.IsNullOrEmpty(loginDetailsOutputDto.CUST_STATUS))
                {
                    if (loginDetailsOutputDto.CUST_STATUS.Equals(0.ToString()) && !string.IsNullOrEmpty(loginDetailsOutputDto.Package_Name))
                    {
                        if (loginDetailsOutputDto.Package_Name.ToLower().Equals("NCF 1".ToLower()) || loginDetailsOutputDto.Package_Name.ToLower().Equals(Constants.MYFTA.ToLower()))
                        {
                            // The restricted package check returns before IsInBusyState is set, so
                            // it needs no reset.
                            await DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Sun Direct Bouquet", "OK");
                            return;
                        }
                    }

                    TalvitecBouquestlist.HeightRequest = 200;

                    if (!IsInBusyState)
                    {
                        IsInBusyState = true;

                        AddOnDetail obj = (AddOnDetail)((ImageButton)sender).BindingContext;

                        // Finds the pack's position by name and then id; with no match the index
                        // stays -1 and a retry toast is shown.
                        int index = -1;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].PackageName.Equals(obj.PackageName))
                            {
                                if (items[i].PackageId.Equals(obj.PackageId))
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }

                        if (index > -1)
                        {
                            // Packs with billing cycles go through the popup, which adds the pack
                            // later through the "OnTalvitecBouqMonthSelected" message. The guard
                            // is cleared as soon as the popup is pushed, not when a cycle is
                            // chosen.
                            if (obj.Cycle != null && obj.Cycle.Count > 0)
                            {
                                MutipleCyclePopup clyclePopup = new MutipleCyclePopup(obj.Cycle, items, obj, index);
                                await PopupNavigation.Instance.PushAsync(clyclePopup, true);
                            }
                            else
                            {
                                // The current price is recorded as the base price, which
                                // AddPacktoCart saves into the cart row's BasePrice.
                                obj.baseprice = obj.PackageNewPrice.ToString();
                                await AddPackageToCart(items, obj, index);
                                // The cart is counted again after the save so the summary text
                                // matches the database.
                                var numPack = App.Database.Cart_GetAllCartItems();



                                string itemText = numPack.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                                PackCount.Text = numPack.Count.ToString() + " " + itemText + " in the cart";
                                ShowCartButton.IsVisible = true;

                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }

                        if (SearchText.IsVisible)
                        {
                            SearchText.Text = string.Empty;
                        }
                        IsInBusyState = false;
                    }
                }
                else
                {
                    TalvitecBouquestlist.HeightRequest = 200;

                    if (!IsInBusyState)
                    {
                        IsInBusyState = true;

                        // This branch does not check Cycle, so packs with cycles are added at
                        // their current price without the popup.
                        ImageButton img = (ImageButton)sender;

                        AddOnDetail obj = (AddOnDetail)img.BindingContext;

                        int index = -1;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].PackageName.Equals(obj.PackageName))
                            {
                                if (items[i].PackageId.Equals(obj.PackageId))
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }

                        if (index > -1)
                        {
                            obj.baseprice = obj.PackageNewPrice.ToString();
                            // Same steps as AddPackageToCart, written inline, with the count text
                            // updated afterwards.
                            if (await AddPacktoCart(obj))
                            {
                                items.RemoveAt(index);
                                obj.IsSelected = true;
                                obj.IsNotSelected = false;
                                items.Insert(index, obj);

                                setCartBadge(items);

                                var numPack = App.Database.Cart_GetAllCartItems();
                                string itemText = numPack.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                                PackCount.Text = numPack.Count.ToString() + " " + itemText + " in the cart";

                                IsInBusyState = false;
                                ShowCartButton.IsVisible = true;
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
                        IsInBusyState = false;
                    }
                }
            }
            catch
            {
                IsInBusyState = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// index must point to obj's slot in items; on success the entry there is replaced by obj,
        /// marked selected, and the view is refreshed. On failure only a toast is shown, and
        /// IsInBusyState is left as it is.
        /// </summary>
        public async Task AddPackageToCart(List<AddOnDetail> items, AddOnDetail obj, int index)
        {
            if (await AddPacktoCart(obj))
            {
                items.RemoveAt(index);
                obj.IsSelected = true;
                obj.IsNotSelected = false;
                items.Insert(index, obj);


                setCartBadge(items);

                IsInBusyState = false;
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        private async void SelectButton_Clicked(object sender, EventArgs e)
        {
            // Removes the pack from the cart and returns its entry to the unselected state.
            TalvitecBouquestlist.HeightRequest = 200;

            try
            {
                if (!IsInBusyState)
                {
                    IsInBusyState = true;

                    ImageButton img = (ImageButton)sender;

                    AddOnDetail obj = (AddOnDetail)img.BindingContext;

                    int index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].PackageName.Equals(obj.PackageName))
                        {
                            if (items[i].PackageId.Equals(obj.PackageId))
                            {
                                index = i;
                                break;
                            }
                        }
                    }

                    if (index > -1)
                    {
                        // Succeeds only when a matching cart row exists; otherwise a retry toast
                        // is shown.
                        if (await RemovePackfromCart(obj))
                        {
                            items.RemoveAt(index);
                            obj.IsSelected = false;
                            obj.IsNotSelected = true;
                            items.Insert(index, obj);


                            // This undoes the multi-month price on removal. It takes the first
                            // number in Month as the month count and divides the price by it. For
                            // example, 300 "For 3 months" becomes 100 "For 1 month". A Month
                            // without digits is left as it is.
                            if (!string.IsNullOrEmpty(items[index].Month) && System.Text.RegularExpressions.Regex.IsMatch(items[index].Month, @"\d+") && !items[index].Month.Contains("Unlimited"))
                            {
                                items[index].Month = System.Text.RegularExpressions.Regex.Match(items[index].Month, @"\d+").Value;
                                int month = Convert.ToInt32(items[index].Month);
                                double price = Convert.ToDouble(items[index].PackageNewPrice);
                                items[index].PackageNewPrice = price / month;
                                items[index].Month = "For 1 month";

                            }
                            else if (items[index].Month.Contains("Unlimited"))
                            {
                                // Unlimited terms are reset to "For 1 month" with the price
                                // unchanged.
                                items[index].Month = "For 1 month";

                            }


                            // setCartBadge leaves "For 1 month" as it is because the text already
                            // starts with "For".
                            setCartBadge(items);



                            var numPack = App.Database.Cart_GetAllCartItems();
                            if (numPack.Count > 0)
                            {
                                string itemText = numPack.Count > 1 ? resourceManager.GetString("Label_Item") + "s" : resourceManager.GetString("Label_Item");
                                PackCount.Text = numPack.Count.ToString() + " " + itemText + " in the cart";
                                ShowCartButton.IsVisible = true;
                            }
                            else
                            {
                                // The cart button is hidden once the last pack is removed.
                                ShowCartButton.IsVisible = false;
                            }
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
                    IsInBusyState = false;
                }
            }
            catch
            {
                IsInBusyState = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Builds a cart row from the pack, storing ids and price as strings and the cycle list as
        /// JSON in CycleJsonString. It returns true only when the save reports a result above zero.
        /// </summary>
        public async Task<bool> AddPacktoCart(AddOnDetail obj)
        {
            ShoppingCart shortPack = new ShoppingCart()
            {
                PackageName = obj.PackageName,
                BasePrice=obj.baseprice,
                Price = Convert.ToString(obj.PackageNewPrice),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid),
				Month =obj.Month,
				Cycle=obj.Cycle,
				CycleJsonString = JsonConvert.SerializeObject(obj.Cycle)
            };
            if (await App.Database.Cart_SavePackge(shortPack) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The lookup row carries only name, price, id and Poid; Cart_GetRemovingPack resolves it
        /// to the stored row. It returns false when no row is found; the delete result is not
        /// checked.
        /// </summary>
        public async Task<bool> RemovePackfromCart(AddOnDetail obj)
        {
            ShoppingCart shortPack = new ShoppingCart()
            {
                PackageName = obj.PackageName,
                Price = Convert.ToString(obj.PackageNewPrice),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid)
            };
            ShoppingCart shoppingCart = App.Database.Cart_GetRemovingPack(shortPack);
            if (shoppingCart != null)
            {
                await App.Database.Cart_DeletePackage(shoppingCart);
                return true;
            }
            return false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        async void CartNavigation_ButtonClicked(object sender, EventArgs e)
        {
            // Hidden first. When the cart is empty it stays hidden until an add or a setCartBadge
            // call shows it again.
            ShowCartButton.IsVisible = false;
            var items = App.Database.Cart_GetAllCartItems();

            if (items.Count == 0)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
            }
            else
            {
                IsMove = true;
                SearchText.IsVisible = false;
                Shoppingcart.ShoppingCart cart = new Shoppingcart.ShoppingCart();
                // Not awaited, so the handler returns as soon as the push starts.
                Navigation.PushModalAsync(cart);

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Not awaited. Returning true consumes the hardware back press, so this page decides
            // what closes.
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            // An open popup, such as the cycle popup, closes first; only when none is open is this
            // modal page popped.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else
            { 
            await Navigation.PopModalAsync(false);
            }
        }

    }
}
