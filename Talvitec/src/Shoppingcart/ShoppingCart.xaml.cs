/*
 * Shows the shopping cart page. It loads cart rows from the local database, totals their prices
 * with tax, and compares the grand total with the customer's balance to show either a pay button
 * or a recharge button. OnAppearing and UpdateWalletBalance both put new totals into the
 * TotalPrice object bound to the totals grid, then pass the pre-tax total to
 * checkAvailableBalanceAsync, which gets the balance online or from stored login details. Deleting
 * a row or paying changes Cartlist and recomputes. Cartlist is the state that the list, the search
 * filter, the totals and the purchase request all read.
 */
using System;
using Talvitec.Views.Popups;
using Talvitec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Model;
using Talvitec.Resource;
using System.Collections.Generic;
using System.Resources;
using Xamarin.Essentials;
using System.Reflection;
using System.Collections.ObjectModel;
using Talvitec.Services;
using Rg.Plugins.Popup.Services;
using System.Linq;
using  Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Talvitec.Shoppingcart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCart : ContentPage
    {
        private readonly RechargeAPIServices _rechargeAPIService;
        private readonly Services.LoginAPIServices _loginAPIServices;
        public ObservableCollection<ByMonth> lister { get; set; }
        public bool isvisible = false;
        /// <summary>
        /// Looks up localized texts, including "gstPercentage", which is read as a fraction and
        /// multiplied by 100 when shown in the label.
        /// </summary>
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TranslateExtension).GetTypeInfo().Assembly);
        /// <summary>
        /// Rebuilt from Cartlist on each pay tap and sent to the purchase service as JSON.
        /// </summary>
        public List<AddOnInputDto> inputDto = new List<AddOnInputDto>();
        /// <summary>
        /// Rows currently in the cart; the list view, search filter and totals all read this list.
        /// </summary>
        public List<Model.ShoppingCart> Cartlist = new List<Model.ShoppingCart>();
        public ShoppingCartOperations cartdto = new ShoppingCartOperations();
        /// <summary>
        /// Holds the rounded pre-tax total, tax and grand total that the totals grid binds to; the
        /// same instance is reused on every recompute.
        /// </summary>
        public Amount_calculation TotalPrice = new Amount_calculation { };
        /// <summary>
        /// Read once when the page is built; an empty value makes the balance check show a toast
        /// and close the page.
        /// </summary>
        String smartCard = Preferences.Get("smartcard", "");
        /// <summary>
        /// Unrounded grand total as text, kept beside the rounded value shown in the grid.
        /// </summary>
        public string amount = "";
        public ShoppingCart()
        {
            InitializeComponent();
            // Cart rows are read here once; later changes come only from deletes and from the
            // reload after paying.
            Cartlist = App.Database.Cart_GetAllCartItems();
            cartList.ItemsSource = Cartlist;
            // Three rows give "3 " plus the Package_small text with an "s" added; zero or one row
            // uses the text as it is.
            String str = Cartlist.Count > 1 ? resourceManager.GetString("Package_small") + "s" : resourceManager.GetString("Package_small"); ;
            cardCount.Text = Cartlist.Count.ToString() + " " + str;
            Note.Text = resourceManager.GetString("Note") + " " + resourceManager.GetString("Label_Note");
            _loginAPIServices = new Services.LoginAPIServices();
            _rechargeAPIService = new Services.RechargeAPIServices();
        }

        /// <summary>
        /// Runs each time the page shows, and PayNowButton_ClickEvent also calls it after a
        /// purchase so totals and balance match the reloaded cart.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The loader is switched on here and switched off inside checkAvailableBalanceAsync
            // once the balance is known.
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            // Clearing and then setting the same TotalPrice object again makes the grid read its
            // changed values.
            TotalPrice_Grid.BindingContext = null;
            // Prices 50 and 70 give a total of 120; with a rate of 0.18 the tax is 21.6 and the
            // grand total 141.6, which are then rounded to two places.
            double total = calculateTotal_Amount(Cartlist);
            double gstAmount = GstCalculation_Amount(total);
            double Gross = GrandTotal_Calculation(total, gstAmount);
            amount = Gross.ToString();
            TotalPrice.total = Math.Round(total, 2);
            TotalPrice.Gst = Math.Round(gstAmount, 2);
            TotalPrice.Gross = Math.Round(Gross, 2);
            TotalPrice_Grid.BindingContext = TotalPrice;
            // A rate of 0.18 is shown as 18 in the tax label.
            GstLabel.Text = string.Format(resourceManager.GetString("gstdetailLabel"), Convert.ToDouble(resourceManager.GetString("gstPercentage")) * 100);
            // Gets the pre-tax total; the tax is worked out again inside the check.
            checkAvailableBalanceAsync(total);
        }

        /// <summary>
        /// Shows either the pay button or the recharge frame. IsItemDeleted set to true skips the
        /// online login and uses the stored login details.
        /// </summary>
        private async Task checkAvailableBalanceAsync(double total, bool IsItemDeleted = false)
        {
            // Any open search box is closed and cleared, as in every other button handler here.
            if (SearchText.IsVisible == true)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            if (!string.IsNullOrEmpty(smartCard))
            {

                var connectivity = Connectivity.NetworkAccess;
                LoginDetailsOutputDto Login_details = new LoginDetailsOutputDto();
                // Online and not after a delete, a fresh login with the smart card and the SMC
                // mode gives the current balance.
                if (connectivity == NetworkAccess.Internet && !IsItemDeleted)
                {
                    var mode = Enums.GetEnumDescription(Enums.LoginType.SMC);
                    await Task.Run(async () =>
                    {
                        Login_details = await _loginAPIServices.LoginAync(smartCard, mode);
                    });
                }
                else
                {
                    // Offline, or right after a delete, the balance comes from the login details
                    // stored in the local database.
                    Login_details = await App.Database.GetLoginDetails();
                }

                ProgressBarLoader.SetBusyStateOff();

                // An empty balance is not compared; a toast appears only if the login result also
                // reports failure.
                if (!string.IsNullOrEmpty(Login_details.CUST_BAL))
                {
                    // The check and the shortfall shown below both use the grand total with tax.
                    // Balance 100 and total 120 with 18% tax give a shortfall of 141.60 - 100 = 41.60.
                    if (GrandTotal_Calculation(total, GstCalculation_Amount(total)) > Convert.ToDouble(Login_details.CUST_BAL))
                    {
                        // Not enough balance: the recharge button replaces the pay button, and the
                        // note switches to the insufficient-balance text.
                        InsufficientBalanceFrame.IsVisible = true;
                        rechargeButton.IsVisible = true;
                        paynowButton.IsVisible = false;
                        Note.IsVisible = true;
                        Note.Text = resourceManager.GetString("Note") + " " + resourceManager.GetString("Label_NoteInsufficient");
                        double InSufficient_amt = Math.Round((GrandTotal_Calculation(total, GstCalculation_Amount(total)) - Convert.ToDouble(Login_details.CUST_BAL)), 2);
                        InsufficientBalance.Text = Convert.ToString(InSufficient_amt);
                        AvailableBalance.Text = Login_details.CUST_BAL;
                    }
                    else
                    {
                        // Enough balance: the frame and recharge button are hidden and paying is
                        // allowed.
                        InsufficientBalanceFrame.IsVisible = false;
                        rechargeButton.IsVisible = false;
                        paynowButton.IsVisible = true;
                        Note.IsVisible = true;
                        AvailableBalance.Text = Login_details.CUST_BAL;
                    }
                }
                else
                {
                    if (!Login_details.PostStatus)
                    {
                        DependencyService.Get<Resource.IMessage>().ToastMessage(Login_details.PostMessage);
                    }
                }
            }
            else
            {
                // With no smart card the page gives up and closes itself.
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                await Navigation.PopModalAsync(true);
            }

        }
        private double GrandTotal_Calculation(double total, double gstAmount)
        {
            return total + gstAmount;
        }
        private double GstCalculation_Amount(double total)
        {
            return (total * Convert.ToDouble(resourceManager.GetString("gstPercentage")));
        }
        /// <summary>
        /// Adds up each row's Price; an empty cart gives 0, and so the tax and grand total are 0
        /// too.
        /// </summary>
        private double calculateTotal_Amount(List<Model.ShoppingCart> Cartlist)
        {
            double totalamount = 0;
            
            foreach (var item in Cartlist)
            {
                totalamount += Convert.ToDouble(item.Price);

            }
            return totalamount;
        }
        private async void BackButton_Clicked(object e, System.EventArgs eventArgs)
        {
            // The button stays disabled until the page has been popped, so a second tap does not
            // pop twice.
            BackBtn.IsEnabled = false;
            if (SearchText.IsVisible == true)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            await Navigation.PopModalAsync(true);
            BackBtn.IsEnabled = true;
        }

        
        private async void DeleteButton_Clicked(object sender, System.EventArgs e)
        {
            
             // The sender is the StackLayout whose BindingContext is the row being removed.
             Model.ShoppingCart packdet = (Model.ShoppingCart)((StackLayout)sender).BindingContext;

            if (SearchText.IsVisible == true)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }

            // Finds the row by ID; the index stays -1 when the row is not in Cartlist or the
            // context is null, and then nothing is removed.
            int index = -1;
            for (int i = 0; i < Cartlist.Count; i++)
            {
                if(packdet != null)
                {
                    if (Cartlist[i].ID.Equals(packdet.ID))
                    {
                        index = i;
                        break;
                    }
                }
             
            }

            if(index > -1)
            {
                // The row is removed from Cartlist only after cartdto reports success, so Cartlist
                // stays the same as the stored cart when removal fails.
                bool package = await cartdto.RemovePackfromCart(packdet);

                if (package == true)
                {
                    Cartlist.RemoveAt(index);
                    // Cartlist is a plain List that does not raise change events, so the source is
                    // cleared and set again to redraw the list.
                    cartList.ItemsSource = null;
                    cartList.ItemsSource = Cartlist;
                    // Recomputes the totals and checks the balance again without a fresh online
                    // login.
                    UpdateWalletBalance();
                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("RemovedCart"));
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
            // The count label is refreshed whether or not the removal worked.
            String str = Cartlist.Count() > 1 ? resourceManager.GetString("Package_small") + "s" : resourceManager.GetString("Package_small"); ;
            cardCount.Text = Cartlist.Count.ToString() + " " + str;

        }

        /// <summary>
        /// Does the same recompute as OnAppearing, but passes true so the balance check uses the
        /// stored login details.
        /// </summary>
        private void UpdateWalletBalance()
        {
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });


            TotalPrice_Grid.BindingContext = null;
            double totalCalc = calculateTotal_Amount(Cartlist);
            double gstAmount = GstCalculation_Amount(totalCalc);
            double Gross = GrandTotal_Calculation(totalCalc, gstAmount);
            amount = Gross.ToString();
            TotalPrice.total = Math.Round(totalCalc, 2);
            TotalPrice.Gst = Math.Round(gstAmount, 2);
            TotalPrice.Gross = Math.Round(Gross, 2);
            TotalPrice_Grid.BindingContext = TotalPrice;
            GstLabel.Text = string.Format(resourceManager.GetString("gstdetailLabel"), Convert.ToDouble(resourceManager.GetString("gstPercentage")) * 100);


            checkAvailableBalanceAsync(totalCalc, true);
        }

        private async void PayNowButton_ClickEvent(object sender, System.EventArgs e)
        {
            // Disabled until the request and the result popup have finished, so one tap sends one
            // purchase.
            paynowButton.IsEnabled = false;
            if (SearchText.IsVisible == true)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }

            // Cleared first so rows from an earlier tap are not sent again.
            inputDto.Clear();
            if (Cartlist != null)
            {
                foreach (var item in Cartlist)
                {
                    
                    if (item.Month != null)
                    {
                        
                        // Month text such as "3 Months" becomes "3" and any text containing
                        // "Unlimited" becomes "0"; this overwrites the row's Month in place, so
                        // the list shows the reduced value until a purchase reloads the cart. A
                        // missing Month counts as one cycle.
                        if ((item.Month.Contains(Regex.Match(item.Month, @"\d+").Value) == true) && item.Month.Contains("Unlimited") == false)
                        {
                            item.Month = Regex.Match(item.Month, @"\d+").Value;
                        }
                        else if (item.Month.Contains("Unlimited") == true)
                        {
                            item.Month = "0";
                        }
                    }
                    else
                    {
                        item.Month = "1";
                    }
                    // One purchase entry per cart row, carrying its name, poid, cycle count and
                    // price.
                    inputDto.Add(new AddOnInputDto
                    {
                        Addon_name = item.PackageName,
                        Addon_poid = item.Poid,
                        Addon_Cycle = item.Month,
                        Addon_amount = item.Price


                    });
                }


            }

            var mode = Connectivity.NetworkAccess;

            if (mode == NetworkAccess.Internet)
            {
                // An empty cart sends nothing and only shows a toast.
                if (Cartlist.Count <= 0)
                {
                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("SelectAtleastOneItem"));

                }
                else
                {
                    // All rows go in one request, together with the smart card number.
                    var purchase = await _rechargeAPIService.PurAddOnDto(JsonConvert.SerializeObject(inputDto), smartCard);
                    // Only the packs the server bought leave the cart; a refused one stays to be paid for later.
                    foreach (var bought in purchase.AddOnOutputDtoList.Where(a => a.Result.ToLower().Contains("successfully")))
                        await cartdto.RemovePackfromCart(new Model.ShoppingCart { PackageName = bought.Addon_Name });
                    // Reloads from the database so the list shows only the packs still left after
                    // the removals.
                    Cartlist = App.Database.Cart_GetAllCartItems();
                    cartList.ItemsSource = Cartlist;
                    String str = Cartlist.Count > 1 ? resourceManager.GetString("Package_small") + "s" : resourceManager.GetString("Package_small");
                    cardCount.Text = Cartlist.Count.ToString() + " " + str;
                    // Recomputes the totals and checks the balance online again, since the
                    // purchase changes it.
                    OnAppearing();
                    // The popup gets the whole purchase result, so it can show each pack's
                    // outcome.
                    await PopupNavigation.Instance.PushAsync(new AddonResultPage(purchase));
                }

            }
            else
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));

            }

            paynowButton.IsEnabled = true;
        }

        /// <summary>
        /// Toggles the search box and clears its text; the filter itself runs in
        /// SearchBar_TextChanged.
        /// </summary>
        private void SearchButton_Clicked(object e, System.EventArgs eventArgs)
        {
            SearchBtn.IsEnabled = false;
            isvisible = true;
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible;
            SearchBtn.IsEnabled = true;

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text brings back the full cart and hides the no-match label.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                NoPackage.IsVisible = false;
                cartList.ItemsSource = Cartlist;
            }
            else
            {
                // The contains test already covers the other two, so a row matches when its name,
                // ignoring case, contains the typed text: "sport" matches "Sports HD".
                List<Talvitec.Model.ShoppingCart> results = Cartlist.Where(x => x.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower())
                || x.PackageName.ToLower().Equals(e.NewTextValue.ToLower())
                || x.PackageName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                if (results.Count > 0)
                {
                    NoPackage.IsVisible = false;
                    cartList.ItemsSource = results;
                }
                else
                {

                    // No match empties the list and shows the NoPackage label.
                    cartList.ItemsSource = null;
                    NoPackage.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Gets the recharge-by-amount options and opens the popup where the customer picks one.
        /// </summary>
        private async void RechargeButton_ClickEvent(object e, System.EventArgs eventArgs)
        {
            rechargeButton.IsEnabled = false;

            if (SearchText.IsVisible == true)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }

            RechargeByAmountOutputDto byAmountDetailsList = new RechargeByAmountOutputDto();
            await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
            await Task.Run(async () => byAmountDetailsList = await GetAmountDetailsAPI());
            ProgressBarLoader.SetBusyStateOff();
            ByAmountRechargePopUp scData = new ByAmountRechargePopUp(byAmountDetailsList);
            await PopupNavigation.Instance.PushAsync(scData, true);
            rechargeButton.IsEnabled = true;
        }


        /// <summary>
        /// Gets the options from the service when online and from the local database otherwise; in
        /// both cases amountBlob holds JSON that is parsed into amtList.
        /// </summary>
        private async Task<RechargeByAmountOutputDto> GetAmountDetailsAPI()
        {
            var mode = Connectivity.NetworkAccess;

            RechargeByAmountOutputDto byAmountDetailsList = new RechargeByAmountOutputDto();
            if (mode == NetworkAccess.Internet)
            {
                byAmountDetailsList = await _rechargeAPIService.GetByAmountDetails();
                byAmountDetailsList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
            }
            else
            {
                byAmountDetailsList = await App.Database.GetAmountDetailAsync();
                byAmountDetailsList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
            }

            return byAmountDetailsList;

        }
        /// <summary>
        /// Returning true keeps the default back action from running; BackButtonPressed does the
        /// closing itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        /// <summary>
        /// The top popup is closed if one is open; otherwise the cart page itself is closed.
        /// </summary>
        public async Task BackButtonPressed()
        {

            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync(true);
            }


        }
    }
}
