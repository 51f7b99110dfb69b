/*
 * A modal popup shows a title, a message and an image. Its OK button picks one of four actions by
 * matching the shown text against localized resource strings: open a stored store URL for an
 * update, push a packs page built from the server or the local database, or message the app to
 * navigate to packages. A static guard blocks a second click while one is still running. After the
 * iOS update link, the popup pushes MainPage once when it disappears. Hardware back also pushes
 * MainPage, and taps outside the popup are ignored.
 */
using Rg.Plugins.Popup.Pages;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Package;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InActiveAndForceUpdatePopup : PopupPage
    {
        #region Private members

        /// <summary>
        /// Looks up localized strings by key from the embedded Resources set. The OK handler
        /// compares these lookups with the Title and Message text, so a branch runs only when the
        /// texts given to the three-argument constructor match the current culture's values
        /// exactly.
        /// </summary>
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Only the iOS update branch sets this to true. OnDisappearing and OnAppearing each clear
        /// it when they act on it, so it triggers the MainPage push at most once.
        /// </summary>
        private bool iosNavigateToLinkPage;
        private readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Because this is static, the guard is shared by every instance of this popup. A running
        /// click on one instance blocks clicks on all others until the handler finishes or throws.
        /// </summary>
        private static bool IsButtonClicked;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor for Forceupdate Popup.
        /// </summary>
        public InActiveAndForceUpdatePopup()
        {
            InitializeComponent();
            _packagesAPIServices = new PackagesAPIServices();
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Constructor for InActiveAndForceUpdatePopup.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="sourceName"></param>
        public InActiveAndForceUpdatePopup(string title, string message, string sourceName)
        {
            InitializeComponent();
            // Records in preferences, as the string "true" rather than a bool, that this popup was
            // shown.
            Preferences.Set("IsForceUpdateBackButtonpressPopupShow", "true");
            Title.Text = title;
            Message.Text = message;
            // Xamarin.Forms converts the string to an image source implicitly.
            ImageName.Source = sourceName;
            _packagesAPIServices = new PackagesAPIServices();
            ProgressBarLoader.SetBusyStateOff();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Event that handles the ok button functionality when the ok button is clicked.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="eventArgs"></param>
        private async void OkButton_ClickEvent(object e, EventArgs eventArgs)
        {
            try
            {
                // Guards against re-entry: a tap while the awaits below are pending does nothing.
                if (!IsButtonClicked)
                {
                    IsButtonClicked = true;
                    // Set when a branch has already scheduled a pop of this popup, so the fallback
                    // pop near the end does not pop a second time.
                    bool popQueued = false;
                    // The branch is chosen by exact text. If Title holds the Update_VersionWarning
                    // string and Message holds Update_Version, the update path runs. Any other
                    // pairing falls through to the else.
                    if (Title.Text.Equals(resourceManager.GetString("Update_VersionWarning")) && Message.Text.Equals(resourceManager.GetString("Update_Version")))
                    {
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            // The default is an empty string, so if "playstoreurl" was never
                            // stored, new Uri("") throws a format exception and the catch resets
                            // the guard.
                            string url = Preferences.Get("playstoreurl", "");
                            // Nothing in this branch pops the popup, so popQueued stays false and
                            // the fallback pop below closes it.
                            Preferences.Set("ISUpdatePage", "true");
                            Device.OpenUri(new Uri(url));
                        }
                        else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            // When this popup is later popped, including by the fallback pop
                            // below, OnDisappearing sees this flag and pushes MainPage.
                            iosNavigateToLinkPage = true;
                            Device.OpenUri(new Uri(Preferences.Get("appstoreurl", "")));
                        }
                    }
                    else
                    {
                        if (Title.Text.Equals(resourceManager.GetString("InActiveWarning")) && Message.Text.Equals(resourceManager.GetString("InActiveUser")))
                        {

                            // Clears the flag so that popping this popup below does not trigger
                            // the MainPage push in OnDisappearing.
                            iosNavigateToLinkPage = false;

                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });
                            // Starts as an empty list, so the packs page gets a non-null object on
                            // the online path.
                            LanguageListDto response = new LanguageListDto();
                            // When online, the language list is fetched from the API. When
                            // offline, cached packs are read from the local database, and the
                            // packs page opens only if that read returns non-null.
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                await Task.Run(async () =>
                                {
                                    response = await _packagesAPIServices.GetLanguagesList();
                                });
                                TalviTecCuartePacks packPage = new TalviTecCuartePacks(response, true);
                                // The packs page is pushed before the popup is popped. The pop is
                                // not awaited, so the handler carries on at once.
                                await Navigation.PushModalAsync(packPage);
                                popQueued = true;
                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

                            }
                            else
                            {
                                await Task.Run(async () =>
                                {
                                    response = await App.Database.GetPacksDetailsAsync();
                                });
                                if (response != null)
                                {
                                    TalviTecCuartePacks packPage = new TalviTecCuartePacks(response, true);
                                    await Navigation.PushModalAsync(packPage);
                                    popQueued = true;
                                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                else
                                {
                                    // With no network and no cached packs, only a toast is shown.
                                    // popQueued stays false, so the fallback below closes the
                                    // popup.
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                }
                            }
                            ProgressBarLoader.SetBusyStateOff();

                        }
                        else if (Title.Text.Equals(resourceManager.GetString("OfferPack")) && Message.Text.Equals(resourceManager.GetString("ActiveOfferPack")))
                        {
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });
                            // This whole body runs on a worker thread, so messaging and popping
                            // are sent back to the main thread with BeginInvokeOnMainThread.
                            await Task.Run(async () =>
                            {
                                LanguageListDto response = new LanguageListDto();
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    // The returned list is not kept. Once the call completes, the
                                    // app is told to navigate to packages.
                                    await _packagesAPIServices.GetLanguagesList();
                                    // popQueued is set on the worker thread, and the awaited
                                    // Task.Run completes before the fallback check reads it, so
                                    // the check sees the new value.
                                    popQueued = true;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Subscribers to "NavToPackages" on the App instance
                                        // handle the navigation, and this popup then closes
                                        // itself.
                                        MessagingCenter.Send((App)Application.Current, "NavToPackages");
                                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    });
                                }
                                else
                                {
                                    LanguageListDto packsResponse = await App.Database.GetPacksDetailsAsync();
                                    if (packsResponse != null)
                                    {
                                        popQueued = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send((App)Application.Current, "NavToPackages");
                                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                        });
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                    }
                                }
                                ProgressBarLoader.SetBusyStateOff();
                            });

                        }
                        else if (Title.Text.Equals(resourceManager.GetString("InActiveWarning")) && Message.Text.Equals(resourceManager.GetString("InactiveOldPack")))
                        {
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });
                            await Task.Run(async () =>
                            {
                                LanguageListDto response = new LanguageListDto();
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    await _packagesAPIServices.GetLanguagesList();
                                    popQueued = true;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenter.Send((App)Application.Current, "NavToPackages");
                                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    });
                                }
                                else
                                {
                                    LanguageListDto packsResponse = await App.Database.GetPacksDetailsAsync();
                                    if (packsResponse != null)
                                    {
                                        popQueued = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send((App)Application.Current, "NavToPackages");
                                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                        });
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                    }
                                }
                                ProgressBarLoader.SetBusyStateOff();
                            });
                        }
                    }

                    // A final pop runs on every path that has not already popped this popup,
                    // including the toast-only paths and any non-matching title. It may remove
                    // whatever popup is on top of the stack.
                    if (!popQueued && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    }
                    // The guard is released only after every await above has finished, so it
                    // covers the whole click.
                    IsButtonClicked = false;
                }
            }
            catch
            {
                // Any exception resets the guard so the button works again. The error is
                // swallowed, and the busy state is turned off.
                IsButtonClicked = false;
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// Handles the hardware back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButton_Clicked();
            // Returning true marks the back press as handled, so it does not close the popup.
            // MainPage is pushed modally instead.
            return true;
        }

        /// <summary>
        /// Back button functionality.
        /// </summary>
        private async void BackButton_Clicked()
        {
            // A new MainPage is created on each call and pushed on top of the current modal stack.
            MainPage loginPage = new MainPage();
            await Navigation.PushModalAsync(loginPage);

        }

        /// <summary>
        /// On-Touch click event off.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        /// <summary>
        /// base.OnAppearing runs only when the flag is set. The flag is then cleared, so the
        /// OnDisappearing push will not follow.
        /// </summary>
        protected override void OnAppearing()
        {
            if (iosNavigateToLinkPage)
            {
                iosNavigateToLinkPage = false;
                base.OnAppearing();
            }
        }
        /// <summary>
        /// Event that helps to identify wheather the nanigation event is completed or not. 
        /// </summary>
        protected override void OnDisappearing()
        {
            // Uses the flag once: after the iOS update link path, the next disappearance pushes
            // MainPage, and other disappearances do nothing.
            if (iosNavigateToLinkPage)
            {
                iosNavigateToLinkPage = false;
                this.BackButton_Clicked();
            }
        }

        #endregion
    }
}
