using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Login;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Login;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPopupPage : PopupPage
    {
        #region Global Variables
        /// <summary>
        /// Static, so the value is shared by every instance. Each constructor overwrites it, and
        /// the purchase path clears it, so the most recently built or used popup decides whether
        /// Login means profile or purchase.
        /// </summary>
        public static Boolean buttonEnable = false;
        /// <summary>
        /// Static like addOnsType: opening another delete popup replaces the POID seen by any
        /// earlier instance.
        /// </summary>
        public static string POID = "";
        private static string addOnsType = "";
        public string Amount = "";
        public List<CartInputDto> bouquets = new List<CartInputDto>();
        public List<CartInputDto> channels = new List<CartInputDto>();

        readonly RechargeAPIServices _rechargeAPIService;
        readonly PackagesAPIServices _packageAPIService;
        readonly LoginAPIServices _loginAPIServices;
        /// <summary>
        /// Read once when the page is built, so a smart card saved later is not picked up by this
        /// instance.
        /// </summary>
        private string smartCard = Preferences.Get("smartcard", "");
        private bool PaymentGatewayPending;
        readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        #endregion

        #region Constructor
        public PasswordPopupPage()
        {
            InitializeComponent();
           
            // Resets the shared flag so a true left by a confirm popup does not turn this login
            // popup into a purchase.
            PasswordPopupPage.buttonEnable = false;
          
            RMNnumber.Text = Preferences.Get("RMN", "");
         
            _rechargeAPIService = new RechargeAPIServices();

        }

        /// <summary>
        /// Submit_Button_Clicked needs the package and login services, and only this constructor
        /// creates them. This is also the only constructor that shows SubmitButton.
        /// </summary>
        public PasswordPopupPage(String unSubscribedpacksPoid, string AddonsType)
        {
            InitializeComponent();


            POID = unSubscribedpacksPoid;
            addOnsType = AddonsType;

            PasswordPopupPage.buttonEnable = false;

            PasswordTitle.Text = "DELETE BOUQUET / ALACARTE";

            ChangeAcc.IsVisible = false;
            LoginButton.IsVisible = false;
            SubmitButton.IsVisible = true;

            RMNnumber.Text = Preferences.Get("RMN", "");
            _rechargeAPIService = new RechargeAPIServices();
            _packageAPIService = new PackagesAPIServices();
            _loginAPIServices = new LoginAPIServices();
        }

        public PasswordPopupPage(bool value, List<CartInputDto> Bouquets, List<CartInputDto> Channels)
        {
            InitializeComponent();

            PasswordPopupPage.buttonEnable = value;
            this.bouquets = Bouquets;
            this.channels = Channels;

            _rechargeAPIService = new RechargeAPIServices();

            PasswordTitle.Text = resourceManager.GetString("PasswordConfirm_Title");

            LoginButton.IsVisible = false;
            ConfirmButton.IsVisible = true;

            RMNnumber.Text = Preferences.Get("RMN", "");
        }

        /// <summary>
        /// With IsPaymentPending true, a successful purchase keeps the main cart and sends
        /// "PaymentGateway" instead of showing RechargeResult.
        /// </summary>
        public PasswordPopupPage(bool value, List<CartInputDto> Bouquets, List<CartInputDto> Channels, bool IsPaymentPending)
        {
            InitializeComponent();

            PasswordPopupPage.buttonEnable = value;
            this.bouquets = Bouquets;
            this.channels = Channels;

            _rechargeAPIService = new RechargeAPIServices();

            PasswordTitle.Text = resourceManager.GetString("PasswordConfirm_Title");

            LoginButton.IsVisible = false;
            ConfirmButton.IsVisible = true;

            RMNnumber.Text = Preferences.Get("RMN", "");

            PaymentGatewayPending = IsPaymentPending;

        }





        #endregion

        #region Events

        //Check Password and perfom login operation
        private async void Login_Button_Clicked(object sender, EventArgs e)
        {
          
            // Both buttons stay disabled until the end of every branch, which blocks a second
            // submit while the await runs.
            LoginButton.IsEnabled = false;
            ConfirmButton.IsEnabled = false;
            if (!string.IsNullOrEmpty(passwordEntry.Text))
            {
                // The password is checked against the locally stored copy, with no server round
                // trip.
                if (passwordEntry.Text == Preferences.Get("password", ""))
                {
                    if (!PasswordPopupPage.buttonEnable)
                    {
                        Preferences.Set("passwordExist", resourceManager.GetString("passwordExist"));
                        var user = new LoginDetailsOutputDto();
                        user = await App.Database.GetLoginDetails();
                        var Myprofile = new Talvitec.Profile();
                        Myprofile.BindingContext = user;
                        await Navigation.PushModalAsync(Myprofile);
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        var response = new PurAddonDto();
                        await Task.Run(() =>
                        {
                            ProgressBarLoader.SetBusyStateOn("Loading");
                        });
                        await Task.Run(async () =>
                        {
                            // The flag is cleared before the call. Any later Login tap, on this
                            // instance or another, then takes the profile branch instead of buying
                            // again.
                            PasswordPopupPage.buttonEnable = false;
                            response = await _rechargeAPIService.PurchasePacksWallet(JsonConvert.SerializeObject(bouquets), JsonConvert.SerializeObject(channels), smartCard);
                        });
                        if (response.PostStatus)
                        {
                            if (!PaymentGatewayPending)
                            {
                                // Both carts are emptied only after the server reports success, so
                                // a failed purchase leaves them intact.
                                await App.Database.Cart_DeleteAllCartItems();
                                await App.Database.UnsubscribeCart_DeleteAllCartItems();

                                RechargeResult popuppage = new RechargeResult(response);
                                // This popup is closed before the result is pushed, so the result
                                // is not left stacked on top of it.
                                await PopupNavigation.Instance.PopAsync(true);
                                await PopupNavigation.Instance.PushAsync(popuppage, true);
                            }
                            else
                            {
                                // Only the unsubscribe cart is cleared here. The main cart is kept
                                // for the payment gateway flow.
                                await App.Database.UnsubscribeCart_DeleteAllCartItems();

                                MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "PaymentGateway");
                                await PopupNavigation.Instance.PopAsync(true);
                            }

                            ProgressBarLoader.SetBusyStateOff();
                        }
                        else
                        {
                            PopupNavigation.Instance.PopAsync(true);
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(response.PostMessage);
                        }
                    }
                }
                else
                {
                    var Toastmsg = resourceManager.GetString("IncorrectPassword");
                    DependencyService.Get<IMessage>().ToastMessage(Toastmsg);
                }
            }
            else
            {
                var Toastmsg = resourceManager.GetString("EnterPW");
                DependencyService.Get<IMessage>().ToastMessage(Toastmsg);
            }
            ConfirmButton.IsEnabled = true;
            LoginButton.IsEnabled = true;
        }



        /// On Password Show and Hide text text clicked handling
        private void ShowAndHidePassword_Tapped(object sender, EventArgs e)
        {
            // The label names the action the next tap performs, so it reads Hide while the text is
            // visible.
            if (passwordEntry.IsPassword == true)
            {
                passwordShowText.Text = resourceManager.GetString("Password_Hide");
                passwordEntry.IsPassword = false;
                return;

            }
            passwordShowText.Text = resourceManager.GetString("Password_Show");
            passwordEntry.IsPassword = true;
        }
        /// Forgot Password change handling
        private void ForgotPassword_Clicked(object sender, System.EventArgs e)
        {
            ForgotPw.IsEnabled = false;
            // Checked before closing the popup, so with no connection the user stays on the
            // password prompt.
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                // Connection to internet is available
                PopupNavigation.Instance.PopAsync(true);
                Preferences.Set("PasswordChangeNavigateToForgotPage", "true");
                ForgotPassword PopupPage = new ForgotPassword(true);
                Navigation.PushModalAsync(PopupPage);
            }
            else
            {
                //Pop up Message
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            ForgotPw.IsEnabled = true;
        }
        /// On Back Button Clicked
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            BackBtn.IsEnabled = false;
       
            PopupNavigation.Instance.PopAsync(true);
            
            BackBtn.IsEnabled = true;
        }

        /// Change Account Module
        private async void ChangeAccount_Clicked(object sender, System.EventArgs e)
        {
            
            LabelChangeAccount.IsEnabled = false;
            // Choosing No leaves all stored data untouched.
            if (await DisplayAlert("Change Account !", "Are you sure want to change the Account ?", "Yes", "No"))
            {
                //to clear Application data
                Preferences.Remove("smartcard");
                Preferences.Remove("plan");
                Preferences.Remove("CName");
                Preferences.Remove("password");
                Preferences.Remove("passwordExist");
                Preferences.Remove("IsForceUpdateBackButtonpressPopupShow");
                Preferences.Remove("UnSubscribepasswordExist");
                Preferences.Remove("RMN");
                Preferences.Remove("ISUpdatePage");
                Preferences.Remove("PasswordChangeNavigateToForgotPage");
                Preferences.Remove("RMNChangeNavigateToForgotPage");
                Preferences.Remove("DeviceId");
                Preferences.Remove("PushTokenStatus");
                Preferences.Remove("IsDeepLinking");
                Preferences.Remove("playstoreurl");
                Preferences.Remove("appstoreurl");
                Preferences.Remove("LoginVerified");
                Preferences.Remove("IsUpToDate");
                // Application properties are blanked or set to null rather than removed. They
                // reach storage only at SavePropertiesAsync below.
                Application.Current.Properties["smartcard"] = "";
                Application.Current.Properties["Password"] = "";
                Application.Current.Properties["RMN"] = "";
                Application.Current.Properties["CRId"] = "";
                Application.Current.Properties["CName"] = "";
                Application.Current.Properties["ChatURL"] = "";
                Application.Current.Properties["state"] = "";
                Application.Current.Properties["plan"] = "";
                Application.Current.Properties["Email"] = "";
                Application.Current.Properties["StateName"] = "";
                Application.Current.Properties["password"] = "";
                Application.Current.Properties["PackageList"] = null;
                Application.Current.Properties["TalvitecBouquestlist"] = null;
                Application.Current.Properties["BroadCasteAlacartelist"] = null;
                Application.Current.Properties["PackageObject"] = null;
                Application.Current.Properties["PackageList"] = null;
                Application.Current.Properties["Package1"] = null;
                Application.Current.Properties["Package2"] = null;
                Application.Current.Properties["BroadCasteBouquestlist"] = null;
                // Order matters here. The popup closes first, then properties are persisted and
                // the database cleared, and only after that is MainPage replaced with the login
                // page.
                await PopupNavigation.Instance.PopAsync(true);
                await Application.Current.SavePropertiesAsync();
                await App.Database.ClearDatabase();
                Application.Current.MainPage = new LoginPageNew();
            }
           
            LabelChangeAccount.IsEnabled = true;
        }

        /// <summary>
        /// Enter follows whichever action button the constructor made visible: Submit in delete
        /// mode, otherwise Login.
        /// </summary>
        public void OnEnterPressed(object sender, EventArgs e)
        {
            if (SubmitButton.IsVisible)
            {
                Submit_Button_Clicked(sender, e);
                return;
            }
            Login_Button_Clicked(sender, e);
        }

        /// <summary>
        /// Returning true stops the default back handling. The pop itself is started without
        /// awaiting it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            // Closes the top popup when one is open; otherwise leaves the modal page.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync(true);
            }
        }

        private async void Submit_Button_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(passwordEntry.Text))
            {
                if (passwordEntry.Text == Preferences.Get("password", ""))
                {
                    Preferences.Set("UnSubscribepasswordExist", resourceManager.GetString("passwordExist"));


                    var response = new UnsubscribeResponse();
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");

                    });
                    // The busy indicator is already on here, so each branch below turns it off.
                    // The extra call after the branches covers the success path again.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await Task.Run(async () =>
                        {
                            response = await _packageAPIService.UnSubscribedPacksDetails(smartCard, POID);

                        });
                        if (response.PostStatus)
                        {

                            // After a successful removal, logs in again by smart card with the SMC
                            // login type before opening the subscribed packs page.
                            string mode = Talvitec.Common.Enums.GetEnumDescription(Talvitec.Common.Enums.LoginType.SMC);
                            await Task.Run(async () =>
                            {
                                await _loginAPIServices.LoginAync(smartCard, mode);
                            });
                            ProgressBarLoader.SetBusyStateOff();
                            // addOnsType comes from the static field, so it reflects the last
                            // delete popup constructed.
                            var Subscribedpackpage = new SubscribedPacks.SubscribedPacks(true, addOnsType);
                            Navigation.PushModalAsync(Subscribedpackpage);
                            // Closes every open popup, not only this one.
                            PopupNavigation.Instance.PopAllAsync(true);

                        }
                        else
                        {

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                StackFrameHide.IsVisible = false;
                                StackGridHide.IsVisible = false;
                            }
                            ProgressBarLoader.SetBusyStateOff();
                            // A PostMessage of "1" is replaced by the generic try-later text. Any
                            // other message is shown as the server sent it.
                            if (response.PostMessage.Equals("1"))
                            {
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTryAfterSometime"));
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(response.PostMessage);
                            }
                        }
                    }
                    else
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                    ProgressBarLoader.SetBusyStateOff();
                }
                else
                {
                    var Toastmsg = resourceManager.GetString("IncorrectPassword");
                    DependencyService.Get<IMessage>().ToastMessage(Toastmsg);
                }
            }
            else
            {
                var Toastmsg = resourceManager.GetString("EnterPW");
                DependencyService.Get<IMessage>().ToastMessage(Toastmsg);
            }
        }
        #endregion
    }
}
