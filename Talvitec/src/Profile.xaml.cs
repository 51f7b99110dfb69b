/*
 * Runs the profile screen's taps. Logout blanks the stored session values, clears the local
 * database and replaces the root page with the login page. The transaction, base-plan,
 * subscribed-packs, change-password, change-number and recharge handlers mostly follow one
 * pattern: disable TransactionFrame, ChangePWBtn and ChangeNumBtn, show the loader where data is
 * fetched, and read from the API when online or from App.Database otherwise. They then push a
 * modal page, popup or toast and re-enable the controls. Back navigation from the toolbar and the
 * hardware key both depend on the "IsUpToDate" preference.
 */
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Login;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Common;
using Talvitec.Views.Popups;
using Rg.Plugins.Popup.Services;
using Talvitec.Views.Profile;
using Talvitec.Base_Plan;
using Talvitec.SubscribedPacks;
using Newtonsoft.Json;

namespace Talvitec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        /// <summary>
        /// Both services are created in the constructor. _profileAPIServices supplies online
        /// transaction history, and _rechargeAPIService supplies recharge amounts for
        /// GetAmountDetailsAPI.
        /// </summary>
        private readonly ProfileAPIServices _profileAPIServices = null;
        private readonly RechargeAPIServices _rechargeAPIService = null;
        /// <summary>
        /// IsPassword and IsFirstPage are set by the change-password and change-number handlers
        /// before they navigate.
        /// </summary>
        private bool IsPassword;
        bool IsFirstPage;
        double previousScrollPosition = 0.0;
        public double _width = 0;
        public double _height = 0;
        /// <summary>
        /// Because this flag is static, it is shared by every Profile instance, so a recharge tap
        /// in progress on any Profile page makes further recharge taps return at once until it is
        /// reset.
        /// </summary>
        static bool IsInBusyState = false;

        /// <summary>
        /// Resolves the localized strings used in toasts and labels, such as NoInternetConnection,
        /// NoPacks, Package_For, Package_Month and Validity, from the embedded Resources table.
        /// GetString returns null for an unknown key.
        /// </summary>
        System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources",
                                                                                        System.Reflection.Assembly.GetExecutingAssembly());
        public Profile()
        {
            // InitializeComponent must run before any handler can use named elements such as
            // LogoutBtn, BackBtn or TransactionFrame.
            InitializeComponent();
            _rechargeAPIService = new RechargeAPIServices();
            _profileAPIServices = new ProfileAPIServices();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void LogoutClickGestureRecognizer_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled across the awaits below, so a second tap cannot start
            // another logout.
            LogoutBtn.IsEnabled = false;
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
            // These Properties keys are overwritten with "" or null rather than removed, so they
            // stay present but empty. They reach storage only through SavePropertiesAsync below.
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
            Application.Current.Properties["TalvitecBouquestlist"] = null;
            Application.Current.Properties["BroadCasteAlacartelist"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["PackageObject"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            Application.Current.Properties["BroadCasteBouquestlist"] = null;
            // Saving and clearing the database are awaited in order before the page switch, so the
            // login page starts after both have finished.
            await Application.Current.SavePropertiesAsync();
            await App.Database.ClearDatabase();
            // Assigning MainPage discards the whole current navigation stack, so the user cannot
            // go back into the profile.
            Application.Current.MainPage = new LoginPageNew();
            LogoutBtn.IsEnabled = true;
        }


        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled during the await to stop a double tap from popping twice.
            BackBtn.IsEnabled = false;
            // When IsUpToDate is true, a fresh LandingPage becomes the root. Otherwise this page
            // is assumed to be a pushed modal and is popped with animation.
            if( Preferences.Get("IsUpToDate",false))
              Application.Current.MainPage = new Views.LandingPage();
            else
            await Navigation.PopModalAsync(true);
            BackBtn.IsEnabled = true;
        }
        async void TransactionClickGestureRecognizer_Clicked(object sender, EventArgs e)
        {
            TransactionFrame.IsEnabled = false;
            ChangePWBtn.IsEnabled = false;
            ChangeNumBtn.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            await Task.Run(() =>
            {
            });
            // Connectivity is read once here and selects the data source: the profile API when
            // online, the local database when offline.
            var AppStatus = Connectivity.NetworkAccess;
            var transactionDetailsList = new TransactionHistoryDto();
            if (AppStatus == NetworkAccess.Internet)
            {
                await Task.Run(async () =>
                {
                    transactionDetailsList = await _profileAPIServices.GetTransactionHistoryDetails();
                });
                // A null result or PostStatus false shows the server's PostMessage. The
                // null-conditional means a null result toasts a null message.
                if (transactionDetailsList != null && transactionDetailsList.PostStatus)
                {
                    TransactionDetails transactionDetails = new TransactionDetails(transactionDetailsList);
                    await Navigation.PushModalAsync(transactionDetails);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(transactionDetailsList?.PostMessage);
                }
            }
            else
            {
                // When offline, cached transaction details are still shown if the database holds a
                // successful result. The no-internet toast appears only when there is none.
                await Task.Run(async () =>
                {
                    transactionDetailsList = await App.Database.GetTransactionDetails();
                });
                if (transactionDetailsList != null && transactionDetailsList.PostStatus)
                {
                    TransactionDetails transactionDetails = new TransactionDetails(transactionDetailsList);
                    await Navigation.PushModalAsync(transactionDetails);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            // Runs after either branch, so the controls come back and the loader is hidden whether
            // or not a page was pushed.
            TransactionFrame.IsEnabled = true;
            ChangePWBtn.IsEnabled = true;
            ChangeNumBtn.IsEnabled = true;
            ProgressBarLoader.SetBusyStateOff();
        }
        async void BasePlan_Clicked(object sender, EventArgs e)
        {
            TransactionFrame.IsEnabled = false;
            ChangePWBtn.IsEnabled = false;
            ChangeNumBtn.IsEnabled = false; 
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            await Task.Run(() =>
            {
            });
            // The sender must be a Frame whose BindingContext is a LoginDetailsOutputDto; anything
            // else throws InvalidCastException here.
            var datalist = (LoginDetailsOutputDto)((Frame)sender).BindingContext;
            List<TalvitecBouquetsDto> list = new List<TalvitecBouquetsDto>();
            // Convert.ToInt64 throws FormatException on a non-numeric ID such as "abc". An ID of
            // "0" fails the check and leads to the EmptyPackageName toast.
            if (!string.IsNullOrEmpty(datalist.Package_Name)
                && !string.IsNullOrEmpty(datalist.Package_ID)
                && Convert.ToInt64(datalist.Package_ID) > 0)
            {
                var addonDetails = new TalvitecBouquetsDto();
                addonDetails.PackageId = datalist.Package_ID;
                addonDetails.PackageName = datalist.Package_Name;
                // Each optional field is copied only when non-empty. A non-numeric count or amount
                // still throws in Convert.
                if(!string.IsNullOrEmpty(datalist.Channel_Count))
                    addonDetails.ChannelCount = Convert.ToInt32(datalist.Channel_Count);
                if (!string.IsNullOrEmpty(datalist.CUST_PLAN_AMOUNT))
                    addonDetails.Price = Convert.ToInt64(datalist.CUST_PLAN_AMOUNT);
                // Example: with CUST_PLAN_MONTH "3", Month is the Package_For text, a space, "3",
                // then the Package_Month text, with no space before it.
                if (!string.IsNullOrEmpty(datalist.CUST_PLAN_MONTH))
                    addonDetails.Month = resourceManager.GetString("Package_For") + " " + datalist.CUST_PLAN_MONTH + resourceManager.GetString("Package_Month");
                if (!string.IsNullOrEmpty(datalist.dateFormat))
                    addonDetails.DueDate = resourceManager.GetString("Validity") + " " + datalist.dateFormat;
                // Both language and type are required; for example, "A" and "B" become "A, B".
                if (!string.IsNullOrEmpty(datalist.Language_Name) && !string.IsNullOrEmpty(datalist.CUST_TYPE))
                    addonDetails.PlanLanguageAndType = datalist.Language_Name + ", " + datalist.CUST_TYPE;
                // The list handed to BasePlan always holds exactly this one entry.
                list.Add(addonDetails);

                var basePlanPage = new BasePlan(list);
                await Navigation.PushModalAsync(basePlanPage);
                ProgressBarLoader.SetBusyStateOff();
            } 
            else 
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(Constants.EmptyPackageName);
            }
            TransactionFrame.IsEnabled = true;
            ChangePWBtn.IsEnabled = true;
            ChangeNumBtn.IsEnabled = true;
        }
        async void SubscribedPacks_Clicked(object sender, EventArgs e)
        {
            TransactionFrame.IsEnabled = false;
            ChangePWBtn.IsEnabled = false;
            ChangeNumBtn.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            await Task.Run(() =>
            {
            });
            // This handler reads only the local database and makes no API call.
            var list = await App.Database.GetAddonSubscribedDetails();
            var custIdDetails = await App.Database.GetLoginDetails();
            // The page opens if the login record has CUST_ACCOUNT_ADDON or if any one of the three
            // cached JSON strings is non-empty.
            if ((custIdDetails != null && !string.IsNullOrEmpty(custIdDetails.CUST_ACCOUNT_ADDON)) 
                || (list != null && (!string.IsNullOrEmpty(list.AlacarteJsonString) || !string.IsNullOrEmpty(list.TalvitecBouqJsonString) || !string.IsNullOrEmpty(list.AddonJsonString))))
            {
                var SubscribedPacksPage = new SubscribedPacks.SubscribedPacks();
                await Navigation.PushModalAsync(SubscribedPacksPage);
                ProgressBarLoader.SetBusyStateOff();
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoPacks"));
            } 
            else 
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            TransactionFrame.IsEnabled = true;
            ChangePWBtn.IsEnabled = true;
            ChangeNumBtn.IsEnabled = true;
        }
        async void ChangePassword_Clicked(object sender, EventArgs e)
        {
            ChangePWBtn.IsEnabled = false;
            TransactionFrame.IsEnabled = false;
            ChangeNumBtn.IsEnabled = false;
            IsPassword = true;
            IsFirstPage = false;
            // Change-password needs a connection, so offline it only shows a toast and navigates
            // nowhere.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ChangePassword changePassword = new ChangePassword();
                await Navigation.PushModalAsync(changePassword);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            ChangePWBtn.IsEnabled = true;
            TransactionFrame.IsEnabled = true;
            ChangeNumBtn.IsEnabled = true;
        }

        async void ChangeNumber_Clicked(object sender, EventArgs e)
        {
            ChangeNumBtn.IsEnabled = false;
            TransactionFrame.IsEnabled = false;
            ChangePWBtn.IsEnabled = false;
            IsPassword = false;
            IsFirstPage = false;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Stored as the string "true" before ForgotPassword is created. Logout removes
                // this key.
                Preferences.Set("RMNChangeNavigateToForgotPage", "true");
                // The number change reuses the ForgotPassword page, constructed with false.
                ForgotPassword ForgotPassword = new ForgotPassword(false);
                await Navigation.PushModalAsync(ForgotPassword);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            ChangeNumBtn.IsEnabled = true;
            TransactionFrame.IsEnabled = true;
            ChangePWBtn.IsEnabled = true;
        }

        async void Rechargenow_Clicked(object sender, EventArgs e)
        {
            // The static guard is checked and set before the first await, so a repeated tap
            // returns without doing anything while a recharge is in progress.
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                TransactionFrame.IsEnabled = false;
                ChangePWBtn.IsEnabled = false;
                ChangeNumBtn.IsEnabled = false;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var byAmountDetailsList = new RechargeByAmountOutputDto();
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    await Task.Run(async () =>
                    {
                        // The fetched value replaces the empty DTO created above, and whatever
                        // GetAmountDetailsAPI returns is passed straight to the popup.
                        byAmountDetailsList = await GetAmountDetailsAPI();
                    }); 
                    // The loader is hidden before the popup is pushed, so it does not sit over the
                    // popup.
                    ProgressBarLoader.SetBusyStateOff();
                    var page = new ByAmountRechargePopUp(byAmountDetailsList);
                    await PopupNavigation.Instance.PushAsync(page, true);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
                TransactionFrame.IsEnabled = true;
                ChangePWBtn.IsEnabled = true;
                ChangeNumBtn.IsEnabled = true;
                // Reset only after the popup push or toast, so the guard covers the whole handler.
                IsInBusyState = false;
            }

        }

        /// <summary>
        /// Fetches recharge amounts from the recharge service when online, or from the cached
        /// database record otherwise. In both cases the amountBlob JSON string is deserialized into
        /// amtList. A null DTO throws NullReferenceException here, and a null amountBlob makes
        /// JsonConvert throw ArgumentNullException.
        /// </summary>
        private async Task<RechargeByAmountOutputDto> GetAmountDetailsAPI()
        {
            var ExploreDataList = new RechargeByAmountOutputDto();
            // Connectivity is checked again here, independently of the caller's check, so the two
            // checks can disagree if the network changes between them.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ExploreDataList = await _rechargeAPIService.GetByAmountDetails();
                ExploreDataList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(ExploreDataList.amountBlob);
            }
            else
            {
                ExploreDataList = await App.Database.GetAmountDetailAsync();
                ExploreDataList.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(ExploreDataList.amountBlob);
            }

            return ExploreDataList;
        }

        /// <summary>
        /// Returning true stops the platform's default back handling. BackButtonPressed is started
        /// without being awaited, so this returns immediately.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            // An open popup, such as the recharge popup, is closed first. Only with no popups does
            // the IsUpToDate rule from BackButton_Clicked apply.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else if( Preferences.Get("IsUpToDate", false))
                Application.Current.MainPage = new Views.LandingPage();
            else
                await Navigation.PopModalAsync(true);
        }
    }
}
