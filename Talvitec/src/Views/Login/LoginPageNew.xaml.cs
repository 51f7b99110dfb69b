using System;
using System.Text;
using Xamarin.Forms;
using Talvitec.Resource;
using Talvitec.Services;
using System.Resources;
using System.Reflection;
using Xamarin.Essentials;
using Talvitec.Views.Popups;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Talvitec.Views.Recharge;
using Talvitec.Views.Home;
using PackageModuleHome = Talvitec.PackagePage.PackagePage;
using RechargeModuleView = Talvitec.RechargeModule.RechargeView;
using Talvitec.Common;
using System.Diagnostics;
using Talvitec.Model;
namespace Talvitec.Views.Login
{
    public partial class LoginPageNew : ContentPage
    {
        private readonly LoginAPIServices _loginAPIServices;
        bool IsFirstPage;
        bool IsClicked;
        bool IsBusyState;
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(Talvitec.Resource.Resources).GetTypeInfo().Assembly);
        /// <summary>
        /// These values are read once when the page is constructed and are not refreshed
        /// afterwards.
        /// </summary>
        string smc = Preferences.Get("smartcard", "");
        string RMN = Preferences.Get("RMN", "");
        string deviceId = Preferences.Get("DeviceId", "");
        String DeviceType = "";

        public LoginPageNew()
        {
            InitializeComponent();
            // The page is its own binding source for the XAML.
            this.BindingContext = this;
            this.IsBusy = false;
            _loginAPIServices = new LoginAPIServices();
        }

