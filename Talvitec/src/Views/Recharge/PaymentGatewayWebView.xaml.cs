/*
 * Shows a payment page in a WebView, loaded either from a given URL or from a query built from
 * stored customer values and the recharge amount. Its navigation is watched: when the WebView
 * heads to a URL containing "GetHybridPaymentResponse", loading is cancelled and the result is
 * fetched through the recharge service, then shown on a TransactionDetail page pushed modally. The
 * home button and the hardware back button leave the flow. They either pop modal pages and send a
 * "PageNavigation" message to the App, or push a LandingPage. A static flag shared by every
 * instance stops the home handler from running twice at once.
 */
using Rg.Plugins.Popup.Extensions;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Recharge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentGatewayWebView : ContentPage
    {
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        readonly LoginAPIServices _loginAPIServices;
        readonly RechargeAPIServices _rechargeAPIService;
        /// <summary>
        /// Static, so it is shared by all instances of this page; it is true while the home handler
        /// runs, and taps that arrive meanwhile are skipped.
        /// </summary>
        static bool IsInBusyState;
        /// <summary>
        /// Only the three-argument constructor sets this; after the other constructors it is 0,
        /// which is what the fallback amount shows.
        /// </summary>
        public readonly double Amount;
        /// <summary>
        /// This constructor sets no Source and hooks neither the navigation handler nor the home
        /// button.
        /// </summary>
        public PaymentGatewayWebView()
        {
            InitializeComponent();
            _loginAPIServices = new LoginAPIServices();
            _rechargeAPIService = new RechargeAPIServices();
        }
        public PaymentGatewayWebView(string PaymentUrl)
        {
            InitializeComponent();
            _loginAPIServices = new LoginAPIServices();
            _rechargeAPIService = new RechargeAPIServices();
            // PaymentUrl must be an absolute URI; a relative or malformed string makes the Uri
            // constructor throw.
            var Url = new Uri(PaymentUrl);
            PaymentWebView.Source = Url;
            PaymentWebView.Navigating += WebViewUrl;
            HomeSelect.Clicked += HomeNavigation_Clicked;

        }
        public PaymentGatewayWebView(string RechargeAmount, string customMode, string UpiValue)
        {
            InitializeComponent();
            _loginAPIServices = new LoginAPIServices();
            _rechargeAPIService = new RechargeAPIServices();
            string smartCardId = "";
            string Mobile = "";
            string CustId = "";
            string CustName = "";
            Amount = Math.Round(Convert.ToDouble(RechargeAmount), MidpointRounding.ToEven);
            // All four keys must exist in Properties or every value stays empty; the smart card
            // value is read from Preferences even though its key is checked in Properties.
            if (Application.Current.Properties.ContainsKey("smartcard") && Application.Current.Properties.ContainsKey("RMN") && Application.Current.Properties.ContainsKey("CRId") && Application.Current.Properties.ContainsKey("CName"))
            {
                if (!string.IsNullOrEmpty(Preferences.Get("smartcard", "")))
                {
                    smartCardId = Preferences.Get("smartcard", "");
                }
                // The cast throws InvalidCastException if the stored value is not a string.
                if (!string.IsNullOrEmpty((string)Application.Current.Properties["RMN"]))
                {
                    Mobile = (string)Application.Current.Properties["RMN"];
                }
                if (!string.IsNullOrEmpty((string)Application.Current.Properties["CRId"]))
                {
                    CustId = (string)Application.Current.Properties["CRId"];
                }
                if (!string.IsNullOrEmpty((string)Application.Current.Properties["CName"]))
                {
                    CustName = (string)Application.Current.Properties["CName"];
                }

            }
            // Free-text values are escaped, and a null UpiValue or customMode becomes empty; the
            // amount is added with the current culture's formatting and is not escaped.
            string rechargeUrl = "custNameVal=" + Uri.EscapeDataString(CustName) + "&custEVal=&custRMNVal=" + Uri.EscapeDataString(Mobile) + "&custsmcVal=" + Uri.EscapeDataString(smartCardId) + "&custID=" + Uri.EscapeDataString(CustId) + "&UpiID=" + Uri.EscapeDataString(UpiValue ?? "") + "&rndVal=xyz&custrcgVal=" + Amount.ToString() + "&Custmode=" + Uri.EscapeDataString(customMode ?? "");
            var Url = new Uri("https://payments.example/mobilepreprodpg/" + rechargeUrl);
            PaymentWebView.Source = Url;
            PaymentWebView.Navigating += WebViewUrl;
            HomeSelect.Clicked += HomeNavigation_Clicked;
        }

        /// <summary>
        /// Only URLs containing the response marker are handled here; any other navigation goes on
        /// normally.
        /// </summary>
        private async void WebViewUrl(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("GetHybridPaymentResponse"))
            {
                // Cancelling keeps the WebView from loading the response URL itself, and the URL
                // goes to the service instead.
                e.Cancel = true;
                await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                await Task.Run(() => { });
                // A blank reply comes back as null; it is shown as a pending transaction.
                var reponse = await _rechargeAPIService.GetResponseFromUrlAsync(e.Url) ?? new RechargeResponseDto();
                // Trans_amount from the response is preferred, and the rounded Amount is the
                // fallback, so Trans_amount "250" gives the currency symbol, a space and "250".
                // The result always contains at least that space, so it is never empty and the
                // success flag alone decides the asterisk below.
                reponse.RechargeAmount = !string.IsNullOrEmpty(reponse.Trans_amount) ? resourceManager.GetString("Label_RsSymbol") + " " + reponse.Trans_amount : resourceManager.GetString("Label_RsSymbol") + " " + Amount.ToString();
                if (!string.IsNullOrEmpty(reponse.RechargeAmount))
                {
                    if (reponse.IsSuccess)
                    {
                        // A trailing asterisk marks the amount of a successful transaction.
                        reponse.RechargeAmount = reponse.RechargeAmount + "*";
                    }
                }
                var url = new TransactionDetail(reponse);
                await Navigation.PushModalAsync(url, false);
                // The loader is switched off only after the detail page has been pushed.
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        //method for slowly increase progress bar
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Animates the bar to 90% over 900 ms.
            await progress.ProgressTo(0.9, 900, Easing.SpringIn);
        }
        // method for show progress bar when page loading
        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            progress.IsVisible = true;
        }
        // method for hidden progress bar when page load
        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            progress.IsVisible = false;
        }
        
        private async void HomeNavigation_Clicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                activity.IsEnabled = true;
                activity.IsRunning = true;
                activity.IsVisible = true;
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    await Task.Run(() => { });
                    HomeSelect.IsEnabled = false;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Preferences.Set("IsHomePageLoader", true);
                    }
                    var modalStack = Navigation.ModalStack.ToList();
                    // The count comes from a snapshot, so with five modal pages three pops are
                    // started, leaving the bottom two; the pops are not awaited.
                    for (int i = 0; i < (modalStack.Count() - 2); i++)
                    {
                        Navigation.PopModalAsync();
                    }
                    // Sends the home page item and the current modal stack to subscribers of the
                    // App instance.
                    MessagingCenter.Send((App)Application.Current, "PageNavigation", new NavigationPageModel { pageItem = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) }, pages = Navigation.ModalStack.ToList() });
                    HomeSelect.IsEnabled = true;
                    IsInBusyState = false;
                }
            }
            else
            {
                // Other platforms push a new LandingPage instead of popping the stack.
                activity.IsEnabled = true;
                activity.IsRunning = true;
                activity.IsVisible = true;
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    await Task.Run(() => { });
                    HomeSelect.IsEnabled = false;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Preferences.Set("IsHomePageLoader", true);
                    }
                    await Navigation.PushModalAsync(new LandingPage());
                    HomeSelect.IsEnabled = true;
                    IsInBusyState = false;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
          
          // Returning true stops the default back navigation; the async method is started but not
          // awaited, since this override is synchronous.
          BackButtonPressed();
          return true;
        }

        public async Task BackButtonPressed()
        {
            // iOS sets the loader preference and pushes a LandingPage, while other platforms pop
            // and send the message in the same way as the Android home path.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Preferences.Set("IsHomePageLoader", true);
                await Navigation.PushModalAsync(new LandingPage());
            }

            else
            {
                var modalStack = Navigation.ModalStack.ToList();
                for (int i = 0; i < (modalStack.Count() - 2); i++)
                {
                    Navigation.PopModalAsync();
                }
                MessagingCenter.Send((App)Application.Current, "PageNavigation", new NavigationPageModel { pageItem = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) }, pages = Navigation.ModalStack.ToList() });
            }

        }
    }
}
