/*
 * Displays the local shopping cart, gets its price breakdown from the server, and starts payment.
 * SetCart copies the stored cart rows into Cartlist, which is the list the page shows. If there
 * are none, it uses the stored unsubscribe rows instead. GetCartCalculations sends the rows that
 * SetPackage builds to the recharge service, and the totals it returns are bound to
 * TotalPrice_Grid through the shared TotalPrice object. checkAvailableBalanceAsync then uses the
 * wallet checkbox and the balance to choose between the recharge button and the pay-now button.
 * The delete handler and the "IsEdited" message both rebuild the list and recompute the totals.
 * Pay now merges the cart with the current subscriptions and opens a password popup.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Talvitec.Views.Recharge;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Talvitec.Common.Enums;

namespace Talvitec.Views.Shoppingcart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cart : ContentPage
    {
        #region Objects/Variables
        public ObservableCollection<ByMonth> lister { get; set; }
        /// <summary>
        /// Reads localized labels, toast texts and the gstPercentage factor from the
        /// Talvitec.Resource.Resources resources embedded in this assembly.
        /// </summary>
        System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// PayNowButton_ClickEvent clears and refills bouquets and channels on every tap, then
        /// hands both to PasswordPopupPage.
        /// </summary>
        public List<CartInputDto> bouquets = new List<CartInputDto>();
        public List<CartInputDto> channels = new List<CartInputDto>();
        public List<PaymentCartInputDto> rechargepacks = new List<PaymentCartInputDto>();
        private readonly RechargeAPIServices _rechargeAPIService;
        private readonly LoginAPIServices _loginAPIServices;
        private readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Cartlist is a plain List, which raises no change notifications. After it changes, the
        /// code sets cartList.ItemsSource to null and then back so the list view reads it again.
        /// </summary>
        public List<CartDto> Cartlist = new List<CartDto>();
        /// <summary>
        /// Removes rows from the stored cart and the stored unsubscribe cart when an item is
        /// deleted.
        /// </summary>
        public ShoppingCartOperations cartdto = new ShoppingCartOperations();
        /// <summary>
        /// This login snapshot is loaded once, in the constructor. Its CUST_BAL is parsed unguarded
        /// in OnAppearing and UpdateWalletBalance and is also sent to the cart calculation, so it
        /// must hold a number.
        /// </summary>
        public LoginDetailsOutputDto loginDetailsOutput = new LoginDetailsOutputDto();
        /// <summary>
        /// TotalPrice is the binding context of TotalPrice_Grid. Callers set the context to null
        /// and then back to this object so the grid reads every changed property again.
        /// </summary>
        public Amount_calculation TotalPrice = new Amount_calculation();
        /// <summary>
        /// The smart card is read once, when the page is built. If it is empty,
        /// checkAvailableBalanceAsync shows a toast and closes the page.
        /// </summary>
        string smartCard = Preferences.Get("smartcard", "");
        public string amount = "";
        public bool isvisible;
        /// <summary>
        /// The callback is kept in a field so that OnAppearing can subscribe the same delegate
        /// again after OnDisappearing has removed it.
        /// </summary>
        Action<App> editedCallback;
        #endregion
        #region Constructor
        public Cart()
        {
            InitializeComponent();
            // Blocks until the local database returns the login details. OnAppearing and
            // UpdateWalletBalance parse its balance later.
            loginDetailsOutput = App.Database.GetLoginDetails().Result;
            // Cartlist has to be filled before it is assigned as ItemsSource and before it is
            // counted for the label below.
            SetCart();
            cartList.ItemTemplate = CreateCartItemTemplate();
            cartList.ItemsSource = Cartlist;
            // Adds "s" to the resource word only when there is more than one item. For example, 3
            // items show as "3 " + Package_small + "s", while 0 or 1 items use the singular word.
            string label = Cartlist.Count > 1 ? resourceManager.GetString("Package_small") + "s" : resourceManager.GetString("Package_small");
            cardCount.Text = Cartlist.Count.ToString() + " " + label;
            // The services are created after SetCart, which does not need them. They exist before
            // OnAppearing runs, and OnAppearing calls the recharge service.
            _loginAPIServices = new LoginAPIServices();
            _rechargeAPIService = new RechargeAPIServices();
            _packagesAPIServices = new PackagesAPIServices();
            // Runs when an "IsEdited" message is sent from App. It reloads Cartlist from the
            // database, rebinds the list and recomputes the totals without logging in to the
            // server again.
            editedCallback = (sender) =>
            {
                 SetCart();
                cartList.ItemsSource = null;
                cartList.ItemsSource = Cartlist;
                UpdateWalletBalance();
            };
            MessagingCenter.Subscribe<App>(this, "IsEdited", editedCallback);

        }
        #endregion
        #region Events
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The page stops listening while it is hidden, so edits are not handled in the
            // background. OnAppearing subscribes again.
            MessagingCenter.Unsubscribe<App>(this, "IsEdited");
        }
        //OnApp Appearing
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The constructor has already subscribed, and OnAppearing can run many times.
            // Unsubscribing first keeps one registration for this page and message.
            MessagingCenter.Unsubscribe<App>(this, "IsEdited");
            MessagingCenter.Subscribe<App>(this, "IsEdited", editedCallback);
            // The busy indicator is started on a worker task that is not awaited.
            // checkAvailableBalanceAsync turns it off with SetBusyStateOff.
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            // Blocks while the server computes the totals from the items currently stored in the
            // cart.
            CartCalculationDto cartCalculation = GetCartCalculations();
            TotalPrice_Grid.BindingContext = null;
            // An empty or missing server field is replaced by "0", so it shows as zero. For
            // example, a response with no calculation rows leaves every total at 0.
            TotalPrice.ProductPrice = double.Parse(string.IsNullOrEmpty(cartCalculation.PackagePrice) ? "0" : cartCalculation.PackagePrice);
            TotalPrice.Walletamount = double.Parse(loginDetailsOutput.CUST_BAL);
            TotalPrice.NCF = double.Parse(string.IsNullOrEmpty(cartCalculation.NCF) ? "0" : cartCalculation.NCF);
            TotalPrice.AmountPayable = double.Parse(string.IsNullOrEmpty(cartCalculation.AmountPayable) ? "0" : cartCalculation.AmountPayable);
            TotalPrice.total = double.Parse(string.IsNullOrEmpty(cartCalculation.TotalPrice) ? "0" : cartCalculation.TotalPrice);
            TotalPrice.Gst = double.Parse(string.IsNullOrEmpty(cartCalculation.GSTPrice) ? "0" : cartCalculation.GSTPrice);
            TotalPrice.Gross = double.Parse(string.IsNullOrEmpty(cartCalculation.GrandTotal) ? "0" : cartCalculation.GrandTotal);
            // Puts the GST percentage from the server into the localized format string.
            GstLabel.Text = string.Format(resourceManager.GetString("gstdetailLabel"), cartCalculation.GSTPercentage);
            // This call is not awaited. It runs until its first await, and any button changes it
            // makes after the server login arrive later and can overwrite the choice made below.
            checkAvailableBalanceAsync(double.Parse(string.IsNullOrEmpty(cartCalculation.GrandTotal) ? "0" : cartCalculation.GrandTotal));
            // With the wallet checked, a Gross of 0 or less shows pay now, for example a Gross of
            // 0. Any positive Gross, for example 150, shows recharge and keeps the
            // wallet-not-checked flag set.
            if (WalletChecbox.IsChecked)
            {
                WalletChecbox.Color = Color.FromHex("#FF512E");
                WalletLabel.TextColor = Color.FromHex("#FF512E");
                if (TotalPrice.Gross <= 0)
                {
                    rechargeButton.IsVisible = false;
                    paynowButton.IsVisible = true;
                    TotalPrice.IsWalletNotChecked = false;
                    TotalPrice_Grid.BindingContext = TotalPrice;
                }
                else
                {
                    rechargeButton.IsVisible = true;
                    paynowButton.IsVisible = false;
                    TotalPrice.IsWalletNotChecked = true;
                    TotalPrice_Grid.BindingContext = TotalPrice;
                }
            }
            else
            {
                // With the wallet unchecked, the grey style and the recharge button are always
                // used, whatever the totals are.
                WalletChecbox.Color = Color.FromHex("#666666");
                WalletLabel.TextColor = Color.FromHex("#666666");
                rechargeButton.IsVisible = true;
                paynowButton.IsVisible = false;
                TotalPrice.IsWalletNotChecked = true;
                TotalPrice_Grid.BindingContext = TotalPrice;
            }
        }
        /// <summary>
        /// Sends the SetPackage rows as JSON, the balance formatted again from its parsed value,
        /// and the checkbox state as "true" or "false". Only the first calculation row is used.
        /// When there is none, an empty DTO is returned, and callers turn its empty fields into 0.
        /// </summary>
        CartCalculationDto GetCartCalculations()
        {
            CartCalculationOutputDto response = _rechargeAPIService.GetCartCalculations(JsonConvert.SerializeObject(SetPackage()), double.Parse(loginDetailsOutput.CUST_BAL).ToString(), WalletChecbox.IsChecked.ToString().ToLower()).Result;
            if (response.cartCalculations.Count() > 0)
            {
                return response.cartCalculations.First();
            }
            return new CartCalculationDto();
        }
        /// <summary>
        /// Builds the server's calculation input from the stored cart. Month changes only on the
        /// loaded objects and is not saved here. "3 Months" becomes "3" and "Unlimited" becomes
        /// "0". A Month with no digits matches an empty string, which every string contains, so it
        /// becomes empty.
        /// </summary>
        private List<CartCalculationInputDto> SetPackage()
        {
            List<CartCalculationInputDto> cartCalculations = new List<CartCalculationInputDto>();
            IEnumerable<ShoppingCart> cartItems = App.Database.Cart_GetAllCartItems();
            foreach (ShoppingCart cart in cartItems)
            {
                if (cart.Month.Contains(Regex.Match(cart.Month, @"\d+").Value) && !cart.Month.Contains("Unlimited"))
                {
                    cart.Month = Regex.Match(cart.Month, @"\d+").Value;
                }
                else if (cart.Month.Contains("Unlimited"))
                {
                    cart.Month = "0";
                }
                // Convert.ToInt32 rounds half to even, so a price of "149.50" is sent as 150 and
                // "148.50" as 148. A la carte items are typed "Addon" and all others "Bouquet".
                cartCalculations.Add(new CartCalculationInputDto()
                {
                    PackageId = int.Parse(cart.PackageId),
                    Addon_poid = cart.Poid,
                    Addon_Cycle = cart.Month,
                    Addon_amount = Convert.ToInt32(double.Parse(cart.Price)),
                    Addon_name = cart.PackageName,
                    Addon_type = cart.IsAlacarte ? "Addon" : "Bouquet"
                });
            }
            return cartCalculations;
        }
        /// <summary>
        /// Rebuilds Cartlist from the database each time it is called. Prices use the "N2" format
        /// of the current culture, so "1234.5" becomes "1,234.50" where the comma groups thousands,
        /// and a null price becomes "0.00".
        /// </summary>
        private void SetCart()
        {
            Cartlist.Clear();
            var allCartItems = App.Database.Cart_GetAllCartItems();
            foreach (var cart in allCartItems)
            {
                Cartlist.Add(new CartDto()
                {
                    BasePackCycle = cart.BasePackCycle,
                    BasePrice = Math.Round(double.Parse(cart.BasePrice==null?"0": cart.BasePrice), 2).ToString("N2"),
                    BasePackCycleJsonString = cart.BasePackCycleJsonString,
                    IsBasepack = cart.IsBasepack,
                    IsAlacarte = cart.IsAlacarte,
                    ID = cart.ID,
                    Cycle = cart.Cycle,
                    CycleJsonString = cart.CycleJsonString,
                    PackageId = cart.PackageId,
                    PackageName = cart.PackageName,
                    Poid = cart.Poid,
                    Price = Math.Round(double.Parse(cart.Price==null?"0": cart.Price), 2).ToString("N2"),
                    Month = cart.Month
                });
            }

            // Unsubscribe rows are loaded only when the regular cart is empty, so SetCart never
            // mixes the two kinds. They get zero prices, cannot be edited, and are marked
            // Isunsubscribe so that delete uses the matching table.
            if (!Cartlist.Any())
            {
                var unsubscribeCartItems = App.Database.UnsubscribeCart_GetAllCartItems();
                foreach (var cart in unsubscribeCartItems)
                {
                    Cartlist.Add(new CartDto()
                    {
                        BasePrice = "0",
                        IsBasepack = cart.IsBasepack,
                        IsAlacarte = cart.IsAlacarte,
                        ID = cart.ID,
                        PackageId = cart.PackageId,
                        PackageName = cart.PackageName,
                        Poid = cart.Poid,
                        Price = "0",
                        Month = "",
                        IsDeleteDisabled = false,
                        IsEditDisabled = true,
                        Isunsubscribe = true
                    });
                }
            }
            // When the "IsQuickRecharge" preference is "true", every item is locked against edit
            // and delete, including unsubscribe rows that were left deletable above. Otherwise
            // only base packs lose the delete option.
            foreach (var cart in Cartlist)
            {
                if (Preferences.Get("IsQuickRecharge", "") == "true")
                {
                    cart.IsDeleteDisabled = true;
                    cart.IsEditDisabled = true;
                }
                else
                {
                    if (cart.IsBasepack)
                    {
                        cart.IsDeleteDisabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Maps a displayed row back to a stored cart row for removal. The prices are the "N2"
        /// strings made in SetCart, not the stored originals.
        /// </summary>
        private ShoppingCart SetShoppingCart(CartDto cart)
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
        /// Does the same mapping for rows that came from the unsubscribe table.
        /// </summary>
        private UnsubscribeShoppingCart SetUnsubscribeShoppingCart(CartDto cart)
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
        /// <summary>
        /// Gets the wallet balance and sets the buttons. When online and not called after a delete,
        /// it logs in with the smart card on a worker task and updates Walletamount. Otherwise it
        /// reads the stored login details. Buttons change only when a balance exists and the wallet
        /// is checked.
        /// </summary>
        async Task checkAvailableBalanceAsync(double total,bool IsItemDeleted = false)
        {
            // Like the other handlers, this first clears and hides any open search box.
            if (SearchText.IsVisible)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            if (!string.IsNullOrEmpty(smartCard))
            {
                var accesstype = Connectivity.NetworkAccess;
                LoginDetailsOutputDto Login_details = new LoginDetailsOutputDto();
                if (accesstype == NetworkAccess.Internet && !IsItemDeleted)
                {
                    // The login mode sent to the server is the description of the SMC login type.
                    var mode = GetEnumDescription(LoginType.SMC);
                    // The balance is parsed inside the background task only when present; an empty
                    // CUST_BAL from the server is left to the empty check below.
                    await Task.Run(async () =>
                    {
                        Login_details = await _loginAPIServices.LoginAync(smartCard, mode);
                        if (!string.IsNullOrEmpty(Login_details.CUST_BAL))
                            TotalPrice.Walletamount = double.Parse(Login_details.CUST_BAL);
                    });
                }
                else
                {

                    LoginDetailsOutputDto login_Details = await App.Database.GetLoginDetails();
                    Login_details = login_Details;
                }
                ProgressBarLoader.SetBusyStateOff();
                // When the wallet is unchecked, nothing changes here, so the buttons chosen by the
                // caller stay as they are.
                if (!string.IsNullOrEmpty(Login_details.CUST_BAL))
                {
                    if (WalletChecbox.IsChecked)
                    {
                        // A positive total still needs money, so recharge is shown. A total of
                        // zero or less can be paid from the wallet.
                        if (total > 0)
                        {
                            rechargeButton.IsVisible = true;
                            paynowButton.IsVisible = false;
                            TotalPrice.IsWalletNotChecked = true;
                            TotalPrice_Grid.BindingContext = TotalPrice;
                        }
                        else
                        {
                            rechargeButton.IsVisible = false;
                            paynowButton.IsVisible = true;
                            TotalPrice.IsWalletNotChecked = false;
                            TotalPrice_Grid.BindingContext = TotalPrice;
                        }
                    }
                }
                else
                {
                    // A toast appears only when the empty balance comes with a failed status, and
                    // it shows the server's message.
                    if(!Login_details.PostStatus)
                        DependencyService.Get<IMessage>().ToastMessage(Login_details.PostMessage);
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                // With no smart card the page cannot price anything, so it closes its modal.
                await Navigation.PopModalAsync();
            }
        }
        /// <summary>
        /// Adds the GST amount to the total. For example, 200 and 36 give 236.
        /// </summary>
        private double GrandTotal_Calculation(double total, double gstAmount)
        {
            return total + gstAmount;
        }
        private double GstCalculation_Amount(double total)
        {
            // Multiplies by the factor parsed from the gstPercentage resource under the current
            // culture. A factor f turns 200 into 200 × f.
            return total * Convert.ToDouble(resourceManager.GetString("gstPercentage"));
        }
        /// <summary>
        /// Adds up the displayed price strings, parsed under the current culture. The list
        /// parameter hides the Cartlist field.
        /// </summary>
        private double calculateTotal_Amount(List<CartDto> Cartlist)
        {
            double amount = 0;
            foreach (CartDto item in Cartlist)
            {
                amount += Convert.ToDouble(item.Price);
            }
            return amount;
        }
        /// <summary>
        /// The amount payable is the total plus NCF. For example, 200 and 25 give 225.
        /// </summary>
        private double calculatePurchasebleAmount(double Total, double NCF)
        {
            return Total + NCF;
        }
        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // The button stays disabled until the page has closed, so repeated taps cannot start a
            // second pop.
            BackBtn.IsEnabled = false;
            if (SearchText.IsVisible)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            await Navigation.PopModalAsync();
            BackBtn.IsEnabled = true;
        }
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // The tapped StackLayout's BindingContext is the row's CartDto. The row is found again
            // in Cartlist by ID, and a null context leaves index at -1, which leads to the
            // TryAgain toast.
            var cart = (CartDto)((StackLayout)sender).BindingContext;
            if (SearchText.IsVisible)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            var index = -1;
            for (var i = 0; i < Cartlist.Count; i++)
            {
                if (cart != null)
                {
                    if (Cartlist[i].ID.Equals(cart.ID))
                    {
                        index = i;
                        break;
                    }
                }

            }
            if (index > -1)
            {
               var isItemDeleted  = false;
                // The row is removed from the table it came from. Cartlist changes only after the
                // database reports success, so the list and the storage stay in step.
                if (cart.Isunsubscribe)
                {
                    isItemDeleted = await cartdto.RemovePackfromUnsubscribeCart(SetUnsubscribeShoppingCart(cart));
                }
                else
                {
                    isItemDeleted = await cartdto.RemovePackfromCart(SetShoppingCart(cart));
                }
                if (isItemDeleted)
                {
                    Cartlist.RemoveAt(index);
                    cartList.ItemsSource = null;
                    cartList.ItemsSource = Cartlist;
                    // Recomputes the totals from the database, which the removal has already
                    // updated, and skips the server login.
                    UpdateWalletBalance();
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
            // The count label is refreshed on every path, including the failure paths.
            string label = Cartlist.Count > 1 ? resourceManager.GetString("Package_small") + "s" : resourceManager.GetString("Package_small");
            cardCount.Text = Cartlist.Count.ToString() + " " + label;
        }
        /// <summary>
        /// Recomputes the totals after an edit or a delete. Walletamount comes from the
        /// constructor's login snapshot. Passing true makes checkAvailableBalanceAsync read the
        /// stored login instead of the server, and that method sets the buttons only when the
        /// wallet is checked and a balance exists.
        /// </summary>
        void UpdateWalletBalance()
        {
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            CartCalculationDto cartCalculation = GetCartCalculations();
            TotalPrice_Grid.BindingContext = null;
            TotalPrice.ProductPrice = double.Parse(string.IsNullOrEmpty(cartCalculation.PackagePrice) ? "0" : cartCalculation.PackagePrice);
            TotalPrice.Walletamount = double.Parse(loginDetailsOutput.CUST_BAL);
            TotalPrice.NCF = double.Parse(string.IsNullOrEmpty(cartCalculation.NCF) ? "0" : cartCalculation.NCF);
            TotalPrice.AmountPayable = double.Parse(string.IsNullOrEmpty(cartCalculation.AmountPayable) ? "0" : cartCalculation.AmountPayable);
            TotalPrice.total = double.Parse(string.IsNullOrEmpty(cartCalculation.TotalPrice) ? "0" : cartCalculation.TotalPrice);
            TotalPrice.Gst = double.Parse(string.IsNullOrEmpty(cartCalculation.GSTPrice) ? "0" : cartCalculation.GSTPrice);
            TotalPrice.Gross = double.Parse(string.IsNullOrEmpty(cartCalculation.GrandTotal) ? "0" : cartCalculation.GrandTotal);
            TotalPrice_Grid.BindingContext = TotalPrice;
            GstLabel.Text = string.Format(resourceManager.GetString("gstdetailLabel"), cartCalculation.GSTPercentage);
            checkAvailableBalanceAsync(double.Parse(string.IsNullOrEmpty(cartCalculation.GrandTotal) ? "0" : cartCalculation.GrandTotal),true);
        }
        async void PayNowButton_ClickEvent(object sender, EventArgs e)
        {
            // The button is disabled while the order lists are built and the popup opens, and it
            // is enabled again at the end.
            paynowButton.IsEnabled = false;
            if (SearchText.IsVisible)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            bouquets.Clear();
            channels.Clear();
            if (Cartlist != null)
            {
                // Each item that is not an unsubscribe row is added as a channel when it is a la
                // carte and as a bouquet otherwise. Month is overwritten on the displayed item
                // itself, so a second tap sees the digits only, which the pattern keeps unchanged.
                // A null Month becomes "1". Type is "R" in quick recharge and "E" otherwise.
                foreach (var cart in Cartlist)
                {
                    if (!cart.Isunsubscribe)
                    {
                        if (cart.IsAlacarte)
                        {
                            if (cart.Month != null)
                            {
                                if (cart.Month.Contains(Regex.Match(cart.Month, @"\d+").Value) && !cart.Month.Contains("Unlimited"))
                                {
                                    cart.Month = Regex.Match(cart.Month, @"\d+").Value;
                                }
                                else if (cart.Month.Contains("Unlimited"))
                                {
                                    cart.Month = "0";
                                }
                            }
                            else
                            {
                                cart.Month = "1";
                            }
                            if (Preferences.Get("IsQuickRecharge", "") == "true")
                            {
                                channels.Add(new CartInputDto { Addon_id = int.Parse(cart.PackageId), Addon_cycle = int.Parse(cart.Month), Type = "R" });
                            }
                            else
                            {
                                channels.Add(new CartInputDto { Addon_id = int.Parse(cart.PackageId), Addon_cycle = int.Parse(cart.Month), Type = "E" });
                            }
                        }
                        else
                        {

                            if (cart.Month != null)
                            {
                                if (cart.Month.Contains(Regex.Match(cart.Month, @"\d+").Value) && !cart.Month.Contains("Unlimited"))
                                {
                                    cart.Month = Regex.Match(cart.Month, @"\d+").Value;
                                }
                                else if (cart.Month.Contains("Unlimited"))
                                {
                                    cart.Month = "0";
                                }
                            }
                            else
                            {
                                cart.Month = "1";
                            }
                            if (Preferences.Get("IsQuickRecharge", "") == "true")
                            {
                                bouquets.Add(new CartInputDto { Addon_id = int.Parse(cart.PackageId), Addon_cycle = int.Parse(cart.Month), Type = "R" });
                            }
                            else
                            {
                                bouquets.Add(new CartInputDto { Addon_id = int.Parse(cart.PackageId), Addon_cycle = int.Parse(cart.Month), Type = "E" });
                            }

                        }
                    }
                }
            }
            // Outside quick recharge, this blocks for the current subscriptions and drops those
            // queued for unsubscribe, matching by package ID. Each remaining subscription either
            // joins the order as "E" or turns a matching cart entry into "R". Bouquets and base
            // packs take the first word of Addon_Cycle, so "3 Months" gives 3. Other types must
            // hold a plain integer.
            if (Preferences.Get("IsQuickRecharge", "") != "true")
            {
                var subscriptionDetails = _packagesAPIServices.GetSubscriptionDetails(smartCard).Result;
                if (subscriptionDetails.PostStatus)
                {
                    foreach (var unsubscribeItem in App.Database.UnsubscribeCart_GetAllCartItems())
                    {
                        var item = subscriptionDetails.subscriptionlist.FirstOrDefault(a => a.PackageID == unsubscribeItem.PackageId);
                        if (item != null)
                        {
                            subscriptionDetails.subscriptionlist.Remove(item);
                        }
                    }
                    foreach (var item in subscriptionDetails.subscriptionlist)
                    {
                        if (item.Addon_type == "Bouquet")
                        {
                            if (bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) == null)
                            {
                                bouquets.Add(new CartInputDto { Addon_id = int.Parse(item.PackageID), Addon_cycle = int.Parse(item.Addon_Cycle.Split(' ')[0]), Type = "E" });

                            }
                            else
                            {
                                bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type = "R";
                            }
                        }
                        else if (item.Addon_type == "Basepack")
                        {
                            if (bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) == null)
                            {
                                bouquets.Add(new CartInputDto { Addon_id = int.Parse(item.PackageID), Addon_cycle = int.Parse(item.Addon_Cycle.Split(' ')[0]), Type = "E" });
                            }
                            else
                            {
                                bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type = "R";
                            }
                        }
                        else
                        {
                            if (channels.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) == null)
                            {
                                channels.Add(new CartInputDto { Addon_id = int.Parse(item.PackageID), Addon_cycle = int.Parse(item.Addon_Cycle), Type = "E" });
                            }
                            else
                            {
                                channels.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type = "R";
                            }
                        }
                    }
                }
            }
            // Connectivity is checked only after the lists are built. The popup opens only when
            // Cartlist has items, and it gets true and both lists.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                if (Cartlist.Count > 0)
                {
                    await PopupNavigation.Instance.PushAsync(new PasswordPopupPage(true, bouquets, channels), true);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("SelectAtleastOneItem"));
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            // Enabled again after every path through the handler.
            paynowButton.IsEnabled = true;
        }
        private void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            SearchBtn.IsEnabled = false;
            // isvisible is set to true on every tap, even when the tap hides the search box.
            isvisible = true;
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible;
            SearchBtn.IsEnabled = true;
        }
        #endregion
    }
}
