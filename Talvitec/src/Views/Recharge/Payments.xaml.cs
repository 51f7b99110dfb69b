/*
 * Drives a payment-method picker for a recharge. The user picks one of three top-level options
 * (card, wallet or UPI), and for wallet or UPI one provider beneath it. The click handlers keep a
 * shared set of boolean flags in step with the images, label colours, radio indicators and frame
 * borders. ProceedButton_Clicked reads only those flags, turns them into a gateway code and
 * requests a payment URL, then opens PaymentGatewayWebView or shows a toast. Cancel, the on-screen
 * back button and the hardware back key either pop this modal or send the user to the home page.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.VisualElement;

namespace Talvitec.Views.Recharge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Payments : ContentPage
    {
        /// <summary>
        /// Selection state read by ProceedButton_Clicked, all false at start. buttonAction,
        /// walletAction and upiAction are the top-level options, and each of their handlers clears
        /// the other two. paytmAction, googlePayAction, phonePeAction, amazonPayAction,
        /// freeChargeAction, payZappAction and mobikwikAction are the wallet providers; each
        /// provider handler sets its own flag and clears the other six. upipaytmAction and
        /// payuAction are the two UPI sub-choices and clear each other.
        /// </summary>
        public bool buttonAction, payuAction, walletAction, upiAction,paytmAction, upipaytmAction, googlePayAction, phonePeAction, amazonPayAction, freeChargeAction, payZappAction, mobikwikAction;

        /// <summary>
        /// Passed unchanged as the first argument of every gateway request; empty unless the
        /// four-argument constructor supplies it.
        /// </summary>
        public string poidDetail;
        /// <summary>
        /// Sent as a string with every gateway request; "0" unless the four-argument constructor
        /// supplies it.
        /// </summary>
        public string flexiAmount;
        public bool isFlexiwallet;

        /// <summary>
        /// Kept exactly as the caller passed it until ProceedButton_Clicked normalises it through
        /// decimal just before the request.
        /// </summary>
        public string Amount = "0";
        /// <summary>
        /// Created in each constructor and used only by ProceedButton_Clicked to fetch the gateway
        /// URL.
        /// </summary>
        private readonly RechargeAPIServices _rechargeAPIService;
        /// <summary>
        /// Looks up localized text by key from the Talvitec.Resource.Resources base name in this
        /// assembly. The keys used here are Payment_Pay, SelectPayment and Menu_home.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// With this constructor Amount stays "0", the Price label keeps its XAML text and no
        /// payment option is preselected.
        /// </summary>
        public Payments()
        {
            InitializeComponent();
            _rechargeAPIService = new RechargeAPIServices();
            poidDetail = String.Empty;
            flexiAmount = "0";
            isFlexiwallet = false;
        }

        public Payments(string price)
        {
            InitializeComponent();
            // The label joins the localized Payment_Pay text and the raw price with one space. For
            // example, a price of "199" shows as that text followed by " 199".
            Price.Text = resourceManager.GetString("Payment_Pay") + " " + price;
            Amount = price;
            _rechargeAPIService = new RechargeAPIServices();
            poidDetail = string.Empty;
            flexiAmount = "0";
            isFlexiwallet = false;
        }

        //citrus
        public Payments(string price, string citrus)
        {
            // Preselects the card option by setting buttonAction and giving the card image and
            // label the highlight colour. This matches what a first tap on CitrusButton_Clicked
            // shows, so Proceed can run without any further choice.
            InitializeComponent();
            buttonAction = true;
            Price.Text = resourceManager.GetString("Payment_Pay") + " " + price;
            Amount = price;
            transactionImage.Source = "ic_card2.png";
            transaction.TextColor = Color.FromHex("#EE3823");
            _rechargeAPIService = new RechargeAPIServices();
            poidDetail = string.Empty;
            flexiAmount = "0";
            isFlexiwallet = false;
        }

        /// <summary>
        /// Only this constructor takes poidDetail, flexiAmount and isFlexiwallet from the caller.
        /// The other constructors set them to empty, "0" and false.
        /// </summary>
        public Payments(string price, string poidtls, string flexiAmount, bool isFlexiwallet)
        {
            InitializeComponent();
            Price.Text = resourceManager.GetString("Payment_Pay") + " " + price;
            Amount = price;
            _rechargeAPIService = new RechargeAPIServices();
            poidDetail = poidtls;
            this.flexiAmount = flexiAmount;
            this.isFlexiwallet = isFlexiwallet;
        }

        #region WalletButtonClicked
        /// <summary>
        /// Toggles the wallet section: a first click expands WalletHideShow and highlights the
        /// wallet tile, a second click collapses it. UPI and card are greyed and cleared in both
        /// cases. Provider flags such as paytmAction are not reset, so an earlier provider choice
        /// is still in effect when the section reopens. Those flags only count in
        /// ProceedButton_Clicked while walletAction is true.
        /// </summary>
        private void Wallet_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled for the duration of the handler and re-enabled at the end, like the other
            // tile buttons.
            WalletBtn.IsEnabled = false;

            UPIStack.IsVisible = false;
            UPIImage.Source = "ic_upi1.png";
            transactionImage.Source = "ic_card1.png";
            transaction.TextColor = Color.FromHex("#999999");
            UPIText.TextColor = Color.FromHex("#999999");

            if (walletAction.Equals(false))
            {
                WalletImage.Source = "ic_wallet3.png";
                WalletText.TextColor = Color.FromHex("#EE3823");
                WalletHideShow.IsVisible = true;
                walletAction = true;

                upiAction = false;
                buttonAction = false;
            }
            else
            {
                WalletImage.Source = "ic_wallet2.png";
                WalletText.TextColor = Color.FromHex("#999999");
                WalletHideShow.IsVisible = false;
                walletAction = false;

                upiAction = false;
                buttonAction = false;
            }

            WalletBtn.IsEnabled = true;
        }
        #endregion

        #region CitrusButtonClicked
        /// <summary>
        /// Toggles the card option and clears the wallet and UPI state. Card alone is a complete
        /// choice. Proceed tests buttonAction first, so it wins over any leftover provider or UPI
        /// sub-flag.
        /// </summary>
        private void CitrusButton_Clicked(object e, EventArgs eventArgs)
        {
            CitrusButtonClicked.IsEnabled = false;

            WalletImage.Source = "ic_wallet2.png";
            WalletText.TextColor = Color.FromHex("#999999");
            WalletHideShow.IsVisible = false;

            UPIStack.IsVisible = false;
            UPIImage.Source = "ic_upi1.png";
            UPIText.TextColor = Color.FromHex("#999999");

            if (buttonAction.Equals(false))
            {
                transactionImage.Source = "ic_card2.png";
                transaction.TextColor = Color.FromHex("#EE3823");
                buttonAction = true;
                walletAction = false;
                upiAction = false;
            }
            else
            {
                transactionImage.Source = "ic_card1.png";
                transaction.TextColor = Color.FromHex("#999999");
                buttonAction = false;
                walletAction = false;
                upiAction = false;
            }

            CitrusButtonClicked.IsEnabled = true;
        }
        #endregion

        #region UPIButtonClicked
        /// <summary>
        /// Toggles the UPI section and shows UPIStack. Unlike card, UPI alone is not enough.
        /// Proceed also needs upipaytmAction or payuAction, or it shows the SelectPayment toast.
        /// </summary>
        private void UPIButton_Clicked(object e, EventArgs eventArgs)
        {
            UPIBtn.IsEnabled = false;

            WalletImage.Source = "ic_wallet2.png";
            WalletText.TextColor = Color.FromHex("#999999");
            WalletHideShow.IsVisible = false;

            transactionImage.Source = "ic_card1.png";
            transaction.TextColor = Color.FromHex("#999999");

            if (upiAction.Equals(false))
            {
                UPIStack.IsVisible = true;
                UPIImage.Source = "ic_upi.png";
                UPIText.TextColor = Color.FromHex("#EE3823");
                upiAction = true;
                walletAction = false;
                buttonAction = false;

            }
            else
            {
                UPIImage.Source = "ic_upi1.png";
                UPIStack.IsVisible = false;
                UPIText.TextColor = Color.FromHex("#999999");
                upiAction = false;
                walletAction = false;
                buttonAction = false;
            }

            UPIBtn.IsEnabled = true;
        }
        #endregion

        #region PaytmButtonClicked
        /// <summary>
        /// The wallet provider tiles work as a single-choice group. Each of the seven provider
        /// handlers shows its own radio indicator and highlighted border, sets its own flag, and
        /// hides and clears the other six. A second tap on the same tile does not deselect it.
        /// </summary>
        private void Paytm_ButtonClicked(object e, EventArgs eventArgs)
        {
            PaytmBtn.IsEnabled = false;

            PaytmRadioButton.IsVisible = true;
            PaytmFrame.BorderColor = Color.FromHex("#EE3823");
            paytmAction = true;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;
            PaytmBtn.IsEnabled = true;
        }
        #endregion

        #region MobikwikButtonClicked
        /// <summary>
        /// Picking this provider with the wallet open leads to the HYBRIDMOBIKWIKMOBILE gateway
        /// code.
        /// </summary>
        private void Mobikwik_Clicked(object e, EventArgs eventArgs)
        {
            Mobikwik.IsEnabled = false;

            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;

            MobikwikRadioButton.IsVisible = true;
            MobikwikFrame.BorderColor = Color.FromHex("#EE3823");
            mobikwikAction = true;
            Mobikwik.IsEnabled = true;
        }
        #endregion

        #region CancelButtonClicked
        /// <summary>
        /// If the IsDeepLinking preference holds any non-empty value, the page is not simply
        /// popped. On iOS, IsHomePageLoader is set and a LandingPage is pushed modally. On other
        /// platforms the modal stack is trimmed and a PageNavigation message asks for the home
        /// page. If the key is absent, Get returns the "" default and the plain pop path runs.
        /// </summary>
        private async void CancelButton_Clicked(object e, EventArgs eventArgs)
        {
            if (Preferences.Get("IsDeepLinking", "") != "")
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Preferences.Set("IsHomePageLoader", true);
                    await Navigation.PushModalAsync(new LandingPage());
                }
                else
                {
                    // Pops all but the bottom two modal pages. With five on the stack the loop
                    // runs for i = 0, 1 and 2, popping three; with two or fewer it does not run.
                    // The bound comes from this snapshot, so the pops do not change how many times
                    // the loop runs.
                    var pages = Navigation.ModalStack.ToList();
                    for (int i = 0; i < pages.Count() - 2; i++)
                    {
                        Navigation.PopModalAsync();
                    }
                    // Any PageNavigation subscriber on the App gets a PageItem for the home page
                    // plus a new snapshot of the modal stack, taken after the pops above were
                    // started.
                    MessagingCenter.Send(Application.Current as App, "PageNavigation", new NavigationPageModel()
                    {
                        pageItem = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) },
                        pages = Navigation.ModalStack.ToList()
                    });
                }
            }
            else
            {
                // The button stays disabled while the animated pop is awaited, so no second tap
                // registers on it until the pop completes.
                CancelBtn.IsEnabled = false;
                await Navigation.PopModalAsync(true);
                CancelBtn.IsEnabled = true;
            }
        }
        #endregion

        #region btn_ProceedPayment
        /// <summary>
        /// Maps the flags to a gateway code in order, and the first true condition wins. Card, or
        /// googlePay, payZapp, phonePe, freeCharge or amazonPay with the wallet open, gives
        /// HYBRIDPAYUMOBILE. Paytm and mobikwik with the wallet open have their own codes. Under
        /// UPI, upipaytmAction is tested before payuAction. Wallet or UPI open with no provider
        /// picked reaches the else branch.
        /// </summary>
        private async void ProceedButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled before the await and re-enabled on each path that finishes normally, so
            // taps while a request is pending do not start another.
            ProceedBtn.IsEnabled = false;
            // Normalises the amount string using the invariant culture, for example "0100" becomes
            // "100". A value that is not numeric throws here, before any request is made.
            Amount = Convert.ToDecimal(Amount, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            RechargeInitDto rechargeInitDto = new RechargeInitDto();

            if (buttonAction.Equals(true) || (googlePayAction.Equals(true) && walletAction.Equals(true))
                    || (payZappAction.Equals(true) && walletAction.Equals(true))
                    || (phonePeAction.Equals(true) && walletAction.Equals(true))
                    || (freeChargeAction.Equals(true) && walletAction.Equals(true))
                    || (amazonPayAction.Equals(true) && walletAction.Equals(true)))
            {
                // All five requests pass the same poidDetail, Amount, flexiAmount, isFlexiwallet
                // and a final empty string. Only the gateway code differs between them.
                rechargeInitDto = await _rechargeAPIService.GetPaymentGatewayUrl(poidDetail, "HYBRIDPAYUMOBILE", Amount.ToString(), flexiAmount.ToString(), isFlexiwallet, "");
            }
            else if (paytmAction.Equals(true) && walletAction.Equals(true))
            {
                rechargeInitDto = await _rechargeAPIService.GetPaymentGatewayUrl(poidDetail, "HYBRIDPAYTMMOBILE", Amount.ToString(), flexiAmount.ToString(), isFlexiwallet, "");
            }
            else if (mobikwikAction.Equals(true) && walletAction.Equals(true))
            {
                rechargeInitDto = await _rechargeAPIService.GetPaymentGatewayUrl(poidDetail, "HYBRIDMOBIKWIKMOBILE", Amount.ToString(), flexiAmount.ToString(), isFlexiwallet, "");
            }
            else if (upiAction.Equals(true) && upipaytmAction.Equals(true))
            {
                rechargeInitDto = await _rechargeAPIService.GetPaymentGatewayUrl(poidDetail, "HYBRIDPAYTMUPIMOBILE", Amount.ToString(), flexiAmount.ToString(), isFlexiwallet, "");
            }
            else if (upiAction.Equals(true) && payuAction.Equals(true))
            {
                rechargeInitDto = await _rechargeAPIService.GetPaymentGatewayUrl(poidDetail, "HYBRIDPAYUUPIMOBILE", Amount.ToString(), flexiAmount.ToString(), isFlexiwallet, "");
            }
            else
            {
                // No usable selection: a localized SelectPayment toast appears and the method
                // returns before any request is made.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("SelectPayment"));
                ProceedBtn.IsEnabled = true;
                return;
            }


            // On success the gateway page opens modally over this one, using Transid_url from the
            // reply. Otherwise the reply's PostMessage is shown as a toast, and the user stays
            // here to choose again.
            if (rechargeInitDto.PostStatus)
            {
                PaymentGatewayWebView paymentGatewayWebView = new PaymentGatewayWebView(rechargeInitDto.Transid_url);
                await Navigation.PushModalAsync(paymentGatewayWebView);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(rechargeInitDto.PostMessage);
            }
            ProceedBtn.IsEnabled = true;
        }
        #endregion

        #region BackButton
        /// <summary>
        /// Same exit logic as CancelButton_Clicked, but the method is synchronous: PushModalAsync
        /// and PopModalAsync are started without awaiting. BackBtn is re-enabled as soon as the pop
        /// has been started.
        /// </summary>
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            if (Preferences.Get("IsDeepLinking", "") != "")
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Preferences.Set("IsHomePageLoader", true);
                    Navigation.PushModalAsync(new LandingPage());
                }
                else
                {
                    var pages = Navigation.ModalStack.ToList();
                    for (int i = 0; i < pages.Count() - 2; i++)
                    {
                        Navigation.PopModalAsync();
                    }
                    MessagingCenter.Send(Application.Current as App, "PageNavigation", new NavigationPageModel()
                    {
                        pageItem = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) },
                        pages = Navigation.ModalStack.ToList()
                    });
                }
            }
            else
            {
                BackBtn.IsEnabled = false;
                Navigation.PopModalAsync(true);
                BackBtn.IsEnabled = true;
            }
        }
        #endregion     

        #region GooglePayButtonClicked
        /// <summary>
        /// With the wallet open, this provider leads to HYBRIDPAYUMOBILE, the same code as the card
        /// option.
        /// </summary>
        private void GooglePay_ButtonClicked(object sender, EventArgs e)
        {
            GPayBtn.IsEnabled = false;

            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = true;
            GooglePayFrame.BorderColor = Color.FromHex("#EE3823");
            googlePayAction = true;
            GPayBtn.IsEnabled = true;
        }
        #endregion

        #region PhonePeButtonClicked
        /// <summary>
        /// Same single-choice update as the other provider tiles; with the wallet open it also maps
        /// to HYBRIDPAYUMOBILE.
        /// </summary>
        private void PhonePe_ButtonClicked(object sender, EventArgs e)
        {
            PhonePayBtn.IsEnabled = false;

            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;

            PhonePeRadioButton.IsVisible = true;
            PhonePeFrame.BorderColor = Color.FromHex("#EE3823");
            phonePeAction = true;
            PhonePayBtn.IsEnabled = true;
        }
        #endregion

        #region AmazonPayButtonClicked
        /// <summary>
        /// Disables both FreechargeBtn and AmazonPayBtn while the tiles update, and re-enables both
        /// at the end.
        /// </summary>
        private void AmazonPay_ButtonClicked(object sender, EventArgs e)
        {
            FreechargeBtn.IsEnabled = false;
            AmazonPayBtn.IsEnabled = false;

            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = true;
            AmazonPayFrame.BorderColor = Color.FromHex("#EE3823");
            amazonPayAction = true;
            AmazonPayBtn.IsEnabled = true;
            FreechargeBtn.IsEnabled = true;
        }
        #endregion

        #region FreeChargeButtonClicked
        /// <summary>
        /// Disables no button while it runs. The updates are plain assignments, so repeated taps
        /// leave the same state.
        /// </summary>
        private void FreeCharge_ButtonClicked(object sender, EventArgs e)
        {
            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            PayZappRadioButton.IsVisible = false;
            PayZappFrame.BorderColor = Color.FromHex("#999999");
            payZappAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = true;
            FreeChargeFrame.BorderColor = Color.FromHex("#EE3823");
            freeChargeAction = true;
        }
        #endregion

        #region PayZappButtonClicked
        /// <summary>
        /// Selecting this provider with the wallet open maps to HYBRIDPAYUMOBILE in
        /// ProceedButton_Clicked.
        /// </summary>
        private void PayZapp_ButtonClicked(object sender, EventArgs e)
        {
            PayZappBtn.IsEnabled = false;

            PaytmRadioButton.IsVisible = false;
            PaytmFrame.BorderColor = Color.FromHex("#999999");
            paytmAction = false;

            MobikwikRadioButton.IsVisible = false;
            MobikwikFrame.BorderColor = Color.FromHex("#999999");
            mobikwikAction = false;

            GooglePayRadioButton.IsVisible = false;
            GooglePayFrame.BorderColor = Color.FromHex("#999999");
            googlePayAction = false;

            PhonePeRadioButton.IsVisible = false;
            PhonePeFrame.BorderColor = Color.FromHex("#999999");
            phonePeAction = false;

            AmazonPayRadioButton.IsVisible = false;
            AmazonPayFrame.BorderColor = Color.FromHex("#999999");
            amazonPayAction = false;

            FreeChargeRadioButton.IsVisible = false;
            FreeChargeFrame.BorderColor = Color.FromHex("#999999");
            freeChargeAction = false;

            PayZappRadioButton.IsVisible = true;
            PayZappFrame.BorderColor = Color.FromHex("#EE3823");
            payZappAction = true;
            PayZappBtn.IsEnabled = true;
        }
        #endregion

        #region UPIPaytmButtonClicked
        /// <summary>
        /// The two UPI sub-options form their own two-way choice: this sets upipaytmAction and
        /// clears payuAction. With upiAction true it leads to HYBRIDPAYTMUPIMOBILE.
        /// </summary>
        private void UPIPaytm_ButtonClicked(object e, EventArgs eventArgs)
        {
            UPIPaytmBtn.IsEnabled = false;

            UPIPaytmRadioButton.IsVisible = true;
            UPIPaytmFrame.BorderColor = Color.FromHex("#EE3823");
            upipaytmAction = true;

            UPIPayURadioButton.IsVisible = false;
            UPIPayUFrame.BorderColor = Color.FromHex("#999999");
            payuAction = false;
            UPIPaytmBtn.IsEnabled = true;
        }
        #endregion

        #region UPIPayUButtonClicked
        /// <summary>
        /// Mirror of UPIPaytm_ButtonClicked. With upiAction true, payuAction leads to
        /// HYBRIDPAYUUPIMOBILE.
        /// </summary>
        private void UPIPayU_ButtonClicked(object e, EventArgs eventArgs)
        {
            UPIPayUBtn.IsEnabled = false;

            UPIPayURadioButton.IsVisible = true;
            UPIPayUFrame.BorderColor = Color.FromHex("#EE3823");
            payuAction = true;

            UPIPaytmRadioButton.IsVisible = false;
            UPIPaytmFrame.BorderColor = Color.FromHex("#999999");
            upipaytmAction = false;
            UPIPayUBtn.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Handles the hardware back key. Here the home-page path is chosen when App.SpecificPage
        /// equals "quickrecharge", not by the IsDeepLinking preference; otherwise this modal is
        /// popped with animation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (App.SpecificPage.Equals("quickrecharge"))
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Preferences.Set("IsHomePageLoader", true);
                    Navigation.PushModalAsync(new LandingPage());
                }
                else
                {
                    var pages = Navigation.ModalStack.ToList();
                    for (int i = 0; i < pages.Count() - 2; i++)
                    {
                        Navigation.PopModalAsync();
                    }
                    MessagingCenter.Send(Application.Current as App, "PageNavigation", new NavigationPageModel()
                    {
                        pageItem = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) },
                        pages = Navigation.ModalStack.ToList()
                    });
                }
            }
            else
            {
                Navigation.PopModalAsync(true);
            }
            // Returning true tells Xamarin.Forms the press is handled, so its default back
            // navigation does not also run on top of the navigation above.
            return true;
        }
    }
}
