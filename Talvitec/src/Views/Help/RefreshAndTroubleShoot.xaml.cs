/*
 * Lets the user pick a refresh or error type and submit it against the smart card number saved in
 * preferences, and also lets them sign out to change account. Each time the page appears, the
 * refresh types are loaded and bound to the picker. They come from the help service when online,
 * or from the local database when offline, and in both cases arrive as a JSON string. TypeId and
 * TypeName are the state shared by loading, picking and submitting. Loading seeds them from the
 * first type, picking overwrites them, and submit sends TypeId with the card number.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Resource;
using System.Resources;
using System.Reflection;
using Talvitec.Services;
using Talvitec.Common;
using Newtonsoft.Json;
using Talvitec.Model;
using Xamarin.Essentials;
using Talvitec.Views.Popups;

namespace Talvitec.Views.Help

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefreshAndTroubleShoot : ContentPage
    {
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Read once when the page is built, with an empty default, so a later change to the
        /// preference is not seen by this page.
        /// </summary>
        string smc = Xamarin.Essentials.Preferences.Get("smartcard","");
        readonly HelpAPIServices _helpAPIService;
        /// <summary>
        /// Public and mutable, so any code holding the page can change what submit sends.
        /// </summary>
        public string TypeId = "";
        public string TypeName = "";
        public RefreshAndTroubleShoot()
        {
            InitializeComponent();
            ErrorList.Title = "Select Error";
            this._helpAPIService = new HelpAPIServices();
            SmcNumber.Text = smc;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetRefreshTypesDetails();
        }

        /// <summary>
        /// Async void and started from OnAppearing, so it runs again on every appearance and the
        /// caller does not wait for it.
        /// </summary>
        private async void GetRefreshTypesDetails()
        {
            RefreshTypeListDto refreshTypeList = new RefreshTypeListDto();
            List<RefreshTypesDto> RefreshTypesDtos = new List<RefreshTypesDto>();
            // The busy indicator is switched on from a background task before the connectivity
            // check. Each branch below turns it off again.
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                await Task.Run(async () =>
                {
                    refreshTypeList = await _helpAPIService.GetRefreshTypes();
                });
                // The service puts the list in RefershListString as JSON, so the typed list is
                // filled only after this deserialize.
                refreshTypeList.RefreshTypeList = JsonConvert.DeserializeObject<List<RefreshType>>(refreshTypeList.RefershListString);
                // Each pass overwrites the result, so only the last entry's refreshtype list is
                // kept. With two entries, the second one's types are shown. With none, the empty
                // list from above remains.
                foreach (RefreshType res in refreshTypeList.RefreshTypeList)
                {
                    RefreshTypesDtos = res.refreshtype;
                }
            }
            else
            {
                // Offline, the cached record is deserialized and read as the online branch reads it.
                refreshTypeList = await App.Database.GetRefreshTypeDetailsAsync();
                // A null record means nothing is cached yet. The toast fires, and the null then
                // leads to the branch that only turns the loader off.
                if (refreshTypeList != null)
                {
                    refreshTypeList.RefreshTypeList = JsonConvert.DeserializeObject<List<RefreshType>>(refreshTypeList.RefershListString);
                    foreach (RefreshType res in refreshTypeList.RefreshTypeList)
                    {
                        RefreshTypesDtos = res.refreshtype;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }

            }
            if (refreshTypeList != null)
            {
                // Offline, PostStatus is whatever the cached record holds, so a stored failure
                // still shows its stored PostMessage.
                if (refreshTypeList.PostStatus)
                {
                    if (RefreshTypesDtos != null)
                    {
                        // The break keeps only the first item. TypeId and TypeName therefore have
                        // values before the user picks anything.
                        foreach (RefreshTypesDto item in RefreshTypesDtos)
                        {
                            TypeId = item.ID;
                            TypeName = item.Type;
                            break;
                        }
                    }
                    ProgressBarLoader.SetBusyStateOff();
                    ErrorList.ItemsSource = RefreshTypesDtos;
                }
                else
                {
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(refreshTypeList.PostMessage);
                }
            }
            else
            {
                ProgressBarLoader.SetBusyStateOff();
            }
            
        }

        /// <summary>
        /// Also runs when the selection becomes null, for example after ItemsSource is replaced,
        /// and does nothing in that case.
        /// </summary>
        private async void ErrorSelection(object sender, EventArgs e)
        {
            RefreshTypesDto refreshSelect = (RefreshTypesDto)ErrorList.SelectedItem;
            if (refreshSelect == null)
            {
                return;
            }
            // Showing the chosen type as the title is what lets submit's title check pass.
            ErrorList.Title = refreshSelect.Type;
            TypeId = refreshSelect.ID;
            TypeName = refreshSelect.Type;
            ErrorList.Focus();
        }

        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {
            // Blocks submit when no type name is set, which happens if the list came back empty.
            // It also blocks while the picker title still equals the localized SelectError text.
            if (string.IsNullOrEmpty(TypeName) || ErrorList.Title.Equals(resourceManager.GetString("SelectError")))
            {
                ErrorListRequired.IsVisible = true;
                ErrorListRequired.Text = resourceManager.GetString("FieldRequired");
                return;
            }
            else
            {
                ErrorListRequired.IsVisible = false;
            }
            RefreshOk refreshOk = new RefreshOk();
            // Offline, only a toast appears and the busy indicator is never turned on.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                await Task.Run(async () =>
                {
                    // Sends the card number captured at construction, not the current preference
                    // value.
                    refreshOk = await _helpAPIService.SubmitRefreshQuery(smc, TypeId);
                });
                // A null reply gets the generic try-again text, while a failed status shows the
                // server's own message.
                if (refreshOk != null)
                {
                    if (refreshOk.PostStatus)
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        var Popup = new RefreshAndComplaintSuccess(resourceManager.GetString("Label_Refresh_OK"), "");
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(Popup, true);
                        
                    }
                    else
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(refreshOk.PostMessage);
                    }
                }
                else
                {
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        private async void ChangeCDSNClicked(object sender, EventArgs e)
        {
            // Nothing is cleared unless the user answers Yes.
            var answer = await DisplayAlert("Change Account !", "Are you sure want to change the Account ?", "Yes", "No");
            if (answer == true)
            {
                // Removing these keys forgets the signed-in account, so the next login starts from
                // empty preferences.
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

                // These keys are set to empty or null rather than removed. SavePropertiesAsync
                // below persists that state.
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
                // Only the top popup is closed, and the pop is not awaited before saving
                // continues.
                if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                }
                await Application.Current.SavePropertiesAsync();
                // Clearing the database also removes the cached refresh types that the offline
                // branch of the loader reads.
                await App.Database.ClearDatabase();
                // Replacing MainPage discards the current navigation stack, so back cannot return
                // to this page.
                Application.Current.MainPage = new Login.LoginPageNew();
            }
        }
        protected override bool OnBackButtonPressed()
        {
                // An open popup takes the back press: it is closed and the press is consumed.
                // Without one, the default behaviour applies.
                if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                    return true;
                }
            return base.OnBackButtonPressed();
        }
    }
}
