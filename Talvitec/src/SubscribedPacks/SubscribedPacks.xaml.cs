/*
 * Shows the user's subscribed add-ons in three expandable lists (operator bouquets, broadcaster
 * bouquets and à-la-carte channels). The data comes from the packages API when the device is
 * online and from the local database when it is not. Both constructors set the item templates,
 * create the API services, update the cart badge and start the asynchronous GetUserSubscribedPacks
 * load. That load deserializes three JSON strings, marks each item's validity, fills the lists and
 * count labels, and then expands one section. The second constructor puts the page in unsubscribe
 * mode, which changes loading, which section is expanded, the deletion toast and back navigation;
 * tapping a broadcaster item opens a detail page built from a copy of it.
 */
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace Talvitec.SubscribedPacks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribedPacks : ContentPage
    {
        /// <summary>
        /// Resource manager
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Add Ons datails list
        /// </summary>
        AddOnDetailsListDto addOnDetailsList = new AddOnDetailsListDto();        

        /// <summary>
        /// Subscribed packs Details
        /// </summary>
        public ObservableCollection<AddOnDetail> AddOnDetails { get; set; }

        /// <summary>
        /// Talvitec Bouque tlist
        /// </summary>
        public ObservableCollection<AddOnDetail> TalvitecBouqsList = new ObservableCollection<AddOnDetail>();

        /// <summary>
        /// Broadcaster Bouques list
        /// </summary>
        public ObservableCollection<AddOnDetail> BroadcasterBouqsList = new ObservableCollection<AddOnDetail>();

        /// <summary>
        /// Alacarte list
        /// </summary>
        public ObservableCollection<ChannelDetail> AlacarteList = new ObservableCollection<ChannelDetail>();

        /// <summary>
        /// Core package Network Packages dto
        /// </summary>
        NetworkPackagesDto NetworkPackages = new NetworkPackagesDto();        

        /// <summary>
        /// A cartlist
        /// </summary>
        public List<ShoppingCart> cartlist = new List<ShoppingCart>();

        /// <summary>
        /// To get set in Binded Class
        /// </summary>
        string smartCard = Preferences.Get("smartcard", "");
        string Poid = "";

        /// <summary>
        /// Is in busy state
        /// </summary>
        private bool IsInBusyState;

        /// <summary>
        /// Is move 
        /// </summary>
        private bool IsMove;

        /// <summary>
        /// The count
        /// </summary>
        private long count;
        /// <summary>
        /// Per-section item counts, set only by GetUserSubscribedPacks when a section has items.
        /// After loading, they decide which section is expanded first.
        /// </summary>
        private long TalvitecBouquetscount;
        private long BroadcasterBouquetscount;
        private long BroadcasterAlacartecount;
        /// <summary>
        /// The IsRepeatButtonClicked
        /// </summary>
        private bool IsRepeatButtonClicked;

        /// <summary>
        /// Expand/collapse states
        /// </summary>
        private bool TalvitecBouquetsStackExpandCollapse;
        /// <summary>
        /// Set to true when the load expands the matching section.
        /// </summary>
        private bool BroadCasterBouquetsStackExpandCollapse;
        private bool AlacarteStackExpandCollapse;


        /// <summary>
        /// LoginService
        /// </summary>
        private readonly LoginAPIServices _loginAPIServices;

        /// <summary>
        /// PackagesService
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIService;

        /// <summary>
        /// True only when the second constructor is called with IsEnable true. It switches loading
        /// to the Android loader path, section expansion to ExpandUnsubscribedList, the deletion
        /// toast, and back navigation to the close-two-pages path.
        /// </summary>
        bool IsUnsubscribedChannel = false;


        /// <summary>
        /// Stays empty with the parameterless constructor. ExpandUnsubscribedList compares it with
        /// "TalvitecBouquetsAddons", "BroadCasterBouquetsAddons" and "AlacarteAddons", and any
        /// other value expands no section.
        /// </summary>
        string addOnsType = "";

        /// <summary>
        /// Subscribed Packs
        /// </summary>
        public SubscribedPacks()
        {
            InitializeComponent();
            // Templates are assigned before the load starts, so every item the load supplies is
            // rendered with them.
            TalvitecBouquestlist.ItemTemplate = new DataTemplate(CreateSubscribedPackCell);
            BroadcasterPacksList.ItemTemplate = CreateBroadcasterPackTemplate();
            AlacartePacksList.ItemTemplate = new DataTemplate(new ei { root = this }.LoadDataTemplate);
            _loginAPIServices = new LoginAPIServices();
            _packagesAPIService = new PackagesAPIServices();            
            SetCartBadge();
            // GetUserSubscribedPacks is async void, so the constructor returns before the data
            // arrives and the lists fill in later. With the default false argument the load never
            // turns the busy loader off.
            GetUserSubscribedPacks();
        }

        /// <summary>
        /// Subscribed Packs
        /// </summary>
        public SubscribedPacks(bool IsEnable, string AddOnsType)
        {
            InitializeComponent();
            TalvitecBouquestlist.ItemTemplate = new DataTemplate(CreateSubscribedPackCell);
            BroadcasterPacksList.ItemTemplate = CreateBroadcasterPackTemplate();
            AlacartePacksList.ItemTemplate = new DataTemplate(new ei { root = this }.LoadDataTemplate);
            addOnsType = AddOnsType;            
            _loginAPIServices = new LoginAPIServices();
            _packagesAPIService = new PackagesAPIServices();            
            SetCartBadge();
            IsUnsubscribedChannel = IsEnable;
            // Passing true makes the load turn the busy loader off when it finishes; the loader is
            // turned on only in the Android unsubscribe branch of the load.
            GetUserSubscribedPacks(true);

            // The "PopBack" message, sent by the back handlers below, closes the modal page under
            // this one (the list from before the unsubscribe), once.
            MessagingCenter.Subscribe<App>(this, "PopBack", (sender) => {
                MessagingCenter.Unsubscribe<App>(this, "PopBack");
                Application.Current.MainPage.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// On Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only when this flag is set are the badge and lists rebuilt on reappearing. The tap
            // handler clears it before opening a detail page.
            if (IsRepeatButtonClicked)
            {
                SetCartBadge();
                refreshAlllist();
            }

            // On iOS the deletion toast is shown on every appearance while in unsubscribe mode. On
            // Android it is shown once, from ExpandUnsubscribedList, after loading.
            if(Device.RuntimePlatform == Device.iOS)
            {
                if (IsUnsubscribedChannel)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("UnsubscribedDeletion"));
                }
            }
        }

        /// <summary>
        /// Subscribed packs
        /// </summary>
        public async void GetUserSubscribedPacks(bool IsLoaderEnabled = false)
        {
            /// <summary>
            /// Login details data.
            /// </summary>
            var LoginOutPutData = await App.Database.GetLoginDetails();
            var output = LoginOutPutData;
            // Only the online path calls the API. Offline, the add-on details cached in the local
            // database are used instead.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                if (IsUnsubscribedChannel)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // Android in unsubscribe mode: the loader is turned on and the API call
                        // runs on the thread pool. addOnDetailsList is assigned inside that task,
                        // and the task is awaited, so the code below sees the result.
                        await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                        await Task.Run(async () =>
                        {
                            /// <summary>
                            /// Package details.
                            /// </summary>
                            var result = await _packagesAPIService.GetUserSubscribedPacksDetails(output.CUST_ACCOUNT_ADDON);
                            addOnDetailsList = result;
                        });
                    }
                    else
                    {
                        /// <summary>
                        /// Package details.
                        /// </summary>
                        var result = await _packagesAPIService.GetUserSubscribedPacksDetails(output.CUST_ACCOUNT_ADDON);
                        addOnDetailsList = result;
                    }
                }
                else
                {
                    /// <summary>
                    /// Package details.
                    /// </summary>
                    var result = await _packagesAPIService.GetUserSubscribedPacksDetails(output.CUST_ACCOUNT_ADDON);
                    addOnDetailsList = result;
                }
            }
                else
                {
                    // No internet: the cached subscription details are read, so the page can still
                    // show the last known packs.
                    addOnDetailsList = await App.Database.GetAddonSubscribedDetails();
                }

            // A null result, from either source, goes to the final else: every list is hidden and
            // the no-internet toast is shown.
            if (addOnDetailsList != null)
            {
                // When the details say there is no subscribed pack, all three no-data labels are
                // shown and the NoInternetConnection resource string is toasted.
                if (addOnDetailsList.IsSubscribedPack)
                {
                    // A false PostStatus goes to the branch that hides every list and every
                    // no-data label and toasts the server's PostMessage.
                    if (addOnDetailsList.PostStatus == true)
                    {
                        // A null or empty JSON string skips deserializing and shows the section's
                        // no-data label.
                        if (!string.IsNullOrEmpty(addOnDetailsList.TalvitecBouqJsonString))
                        {
                            TalvitecBouqsList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<AddOnDetail>>(addOnDetailsList.TalvitecBouqJsonString);
                            if (TalvitecBouqsList != null && TalvitecBouqsList.Count > 0)
                            {
                                foreach (var pack in TalvitecBouqsList)
                                {
                                    // Each unflagged entry overwrites Date, so with several such
                                    // entries the last one wins. A flagged entry only sets Message
                                    // to the localized expired label and leaves Date alone.
                                    if (pack.PacksNamesList != null && pack.PacksNamesList.Count > 0)
                                    {
                                        foreach (var packdata in pack.PacksNamesList)
                                        {
                                            if (packdata.flagdata == false)
                                            {
                                                // With startDateFormat S, startYear A, endDateFormat
                                                // E and endYear B, Date becomes the localized
                                                // Validity word followed by "S-A - E-B".
                                                pack.Date = resourceManager.GetString("Validity") + " " + packdata.startDateFormat + "-" + packdata.startYear + " - " + packdata.endDateFormat + "-" + packdata.endYear;
                                                pack.IsUnSubscribed = true;
                                                pack.IsNotSelected = false;
                                                pack.IsSelected = false;
                                            }
                                            else
                                            {
                                                pack.Message = resourceManager.GetString("Label_Expired");
                                            }
                                        }
                                    }
                                }

                                foreach (AddOnDetail fc in TalvitecBouqsList)
                                {
                                    // Expiry is derived from Date alone. An item that no unflagged
                                    // entry touched keeps its deserialized Date, so it is expired
                                    // when that Date is empty. An item with both flagged and
                                    // unflagged entries ends with the expired Message yet IsValid
                                    // true.
                                    fc.IsExpired = string.IsNullOrEmpty(fc.Date);
                                    fc.IsValid = string.IsNullOrEmpty(fc.Date) ? false : true; ;
                                }

                                // The list is given a copy, so later changes to TalvitecBouqsList
                                // do not reach the shown items.
                                TalvitecBouquestlist.ItemsSource = new ObservableCollection<AddOnDetail>(TalvitecBouqsList);
                                // This count, not the list view, is what the expansion logic at
                                // the end of the load checks.
                                TalvitecBouquetscount = TalvitecBouqsList.Count;
                                // The suffix is fixed English text, so 3 items show as "3
                                // Packages".
                                TalvitecBouquetsCount.Text = TalvitecBouqsList.Count.ToString() + " Packages";
                            }
                            else
                            {
                                SunBouquetsNOData.IsVisible = true;
                                TalvitecBouquestlist.IsVisible = false;
                            }
                        }
                        else
                        {
                            SunBouquetsNOData.IsVisible = true;
                            TalvitecBouquestlist.IsVisible = false;
                        }

                        if (!string.IsNullOrEmpty(addOnDetailsList.AddonJsonString))
                        {
                            // Clear empties only the previous field collection. The list view
                            // shows its own copy, so it is untouched until ItemsSource is
                            // reassigned below.
                            BroadcasterBouqsList.Clear();
                            // DeserializeObject returns null for the JSON literal null; the check
                            // below sends that case to the no-data label.
                            BroadcasterBouqsList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<AddOnDetail>>(addOnDetailsList.AddonJsonString);
                            if (BroadcasterBouqsList != null && BroadcasterBouqsList.Count > 0)
                            {
                                foreach (var pack in BroadcasterBouqsList)
                                {
                                    if (pack.PacksNamesList != null && pack.PacksNamesList.Count > 0)
                                    {
                                        foreach (var packdata in pack.PacksNamesList)
                                        {
                                            if (packdata.flagdata == false)
                                            {
                                                // Same validity text as for the operator bouquets,
                                                // with the last unflagged entry winning.
                                                pack.Date = resourceManager.GetString("Validity") + " " + packdata.startDateFormat + "-" + packdata.startYear + " - " + packdata.endDateFormat + "-" + packdata.endYear;
                                                pack.IsUnSubscribed = true;
                                                pack.IsNotSelected = false;
                                                pack.IsSelected = false;
                                            }
                                            else
                                            {
                                                pack.Message = resourceManager.GetString("Label_Expired");
                                            }
                                        }
                                    }
                                }

                                // As for the operator bouquets, an empty Date means expired and a
                                // non-empty Date means valid.
                                foreach (AddOnDetail bc in BroadcasterBouqsList)
                                {
                                    bc.IsExpired = string.IsNullOrEmpty(bc.Date);
                                    bc.IsValid = string.IsNullOrEmpty(bc.Date) ? false : true; ;
                                }

                                BroadcasterPacksList.ItemsSource = new ObservableCollection<AddOnDetail>(BroadcasterBouqsList);
                                BroadcasterBouquetscount = BroadcasterBouqsList.Count;
                                // For example, 2 broadcaster packs give the label "2 Packages".
                                BroadcasterBouquetsCount.Text = BroadcasterBouqsList.Count.ToString() + " Packages";
                            }
                            else
                            {
                                BouquetsNOData.IsVisible = true;
                                BroadcasterPacksList.IsVisible = false;
                            }
                        }
                        else
                        {
                            BouquetsNOData.IsVisible = true;
                            BroadcasterPacksList.IsVisible = false;
                        }

                        if (!string.IsNullOrEmpty(addOnDetailsList.AlacarteJsonString))
                        {
                            AlacarteList.Clear();
                            // À-la-carte items are ChannelDetail rather than AddOnDetail, but they
                            // go through the same validity marking.
                            AlacarteList = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<ChannelDetail>>(addOnDetailsList.AlacarteJsonString);
                            if (AlacarteList != null && AlacarteList.Count > 0)
                            {
                                foreach (var channel in AlacarteList)
                                {
                                    if (channel.PacksNamesList != null && channel.PacksNamesList.Count > 0)
                                    {
                                        foreach (var packdata in channel.PacksNamesList)
                                        {
                                            if (packdata.flagdata == false)
                                            {
                                                channel.Date = resourceManager.GetString("Validity") + " " + packdata.startDateFormat + "-" + packdata.startYear + " - " + packdata.endDateFormat + "-" + packdata.endYear;
                                                channel.IsUnSubscribed = true;
                                                channel.IsNotSelected = false;
                                                channel.IsSelected = false;
                                            }
                                            else
                                            {
                                                channel.Message = resourceManager.GetString("Label_Expired");
                                            }
                                        }
                                    }
                                }
                                foreach (ChannelDetail ac in AlacarteList)
                                {
                                    ac.IsExpired = string.IsNullOrEmpty(ac.Date);
                                    // Same Date-based expiry rule as the two bouquet sections.
                                    ac.IsValid = string.IsNullOrEmpty(ac.Date) ? false : true;
                                }
                                AlacartePacksList.ItemsSource = new ObservableCollection<ChannelDetail>(AlacarteList);
                                BroadcasterAlacartecount = AlacarteList.Count;

                                // The suffix here is " Channels", so 5 items show as "5 Channels".
                                BroadcasterAlacarteCount.Text = AlacarteList.Count.ToString() + " Channels"; 
                            }
                            else
                            {
                                AlacarteNOData.IsVisible = true;
                                AlacartePacksList.IsVisible = false;
                            }
                        }
                        else
                        {
                            AlacarteNOData.IsVisible = true;
                            AlacartePacksList.IsVisible = false;
                        }
                    }
                    else
                    {
                        // Server rejected the request: lists and no-data labels are all hidden, so
                        // only the toast explains the empty page.
                        SunBouquetsNOData.IsVisible = false;
                        AlacartePacksList.IsVisible = false;
                        BouquetsNOData.IsVisible = false;
                        AlacarteNOData.IsVisible = false;
                        TalvitecBouquestlist.IsVisible = false;
                        BroadcasterPacksList.IsVisible = false;
                        DependencyService.Get<IMessage>().ToastMessage(addOnDetailsList.PostMessage);
                    }
                }
                else
                {
                    // No subscribed pack: every section shows its no-data label and no list.
                    SunBouquetsNOData.IsVisible = true;
                    AlacartePacksList.IsVisible = false;
                    BouquetsNOData.IsVisible = true;
                    AlacarteNOData.IsVisible = true;
                    TalvitecBouquestlist.IsVisible = false;
                    BroadcasterPacksList.IsVisible = false;
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            else
            {
                // Null details: every section shows its no-data label, the same as the
                // no-subscription case.
                SunBouquetsNOData.IsVisible = true;
                AlacartePacksList.IsVisible = false;
                BouquetsNOData.IsVisible = true;
                AlacarteNOData.IsVisible = true;
                TalvitecBouquestlist.IsVisible = false;
                BroadcasterPacksList.IsVisible = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            // Unsubscribe mode expands the section named by addOnsType. Otherwise the first
            // non-empty section, in the order operator, broadcaster, à-la-carte, is expanded. For
            // example, counts 0, 2 and 5 expand the broadcaster section, show its minus button and
            // hide the other two no-data labels.
            if (IsUnsubscribedChannel)
             {
                ExpandUnsubscribedList();
            }
            else if (TalvitecBouquetscount > 0)
            {
                // Hiding the other sections' no-data labels keeps only the expanded section's
                // content visible.
                AlacarteNOData.IsVisible = false;
                BouquetsNOData.IsVisible = false;                
                TalvitecBouquetsPlusButton.IsVisible = false;
                TalvitecBouquetsMinusButton.IsVisible = true;
                TalvitecBouquestlist.IsVisible = true;
                TalvitecBouquetsStackExpandCollapse = true;
            }
            else if (BroadcasterBouquetscount > 0)
            {
                SunBouquetsNOData.IsVisible = false;
                AlacarteNOData.IsVisible = false;
                BroadcasterBouquetsPlusButton.IsVisible = false;
                BroadcasterBouquetsMinusButton.IsVisible = true;
                BroadcasterPacksList.IsVisible = true;
                BroadCasterBouquetsStackExpandCollapse = true;
            }
            else if (BroadcasterAlacartecount > 0)
            {
                SunBouquetsNOData.IsVisible = false;
                BouquetsNOData.IsVisible = false;
                AlacartePlusButton.IsVisible = false;
                AlacarteMinusButton.IsVisible = true;
                AlacartePacksList.IsVisible = true;
                AlacarteStackExpandCollapse = true;
            }

            // The loader is only turned off when the caller asked; the parameterless constructor's
            // load leaves it as it is.
            if (IsLoaderEnabled)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }

        /// <summary>
        /// Expands a section only when its count is above zero and addOnsType names it. If the
        /// named section is empty, nothing is expanded and no toast appears.
        /// </summary>
        public void ExpandUnsubscribedList()
        {
            if (TalvitecBouquetscount > 0 && addOnsType.Equals("TalvitecBouquetsAddons"))

            {
                AlacarteNOData.IsVisible = false;
                BouquetsNOData.IsVisible = false;
                TalvitecBouquetsPlusButton.IsVisible = false;
                TalvitecBouquetsMinusButton.IsVisible = true;
                TalvitecBouquestlist.IsVisible = true;
                TalvitecBouquetsStackExpandCollapse = true;

                // The Android deletion toast comes after loading, here; the iOS toast comes from
                // OnAppearing.
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("UnsubscribedDeletion"));
                }
            }
            else if (BroadcasterBouquetscount > 0 && addOnsType.Equals("BroadCasterBouquetsAddons"))

            {
                SunBouquetsNOData.IsVisible = false;
                AlacarteNOData.IsVisible = false;
                BroadcasterBouquetsPlusButton.IsVisible = false;
                BroadcasterBouquetsMinusButton.IsVisible = true;
                BroadcasterPacksList.IsVisible = true;
                BroadCasterBouquetsStackExpandCollapse = true;

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("UnsubscribedDeletion"));
                }
            }
            else if (BroadcasterAlacartecount > 0 && addOnsType.Equals("AlacarteAddons"))

            {
                SunBouquetsNOData.IsVisible = false;
                BouquetsNOData.IsVisible = false;
                AlacartePlusButton.IsVisible = false;
                AlacarteMinusButton.IsVisible = true;
                AlacartePacksList.IsVisible = true;
                AlacarteStackExpandCollapse = true;

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("UnsubscribedDeletion"));
                }               
            }
        }

        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // The button is disabled while the handler runs so a second tap cannot start another
            // navigation. It is enabled again afterwards.
            Back_Btn.IsEnabled = false;
            try
            {
                // Unsubscribe mode closes this modal page and sends "PopBack", which the second
                // constructor's handler answers by closing the next modal page as well.
                if (IsUnsubscribedChannel)
                {
                    Navigation.PopModalAsync();
                    MessagingCenter.Send((App)Application.Current, "PopBack");
                }
                else
                {
                    // Outside unsubscribe mode, the general back logic closes whichever popup,
                    // modal page or pushed page is on top.
                    BackButtonPressed();
                }
            }
            catch (Exception)
            {
                // If navigation throws, a fresh MainPage is pushed modally so the user is not left
                // stuck on this page.
                await Navigation.PushModalAsync(new MainPage());
            }
            Back_Btn.IsEnabled = true;
        }

        /// <summary>
        /// To Handle the backbutton in the mobile
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Same two paths as the on-screen back button, without the button disabling or the
            // MainPage fallback.
            if (IsUnsubscribedChannel)
            {
                Navigation.PopModalAsync();
                MessagingCenter.Send((App)Application.Current, "PopBack");
            }
            else
            {
                BackButtonPressed();
            }           
            // Returning true tells Xamarin.Forms the hardware back press is handled, so the
            // default pop does not run as well.
            return true;
        }

        /// <summary>
        /// Back Button pressed task.
        /// </summary>
        public async Task BackButtonPressed()
        {
            // Closes the topmost layer first: an open popup, then a modal page, then a pushed
            // page. If none exists, it pushes MainPage modally. For example, this page shown
            // modally with no popup open is closed with PopModalAsync.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                await PopupNavigation.PopAsync(true);
            }
            else if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
            else if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }

        private async void BroadcasterSpecificLanguageList_Tapped(object e, EventArgs eventArgs)
        {
            try
            {
                // Taps are ignored while a detail page is being opened, so repeated taps open only
                // one page.
                if (!IsInBusyState)
                {
                    IsInBusyState = true;
                    // Cleared so that returning from the detail page does not refresh the lists in
                    // OnAppearing unless the flag is set again.
                    IsRepeatButtonClicked = false;
                    await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));

                    // The sender must be a Frame whose binding context is an AddOnDetail; any
                    // other sender makes the cast throw, which the catch below handles.
                    var data = (AddOnDetail)((Frame)e).BindingContext;
                    // A fresh item is passed, not the list item, so the detail page cannot change
                    // what this page shows. The existing price becomes the new price and the
                    // selection and base-plan flags are cleared.
                    AddOnDetail newdata = new AddOnDetail() { PackageName = data.PackageName, PackageNewPrice = data.PackageExistPrice, AddonChannelCount = data.AddonChannelCount, Genres = data.Genres, ISBasePlan = false, IsNotSelected = false, IsSelected = false,Cycle =data.Cycle   };

                    // Unlike the load, this loop ignores flagdata: Date comes from the last entry
                    // in the list, expired or not.
                    if (data != null && data.PacksNamesList != null && data.PacksNamesList.Count > 0)
                    {
                        if (data.PacksNamesList.Count > 0 && data.PacksNamesList != null)
                        {
                            foreach (var packdata in data.PacksNamesList)
                            {
                                newdata.Date = resourceManager.GetString("Validity") + " " + packdata.startDateFormat + "-" + packdata.startYear + " - " + packdata.endDateFormat + "-" + packdata.endYear;                               
                            }
                        }
                    }

                    PackageDetailAnimationPage packageDetailPage = new PackageDetailAnimationPage(newdata, false, true,false);
                    await Navigation.PushModalAsync(packageDetailPage);
                    // The loader is turned off and taps are accepted again only after the detail
                    // page has been pushed.
                    ProgressBarLoader.SetBusyStateOff();
                    IsInBusyState = false;
                }
            }
            catch (Exception)
            {
                // Any failure while opening the details page shows the try-again toast, and the
                // page takes taps again.
                IsInBusyState = false;
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }
    }
}
