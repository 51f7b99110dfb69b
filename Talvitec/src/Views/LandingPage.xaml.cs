/*
 * Hosts a drawer menu beside a detail area and swaps the detail page when a drawer item is tapped
 * or when the application sends a "PageNavigation" message. Both paths create the chosen page type
 * by reflection inside a fresh navigation bar, but only when the device reports internet access;
 * otherwise they show a toast. Drawer items without a page type act as commands, and the log-out
 * command clears stored preferences, application properties and the local database before showing
 * the login screen. The hardware back button first closes an open popup, then asks for
 * confirmation before ending the process.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Views.Login;
using Talvitec.Views.Profile;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

/// <summary>
/// Description : This is the master details page for drawer navigation.
///
/// Name Of Class : LandingPage.xaml
///
/// </summary>
namespace Talvitec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandingPage : MasterDetailPage
    {
        /// <summary>
        /// Supplies the localized texts for the offline toast and the exit dialog from the embedded
        /// resource set named here.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// The LandingPage
        /// </summary>
        public LandingPage()
        {
            InitializeComponent();
            // The drawer page sends "CloseMasterMenu" to ask this page to hide the drawer by
            // clearing IsPresented.
            MessagingCenter.Subscribe<MasterPage>(this, "CloseMasterMenu", (sender) =>
            {
                IsPresented = false;
            });
            // Unsubscribing first removes any earlier handler registered under the App for this
            // message, so each new LandingPage replaces the older instance's handler instead of
            // adding a second one.
            MessagingCenter.Unsubscribe<App, NavigationPageModel>((App)Application.Current, "PageNavigation");
            MessagingCenter.Subscribe<App, NavigationPageModel>((App)Application.Current, "PageNavigation", (sender, data) =>
            {
                PageNavigation(data);
            });
            // Taps in the drawer list run DrawerItemSelected, which applies the same rules as
            // PageNavigation to the tapped item.
            masterPage.DrawerItems.ItemSelected += DrawerItemSelected;
            Page page = new Page();
            // The detail area starts on the home page, wrapped in a navigation page so it gets a
            // navigation bar.
            NavigationPage navigationPage = new NavigationPage(new home { })
            {
                BarTextColor = Color.FromHex("#EE3823"),
                BarBackgroundColor = Color.White
            };
            Detail = navigationPage;
        }

        /// <summary>
        /// Custom LandingPage Constructor for Custom Nav
        /// </summary>
        /// <param name="customPage">The CustomPage Object send from Parent Page</param>
        public LandingPage(Page customPage)
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MasterPage>(this, "CloseMasterMenu", (sender) =>
            {
                IsPresented = false;
            });
            MessagingCenter.Unsubscribe<App, NavigationPageModel>((App)Application.Current, "PageNavigation");
            MessagingCenter.Subscribe<App, NavigationPageModel>((App)Application.Current, "PageNavigation", (sender, data) =>
            {
                PageNavigation(data);
            });
            masterPage.DrawerItems.ItemSelected += DrawerItemSelected;
            Page page = new Page();
            // Unlike the default constructor, the caller's page becomes the first detail page, so
            // a parent can open the landing page at a chosen screen.
            NavigationPage navigationPage = new NavigationPage(customPage)
            {
                BarTextColor = Color.FromHex("#EE3823"),
                BarBackgroundColor = Color.White
            };
            Detail = navigationPage;
        }
        /// <summary>
        /// First pops one modal page for each entry in pages that is not the first entry, then
        /// applies pageItem the same way a drawer tap does; for example, three distinct entries
        /// lead to two PopModalAsync calls.
        /// </summary>
        public void PageNavigation(NavigationPageModel navigationPageModel)
        {
            foreach (var navigationPage in navigationPageModel.pages)
            {
                if (navigationPageModel.pages.First() != navigationPage)
                {
                    Navigation.PopModalAsync();
                }
            }
            PageItem navigationItem = navigationPageModel.pageItem;
            var status = Connectivity.NetworkAccess;
            // A null pageItem means the request only closes modals and leaves the detail page and
            // the drawer as they are.
            if (navigationItem != null)
            {
                // Items without a page type are commands rather than screens; only LogOut does
                // anything, and all of them clear the selection and close the drawer.
                if (navigationItem.PageType == null)
                {
                    if (navigationItem.Action == NavAction.LogOut)
                    {
                        Logout();
                    }
                    // Clearing SelectedItem lets the same entry raise ItemSelected again on its
                    // next tap; the resulting event with a null item is ignored by the null check.
                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                    return;
                }

                // The network state is read once before the branch, and any level other than full
                // internet, including constrained or unknown access, is treated as offline.
                if (status == NetworkAccess.Internet)
                {
                    // PageType is instantiated through its parameterless constructor; a type that
                    // does not derive from Page gives null from the as cast.
                    var page = new NavigationPage(Activator.CreateInstance(navigationItem.PageType) as Page)
                    {
                        BarTextColor = Color.FromHex("#EE3823"),
                        BarBackgroundColor = Color.White
                    };
                    // Replacing Detail drops the previous navigation stack, so the back button
                    // does not return to the earlier screen.
                    Detail = page;

                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                }
                else
                {
                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                    // The drawer closes before the toast appears, and the current detail page
                    // stays as it is.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
        }
        /// <summary>
        /// To Work On Drawer Item Selected
        /// </summary>
        /// <param name="sender">The IBD Component</param>
        /// <param name="e">The Selected Item Container</param>
        private void DrawerItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null SelectedItem, which arrives when the selection is cleared below, fails the
            // null check and does nothing.
            var navigationItem = e.SelectedItem as PageItem;
            var status = Connectivity.NetworkAccess;
            if (navigationItem != null)
            {
                if (navigationItem.PageType == null)
                {
                    if (navigationItem.Action == NavAction.LogOut)
                    {
                        Logout();
                    }
                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                    return;
                }

                if (status == NetworkAccess.Internet)
                {
                    var page = new NavigationPage(Activator.CreateInstance(navigationItem.PageType) as Page)
                    {
                        BarTextColor = Color.FromHex("#EE3823"),
                        BarBackgroundColor = Color.White
                    };
                    Detail = page;

                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                }
                else
                {
                    masterPage.DrawerItems.SelectedItem = null;
                    IsPresented = false;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
        }
        /// <summary>
        /// Logout method
        /// </summary>
        private async void Logout()
        {
            // Runs as async void and its callers do not wait for it; preferences and in-memory
            // properties are cleared first, then the properties are saved and the database is
            // cleared before the login page is shown.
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
            // These session keys are overwritten with empty strings rather than removed, so later
            // reads find an empty value instead of a missing key.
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
            //Bouquest
            Application.Current.Properties["TalvitecBouquestlist"] = null;
            Application.Current.Properties["BroadCasteAlacartelist"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["PackageObject"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            Application.Current.Properties["BroadCasteBouquestlist"] = null;
            // Saving comes after all edits, so the cleared values persist across a restart.
            await Application.Current.SavePropertiesAsync();
            await App.Database.ClearDatabase();
            // Setting MainPage last replaces this page and its drawer entirely, leaving no back
            // path into the signed-out session.
            Application.Current.MainPage = new LoginPageNew();
        }

        /// <summary>
        /// Always returns true, so the platform never handles the press itself; either the top
        /// popup closes or the exit prompt appears.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var IsForceUpdateBackButtonpressPopupShow = Preferences.Get("IsForceUpdateBackButtonpressPopupShow", "");
            // A non-empty IsForceUpdateBackButtonpressPopupShow preference keeps the popup open
            // and sends the press to the exit prompt instead.
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0 && string.IsNullOrEmpty(IsForceUpdateBackButtonpressPopupShow))
            {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            }
            else
            {
                // Not awaited because this override must return synchronously; the dialog
                // continues after true has been returned.
                BackButtonPressed();
            }
            return true;
        }
        public async Task BackButtonPressed()
        {
            // confirmacao is true only when the localized Yes button is pressed.
            bool confirmacao = await DisplayAlert(resourceManager.GetString("ExitAccount"), resourceManager.GetString("ExitApp"), resourceManager.GetString("Yes"), resourceManager.GetString("No"));

            if (confirmacao)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the closeApplication platform service runs before the process is
                    // closed and killed; other platforms skip that service call.
                    DependencyService.Get<ICloseApplication>().closeApplication();

                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();
                    Process.GetCurrentProcess().Kill();
                }
            }
        }
    }
}
