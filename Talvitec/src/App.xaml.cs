/*
 * Decides the app's first page and later reroutes it when a notification arrives. Both
 * constructors register platform services and store a launch counter in Preferences. Only the
 * constructor that takes a notification id subscribes to the "OnNotificationReceived" message.
 * OnStart reads the stored smart card number, password and "LoginVerified" marker. Users who are
 * unverified or still on the default password get the login page; everyone else goes either to the
 * page named by a deep link or through NotificationNavigationAsync, which maps a notification id
 * to a root page or a store link. Deep-link data travels from OnAppLinkRequestReceived to OnStart
 * through the static SpecificPage, RechargeAmount and IsSmsLinkClicked fields.
 */
using Talvitec.Base_Plan;
using Talvitec.Common;
using Talvitec.Data;
using Talvitec.Model;
using Talvitec.RechargeModule;
using Talvitec.PackagePage;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.SubscribedPacks;
using Talvitec.Views;
using Talvitec.Views.Home;
using Talvitec.Views.Login;
using Talvitec.Views.Popups;
using Talvitec.Views.Recharge;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talvitec
{
    public partial class App : Application
    {
        /// <summary>
        /// Set in OnStart when the stored password equals the lowercased default password from the
        /// resources; such users are sent to LoginPageNew instead of the main app.
        /// </summary>
        public bool IsDefaultPassword;
        /// <summary>
        /// Set to true only in OnStart, once the user is verified and not on the default password.
        /// </summary>
        public bool isMainpage;
        /// <summary>
        /// Notification id the app was launched with. A value of 0 means no notification, and
        /// OnStart then takes the deep-link or normal path.
        /// </summary>
        public int NotificationId;
        /// <summary>
        /// Reads localized texts and fixed values, such as the default password and the "Verified"
        /// marker, from the embedded Resources table.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Used when no notification id is supplied. Unlike the other constructor it does not
        /// subscribe to "OnNotificationReceived", so notifications arriving at run time are not
        /// routed.
        /// </summary>
        public App()
        {
            InitializeComponent();
            DependencyService.Register<IProgress>();
            DependencyService.Register<ICloseApplication>();
            // MainPageInitCount is a static field that starts at 0 in each process and is never
            // read back from Preferences. The stored value therefore counts constructions in the
            // current process: 1 after the first, 2 after the second.
            Preferences.Set("MainPageInitCount", MainPageInitCount = MainPageInitCount + 1);
        }
        public App(int NotificationId = 0)
        {
            InitializeComponent();
            DependencyService.Register<IProgress>();
            DependencyService.Register<ICloseApplication>();
            // Kept on the instance so that OnStart, which runs after construction, can route by
            // it.
            this.NotificationId = NotificationId;
            Preferences.Set("MainPageInitCount", MainPageInitCount = MainPageInitCount + 1);
            // Each message replaces the root page with the page for the id it carries; the call is
            // not awaited, so the handler returns at once.
            MessagingCenter.Subscribe<object, int>(this, "OnNotificationReceived", (obj, Rev_NotificationId) =>
            {
                NotificationNavigationAsync(Rev_NotificationId);
            });
        }
        private static TalvitecDatabase database;
        /// <summary>
        /// The database is created on first access and shared by the whole process. The file is
        /// TalvitecSQLite.db3 under LocalApplicationData.
        /// </summary>
        public static TalvitecDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new TalvitecDatabase(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalvitecSQLite.db3"));
                }
                return database;
            }
        }
        protected override void OnStart()
        {
            // Saved under "DeviceId" on every start so it can be read back from Preferences.
            var deviceid = DependencyService.Get<IDeviceIdentity>().DeviceId.ToString();
            Preferences.Set("DeviceId", deviceid);
            // The remote configuration says whether the services' requests are logged (Log_Firebase).
            _ = new Log_Firebase().GetRemoteConfig();
            Preferences.Remove("ISUpdatePage");
            if (Preferences.Get("ISUpdatePage", "") != "")
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }

            // Credentials saved by the login flow decide which page opens first.
            var smc_no = Preferences.Get("smartcard", "");
            var password = Preferences.Get("password", "");
            // These two flags are cleared on every start, so their values from the previous
            // session do not carry over.
            Preferences.Remove("passwordExist");
            Preferences.Remove("UnSubscribepasswordExist");
            // The stored password is compared unchanged against the lowercased resource value. A
            // stored password therefore counts as the default only if it is already lowercase.
            if (password == resourceManager.GetString("UserDefaultPassword").ToLower())
            {
                IsDefaultPassword = true;
            }
            else
            {
                IsDefaultPassword = false;
            }
            // Both a smart card number and the "Verified" marker are required; if either is
            // missing, the final else branch shows LoginPageNew.
            if (!string.IsNullOrEmpty(smc_no) && Preferences.Get("LoginVerified", "") == resourceManager.GetString("Verified"))
            {
                if (IsDefaultPassword)
                {
                    MainPage = new LoginPageNew();
                    ProgressBarLoader.SetBusyStateOff();
                }
                else
                {
                    isMainpage = true;

                    // With no launch notification, a pending deep link is handled first. Otherwise
                    // NotificationNavigationAsync(0) runs, which sets a fresh MainPage.
                    if (NotificationId == 0)
                    {
                        if (IsSmsLinkClicked)
                        {
                            ProgressBarLoader.SetBusyStateOn("Loading");
                            // SpecificPage and RechargeAmount are filled by
                            // OnAppLinkRequestReceived. If the page name is not recognised,
                            // the home page opens.
                            if (SpecificPage.Equals("quickrecharge"))
                            {
                                // For example, a link path of quickrecharge?500 gives SpecificPage
                                // "quickrecharge" and RechargeAmount "500", so Payments opens with
                                // that amount; with no query, RechargeView opens.
                                if (!string.IsNullOrEmpty(RechargeAmount))
                                {
                                    MainPage = new Payments(RechargeAmount);
                                }
                                else
                                {
                                    MainPage = new RechargeView();
                                }
                            }
                            else if (SpecificPage.Equals("login"))
                            {
                                var mainPage = new MainPage();
                                MainPage = mainPage;
                            }
                            else if (SpecificPage.Equals("addons"))
                            {
                                Task.Run(() =>
                                {
                                });
                                Task.Run(() =>
                                {
                                    ProgressBarLoader.SetBusyStateOn("Loading");
                                });
                                
                                MainPage = new PackagePage.PackagePage();
                                ProgressBarLoader.SetBusyStateOff();
                            }
                            else if (SpecificPage.Equals("offers"))
                            {
                                MainPage = new OffersAndDiscounts(true);
                            }
                            else
                            {
                                MainPage = new MainPage();
                            }
                            // The loader is turned off after every branch. The static flag is
                            // reset so that a later OnStart in this process does not replay the
                            // same link.
                            ProgressBarLoader.SetBusyStateOff();
                            IsSmsLinkClicked = false;

                        }
                        else if(Device.RuntimePlatform == "iOS")
                        {
                            // NotificationNavigationAsync contains no await, so it completes
                            // synchronously; the loader is turned off only after MainPage has been
                            // set.
                            ProgressBarLoader.SetBusyStateOn("Loading");
                            NotificationNavigationAsync(NotificationId);
                            ProgressBarLoader.SetBusyStateOff();
                        }
                        else
                        {
                            NotificationNavigationAsync(NotificationId);
                        }
                    }
                    else
                    {
                        // A launch notification takes priority over any pending deep link.
                        NotificationNavigationAsync(NotificationId);
                    }
                }
            }
            else
            {
                MainPage = new LoginPageNew();
                ProgressBarLoader.SetBusyStateOff();
            }
            
        }
        /// <summary>
        /// These fields are static, so link data stored by OnAppLinkRequestReceived is still
        /// present when OnStart reads it, and it lasts for the whole process.
        /// </summary>
        private static bool IsSmsLinkClicked = false;
        public static string RechargeAmount = "";
        public static string SpecificPage = "";
        protected override void OnSleep()
        {

        }
        protected override void OnResume()
        {
        }
        private static int MainPageInitCount = 0;
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            
            // Only links that begin with the portal's https prefix are handled. The check ignores
            // case because the incoming URI is lowercased as well.
            string fullLink = "https://" + "www.dthportal.example".ToLowerInvariant().Trim() + "/";
            if (!uri.ToString().ToLowerInvariant().Trim().StartsWith(fullLink))
            {
                return;
            }

            // The prefix is removed and the rest is split on '?'. For example, <prefix>addons
            // gives the page name "addons" and no query part.
            string linkPath = uri.ToString().Replace(fullLink, string.Empty).Trim();
            string[] arrayLinkPath=linkPath.Split('?');
            // Slashes are removed, so "offers/" and "offers" both select "offers".
            SpecificPage = arrayLinkPath[0].Replace("/", string.Empty);
            // RechargeAmount is taken from the query when one is present. Otherwise it is
            // cleared.
            if (linkPath.Contains("?"))
            {
                // The query text is kept unchanged: ?500 gives "500", while ?amount=500 gives
                // "amount=500". If there are several '?', only the text between the first and
                // second is used.
                RechargeAmount = arrayLinkPath[1];
            }
            else
            {
                RechargeAmount = "";
            }
            
            IsSmsLinkClicked = true;
            // Stored in Preferences under "IsDeepLinking"; nothing in this method clears it.
            Preferences.Set("IsDeepLinking", "true");
            
            base.OnAppLinkRequestReceived(uri);
        }
        /// <summary>
        /// Replaces the root page according to the notification id and never pushes onto a
        /// navigation stack. Id 0 and unknown ids land on MainPage. The store links are read up
        /// front because only the two update cases use them.
        /// </summary>
        public async Task NotificationNavigationAsync(int NotificationId = 0)
        {
            var PlayStoreLink = Preferences.Get("playstoreurl", "");
            var AppStoreLink = Preferences.Get("appstoreurl", "");
            try
            {
                if (NotificationId == 0)
                {
                    MainPage = new MainPage();
                    return;
                }
                switch (NotificationId)
                {
                    case (int)Enums.NotificationType.NewData:
                        MainPage = new MainPage();
                        break;
                    case (int)Enums.NotificationType.LowData:
                        MainPage = new MainPage();
                        break;
                    case (int)Enums.NotificationType.Offer:
                        var netAccess = Connectivity.NetworkAccess;
                        // "IsUpToDate" defaults to true here. When it is false, content pages are
                        // skipped and MainPage opens, and MainPage's own start-up check shows the
                        // update or inactive popup.
                        if (!Preferences.Get("IsUpToDate", true))
                        {
                            MainPage = new MainPage();

                            break;
                        }
                        if (netAccess == NetworkAccess.Internet)
                        {
                            // Offers are requested on the page object before it becomes the root
                            // page.
                            OffersAndDiscounts OffersAndDiscounts = new OffersAndDiscounts();
                            OffersAndDiscounts.GetOffersAndDiscounts();
                            MainPage = OffersAndDiscounts;
                        }
                        else
                        {
                            MainPage = new MainPage();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            break;
                        }
                        break;
                    case (int)Enums.NotificationType.CapDetails:                       
                        if (!Preferences.Get("IsUpToDate", true))
                        {
                            MainPage = new MainPage();

                            break;
                        }
                        else
                        {
                            MainPage landingPage = new MainPage();
                            // Index 1 selects the second tab of MainPage.
                            landingPage.ChangeActivePage(1);
                            MainPage = landingPage;
                            break;
                        }
                    case (int)Enums.NotificationType.BasePlan:
                        if (!Preferences.Get("IsUpToDate", true))
                        {
                            MainPage = new MainPage();
                            break;
                        }
                        else
                        {
                            BasePlan InstantPack = new BasePlan();
                            MainPage = InstantPack;
                        }
                        break;


                    case (int)Enums.NotificationType.MyPlan:
                         netAccess = Connectivity.NetworkAccess;
                        if (!Preferences.Get("IsUpToDate", true))
                        {
                            MainPage = new MainPage();
                            break;
                        }
                        if (netAccess == NetworkAccess.Internet)
                        {
                            // Opens only with internet access; offline it falls back to MainPage
                            // with a toast, as in the offer case.
                            SubscribedPacks.SubscribedPacks SubscribedPacks = new SubscribedPacks.SubscribedPacks();
                            MainPage = SubscribedPacks;
                        }
                        else
                        {
                            MainPage = new MainPage();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            break;
                        }
                        break;
                    case (int)Enums.NotificationType.NewRelease:
                        // Both update ids only open the store listing and leave MainPage
                        // unchanged. An empty or malformed stored link makes the Uri constructor
                        // throw, and the catch then shows MainPage with a toast.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Device.OpenUri(new Uri(AppStoreLink));
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Device.OpenUri(new Uri(PlayStoreLink));
                        }
                        break;
                    case (int)Enums.NotificationType.ForceUpdate:
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Device.OpenUri(new Uri(AppStoreLink));
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Device.OpenUri(new Uri(PlayStoreLink));
                        }
                        break;
                    default:
                        MainPage = new MainPage();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception during routing leaves the user on MainPage with an "Unable to
                // open" toast.
                MainPage = new MainPage();
                DependencyService.Get<IMessage>().ToastMessage("Unable to open");
            }
        }
    }
}