        private async void RMN_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // IsBusyState blocks a second tap while these awaited animations run. Otherwise two
            // flips could overlap and leave two fields visible.
            if (!IsBusyState)
            {
                IsBusyState = true;
                // Each mode sets its own pair of separator lines. Mobile shows EndLine only, smart
                // card shows both, and CR ID shows TopLine only.
                EndLine.IsVisible = true;
                TopLine.IsVisible = false;
                if (SmartCard_Entry.IsVisible)
                {
                    SmartCard_Label.IsVisible = true;
                    // The outgoing label and the incoming entry start at 90 degrees, which is
                    // edge-on. They then turn to face the user while the other two turn away.
                    await SmartCard_Label.RotateXTo(90, 0);
                    await Mobileno_Entry.RotateXTo(90, 0);
                    Mobileno_Entry.IsVisible = true;
                    await Task.WhenAll(
                            SmartCard_Entry.RotateXTo(90, 250),
                            SmartCard_Label.RotateXTo(0, 250),
                            Mobileno_Label.RotateXTo(90, 250),
                            Mobileno_Entry.RotateXTo(0, 250)
                    );
                    // After the flip the hidden views are reset to 0 degrees so they appear flat
                    // the next time they are shown.
                    SmartCard_Entry.IsVisible = false;
                    await SmartCard_Entry.RotateXTo(0, 0);
                    Mobileno_Label.IsVisible = false;
                    await Mobileno_Label.RotateXTo(0, 0);
                    // Login_Clicked sends the first non-empty field in the order mobile, smart
                    // card, CR ID, so a hidden field must be cleared or its old text would be sent
                    // instead of the visible one.
                    SmartCardNumberEntry.Text = "";
                }
                if (Crid_Entry.IsVisible)
                {
                    Crid_Label.IsVisible = true;
                    await Crid_Label.RotateXTo(90, 0);
                    await Mobileno_Entry.RotateXTo(90, 0);
                    Mobileno_Entry.IsVisible = true;
                    await Task.WhenAll(
                            Crid_Entry.RotateXTo(90, 250),
                            Crid_Label.RotateXTo(0, 250),
                            Mobileno_Label.RotateXTo(90, 250),
                            Mobileno_Entry.RotateXTo(0, 250)
                    );
                    Crid_Entry.IsVisible = false;
                    await Crid_Entry.RotateXTo(0, 0);
                    Mobileno_Label.IsVisible = false;
                    await Mobileno_Label.RotateXTo(0, 0);
                    CRIDNumberEntry.Text = "";
                }
                IsBusyState = false;
            }
        }


        /// <summary>
        /// This is the same flip as the mobile handler, but the smart card field is the target and
        /// it runs in 200 ms instead of 250 ms.
        /// </summary>
        private async void SMC_TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            if (!IsBusyState)
            {
                IsBusyState = true;
                if (Mobileno_Entry.IsVisible)
                {
                    // Clearing the outgoing mobile field keeps it from taking priority over the
                    // smart card field when logging in.
                    phoneNumberEntry.Text = "";
                    Mobileno_Label.IsVisible = true;
                    await Mobileno_Label.RotateXTo(90, 0);
                    await SmartCard_Entry.RotateXTo(90, 0);
                    SmartCard_Entry.IsVisible = true;
                    await Task.WhenAll(
                        Mobileno_Entry.RotateXTo(90, 200),
                        Mobileno_Label.RotateXTo(0, 200),
                        SmartCard_Label.RotateXTo(90, 200),
                        SmartCard_Entry.RotateXTo(0, 200)
                    );
                    Mobileno_Entry.IsVisible = false;
                    await Mobileno_Entry.RotateXTo(0, 0);
                    SmartCard_Label.IsVisible = false;
                    await SmartCard_Label.RotateXTo(0, 0);
                }
                if (Crid_Entry.IsVisible)
                {
                    CRIDNumberEntry.Text = "";
                    Crid_Label.IsVisible = true;
                    await Crid_Label.RotateXTo(90, 0);
                    await SmartCard_Entry.RotateXTo(90, 0);
                    SmartCard_Entry.IsVisible = true;
                    await Task.WhenAll(
                        Crid_Entry.RotateXTo(90, 200),
                        Crid_Label.RotateXTo(0, 200),
                        SmartCard_Label.RotateXTo(90, 200),
                        SmartCard_Entry.RotateXTo(0, 200)
                    );
                    Crid_Entry.IsVisible = false;
                    await Crid_Entry.RotateXTo(0, 0);
                    SmartCard_Label.IsVisible = false;
                    await SmartCard_Label.RotateXTo(0, 0);
                }
                EndLine.IsVisible = true;
                TopLine.IsVisible = true;
                IsBusyState = false;
            }

        }


        /// <summary>
        /// This is the same flip with the CR ID field as the target. Both other fields are cleared.
        /// </summary>
        private async void CR_ID_TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            if (!IsBusyState)
            {
                IsBusyState = true;
                EndLine.IsVisible = false;
                TopLine.IsVisible = true;
                if (SmartCard_Entry.IsVisible)
                {
                    SmartCard_Label.IsVisible = true;
                    await SmartCard_Label.RotateXTo(90, 0);
                    await Crid_Entry.RotateXTo(90, 0);
                    Crid_Entry.IsVisible = true;
                    await Task.WhenAll(
                            SmartCard_Entry.RotateXTo(90, 250),
                            SmartCard_Label.RotateXTo(0, 250),
                            Crid_Label.RotateXTo(90, 250),
                            Crid_Entry.RotateXTo(0, 250)
                    );
                    SmartCard_Entry.IsVisible = false;
                    await SmartCard_Entry.RotateXTo(0, 0);
                    Crid_Label.IsVisible = false;
                    await Crid_Label.RotateXTo(0, 0);
                    SmartCardNumberEntry.Text = "";
                }
                if (Mobileno_Entry.IsVisible)
                {
                    // Clearing the outgoing mobile field keeps it from taking priority over the CR
                    // ID field when logging in.
                    phoneNumberEntry.Text = "";
                    Mobileno_Label.IsVisible = true;
                    await Mobileno_Label.RotateXTo(90, 0);
                    await Crid_Entry.RotateXTo(90, 0);
                    Crid_Entry.IsVisible = true;
                    await Task.WhenAll(
                        Mobileno_Entry.RotateXTo(90, 250),
                        Mobileno_Label.RotateXTo(0, 250),
                        Crid_Label.RotateXTo(90, 250),
                        Crid_Entry.RotateXTo(0, 250)
                );
                    Mobileno_Entry.IsVisible = false;
                    await Mobileno_Entry.RotateXTo(0, 0);
                    Crid_Label.IsVisible = false;
                    await Crid_Label.RotateXTo(0, 0);
                }
                IsBusyState = false;
            }

        }

        async void Login_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled during the attempt so repeated taps do not start parallel
            // logins. It is re-enabled at the end of the method.
            Login_Btn.IsEnabled = false;
            bool IsError = false;
            bool IsMultipleSMC = false;
            LoginDetailsOutputDto Login_details = new LoginDetailsOutputDto();
            string ErrorMessage = "";
            // This state is captured before the background work starts. The check inside re-reads
            // it, so the two values can differ.
            NetworkAccess networkAccess = Connectivity.NetworkAccess;
            Page nextpage = new Page();
            UserPasswordDto userPasswordDto = new UserPasswordDto();
            bool IsDefaultPassword = false;
            // The loader is awaited before the login work so it is showing first.
            await Task.Run(() =>
            {
                SetBusyStateOn();
            });
            // Outcomes are collected into locals here and acted on after this task returns.
            await Task.Run(async () =>
            {
                NetworkAccess current = Connectivity.NetworkAccess;
                if (current != NetworkAccess.Internet)
                {
                    IsError = true;
                    ErrorMessage = resourceManager.GetString("NoInternetConnection");
                }
                else
                {
                    // Only one identifier is sent per attempt. The mobile number wins over the
                    // smart card, which wins over the CR ID.
                    if (!string.IsNullOrEmpty(phoneNumberEntry.Text))
                    {
                        Login_details = await _loginAPIServices.LoginAync(phoneNumberEntry.Text, Common.Enums.GetEnumDescription(Common.Enums.LoginType.RMN));
                    }
                    else if (!string.IsNullOrEmpty(SmartCardNumberEntry.Text))
                    {
                        Login_details = await _loginAPIServices.LoginAync(SmartCardNumberEntry.Text, Common.Enums.GetEnumDescription(Common.Enums.LoginType.SMC));
                    }
                    else if (!string.IsNullOrEmpty(CRIDNumberEntry.Text) && CRIDNumberEntry.Text != resourceManager.GetString("CR_Text"))
                    {
                        Login_details = await _loginAPIServices.LoginAync(CRIDNumberEntry.Text, Common.Enums.GetEnumDescription(Common.Enums.LoginType.CR_ID));
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = resourceManager.GetString("CredentialsEmpty");
                    }
                    // A null result with no earlier error is reported with the same message as
                    // having no connection.
                    if (Login_details == null && IsError == false)
                    {
                        IsError = true;
                        ErrorMessage = resourceManager.GetString("NoInternetConnection");
                    }
                    if (Login_details != null && IsError == false)
                    {
                        if (Login_details.PostStatus && !string.IsNullOrEmpty(Login_details.CUST_SMARTCARD))
                        {
                            // The password lookup uses the smart card stored in preferences, not
                            // CUST_SMARTCARD from the login reply.
                            string smartCard = Preferences.Get("smartcard", "");
                            if (current == NetworkAccess.Local || current == NetworkAccess.None)
                            {
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            }
                            else
                            {
                                // This uses the network state captured when the button was
                                // pressed. If it was not Internet, the password comes from the
                                // local database.
                                if (networkAccess == NetworkAccess.Internet)
                                {
                                    await Task.Run(async () =>
                                    {
                                        userPasswordDto = await _loginAPIServices.GetUserPasswordAsync(smartCard);
                                    });
                                }
                                else
                                {
                                    userPasswordDto = await App.Database.GetUserPasswordDetails();
                                }
                                // A null reply sets no error and leaves IsDefaultPassword false,
                                // so the flow continues to normal navigation.
                                if (userPasswordDto != null)
                                {
                                    if (userPasswordDto.PostStatus)
                                    {
                                        Application.Current.Properties["password"] = userPasswordDto.UserPassword;
                                        // The comparison ignores case. A match sends the user to
                                        // ChangePassword instead of the requested page.
                                        if (userPasswordDto.UserPassword.ToLower() == resourceManager.GetString("UserDefaultPassword").ToLower())
                                        {
                                            IsDefaultPassword = true;
                                        }
                                        else
                                        {
                                            IsDefaultPassword = false;
                                        }
                                    }
                                    else
                                    {
                                        IsError = true;
                                        ErrorMessage = userPasswordDto.PostMessage;
                                    }
                                }
                            }
                        }
                        else if (Login_details.PostStatus && Login_details.smartcardList != null && Login_details.smartcardList.Count > 0)
                        {
                            IsMultipleSMC = true;
                            IsError = false;
                        }
                        else
                        {
                            IsError = true;
                            ErrorMessage = Login_details.PostMessage;
                        }
                    }
                }
            });
            // The checks run in this order: error, several smart cards, no mobile number stored,
            // then navigation. The RMN preference is read fresh here, not from the field cached at
            // construction.
            if (IsError)
            {
                setBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(ErrorMessage);
            }
            else if (IsMultipleSMC)
            {
                setBusyStateOff();
                await PopupNavigation.Instance.PushAsync(new MultipleSmartCardPopup(Login_details.smartcardList));
            }
            else if (Preferences.Get("RMN", string.Empty) == string.Empty)
            {
                setBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("RMN_NotMapped"));
            }
            else
            {
                if (IsDefaultPassword)
                {
                    IsFirstPage = false;
                    nextpage = new ChangePassword(true);
                    setBusyStateOff();
                }
                else
                {

                    // App.SpecificPage picks the page after verification. Any value not listed
                    // leaves nextpage as the plain Page created at the start.
                    if (!string.IsNullOrEmpty(App.SpecificPage))
                    {
                        if (App.SpecificPage.Equals("quickrecharge"))
                        {
                            if (!string.IsNullOrEmpty(App.RechargeAmount))
                            {
                                nextpage = new Payments(App.RechargeAmount);
                            }
                            else
                            {
                                nextpage = new RechargeModuleView();
                            }

                        }
                        else if (App.SpecificPage.Equals("login"))
                        {
                            nextpage = new LandingPage();

                        }
                        else if (App.SpecificPage.Equals("addons"))
                        {
                            // The loader stays up while PackageModuleHome is constructed and is
                            // hidden once construction returns.
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });

                            nextpage = new PackageModuleHome();

                            ProgressBarLoader.SetBusyStateOff();

                        }
                        else if (App.SpecificPage.Equals("offers"))
                        {
                            //offers
                            nextpage = new OffersAndDiscounts(true);

                        }
                    }
                    else
                    {
                        nextpage = new LandingPage();

                    }
                    // DeviceType is set only on iOS and Android. On any other platform it stays
                    // empty.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        DeviceType = Device.RuntimePlatform;
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        DeviceType = Device.RuntimePlatform;
                    }
                }
                // The chosen page is not opened directly. It is handed to the verification popup,
                // including the ChangePassword case.
                await PopupNavigation.Instance.PushAsync(new VerificationSecurityCode(nextpage));
            }
            Login_Btn.IsEnabled = true;
        }

        public void SetBusyStateOn()
        {
            DependencyService.Get<IProgress>().LoadProgress("Loading");
        }

        public void setBusyStateOff()
        {
            DependencyService.Get<IProgress>().StopProgress();
        }

        /// <summary>
        /// Pressing Enter runs the same login handler as the button.
        /// </summary>
        public void OnEnterPressed(object sender, EventArgs e)
        {
            Login_Clicked(sender, e);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // IsClicked makes the height apply only on the first size pass, so later size changes
            // do not resize the grid. For a height of 900 the result is 900 / 9 * 6 - 10 = 590.
            if (IsClicked == false)
            {
                Logingrid.HeightRequest = height / 9 * 6 - 10;
                IsClicked = true;
            }
        }

        /// <summary>
        /// The back button ends the app process instead of navigating back. Returning true marks
        /// the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Process.GetCurrentProcess().CloseMainWindow();
            Process.GetCurrentProcess().Close();
            Process.GetCurrentProcess().Kill();

            return true;
        }
    }

}
