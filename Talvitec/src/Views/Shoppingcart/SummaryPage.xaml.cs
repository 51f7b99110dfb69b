/*
 * Shows two lists built from the local database: packs queued to be added (the cart table) and
 * packs queued for removal (the unsubscribe table). SetCart rebuilds both in-memory lists and sets
 * each item's delete and edit flags, and OnAppearing calls it before showing each list or its
 * empty placeholder. The delete, edit and undo handlers find the row's CartDto by ID in the
 * in-memory list, change the database through ShoppingCartOperations, then rebind or reload the
 * view. Proceed opens the Cart page when anything is queued to add; otherwise UnsubscribePack
 * builds the kept-subscription input from the server and opens the password popup. MessagingCenter
 * handlers keyed on Application.Current connect this page to popups: "IsEdited" refreshes the add
 * list, and deleting a base pack registers a handler for "NavToPackagesFromCurrentSubscription".
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.ViewPackage;
using Talvitec.Views.Popups;
using Talvitec.Views.Shoppingcart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Shoppingcart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Mirror of the cart table and the unsubscribe table. SetCart clears and refills both, so
        /// any change made only to these lists lasts until the next SetCart.
        /// </summary>
        public List<CartDto> SubscribedList = new List<CartDto>();
        public List<CartDto> UnsubscribedList = new List<CartDto>();
        /// <summary>
        /// Supplies the localized toast and menu strings; the resource assembly is found through
        /// TranslateExtension's type.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TranslateExtension).GetTypeInfo().Assembly);
        public Talvitec.Common.ShoppingCartOperations cartdto = new Talvitec.Common.ShoppingCartOperations();
        public LoginDetailsOutputDto loginDetailsOutput = new LoginDetailsOutputDto();
        readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Read once when the page is created, giving an empty string if never stored;
        /// UnsubscribePack sends this value to the subscription lookup.
        /// </summary>
        string smartCard = Preferences.Get("smartcard", string.Empty);
        public SummaryPage()
        {
            InitializeComponent();
            // Blocks on the task to load the login details synchronously; SetCart later compares
            // their CUST_STATUS when flagging base packs.
            loginDetailsOutput = App.Database.GetLoginDetails().Result;
            _packagesAPIServices = new PackagesAPIServices();
            // The subscriber key is Application.Current, shared by every SummaryPage instance, so
            // unsubscribing first leaves only the newest page's handler instead of stacking one
            // per page created.
            MessagingCenter.Unsubscribe<App>(Application.Current, "IsEdited");
            MessagingCenter.Subscribe<App>(Application.Current, "IsEdited", (App sender) =>
            {
                // Rebuilds both lists but rebinds only the add list; the removal list and the
                // empty-state placeholders keep their old state until OnAppearing runs.
                SetCart();
                this.subscribedList.ItemsSource = null;
                this.subscribedList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<CartDto>(SubscribedList);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();          
            SetCart();

            // Each list shows either its rows or its "No..." placeholder. ItemsSource is cleared
            // and then set to a new ObservableCollection copy, so later edits to SubscribedList do
            // not reach the view without another rebind.
            if (SubscribedList != null && SubscribedList.Count > 0)
            {
                subscribedList.IsVisible = true;
                NosubscribedList.IsVisible = false;
                subscribedList.ItemsSource = null;
                subscribedList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<CartDto>(SubscribedList);
            }
            else
            {
                subscribedList.IsVisible = false;
                NosubscribedList.IsVisible = true;
            }

            if (UnsubscribedList != null && UnsubscribedList.Count > 0)
            { 
                unsubscribedList.IsVisible = true;
                NounsubscribedList.IsVisible = false;
                unsubscribedList.ItemsSource = null;
                unsubscribedList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<CartDto>(UnsubscribedList);
            }
            else
            { 
                unsubscribedList.IsVisible = false;
                NounsubscribedList.IsVisible = true;
            }
            
        }

        /// <summary>
        /// Called from the constructor's message handler, from OnAppearing and, through
        /// OnAppearing, after an undo of a base pack.
        /// </summary>
        void SetCart()
        {
            SubscribedList.Clear();
            UnsubscribedList.Clear();
            // Each cart row is copied into a CartDto carrying every field that SetShoppingCart
            // later copies back when the row is edited or removed.
            var item = App.Database.Cart_GetAllCartItems();

            foreach (var cart in item)
            { 
                SubscribedList.Add(new CartDto()
                {
                    BasePackCycle = cart.BasePackCycle,
                    BasePrice = cart.BasePrice,
                    BasePackCycleJsonString = cart.BasePackCycleJsonString,
                    IsBasepack = cart.IsBasepack,
                    IsAlacarte = cart.IsAlacarte,
                    ID = cart.ID,
                    Cycle = cart.Cycle,
                    CycleJsonString = cart.CycleJsonString,
                    PackageId = cart.PackageId,
                    PackageName = cart.PackageName,
                    Poid = cart.Poid,
                    Price = cart.Price,
                    Month = cart.Month
                });
            }

            foreach (var cart in SubscribedList)
            {
                // Only the exact string "true" counts; if it matches, every queued item gets both
                // delete and edit disabled.
                if (Preferences.Get("IsQuickRecharge", string.Empty) == "true")
                {
                    cart.IsDeleteDisabled = true;
                    cart.IsEditDisabled = true;
                }
                else if (cart.IsBasepack)
                {
                    if (loginDetailsOutput.CUST_STATUS.Equals(1.ToString()))
                    { 
                        cart.IsDeleteDisabled = true;
                    }
                }
            }

            // Removal rows carry no cycle fields, matching SetUnsubscribeShoppingCart.
            var item1 = App.Database.UnsubscribeCart_GetAllCartItems();

            foreach (var cart in item1)
            {
                UnsubscribedList.Add(new CartDto()
                {
                    BasePrice = cart.BasePrice,
                    IsBasepack = cart.IsBasepack,
                    IsAlacarte = cart.IsAlacarte,
                    ID = cart.ID,
                    PackageId = cart.PackageId,
                    PackageName = cart.PackageName,
                    Poid = cart.Poid,
                    Price = cart.Price,
                    Month = cart.Month
                });
            }
            // Ends the busy state that UndoButton_Clicked turns on when removeBasePacks reloads
            // the page through OnAppearing.
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Converts a row back to the cart table entity that ShoppingCartOperations expects; it
        /// copies the same fields as SetCart.
        /// </summary>
        ShoppingCart SetShoppingCart(CartDto cart)
        {
          return new ShoppingCart()
            {
                BasePackCycle = cart.BasePackCycle,
                BasePrice = cart.BasePrice,
                BasePackCycleJsonString = cart.BasePackCycleJsonString,
                IsBasepack = cart.IsBasepack,
                IsAlacarte = cart.IsAlacarte,
                ID = cart.ID,
                Cycle = cart.Cycle,
                CycleJsonString = cart.CycleJsonString,
                PackageId = cart.PackageId,
                PackageName = cart.PackageName,
                Poid = cart.Poid,
                Price = cart.Price,
                Month = cart.Month
            };
        }

        /// <summary>
        /// Converts a row to the unsubscribe table entity; like SetCart's removal copy, it has no
        /// cycle fields.
        /// </summary>
        UnsubscribeShoppingCart SetUnsubscribeShoppingCart(CartDto cart)
        {
            return new UnsubscribeShoppingCart()
            {
                BasePrice = cart.BasePrice,
                IsBasepack = cart.IsBasepack,
                IsAlacarte = cart.IsAlacarte,
                ID = cart.ID,
                PackageId = cart.PackageId,
                PackageName = cart.PackageName,
                Poid = cart.Poid,
                Price = cart.Price,
                Month = cart.Month
            };
        }

        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabling the button during the pop ignores repeated taps while the animation runs.
            BackBtn.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// The sender is a StackLayout whose BindingContext is the row's CartDto. A base pack is
        /// treated differently when the removal list also holds a base pack: removing it goes
        /// through BasePackChangePopup and the registered message handler instead of directly. An
        /// ID not found in SubscribedList gives the retry toast.
        /// </summary>
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            var canCreate = (sender as StackLayout);
            var cartDto = (CartDto)canCreate.BindingContext;
            int index = -1;

            for (int i = 0; i < SubscribedList.Count; i++)
            {
                if (cartDto != null)
                {
                    if (SubscribedList[i].ID.Equals(cartDto.ID))
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index > -1)
            {
                if (cartDto.IsBasepack)
                {
                    // The first queued base-pack removal fills the popup's item, which always gets
                    // a "For 1 Month" label.
                    var basePack = UnsubscribedList.FirstOrDefault(a => a.IsBasepack);
                    if(basePack != null)
                    {
                        UnsubscribeShoppingCart unsubscribe = new UnsubscribeShoppingCart()
                        {
                            PackageName = basePack.PackageName,
                            PackageId = basePack.PackageId.ToString(),
                            Poid = basePack.Poid,
                            Price = basePack.Price,
                            Month = "For 1 Month",
                            IsBasepack = true
                        };
                        // Unsubscribing first means that repeated deletes leave a single handler
                        // for this message.
                        MessagingCenter.Unsubscribe<App, UnsubscribeShoppingCart>(Application.Current, "NavToPackagesFromCurrentSubscription");
                        // Runs only when the message arrives, after the popup is shown. It removes
                        // the pack from the cart and, on success, navigates to the package list
                        // and forwards the received item as "BasePackChanged".
                        MessagingCenter.Subscribe<App, UnsubscribeShoppingCart>(Application.Current, "NavToPackagesFromCurrentSubscription", async(App sender2, UnsubscribeShoppingCart unsubscribecart) =>
                        {
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });

                            await Task.Run(() => 
                            { 
                                return;
                            });


                            if (await cartdto.RemovePackfromCart(SetShoppingCart(cartDto)))
                            {
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    // On Android, pops all modal pages except the bottom two; with
                                    // four modals the loop runs for i = 0 and 1. Then it asks the
                                    // app, through "PageNavigation", to show ViewPackage.
                                    var pagesToRemove = Navigation.ModalStack.ToList();
                                    for (var i = 0; i < pagesToRemove.Count() - 2; i++)
                                    {
                                        Navigation.PopModalAsync();
                                    }
                                  
                                    MessagingCenter.Send(App.Current as App, "PageNavigation", new NavigationPageModel()
                                    {
                                        pageItem = new PageItem()
                                        {
                                            Title = resourceManager.GetString("Menu_package"),
                                            Icon = "Viewpackages.png",
                                            PageType = typeof(ViewPackage)
                                        },
                                        pages = Navigation.ModalStack.ToList()
                                    });
                                }
                                else
                                {
                                    // On other platforms, a LandingPage wrapping a new ViewPackage
                                    // is pushed on top instead.
                                    ViewPackage viewPackage = new ViewPackage();
                                    await Navigation.PushModalAsync(new LandingPage(viewPackage));
                                }

                                MessagingCenter.Send(App.Current as App, "BasePackChanged", unsubscribecart);
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                            }
                        });

                       // Returning here skips the direct removal below; for this case the removal
                       // happens only inside the handler.
                       await PopupNavigation.Instance.PushAsync(new BasePackChangePopup(unsubscribe, true), true);
                        return;
                    }
                }

                    // Direct removal: on success the row is removed at the found index and
                    // ItemsSource is bound to SubscribedList itself rather than to a copy.
                    if (await cartdto.RemovePackfromCart(SetShoppingCart(cartDto)))
                    {
                        SubscribedList.RemoveAt(index);
                        subscribedList.ItemsSource = null;
                        subscribedList.ItemsSource = SubscribedList;
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("RemovedCart"));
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

        /// <summary>
        /// Additions take priority: removals are only handled when nothing is queued to add, and a
        /// toast is shown when both lists are empty. UnsubscribePack is not awaited, so the button
        /// is enabled again before that work finishes.
        /// </summary>
        async void ProceedButton_Clicked(object sender, EventArgs e)
        {
            proceed.IsEnabled = false;
            if (SubscribedList.Count > 0)
            {
                await Navigation.PushModalAsync(new Cart());
            }
            else if(UnsubscribedList.Count > 0) 
            {
                UnsubscribePack();
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("SelectAtleastOneItem"));
            }
            proceed.IsEnabled = true;
        }

        /// <summary>
        /// The sender is an ImageButton bound to the row. A base pack needs BasePackCycle and a
        /// JSON cycle list with at least one entry to open RechargePopup; an add-on needs Cycle and
        /// a non-empty string list to open MutipleCyclePopup. Otherwise the tap does nothing.
        /// </summary>
        async void EditdButton_Clicked(object sender, EventArgs e)
        {
            var button = (ImageButton)sender;
            var cartDto = (CartDto)button.BindingContext;
            int index = -1;

            for (int i = 0; i < SubscribedList.Count; i++)
            {
                if (cartDto != null)
                { 
                    if (SubscribedList[i].ID.Equals(cartDto.ID))
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index > -1)
            {
                if (SubscribedList[index].IsBasepack)
                { 
                    if (SubscribedList[index].BasePackCycle != null && SubscribedList[index].BasePackCycleJsonString != null && JsonConvert.DeserializeObject<List<ByMonthDetails>>(SubscribedList[index].BasePackCycleJsonString).Count > 0)
                    {
                        RechargePopup popup = new RechargePopup(JsonConvert.DeserializeObject<List<ByMonthDetails>>(SubscribedList[index].BasePackCycleJsonString), SetShoppingCart(cartDto), true);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }
                }
                else
                { 
                    if (SubscribedList[index].Cycle != null && JsonConvert.DeserializeObject<List<string>>(SubscribedList[index].CycleJsonString).Count > 0)
                    {
                        MutipleCyclePopup popup = new MutipleCyclePopup(JsonConvert.DeserializeObject<List<string>>(SubscribedList[index].CycleJsonString), SetShoppingCart(cartDto), true);

                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Undo takes an item off the removal list. A base pack needs confirmation, and
        /// removeBasePacks then also drops every base pack queued to add; choosing Cancel changes
        /// nothing.
        /// </summary>
        async void UndoButton_Clicked(object sender, EventArgs e)
        {
            var canCreate = (sender as StackLayout);
            var cartDto = (CartDto)canCreate.BindingContext;

            if (cartDto.IsBasepack)
            {
                if (await Application.Current.MainPage.DisplayAlert("Alert !",
                                            "You are requested to cancel deletion of pack, kindly confirm",
                                            "Confirm", "Cancel"))
                {
                    // The busy state set here is ended by SetCart when removeBasePacks reloads the
                    // page.
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });

                    await Task.Run(() =>
                    {
                        return;
                    });
                    await removeBasePacks(cartDto);                    
                }
                return;
            }

            int index = -1;

            // Other items are looked up by ID; a missing ID gives the retry toast, and on success
            // the row is removed and the list rebound.
            for (int i = 0; i < UnsubscribedList.Count; i++)
            {
                if (cartDto != null)
                {
                    if (UnsubscribedList[i].ID.Equals(cartDto.ID))
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index > -1)
            {
                if (await cartdto.RemovePackfromUnsubscribeCart(SetUnsubscribeShoppingCart(cartDto)))
                {
                    UnsubscribedList.RemoveAt(index);
                    unsubscribedList.ItemsSource = null;
                    unsubscribedList.ItemsSource = UnsubscribedList;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("RemovedCart"));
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

        /// <summary>
        /// Tries to remove every queued base pack and records whether at least one removal
        /// succeeded. The undone entry is then removed from the unsubscribe table when no base pack
        /// was queued, or when at least one was removed. For example, with two queued base packs
        /// where one removal fails, the entry is still removed. If all removals fail, it stays.
        /// OnAppearing reloads both lists only after that removal succeeds.
        /// </summary>
        async Task removeBasePacks(CartDto cartDto)
        {
            try
            {
                bool SubscribedPackDeleted = false;
                var SubscribedPack = SubscribedList.Where(a => a.IsBasepack);
                foreach (var item in SubscribedPack)
                {
                    if (await cartdto.RemovePackfromCart(SetShoppingCart(item)))
                    {
                        // Removing the MYFTA pack also clears the MyFtaSelected preference.
                        if (item.PackageName.Equals(Constants.MYFTA))
                        {
                            Preferences.Set("MyFtaSelected", false);
                        }
                        SubscribedPackDeleted = true;
                    }
                }
                if (SubscribedPack.Any() && SubscribedPackDeleted)
                {
                    if (await cartdto.RemovePackfromUnsubscribeCart(SetUnsubscribeShoppingCart(cartDto)))
                    {
                        OnAppearing();
                    }
                }
                else if (!SubscribedPack.Any())
                {
                    if (await cartdto.RemovePackfromUnsubscribeCart(SetUnsubscribeShoppingCart(cartDto)))
                    {
                        OnAppearing();
                    }
                }
            }
            catch 
            {
                // Any exception from the removals or the reload ends in the retry toast.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Fetches the current subscriptions for the smart card and drops each one whose PackageID
        /// matches a queued removal, so what remains are the packs to keep. These are sent to
        /// PasswordPopupPage in two lists.
        /// </summary>
        async void UnsubscribePack()
        {
            List<CartInputDto> cart = new List<CartInputDto>();
            List<CartInputDto> cart1 = new List<CartInputDto>();
            var GetSubscriptionlist = _packagesAPIServices.GetSubscriptionDetails(smartCard);
            await GetSubscriptionlist;

            // The request is awaited before .Result is read. If PostStatus is false, a retry
            // message is shown and the popup does not open.
            if (GetSubscriptionlist.Result.PostStatus == true)
            {
                var cartitem = App.Database.UnsubscribeCart_GetAllCartItems();
                foreach (var item in cartitem)
                {
                    // Removes only the first matching subscription for each queued removal.
                    var list = GetSubscriptionlist.Result.subscriptionlist.Where(a => a.PackageID == item.PackageId).FirstOrDefault();
                    if (list != null)
                        GetSubscriptionlist.Result.subscriptionlist.Remove(list);
                }
                foreach (var item in GetSubscriptionlist.Result.subscriptionlist)
                {
                    // Bouquet and Basepack entries go to the first list, with their cycle taken
                    // from the first space-separated token, for example "3 Months" becomes 3. Any
                    // other type goes to the second list, with the whole Addon_Cycle parsed. Every
                    // entry gets Type "E". A non-numeric ID or cycle makes Int32.Parse throw.
                    if (item.Addon_type == "Bouquet")
                        cart.Add(new CartInputDto() { Addon_id = Int32.Parse(item.PackageID), Addon_cycle = Int32.Parse(item.Addon_Cycle.Split(' ')[0]), Type = "E" });
                    else if (item.Addon_type == "Basepack")
                        cart.Add(new CartInputDto() { Addon_id = Int32.Parse(item.PackageID), Addon_cycle = Int32.Parse(item.Addon_Cycle.Split(' ')[0]), Type = "E" });
                    else
                        cart1.Add(new CartInputDto() { Addon_id = Int32.Parse(item.PackageID), Addon_cycle = Int32.Parse(item.Addon_Cycle), Type = "E" });
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                return;
            }

            // Connectivity is checked only after the subscription request, just before opening the
            // popup.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await PopupNavigation.Instance.PushAsync(new PasswordPopupPage(true, cart, cart1), true);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }
    }
}
