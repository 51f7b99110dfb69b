/*
 * Home page for a subscriber account. The constructor adds a profile toolbar action, sets a
 * welcome title from the stored login and starts setalldata without waiting for it. setalldata
 * refreshes the login record from the server, or keeps the stored one when offline. It then saves
 * account fields to application properties, loads recommended packs and offers from the API or the
 * local database, and fills the labels. The tap handlers then work on that loaded state: recharge
 * uses CurrentPackAmount, and View All and pack taps use recommendedpack after clearing both cart
 * tables. A static IsInBusyState flag blocks repeated profile and View All taps.
 */
using System;
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views;
using Talvitec.Views.Home;
using Talvitec.Views.Login;
using Talvitec.Views.Package;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using Talvitec.Views.Recharge;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.TalviTecCuratePackage;

namespace Talvitec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class home : ContentPage
    {
        /// <summary>
        /// Starts as "0" and is replaced with the plan amount near the end of setalldata. A
        /// recharge tap before loading finishes therefore sends "0" to the payments page.
        /// </summary>
        public string CurrentPackAmount = "0";
        /// <summary>
        /// smc and RMN are read once, when the page is built. The push token call and the
        /// recommended pack request use these copies, not the login record that setalldata
        /// refreshes.
        /// </summary>
        string smc = Preferences.Get("smartcard", "");
        string RMN = Preferences.Get("RMN", "");
        string deviceId = Preferences.Get("DeviceId", "");
        private readonly LoginAPIServices _loginAPIServices;
        readonly HomeAPIService _homeAPIService;
        readonly PackagesAPIServices _packagesAPIService;
        readonly RechargeAPIServices _rechargeAPIService;
        Recommendedpack recommendedpack = new Recommendedpack();
        OffersAndDiscountsDto offersAndDiscounts = new OffersAndDiscountsDto();
        /// <summary>
        /// Static, so it is shared by every home instance. While one page is busy, the profile and
        /// View All actions on any other home page are refused as well.
        /// </summary>
        static bool IsInBusyState;
        bool isNewItem;
        string smartCard = Preferences.Get("smartcard", "");
        /// <summary>
        /// Looks up localized strings by key in the Resources table of the executing assembly.
        /// ResourceManager.GetString returns null for a key it does not hold.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Stays empty unless the platform is iOS or Android, and is sent to the push token API as
        /// it is.
        /// </summary>
        string DeviceType = "";
        RechargeByMonthOutputDto byMonthDetailsList = new RechargeByMonthOutputDto();

        /// <summary>
        /// Creates one instance of each API service used by the handlers, adds the profile toolbar
        /// item and starts loading. The constructor returns before any data arrives.
        /// </summary>
        public home()
        {
            // Must run first, because it creates the named XAML elements such as
            // Recommended_Button that the next line configures.
            InitializeComponent();
            BindableLayout.SetItemTemplate(Recommended_Button, new DataTemplate(new bl { root = this }.LoadDataTemplate));
            _homeAPIService = new HomeAPIService();
            _loginAPIServices = new LoginAPIServices();
            _packagesAPIService = new PackagesAPIServices();
            _rechargeAPIService = new RechargeAPIServices();

            // The profile action depends on the stored passwordExist preference. If it is empty,
            // the password popup opens. If it equals the passwordExist resource string, the
            // Profile page opens modally, bound to the stored login. Any other value does nothing.
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "ic_user.png",
                Text = "profile",
                Command = new Command(async () =>
                {
                    // Taps that arrive while a previous profile action is still awaiting are
                    // ignored, and the flag is cleared once the popup or page has been pushed.
                    if (!IsInBusyState)
                    {
                        IsInBusyState = true;
                        var checkPasswordExist = Preferences.Get("passwordExist", "");
                        if (String.IsNullOrEmpty(checkPasswordExist))
                        {
                            await PopupNavigation.Instance.PushAsync(new PasswordPopupPage(), true);
                        }
                        else if (checkPasswordExist.Equals(resourceManager.GetString("passwordExist")))
                        {
                            LoginDetailsOutputDto login = new LoginDetailsOutputDto();
                            login = await App.Database.GetLoginDetails();
                            var profilePage = new Profile();
                            profilePage.BindingContext = login;
                            await Navigation.PushModalAsync(profilePage);
                        }
                        IsInBusyState = false;
                    }
                })
            });

            // Builds the title from the first word of the stored first name, lowercased, with its
            // first letter made uppercase. For example, "ANNA MARIE" becomes "anna" and then
            // "Anna", so the title is the Home_Welcome text, a space and "Anna".
            if (!String.IsNullOrEmpty(App.Database.GetLoginDetails().Result.CUST_FNAME))
            {
                var customerName = App.Database.GetLoginDetails().Result.CUST_FNAME.Split(' ')[0].ToLower();
                Title = String.Concat(resourceManager.GetString("Home_Welcome"), " ", char.ToUpper(customerName[0]), customerName.Substring(1).ToLower());
            }
            // Runs through an async void wrapper, so the constructor neither waits for loading nor
            // sees its result.
            GetHomeDetails();
        }

        /// <summary>
        /// Runs each time the page is shown. It stops SetCartBadge messages from App and shows the
        /// balance cached in preferences. setalldata later overwrites that balance with CUST_BAL
        /// from the login record.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Unsubscribe<App>(Application.Current, "SetCartBadge");
            Current_Balance.Text = Preferences.Get("CustomerBalance", "");
        }

        /// <summary>
        /// async void wrapper that lets the constructor start the awaited setalldata.
        /// </summary>
        private async void GetHomeDetails()
        {
            await setalldata();
        }

        /// <summary>
        /// Loads everything the page shows, in this order: stored records, session refresh when
        /// online, saving account fields, then recommended packs and offers from the API or the
        /// cache, then the labels. The loader is switched off on both the failure return and the
        /// normal end.
        /// </summary>
        public async Task setalldata()
        {
            NetworkAccess accessType = Connectivity.NetworkAccess;
            LoginDetailsOutputDto user = new LoginDetailsOutputDto();
            UserPasswordDto userPassword = new UserPasswordDto();

            // Reads the stored password and login on background threads. The stored login stays in
            // user whenever no fresh login replaces it, for example when there is no internet.
            await Task.Run(async () =>
            {
                userPassword = await App.Database.GetUserPasswordDetails();
            });

            await Task.Run(async () =>
            {
                user = await App.Database.GetLoginDetails();
            });

            // Read fresh here rather than taken from the fields, so the login request uses the
            // current smartcard preference.
            string SMCExist = Preferences.Get("smartcard", "");

            // With no smartcard stored, properties are saved and the login page replaces the main
            // page. Execution still continues to the PostStatus check below, using the stored
            // login.
            if (!String.IsNullOrEmpty(SMCExist))
            {
                if (accessType == NetworkAccess.Internet)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        DeviceType = Device.RuntimePlatform;
                    else if (Device.RuntimePlatform == Device.Android)
                        DeviceType = Device.RuntimePlatform;

                    // IsUpToDate defaults to true when it is unset. In that case the device push
                    // token is registered. Otherwise an empty token is sent, which still reports
                    // the smartcard, RMN and device type.
                    if (Preferences.Get("IsUpToDate", true))
                    {
                        var pushtokenkey = DependencyService.Get<Common.IDeviceIdentity>().PushTokenKey.ToString();
                        await Task.Run(async () =>
                        {
                            await _loginAPIServices.PushTokenKeyAPI(smc, RMN, pushtokenkey, DeviceType);
                        });
                    }
                    else
                    {
                        await Task.Run(async () =>
                        {
                            await _loginAPIServices.PushTokenKeyAPI(smc, RMN, string.Empty, DeviceType);
                        });
                    }


                    // On iOS, a non-empty IsHomePageLoader or IsCartLoader preference shows the
                    // loader unconditionally and is consumed. The home flag is removed before the
                    // login call and the cart flag after it. Every other case shows the loader
                    // only when LoginVerified equals the Verified resource string.
                    var isHomePageLoader = Preferences.Get("IsHomePageLoader", "");
                    var isCartLoader = Preferences.Get("IsCartLoader", "");
                    LoginDetailsOutputDto
                        loginResult;
                    if (Device.RuntimePlatform == Device.iOS && isHomePageLoader != string.Empty)
                    {
                        await Task.Run(() =>
                        {
                            ProgressBarLoader.SetBusyStateOn("Loading");
                        });
                        Preferences.Remove("IsHomePageLoader");
                        // Repeats the login by smartcard, so user holds the server's current
                        // account data instead of the stored copy.
                        loginResult = await _loginAPIServices.LoginAync(SMCExist,
                            Enums.GetEnumDescription(Enums.LoginType.SMC));
                        user = loginResult;
                    }
                    else if (Device.RuntimePlatform == Device.iOS && isCartLoader != string.Empty)
                    {
                        await Task.Run(() =>
                        {
                            ProgressBarLoader.SetBusyStateOn("Loading");
                        });
                        loginResult = await _loginAPIServices.LoginAync(SMCExist,
                            Enums.GetEnumDescription(Enums.LoginType.SMC));
                        user = loginResult;
                        Preferences.Remove("IsCartLoader");
                    }
                    else
                    {
                        await Task.Run(() =>
                        {
                            if (Preferences.Get("LoginVerified", string.Empty)
                                .Equals(resourceManager.GetString("Verified")))
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            }
                        });
                        // Same smartcard login as the iOS branches, run on a background thread and
                        // written back into user.
                        await Task.Run(async () =>
                        {
                            user = await _loginAPIServices.LoginAync(SMCExist,
                                Enums.GetEnumDescription(Enums.LoginType.SMC));
                        });
                    }
                }
                else
                {
                    // Offline with a smartcard: only a toast is shown, and the rest of the method
                    // works from the stored login and the cached data.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            else
            {
                await Application.Current.SavePropertiesAsync();
                Application.Current.MainPage = new LoginPageNew();
            }

            // Any login record whose PostStatus is false, fresh or stored, sends the user to the
            // login page with the server message and stops here, before any properties are
            // written.
            if (!user.PostStatus)
            {
                DependencyService.Get<IMessage>().ToastMessage(user.PostMessage);
                Application.Current.MainPage = new LoginPageNew();
                ProgressBarLoader.SetBusyStateOff();
                return;
            }

            // Copies the account fields into application properties and persists them. The
            // password comes from the stored password record, not from the login response.
            Application.Current.Properties["smartcard"] = user.CUST_SMARTCARD;
            Application.Current.Properties["RMN"] = user.CUST_RMN;
            Application.Current.Properties["CRId"] = user.CUST_CRID;
            Application.Current.Properties["CName"] = user.CUST_FNAME;
            Application.Current.Properties["plan"] = user.CUST_PLAN;
            Application.Current.Properties["state"] = user.CUST_STATE;
            Application.Current.Properties["Password"] = userPassword.UserPassword;
            await Application.Current.SavePropertiesAsync();
            // Online: recommended packs and then offers are fetched in sequence, each preceded by
            // the same conditional loader.
            if (accessType == NetworkAccess.Internet)
            {
                await Task.Run(() =>
                {
                    if (Preferences.Get("LoginVerified", string.Empty).Equals(resourceManager.GetString("Verified")))
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    }
                });
                await Task.Run(async () =>
                {
                    var recommendedpackresult = await _homeAPIService.GetRecommendedPacksAsync(smc);
                    recommendedpack = recommendedpackresult;
                });

                // The recommended section is shown only when PostStatus is true and the JSON list
                // is non-empty. View All is made visible only for more than three packs, so four
                // packs show it and three do not. It is never hidden here, so it keeps any earlier
                // visibility.
                if (recommendedpack.PostStatus)
                {
                    if (!String.IsNullOrEmpty(recommendedpack.recommendedList))
                    {
                        RecommendedPackSection.IsVisible = true;
                        RecommendedNoData.IsVisible = false;
                        RecommendedScrollView.IsVisible = true;
                        recommendedpack.RecommendedPacksList =
                            JsonConvert.DeserializeObject<List<RecommendedPackDetails>>(
                                recommendedpack.recommendedList);
                        if (recommendedpack.RecommendedPacksList.Count > 3)
                            ViewAll.IsVisible = true;
                        RecommendedScrollView.BindingContext = recommendedpack;
                    }
                    else
                    {
                        RecommendedPackSection.IsVisible = false;
                        RecommendedScrollView.IsVisible = false;
                        RecommendedNoData.IsVisible = true;
                    }
                }
                else
                {
                    RecommendedPackSection.IsVisible = false;
                    RecommendedScrollView.IsVisible = false;
                    RecommendedNoData.IsVisible = true;
                }

                await Task.Run(() =>
                {
                    if (Preferences.Get("LoginVerified", string.Empty).Equals(resourceManager.GetString("Verified")))
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    }
                });
                await Task.Run(async () =>
                {
                    var offersDiscountsResult = await _homeAPIService.GetOffersAndDiscountsAsync();
                    offersAndDiscounts = offersDiscountsResult;
                });

                // OffersList is filled from JSON only when the string is non-empty. Otherwise it
                // keeps whatever the API result held, and that value drives the count in the
                // title.
                if (offersAndDiscounts.PostStatus)
                {
                    if (!String.IsNullOrEmpty(offersAndDiscounts.offerListJsonString))
                    {
                        offersAndDiscounts.OffersList =
                            JsonConvert.DeserializeObject<List<OffersListDto>>(
                                offersAndDiscounts.offerListJsonString);
                    }
                }
            }
            else
            {
                // Offline: cached recommended packs and offers come from the local database, with
                // the same visibility rules as the online path.
                recommendedpack = await App.Database.GetRecommendedPacksDetails();

                if (recommendedpack.PostStatus)
                {
                    if (!String.IsNullOrEmpty(recommendedpack.recommendedList))
                    {
                        RecommendedPackSection.IsVisible = true;
                        RecommendedNoData.IsVisible = false;
                        RecommendedScrollView.IsVisible = true;
                        recommendedpack.RecommendedPacksList =
                            JsonConvert.DeserializeObject<List<RecommendedPackDetails>>(
                                recommendedpack.recommendedList);
                        if (recommendedpack.RecommendedPacksList.Count > 3)
                            ViewAll.IsVisible = true;
                        RecommendedScrollView.BindingContext = recommendedpack;
                    }
                    else
                    {
                        RecommendedPackSection.IsVisible = false;
                        RecommendedScrollView.IsVisible = false;
                        RecommendedNoData.IsVisible = true;
                    }
                }
                else
                {
                    RecommendedPackSection.IsVisible = false;
                    RecommendedScrollView.IsVisible = false;
                    RecommendedNoData.IsVisible = true;
                }

                offersAndDiscounts = await App.Database.GetOffersandDiscountsDetails();
                // The cached offers record may be null, and then the title check below reads
                // OffersList from that null value.
                if (offersAndDiscounts != null && offersAndDiscounts.PostStatus)
                {
                    if (!String.IsNullOrEmpty(offersAndDiscounts.offerListJsonString))
                    {
                        offersAndDiscounts.OffersList =
                            JsonConvert.DeserializeObject<List<OffersListDto>>(
                                offersAndDiscounts.offerListJsonString);
                    }
                }
            }

            // Concatenates the plan month count, the Home_Month text, a space, the rupee symbol
            // label, a space and the plan amount. For example, month "1" and amount "350" give
            // "1", the month text, then " ", the symbol, " 350".
            Month_Price.Text = user.CUST_PLAN_MONTH + this.resourceManager.GetString("Home_Month") + " " + this.resourceManager.GetString("Label_RsSymbol") + " " + user.CUST_PLAN_AMOUNT;
            CurrentPackAmount = user.CUST_PLAN_AMOUNT;
            curentpacks.Text = user.Package_Name;
            // The count is compared as text, so only exactly "0" skips it. For example, package
            // "Basic" with count "2" shows "Basic + 2 Add-on", and an empty package name shows "2
            // Add-on".
            if (user.CUST_ACCOUNT_ADDON_COUNT != "0")
            {
                if (String.IsNullOrEmpty(curentpacks.Text))
                    curentpacks.Text = user.CUST_ACCOUNT_ADDON_COUNT + " Add-on";
                else
                    curentpacks.Text += " + " + user.CUST_ACCOUNT_ADDON_COUNT + " Add-on";
            }

            // Compares calendar days only, so an account expiring today is not yet reported as
            // expired. The label keeps its XAML text unless the date is earlier than today.
            if (DateTime.Parse(user.CUST_EXP).Date < DateTime.Now.Date)
            {
                expirtydatelbl.Text = "Account expired on";
            }

            Accountnum.Text = user.CUST_SMARTCARD;
            ExpiryDate.Text = user.dateFormat;
            Current_Balance.Text = user.CUST_BAL;

            Expiry_date.Text = this.resourceManager.GetString("Home_CurrentPack") + System.Environment.NewLine + user.dateFormat;
            // A null first name becomes empty, and the title is then left unchanged. Otherwise the
            // same first-word capitalising as the constructor applies.
            var customerName = (user.CUST_FNAME ?? String.Empty).Split(' ')[0].ToLower();
            if (customerName.Length > 0)
                Title = String.Concat(this.resourceManager.GetString("Home_Welcome"), " ", char.ToUpper(customerName[0]), customerName.Substring(1).ToLower());
            // Appends the offer count in brackets, so five offers give the title text, a space and
            // "(5)". With no offers, only the title text and a trailing space remain.
            OffersAndDiscountsTitle.Text = String.Concat(this.resourceManager.GetString("OffersAndDiscounts_Title"), " ",
                offersAndDiscounts.OffersList != null && offersAndDiscounts.OffersList.Any()
                    ? "(" + offersAndDiscounts.OffersList.Count.ToString() + ")"
                    : String.Empty);
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Needs a non-empty pack amount and internet access before it opens the payments page with
        /// the current amount.
        /// </summary>
        private async void RechargeButton_Clicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(CurrentPackAmount))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The button is disabled during the push and re-enabled as soon as the push
                    // completes, not when the payments page closes.
                    this.RechargeButtonEnable.IsEnabled = false;
                    var paymentsPage = new Payments(CurrentPackAmount, "HYBRIDPAYUMOBILE");
                    await Navigation.PushModalAsync(paymentsPage, true);
                    this.RechargeButtonEnable.IsEnabled = true;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            else
            {
                // An empty amount is reported with the Constants.EmptyPackageName text.
                DependencyService.Get<IMessage>().ToastMessage(Constants.EmptyPackageName);
            }
        }

        /// <summary>
        /// Opens the curate page with the whole recommended pack result. The static busy flag and
        /// the disabled button prevent a second navigation while this one is running.
        /// </summary>
        private async void ViewAll_Clicked(object sender, EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                await Task.Run(() =>
                {
                });
                ViewAll_Button.IsEnabled = false;
                if (recommendedpack.RecommendedPacksList.Count > 0)
                {
                    // Both cart tables are emptied and the recommended list is stored under
                    // PackageList before the curate page opens. Nothing is cleared when the list
                    // has no items.
                    await App.Database.Cart_DeleteAllCartItems();
                    await App.Database.UnsubscribeCart_DeleteAllCartItems();
                    App.Current.Properties["PackageList"] = recommendedpack.RecommendedPacksList;
                    var recommendedPage = new TalvitecCuratePackage(recommendedpack);
                    await Navigation.PushModalAsync(recommendedPage);
                }
                ViewAll_Button.IsEnabled = true;
                ProgressBarLoader.SetBusyStateOff();
                IsInBusyState = false;
            }
        }

        /// <summary>
        /// Goes ahead when online or when a cached offers record exists. Without either, only a
        /// no-internet toast is shown. The button is disabled and the loader shown for the whole
        /// duration.
        /// </summary>
        private async void OffersAndDiscounts_Tapped(object sender, EventArgs e)
        {
            Offers_ButtonClick.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            await Task.Run(() =>
            {
            });
            var result = await App.Database.GetOffersandDiscountsDetails();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet || result != null)
            {
                // A local OffersAndDiscounts page, not the offersAndDiscounts field. Its loading
                // call runs on a background thread before the page is pushed.
                var offersAndDiscounts = new OffersAndDiscounts();
                await Task.Run(() =>
                {
                    offersAndDiscounts.GetOffersAndDiscounts();
                });
                await Navigation.PushModalAsync(offersAndDiscounts);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            ProgressBarLoader.SetBusyStateOff();
            Offers_ButtonClick.IsEnabled = true;
        }

        /// <summary>
        /// Saves properties without awaiting and swaps the main page to the login page, leaving
        /// this page behind.
        /// </summary>
        private void ChangeAccount_Clicked(object sender, EventArgs e)
        {
            Application.Current.SavePropertiesAsync();
            Application.Current.MainPage = new LoginPageNew();
        }

        /// <summary>
        /// The tapped Frame's BindingContext is the recommended pack it shows. The carts are
        /// cleared first, then the pack's channel and genre details are fetched online, or the
        /// cached home pack details are used offline.
        /// </summary>
        private async void RecommendedPacks_Tapped(object sender, EventArgs e)
        {
            Recommended_Button.IsEnabled = false;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            await App.Database.Cart_DeleteAllCartItems();
            await App.Database.UnsubscribeCart_DeleteAllCartItems();
            var pack = (Frame)sender;
            var packDetails = (RecommendedPackDetails)pack.BindingContext;
            var PackChannelsList = new PackChannelsListDto();
            var Genrelists = new List<Genrelist>();
            bool IsError = false;
            string ErrorMessage = "";
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await Task.Run(async () =>
                {
                    // The third argument is the description of the PackChannelDetails.Home enum
                    // value, converted to an int.
                    var result = await _packagesAPIService.GetPackChannelDetailsList(packDetails.PackageID.ToString(),
                        packDetails.packageName, Convert.ToInt32(Enums.GetEnumDescription(Enums.PackChannelDetails.Home)));
                    PackChannelsList = result;
                });
            }
            else
            {
                await Task.Run(async () =>
                {
                    PackChannelsList = await App.Database.GetHomePackChannelDetails();
                });
            }

            // A null result is reported as no internet. A failed PostStatus uses PostMessage as a
            // resource key rather than showing the message text itself.
            if (PackChannelsList != null)
            {
                if (PackChannelsList.PostStatus)
                {
                    // The genre JSON holds a list, and only its first entry is used: it replaces
                    // PackChannelsList and supplies the genres. An empty string leaves Genrelists
                    // empty and PackChannelsList as returned.
                    if (!String.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                    {
                        var genrePack = JsonConvert
                            .DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString)
                            .FirstOrDefault();
                        if (genrePack != null)
                        {
                            PackChannelsList = genrePack;
                            Genrelists = PackChannelsList.Genres;
                        }
                    }
                }
                else
                {
                    IsError = true;
                    ErrorMessage = resourceManager.GetString(PackChannelsList.PostMessage);
                }
            }
            else
            {
                IsError = true;
                ErrorMessage = resourceManager.GetString("NoInternetConnection");
            }

            if (IsError)
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(ErrorMessage);
            }
            else
            {
                // Opens details only when the returned package id matches the tapped pack. For
                // example, offline cache data for a different pack ends in a no-internet toast
                // instead.
                if (PackChannelsList.PackageId == packDetails.PackageID)
                {
                    // The detail page receives the tapped pack's id, name, rate, channel count,
                    // genres and poid. It is marked as a base plan reached from recommended packs,
                    // and the three trailing booleans are passed as they stand.
                    var packDetailPageNew = new PackageDetailAnimationPage(new AddOnDetail
                    {
                        PackageId = packDetails.PackageID,
                        PackageName = packDetails.packageName,
                        PackageNewPrice = packDetails.Pack_rate,
                        AddonChannelCount = packDetails.No_of_Channels,
                        Genres = Genrelists,
                        IsRecommendedPackNavigation = true,
                        ISBasePlan = true, Poid = packDetails.poid, IsBasepack = true
                    }, true, false, false);
                    await Navigation.PushModalAsync(packDetailPageNew);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }

                ProgressBarLoader.SetBusyStateOff();
            }

            // Re-enabled on every path, error or success, once the loader is off or navigation has
            // happened.
            Recommended_Button.IsEnabled = true;
        }
    }
}
