/*
 * Shows the recharge page: the constructor loads recharge-by-amount and recharge-by-month lists,
 * from the web services when the device has internet or from the local database otherwise, turns
 * their JSON strings into lists, and binds them to the page. Tapping an amount or a month entry
 * opens the Payments page modally with that amount. The refresh button logs in again by smart card
 * to fetch the current balance. If that reply carries neither a balance nor a wallet update date,
 * it wipes stored preferences, app properties and the database and returns to the login page.
 * Lifecycle overrides switch an app link on and off and refill the balance labels from
 * preferences, and the back button pushes the main page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System.Resources;
using System.Reflection;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Views.Recharge;

namespace Talvitec.RechargeModule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargeView : ContentPage
	{
        private readonly LoginAPIServices _loginAPIServices;
        double _width;
        double _height;
        private readonly RechargeAPIServices _rechargeAPIServices;
        int flag;
        IAppLinkEntry appLink;
        /// <summary>
        /// Supplies the localized strings used here: toast texts and the "Home_CurrentPack" prefix
        /// of the plan label.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Read once, when the page is built, so a smart card saved to preferences later is not
        /// seen by the refresh.
        /// </summary>
        private string smartCard = Preferences.Get("smartcard", "");
        /// <summary>
        /// Both DTO fields start as empty objects and are replaced by service or database results,
        /// which may be null; every later use checks for null first.
        /// </summary>
        RechargeByAmountOutputDto byAmountDetailsList = new RechargeByAmountOutputDto();
        RechargeByMonthOutputDto byMonthDetailsList = new RechargeByMonthOutputDto();
        public RechargeView ()
		{
			// The named controls written by the load exist only after InitializeComponent, so it
			// must run first.
			InitializeComponent ();
            _rechargeAPIServices = new RechargeAPIServices();
            _loginAPIServices = new LoginAPIServices();
            // This is async void and not awaited, so the constructor returns before any data
            // arrives; the method catches its own errors and shows them as toasts.
            GetByAmountDetailsAsync();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new app link is built and activated on each appearance, and OnDisappearing
            // deactivates it.
            appLink = GetAppLink();
            if (appLink != null)
            {
                appLink.IsLinkActive = true;
            }
            // Cached values fill the labels at once; the load or a refresh overwrites them when it
            // finishes.
            Current_Balance.Text = Preferences.Get("CustomerBalance", "");
            RechargeLastUpdatedDate.Text = Preferences.Get("LastUpdateDate", "");
        }
        protected override void OnDisappearing()
        {
            if (appLink != null)
            {
                appLink.IsLinkActive = false;
            }
        }
        private AppLinkEntry GetAppLink()
        {
            string sourceURI = this.GetType().ToString();
            return new AppLinkEntry
            {
                Title = "TalviTec",
                Description = "PaymentPageNavigation",
                IsLinkActive = true,
                KeyValues =
                {
                     { "appName","www.talvitec.example" }
                }
            };
        }
        private async void GetByAmountDetailsAsync()
        {
            LoginDetailsOutputDto loginDetailsOutput = new LoginDetailsOutputDto();
            NetworkAccess accessType = Connectivity.NetworkAccess;
            try
            {
                if (accessType == NetworkAccess.Internet)
                {
                    // The service call runs on a worker thread and only stores its result in the
                    // field; the UI controls are touched after the await returns.
                    await Task.Run(async () =>
                   {
                       var result = await _rechargeAPIServices.GetByAmountDetails();
                       byAmountDetailsList = result;
                   });
                    if (byAmountDetailsList != null)
                    {
                        // Online, the amount JSON replaces the list only when the service already
                        // returned a non-null list and a non-empty blob.
                        if (byAmountDetailsList.amtList != null && !string.IsNullOrEmpty(byAmountDetailsList.amountBlob))
                        {
                            byAmountDetailsList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
                        }
                    }
                    await Task.Run(async () =>
                      {
                          // The month request needs the customer's plan from the stored login
                          // details; if those are null, the exception reaches the outer catch and
                          // becomes a toast.
                          loginDetailsOutput = await App.Database.GetLoginDetails();
                          var results = await _rechargeAPIServices.GetBYMonthDetails(loginDetailsOutput.CUST_PLAN);
                          byMonthDetailsList = results;
                      });
                    if (byMonthDetailsList != null)
                    {
                        if (byMonthDetailsList.ByMonthDetailsList != null && !string.IsNullOrEmpty(byMonthDetailsList.rechargeMonthString))
                        {
                            byMonthDetailsList.ByMonthDetailsList = JsonConvert.DeserializeObject<List<ByMonthDetails>>(byMonthDetailsList.rechargeMonthString);
                        }
                    }
                }
                else
                {
                    // Offline, the cached amount blob is deserialized whenever it is non-empty,
                    // even if the cached list is null.
                    byAmountDetailsList = await App.Database.GetAmountDetailAsync();
                    if (byAmountDetailsList != null)
                    {
                        if (!string.IsNullOrEmpty(byAmountDetailsList.amountBlob))
                        {
                            byAmountDetailsList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
                        }
                    }
                    byMonthDetailsList = await App.Database.GetMonthDetailAsync();
                    if (byMonthDetailsList != null)
                    {
                        if (byMonthDetailsList.ByMonthDetailsList != null && !string.IsNullOrEmpty(byMonthDetailsList.rechargeMonthString))
                        {
                            byMonthDetailsList.ByMonthDetailsList = JsonConvert.DeserializeObject<List<ByMonthDetails>>(byMonthDetailsList.rechargeMonthString);
                        }
                    }
                    // Offline, the login details come from the database too, so the labels below
                    // use cached data in both branches.
                    loginDetailsOutput = await App.Database.GetLoginDetails();
                }
                // The amounts are bound only when PostStatus is true and the list has items. A
                // false status toasts the server's PostMessage, and a null result shows nothing.
                if (byAmountDetailsList != null && byAmountDetailsList.PostStatus)
                {
                    if (byAmountDetailsList != null)
                    {
                        if (byAmountDetailsList != null && byAmountDetailsList.amtList != null && byAmountDetailsList.amtList.Count > 0)
                        {
                            ByAmountMainLayout.BindingContext = byAmountDetailsList;
                        }
                    }
                }
                else if (byAmountDetailsList != null)
                {
                    DependencyService.Get<IMessage>().ToastMessage(byAmountDetailsList.PostMessage);
                }
                if (byMonthDetailsList != null && byMonthDetailsList.PostStatus)
                {
                    if (byMonthDetailsList != null)
                    {
                        if (byMonthDetailsList != null && byMonthDetailsList.ByMonthDetailsList != null && byMonthDetailsList.ByMonthDetailsList.Count > 0)
                        {
                            // The month list is set as ItemsSource directly, so each row's
                            // BindingContext is one ByMonthDetails.
                            MonthListview.ItemsSource = byMonthDetailsList.ByMonthDetailsList;
                        }
                    }
                }
                else if (byMonthDetailsList != null)
                {
                    DependencyService.Get<IMessage>().ToastMessage(byMonthDetailsList.PostMessage);
                }
                string lstUpDate = loginDetailsOutput.LastupdateDate;      
                // new DateTime() is DateTime.MinValue, so this compares against "01-Jan-0001" in
                // the current culture's month name; a stored date equal to that counts as no date
                // and blanks the label. A null date throws here and ends in the catch.
                if (lstUpDate.Equals(new DateTime().ToString("dd-MMM-yyyy"))) 
                {
                    RechargeLastUpdatedDate.Text = "";
                }
                else
                {
                    RechargeLastUpdatedDate.Text = loginDetailsOutput.LastupdateDate;
                }
                if (!string.IsNullOrEmpty(loginDetailsOutput.CUST_BAL))
                {
                    Current_Balance.Text = loginDetailsOutput.CUST_BAL;
                }
                else
                {
                    // An empty balance shows a single space and toasts the server message instead.
                    Current_Balance.Text = " ";
                    DependencyService.Get<IMessage>().ToastMessage(loginDetailsOutput.PostMessage);
                }           
                // Label text is the localized prefix, a space, then the plan's dateFormat value
                // from the login details.
                MonthPrice.Text = resourceManager.GetString("Home_CurrentPack") + " " + loginDetailsOutput.dateFormat;

            }
            catch (Exception ex)
            {
                // Any failure, such as a network, JSON or null error, shows only its message;
                // controls already set keep their values.
                DependencyService.Get<IMessage>().ToastMessage(ex.Message);
            }
        }
        private async void Amount_Tapped(object sender, EventArgs e)
        {
            // The tapped Frame's BindingContext is the ByAmountDto bound from amtList; its amt is
            // passed to Payments as a string.
            var amtTap = (sender as Frame).BindingContext as ByAmountDto;
            NetworkAccess accessType = Connectivity.NetworkAccess;
            if (accessType == NetworkAccess.Internet)
            {
                // The layout is disabled during the modal push so a second tap cannot open another
                // payment page; it is re-enabled once the push completes, not when payment ends.
                ByAmountMainLayout.IsEnabled = false;
                Payments navigationPayments = new Payments(amtTap.amt.ToString(), "HYBRIDPAYUMOBILE");
                await Navigation.PushModalAsync(navigationPayments, true);
                ByAmountMainLayout.IsEnabled = true;
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }
        private async void ByMonthList_Tapped(object sender, EventArgs e)
        {
            // Each row's BindingContext is the ByMonthDetails item; its fld_amount string is
            // passed to Payments unchanged.
            var MonthTap = (sender as StackLayout).BindingContext as ByMonthDetails;
            NetworkAccess accessType = Connectivity.NetworkAccess;
            if (accessType == NetworkAccess.Internet)
            {
                StackPriceList.IsEnabled = false;
                Payments navigationPayments = new Payments(MonthTap.fld_amount, "HYBRIDPAYUMOBILE");
                await Navigation.PushModalAsync(navigationPayments, true);
                StackPriceList.IsEnabled = true;
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }
        private async void RechargeCurrentBalance(object sender, EventArgs e)
        {
            // The button is disabled while the loader is shown.
            RefreshBtn.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            // The loader turned on above is switched off in the finally block of
            // checkAvailableBalanceAsync, whatever the outcome.
            checkAvailableBalanceAsync();
            RefreshBtn.IsEnabled = true;
        }

        /// <summary>
        /// Refreshes the balance by logging in again with the stored smart card. A reply with no
        /// balance and no wallet date is treated as a lost session and logs the user out.
        /// </summary>
        private async Task checkAvailableBalanceAsync()
        {
            try
            {
                // With no saved smart card (the preference default is ""), no request is sent and
                // a PleaseTry toast is shown.
                if (!string.IsNullOrEmpty(smartCard))
                {
                    NetworkAccess accessType = Connectivity.NetworkAccess;
                    LoginDetailsOutputDto loginDetailsOutput = new LoginDetailsOutputDto();
                    if (accessType == NetworkAccess.Internet)
                    {
                        // The SMC login type's description is sent with the smart card number, so
                        // the login service returns fresh balance data.
                        var result = Enums.GetEnumDescription(Enums.LoginType.SMC);
                        loginDetailsOutput = await _loginAPIServices.LoginAync(smartCard, result);
                        // Either a balance or a wallet update date is enough to count as success;
                        // only when both are empty does the logout path run.
                        if (!string.IsNullOrEmpty(loginDetailsOutput.CUST_BAL) || !string.IsNullOrEmpty(loginDetailsOutput.Wallet_LastUpdate))
                        {
                            Current_Balance.Text = loginDetailsOutput.CUST_BAL;
                            RechargeLastUpdatedDate.Text = loginDetailsOutput.LastupdateDate;
                        }
                        else
                        {
                            Current_Balance.Text = " ";
                            RechargeLastUpdatedDate.Text = "";
                            DependencyService.Get<IMessage>().ToastMessage(loginDetailsOutput.PostMessage);
                            // For logout, stored keys are removed, app properties are blanked and
                            // saved, and the database is cleared before the login page replaces
                            // MainPage. Saving first means the blanks persist even though this
                            // page is discarded.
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
                            await Application.Current.SavePropertiesAsync();
                            await App.Database.ClearDatabase();
                            Application.Current.MainPage = new Views.Login.LoginPageNew();
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }

                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                }
            }
            catch (Exception)
            {
                // Any exception gives the generic PleaseTry toast rather than the exception
                // message used by the load.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
            }
            finally
            {
                // Runs after success, logout, offline, empty card or failure, so the loader is
                // switched off in every case.
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Keeps the latest allocated page size in the fields.
            _width = width;
            _height = height;
        }
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            // Returning true suppresses the platform's default back action, so the back button
            // leads only to the push of MainPage.
            return true;
        }
        public async Task BackButtonPressed()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS only, a flag is saved before the main page is shown.
                Preferences.Set("IsHomePageLoader", true);
            }
            MainPage navigation = new MainPage();
            // The push is not awaited; a new MainPage is pushed modally on top of this page.
            Navigation.PushModalAsync(navigation);
        }
    }
}
