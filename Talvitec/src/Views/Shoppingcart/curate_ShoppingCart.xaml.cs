/*
 * Shows a checkout summary for a chosen package and month by filling a cart object with the
 * package name, month, pre-tax total, computed tax and tax-inclusive grand total, then binding it
 * to the package detail view. The three parameterized constructors take these figures from
 * different sources. Each one also stores the grand total as a string in the static Amount. Pay
 * now opens a payment page with that Amount. Recharge opens a popup listing amount options loaded
 * by GetAmountDetailsAPI. Both back paths close an open popup or the modal page.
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
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Shoppingcart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class curate_ShoppingCart : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance: the most recently constructed cart page sets
        /// the value that PayNowButton_ClickEvent hands to Payments.
        /// </summary>
        public static string Amount = "";
        public List<AddOnInputDto> inputDto = new List<AddOnInputDto>();
        private readonly RechargeAPIServices _rechargeAPIService = new RechargeAPIServices();
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Read once per page instance from preferences, falling back to an empty string when the
        /// key is absent.
        /// </summary>
        private string smartCard = Preferences.Get("smartcard", "");
        /// <summary>
        /// Cart data that the constructors fill completely before binding it to
        /// TalviTecCuratePackageDetail.
        /// </summary>
        commonDtoCart c = new commonDtoCart();

        public curate_ShoppingCart()
        {
            InitializeComponent();
        }

        public curate_ShoppingCart(TalvitecBouquetsDto data, ByMonthDetails month, string channeltype)
        {
            InitializeComponent();
            // Label text is the localized prefix, a space, Constants.GstPercent and then " :".
            GstLabel.Text = resourceManager.GetString("Label_TaxPerGst") + ' ' + Constants.GstPercent + " :";
            c.packageName = data.PackageName;
            c.channelType = channeltype;
            c.Month = month.fld_month;
            // Rounded to two places, so an fld_amount of "199.999" yields 200.
            c.total = Math.Round(Convert.ToDouble(month.fld_amount), 2);
            // Tax is derived from the already rounded total, while the grand total below is read
            // from fld_amount_gst rather than summed from total and gst.
            c.gst = Math.Round(GstCalculation_Amount(c.total), 2);
            c.grandTotal = Math.Round(Convert.ToDouble(month.fld_amount_gst), 2);
            // The double goes through decimal before ToString, so 236.0 becomes "236", formatted
            // with the current culture.
            Amount = Convert.ToDecimal(c.grandTotal).ToString();

            TalviTecCuratePackageDetail.BindingContext = c;
        }

        public curate_ShoppingCart(ComparePageDto data, ByMonthDetails month, string channeltype, string packType)
        {
            InitializeComponent();
            GstLabel.Text = resourceManager.GetString("Label_TaxPerGst") + ' ' + Constants.GstPercent + " :";
            // Only an exact match with the localized "Pack1" text selects Package1Name; any other
            // packType selects Package2Name.
            if (packType.Equals(resourceManager.GetString("Pack1")))
            {
                c.packageName = data.Package1Name;
            }
            else
            {
                c.packageName = data.Package2Name;
            }
            c.Month = month.fld_month;
            c.total = Math.Round(Convert.ToDouble(month.fld_amount), 2);
            c.gst = Math.Round(GstCalculation_Amount(c.total), 2);
            c.grandTotal = Math.Round(Convert.ToDouble(month.fld_amount_gst), 2);
            Amount = Convert.ToDecimal(c.grandTotal).ToString();

            TalviTecCuratePackageDetail.BindingContext = c;
        }

        public curate_ShoppingCart(string packName, string price, string priceGst, string month)
        {
            InitializeComponent();
            GstLabel.Text = resourceManager.GetString("Label_TaxPerGst") + ' ' + Constants.GstPercent + " :";
            c.packageName = packName;
            c.Month = month;
            c.total = Math.Round(Convert.ToDouble(price), 2);
            c.gst = Math.Round(GstCalculation_Amount(c.total), 2);
            c.grandTotal = Math.Round(Convert.ToDouble(priceGst), 2);
            // Unlike the other constructors, the decimal is rounded again to two places before it
            // becomes the Amount string.
            Amount = Math.Round(Convert.ToDecimal(c.grandTotal), 2).ToString();

            TalviTecCuratePackageDetail.BindingContext = c;
        }

        /// <summary>
        /// Blocks on the stored login details via Result and compares against CUST_BAL; with a
        /// grand total of 300 and a balance of 250.5, it hides pay now and shows a shortfall of
        /// 49.5.
        /// </summary>
        private void CheckAvailableBalance(double grandTotal)
        {
            LoginDetailsOutputDto loginDetail = new LoginDetailsOutputDto();
            loginDetail = App.Database.GetLoginDetails().Result;
            if (grandTotal > Convert.ToDouble(loginDetail.CUST_BAL))
            {
                InsufficientBalanceFrame.IsVisible = true;
                paynowButton.IsVisible = false;
                InsufficientBalance.Text = Convert.ToString(Math.Round(grandTotal - Convert.ToDouble(loginDetail.CUST_BAL), 2));
            }
            else
            {
                InsufficientBalanceFrame.IsVisible = false;
                paynowButton.IsVisible = true;
            }
        }

        private double GrandTotal_Calculation(double total, double gstAmount)
        {
            return total + gstAmount;
        }

        private double GstCalculation_Amount(double total)
        {
            // Multiplies by the gstPercentage resource directly, so the resource holds a
            // multiplier: with "0.18", a total of 100 gives 18.
            return total * Convert.ToDouble(resourceManager.GetString("gstPercentage"));
        }

        /// <summary>
        /// Adds each item's Price converted to double; an empty list returns 0.
        /// </summary>
        private double calculateTotal_Amount(List<ShoppingCart> Cartlist)
        {
            double total = 0;
            foreach (var item in Cartlist)
            {
                total = total + Convert.ToDouble(item.Price);
            }

            return total;
        }

        private async Task<RechargeByAmountOutputDto> GetAmountDetailsAPI()
        {
            RechargeByAmountOutputDto response = new RechargeByAmountOutputDto();
            // Online it fetches from the service, otherwise it uses the database copy; both
            // branches parse the amountBlob JSON into amtList.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                response = await _rechargeAPIService.GetByAmountDetails();
                response.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(response.amountBlob);
            }
            else
            {
                response = await App.Database.GetAmountDetailAsync();
                response.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(response.amountBlob);
            }
            return response;
        }

        private async void RechargeButton_ClickEvent(object e, EventArgs eventArgs)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ByAmountRechargePopUp byAmountRechargePopUp = new ByAmountRechargePopUp(await GetAmountDetailsAPI());
                PopupNavigation.Instance.PushAsync(byAmountRechargePopUp);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        private async void PayNowButton_ClickEvent(object sender, EventArgs e)
        {
            // Disabled to ignore repeat taps while the payment page is pushed, and re-enabled
            // after the push or the offline toast.
            paynowButton.IsEnabled = false;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Payments ps = new Payments(Convert.ToString(Amount));
                await Navigation.PushModalAsync(ps);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            paynowButton.IsEnabled = true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            BackBtn.IsEnabled = false;
            Navigation.PopModalAsync(true);
            BackBtn.IsEnabled = true;
        }

        // Overrides Hardware back button
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back event, so navigation is left entirely to
            // BackButtonPressed.
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            // A visible popup is dismissed first, so back closes the recharge popup instead of
            // leaving the cart page.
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
