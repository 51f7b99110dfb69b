/*
 * Shows a list of languages for choosing a pack language, and sends the user onward after a tap.
 * The constructors store the passed language list, and GetLanguage parses its JSON blob into
 * languagesList. OnSizeAllocated then sizes each item and binds the list to StackL. A tap finds
 * the item by language id, marks it and stores it in Application.Current.Properties. For inactive
 * users it then opens a package view; for active users it sends a LanguageSelection message and
 * closes the page. When offline, these routes depend on cached package details. The back image and
 * the hardware back key share one flag, and both use stored login details to choose between
 * opening MainPage and closing this modal.
 */
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Package;
using Talvitec.Views;
using Talvitec.Views.Popups;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.ViewPackage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Package
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalviTecCuartePacks : ContentPage
    {
        readonly PackagesAPIServices _packagesAPIServices;
        /// <summary>
        /// Last page width and height from OnSizeAllocated; setData derives item sizes from _width.
        /// </summary>
        public double _width;
        public double _height;
        /// <summary>
        /// Set once either back path starts, so a second tap or key press while the first is
        /// running does nothing.
        /// </summary>
        bool ISBackClicked;
        /// <summary>
        /// Stops Language_Tapped from starting again while a tap is still being handled; it is
        /// cleared on each exit path, including the catch.
        /// </summary>
        bool IsInBusyState = false;
        /// <summary>
        /// Chooses the tap route in Language_Tapped: true opens a package view, false reports the
        /// choice back and closes the page.
        /// </summary>
        public bool isInactiveUser;
        /// <summary>
        /// Leaves ProfileIcon and backButton as the XAML sets them; only the second constructor
        /// changes them.
        /// </summary>
        public TalviTecCuartePacks(LanguageListDto languages)
        {
            InitializeComponent();

            _packagesAPIServices = new PackagesAPIServices();
            languageListDto = languages;

            GetLanguage();
        }

        public TalviTecCuartePacks(LanguageListDto languages, bool IsInActiveUser)
        {
            InitializeComponent();

            // An inactive user gets the profile icon and no back button; any other user gets the
            // reverse.
            ProfileIcon.IsVisible = IsInActiveUser;
            backButton.IsVisible = !IsInActiveUser;
            isInactiveUser = IsInActiveUser;
            _packagesAPIServices = new PackagesAPIServices();
            languageListDto = languages;

            GetLanguage();
        }

        List<LanguagesDto> languageList = new List<LanguagesDto>();
        /// <summary>
        /// Field initializers run before the constructor body, so this empty instance is replaced
        /// by the constructor argument before GetLanguage runs.
        /// </summary>
        LanguageListDto languageListDto = new LanguageListDto();
        LanguagesDto obj = new LanguagesDto();
        ResourceManager resourceManager = new ResourceManager(typeof(Talvitec.Resource.Resources));
        /// <summary>
        /// Fills languagesList from the JSON in languageBlob only when PostStatus is true and the
        /// blob has text. A false status toasts the server's PostMessage, and a null list toasts
        /// the no-connection text. In every other case languagesList keeps whatever the passed
        /// object already held.
        /// </summary>
        public void GetLanguage()
        {
            languageList = new List<LanguagesDto>();
            if (languageListDto != null)
            {
                if (languageListDto.PostStatus)
                {
                    if (!string.IsNullOrEmpty(languageListDto.languageBlob))
                    {
                        languageListDto.languagesList = JsonConvert.DeserializeObject<List<LanguagesDto>>(languageListDto.languageBlob);
                    }
                }
                else
                {

                    DependencyService.Get<IMessage>().ToastMessage(languageListDto.PostMessage);
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Handles the on-screen back image; the button stays disabled for the whole run so the
        /// awaited database read can't be started twice.
        /// </summary>
        private async void ImageBackButton_Clicked(object e, EventArgs eventArgs)
        {
            backButton.IsEnabled = false;
            if (!ISBackClicked)
            {
                ISBackClicked = true;
                LoginDetailsOutputDto logindetails = new LoginDetailsOutputDto();
                logindetails = await App.Database.GetLoginDetails();
                if (logindetails != null)
                {
                    if (!string.IsNullOrEmpty(logindetails.CUST_STATUS))
                    {
                        // Only a permanently active subscriber with the pack, churn and market
                        // flags all at Disabled_False goes to a fresh MainPage; any other record,
                        // a missing status or no login row closes this modal instead.
                        if (logindetails.CUST_STATUS.Equals(((int)SubscriberStatustype.Permanent_Active).ToString()) && logindetails.IsPackDisabled == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           && logindetails.IsChurnPack == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           && logindetails.IsMarketPack == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           )
                        {
                            MainPage menuItem = new MainPage();
                            Navigation.PushModalAsync(menuItem);
                        }
                        else
                        {
                            Navigation.PopModalAsync(true);
                        }
                    }
                    else
                    {
                        Navigation.PopModalAsync(true);
                    }
                }
                else
                {
                    Navigation.PopModalAsync(true);
                }
            }
            backButton.IsEnabled = true;
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled so the platform doesn't pop the
        /// page itself; BackButtonPressed is started but not awaited, so this returns before its
        /// navigation happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        /// <summary>
        /// Same routing as ImageBackButton_Clicked, with a loading overlay shown around the
        /// database read; because both share ISBackClicked, whichever back path runs first is the
        /// only one that acts.
        /// </summary>
        public async Task BackButtonPressed()
        {
            if (!ISBackClicked)
            {
                ISBackClicked = true;
                // The overlay is turned on through Task.Run and awaited, so it is up before the
                // login lookup starts.
                await Task.Run(() => Common.ProgressBarLoader.SetBusyStateOn("Loading"));
                LoginDetailsOutputDto logindetails = new LoginDetailsOutputDto();
                logindetails = await App.Database.GetLoginDetails();
                if (logindetails != null)
                {
                    if (!string.IsNullOrEmpty(logindetails.CUST_STATUS))
                    {
                        if (logindetails.CUST_STATUS.Equals(((int)SubscriberStatustype.Permanent_Active).ToString()) && logindetails.IsPackDisabled == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           && logindetails.IsChurnPack == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           && logindetails.IsMarketPack == (int)Common.Common.ISPACKDISABLED.Disabled_False
                           )
                        {
                            MainPage menuItem = new MainPage();
                            Navigation.PushModalAsync(menuItem);
                        }
                        else
                        {
                            Navigation.PopModalAsync(true);
                        }
                    }
                    else
                    {
                        Navigation.PopModalAsync(true);
                    }
                }
                else
                {
                    Navigation.PopModalAsync(true);
                }
                Common.ProgressBarLoader.SetBusyStateOff();
            }
               
        }

        /// <summary>
        /// Handles a tap on a language frame; the tapped item comes from the frame's
        /// BindingContext, which the list bound to StackL supplies.
        /// </summary>
        private async void Language_Tapped(object sender, EventArgs e)
        {
            try
            {
                if(IsInBusyState == false)
                {
                    IsInBusyState = true;
                    await Task.Run(() => Common.ProgressBarLoader.SetBusyStateOn("Loading"));
                    var button = (Frame)sender;
                    obj = (LanguagesDto)button.BindingContext;
                    int index = -1;
                    // Linear search by ILANGUAGEID: with ids 3, 5, 7 and a tap on 5, index becomes
                    // 1. A null languagesList throws here and ends in the catch.
                    for (int i = 0; i < languageListDto.languagesList.Count; i++)
                    {
                        if (obj.ILANGUAGEID == languageListDto.languagesList[i].ILANGUAGEID)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        #region "Code to mark Slelected in the layout"
                        // Marks only the tapped entry as selected and clears the rest, then puts
                        // obj back at its own index so the list holds the exact instance the frame
                        // is bound to.
                        for (int i = 0; i < languageListDto.languagesList.Count; i++)
                        {
                            if(i == index)
                            {
                                obj.IsSelected = true;
                            }
                            else
                            {
                                languageListDto.languagesList[i].IsSelected = false;
                            }
                        }

                        languageListDto.languagesList.RemoveAt(index);
                        languageListDto.languagesList.Insert(index, obj);
                        #endregion
                        // Clearing the context before setting it again makes the bindings re-read
                        // the same object; assigning the same instance alone would not notify
                        // them.
                        StackL.BindingContext = null;
                        StackL.BindingContext = languageListDto;
                        obj.IsSelected = true;
                        // Stores the chosen language for other pages and clears the package keys,
                        // so later readers don't see packages left from a previous choice.
                        Application.Current.Properties["PackageObject"] = obj;
                        Application.Current.Properties["PackageList"] = null;
                        Application.Current.Properties["Package1"] = null;
                        Application.Current.Properties["Package2"] = null;
                        // Online, the route depends only on isInactiveUser; offline, the same
                        // routes are taken only if cached package details exist in the local
                        // database.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            if (isInactiveUser)
                            {
                                ViewPackage package = new ViewPackage(obj.ILANGUAGEID, obj.VLANGUAGENAME, obj.VLanguageImage);
                                #region "Mark Langugae as selectd in inactive user"
                                // Clears every IsSelected, including obj's since obj sits at
                                // index, so the list is rebound with no item marked before
                                // leaving.
                                for (int i = 0; i < languageListDto.languagesList.Count; i++)
                                {
                                    languageListDto.languagesList[i].IsSelected = false;
                                }
                                languageListDto.languagesList.RemoveAt(index);
                                languageListDto.languagesList.Insert(index, obj);
                                #endregion
                                StackL.BindingContext = null;
                                StackL.BindingContext = languageListDto;
                                // Reset before awaiting the LandingPage push so taps work again
                                // once the push starts; the reset at the end of the method runs
                                // again after the push completes.
                                IsInBusyState = false;
                                LandingPage landingpage = new LandingPage(package);

                                await Navigation.PushModalAsync(landingpage);                                
                            }
                            else
                            {
                                // Active users report the choice with a LanguageSelection message
                                // carrying obj, sent from the App instance, and this page then
                                // closes.
                                MessagingCenter.Send<App, LanguagesDto>((App)Application.Current, "LanguageSelection", obj);

                                #region "Mark Langugae as selectd in ative user"
                                for (int i = 0; i < languageListDto.languagesList.Count; i++)
                                {
                                    languageListDto.languagesList[i].IsSelected = false;
                                }
                                languageListDto.languagesList.RemoveAt(index);
                                languageListDto.languagesList.Insert(index, obj);
                                #endregion
                                StackL.BindingContext = null;
                                StackL.BindingContext = languageListDto;
                                await Navigation.PopModalAsync(true);
                                
                            }
                        }
                        else
                        {
                            // The cached package details only decide whether the offline route may
                            // continue; their content is not read here.
                            PackDetailsListDto packageList = new PackDetailsListDto();
                            packageList = await App.Database.GetPackageDetails();
                            if (packageList != null)
                            {
                                if (isInactiveUser)
                                {
                                    // Offline, the inactive user gets the ViewPackage page pushed
                                    // directly, without the LandingPage wrapper used online.
                                    ViewPackage package = new ViewPackage(obj.ILANGUAGEID, obj.VLANGUAGENAME, obj.VLanguageImage);
                                    #region "Mark Langugae as selectd in inactive user"
                                    for (int i = 0; i < languageListDto.languagesList.Count; i++)
                                    {
                                        languageListDto.languagesList[i].IsSelected = false;
                                    }
                                    languageListDto.languagesList.RemoveAt(index);
                                    languageListDto.languagesList.Insert(index, obj);
                                    #endregion
                                    StackL.BindingContext = null;
                                    StackL.BindingContext = languageListDto;
                                    await Navigation.PushModalAsync(package);                                    
                                }
                                else
                                {
                                    MessagingCenter.Send<App, LanguagesDto>((App)Application.Current, "LanguageSelection", obj);

                                    #region "Mark Langugae as selectd in ative user"
                                    for (int i = 0; i < languageListDto.languagesList.Count; i++)
                                    {
                                        languageListDto.languagesList[i].IsSelected = false;
                                    }
                                    languageListDto.languagesList.RemoveAt(index);
                                    languageListDto.languagesList.Insert(index, obj);
                                    #endregion
                                    StackL.BindingContext = null;
                                    StackL.BindingContext = languageListDto;
                                    await Navigation.PopModalAsync(true);
                                    
                                }
                            }
                            else
                            {
                                // No cached packages: the selection is undone and a no-connection
                                // toast is shown while the page stays open.
                                obj.IsSelected = false;
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                            }
                        }
                        Common.ProgressBarLoader.SetBusyStateOff();
                    }
                    else
                    {
                        // An id that matches nothing in the list hides the overlay, asks the user
                        // to try again and closes this page.
                        Common.ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        await Navigation.PopModalAsync(true);                        
                    }
                    IsInBusyState = false;
                }
            }
            catch (Exception)
            {
                // Any exception in the tap, from a null list to a failed navigation, resets the
                // guard and overlay so the page can be used again.
                IsInBusyState = false;
                Common.ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Runs on each layout pass, so item sizes follow rotation and resizes.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            _width = width;
            _height = height;

            setData();
        }

        private async void ViewProfile_Tapped(object sender, EventArgs e)
        {
            ProfileIcon.IsEnabled = false;
            // An empty default means no stored value; in that case the password popup opens
            // instead of the profile.
            string hassPasswordCheck = Preferences.Get("passwordExist","");
            if (string.IsNullOrEmpty(hassPasswordCheck))
            {
                PopupNavigation.Instance.PushAsync(new PasswordPopupPage(), true);
            }
            else if (hassPasswordCheck.Equals(resourceManager.GetString("passwordExist")))
            {
                // Only a stored value equal to the passwordExist resource string opens the
                // profile, bound to the stored login details; any other value just re-enables the
                // icon.
                LoginDetailsOutputDto logindetails = new LoginDetailsOutputDto();
                logindetails = await App.Database.GetLoginDetails();

                Profile profilepage = new Profile();
                profilepage.BindingContext = logindetails;
                await Navigation.PushModalAsync(profilepage);
            }
            ProfileIcon.IsEnabled = true;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously; the unawaited call in OnSizeAllocated still
        /// finishes sizing before returning.
        /// </summary>
        private async Task setData()
        {

            foreach (var datas in languageListDto.languagesList)
            {
                // Two columns with 30 units of margin: a width of 400 gives (400 - 30) / 2 = 185,
                // and 401 also gives 185 because the long division drops the remainder. Height is
                // fixed at 70.
                datas.WidthValue = Convert.ToInt64(_width - 30) / 2;
                datas.HeightValue = 70;
            }

            // The language frames, and so Language_Tapped, read their items from this binding.
            StackL.BindingContext = languageListDto;
        }
    }
}
