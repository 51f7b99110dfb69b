using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.ComparePage;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Talvitec.Common.Enums;
using static Talvitec.Common.Constants;
namespace Talvitec.TalviTecCuratePackage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalvitecCuratePackage : ContentPage
    {
        List<TalvitecBouquetsDto> items = new List<TalvitecBouquetsDto>();
        List<Genrelist> Genrelists = new List<Genrelist>();
        readonly PackagesAPIServices _packagesAPIService;
        readonly HomeAPIService _homeAPIService;
        string sessionLanguageId = "";
        string sessionProductId = "";
        /// <summary>
        /// Channel type starts as SD+ and tracks the list being shown; it decides the SD-customer
        /// checks and is passed to the recharge popup.
        /// </summary>
        string channeltype = "SD+";
        PackDetailsListDto packageList = new PackDetailsListDto();
        PackChannelsListDto PackChannelsList = new PackChannelsListDto();
        RechargeByMonthOutputDto byMonthDetailsList = new RechargeByMonthOutputDto();
        TalvitecBouquetsDto packagedetails = new TalvitecBouquetsDto();
        Recommendedpack recommendedPackDetail = new Recommendedpack();
        int langid;
        string langName;
        string langImage;
        public bool CompareHide = true;
        public bool CompareTextHide = true;
        bool viewAllEnable;
        public bool isvisible;
        public bool hdsdenable;
        public bool IsRecommendedPacks;
        /// <summary>
        /// The smart card number is read once when the page is created.
        /// </summary>
        readonly string smartCard = Preferences.Get("smartcard", "");
        public bool Sdcustomer;
        bool IsInBusyState = false;
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

        public TalvitecCuratePackage()
        {
            InitializeComponent();
            ViewAllFrameHide.IsVisible = false;
            IsRecommendedPacks = false;
            _packagesAPIService = new PackagesAPIServices();
        }
        public TalvitecCuratePackage(Recommendedpack recommendedPackDetails)
        {
            InitializeComponent();
            recommendedPackDetail = recommendedPackDetails;
            ViewAllFrameHide.IsVisible = false;
            viewAllEnable = true;
            IsRecommendedPacks = true;
            _packagesAPIService = new PackagesAPIServices();
            _homeAPIService = new HomeAPIService();
            GetLanguageViewPackageList();
        }

        public TalvitecCuratePackage(int languageId, string languageName, string languageImage)
        {
            InitializeComponent(); _packagesAPIService = new PackagesAPIServices();
            LanguageDetails(languageId, languageName, languageImage);
            string languageid = Convert.ToString(languageId);
            NetworkAccess accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

            GetLanguagePackageList(languageid);
            // Only this constructor subscribes; closing a popup re-runs OnAppearing to rebind the
            // list. The subscription is removed on both back paths.
            MessagingCenter.Subscribe<App>(this, "OnPopUpClosed", (sender) =>
            {
                OnAppearing();
            });
        }
        private void LanguageDetails(int languageId, string languageName, string languageImage)
        {

            IsRecommendedPacks = false;
            langid = languageId;
            langName = languageName;
            langImage = languageImage;
            LanguageName.Text = languageName;
            LanguageImage.Source = languageImage;
        }
        public TalvitecCuratePackage(int languageId, string languageName, string languageImage, List<TalvitecBouquetsDto> data)
        {
            InitializeComponent(); LanguageDetails(languageId, languageName, languageImage);
            _packagesAPIService = new PackagesAPIServices();
            sessionLanguageId = Convert.ToString(languageId);
            // With preloaded data no fetch is made here; OnAppearing still binds the list from the
            // shared PackageList.
            items = data;
        }

        private async void GetLanguagePackageList(string languageId)
        {
            LoginDetailsOutputDto loginOutput = await App.Database.GetLoginDetails();
            string productID = "";
            // CUST_TYPE is compared with the enum name, while the product id sent to the service
            // is the enum description. A type that matches neither leaves productID empty and no
            // list is loaded.
            if (!string.IsNullOrEmpty(loginOutput.CUST_TYPE))
            {
                if (loginOutput.CUST_TYPE.Equals(ProductType.SD.ToString()))
                {
                    productID = GetEnumDescription(ProductType.SD);
                }
                else if (loginOutput.CUST_TYPE.Equals(ProductType.HD.ToString()))
                {
                    productID = GetEnumDescription(ProductType.HD);
                }
            }
            sessionLanguageId = languageId;
            sessionProductId = productID;
            if (!string.IsNullOrEmpty(productID))
            {
                packageList = await GetPackageList(languageId, productID) ?? new PackDetailsListDto();
                if (productID.Equals(GetEnumDescription(ProductType.SD)))
                {
                    SDColorChange.TextColor = Color.FromHex("#EE3823");
                    HDColorChange.TextColor = Color.FromHex("#B9B9B9");
                    TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(packageList.PackagesList ?? new List<TalvitecBouquetsDto>());
                }
                else if (productID.Equals(GetEnumDescription(ProductType.HD)))
                {
                    HDColorChange.TextColor = Color.FromHex("#EE3823");
                    SDColorChange.TextColor = Color.FromHex("#B9B9B9");
                    TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(packageList.PackagesList ?? new List<TalvitecBouquetsDto>());
                    // HD customers start on the HD+ list, so later SD-customer checks and recharge
                    // use the matching channel type.
                    channeltype = "HD+";
                }
            }
        }
        protected override void OnAppearing()
        {

            base.OnAppearing();

            // PackageList is seeded from this page's items only when the key already exists with a
            // null value; an absent key or a list already stored elsewhere is left as it is.
            if (Application.Current.Properties.ContainsKey("PackageList") && Application.Current.Properties["PackageList"] == null)
            {
                Application.Current.Properties["PackageList"] = items;
            }

            // In recommended mode the selection flags are reset on each appearance, so no row
            // shows as selected for comparison.
            if (viewAllEnable)
            {
                CuratePackageTitle.Text = resourceManager.GetString("Label_RecommendedPack");
                foreach (var item in items)
                {
                    item.IsNotSelected = false;
                    item.IsSelected = false;
                }
                TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(items);
            }

            else
            {
                CuratePackageTitle.Text = resourceManager.GetString("CuratePackage_Title");
                TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
            }

            // On recommended packs, both carts are emptied every time the page appears.
            if (IsRecommendedPacks)
            {
                App.Database.Cart_DeleteAllCartItems();
                App.Database.UnsubscribeCart_DeleteAllCartItems();
            }


        }

        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // The button stays disabled during the pop so a second tap cannot start another
            // PopModalAsync.
            Back_Btn.IsEnabled = false;
            MessagingCenter.Unsubscribe<App>(this, "OnPopUpClosed");
            await Navigation.PopModalAsync(true);
            Back_Btn.IsEnabled = true;
        }
        private void GetLanguageViewPackageList()
        {
            viewAllEnable = true;
            // At this point PackageList is expected to hold RecommendedPackDetails; it is
            // converted and written back as TalvitecBouquetsDto so later casts to
            // List<TalvitecBouquetsDto> hold.
            var data = (List<RecommendedPackDetails>)Application.Current.Properties["PackageList"];
            items = (from a in data
                     select new TalvitecBouquetsDto
                     {
                         PackageId = a.PackageID.ToString(),
                         PackageName = a.packageName,
                         Packprice = a.Pack_rate,
                         ChannelCount = a.No_of_Channels,
                         CompareTextHide = false,
                         CompareHide = false
                     }).ToList();
            Application.Current.Properties["PackageList"] = items;
        }
        /// <summary>
        /// Loads online from the service, otherwise from the database cache. A failed status shows
        /// the returned message, and the fetched result is returned in both cases.
        /// </summary>
        private async Task<PackDetailsListDto> GetPackageList(string languageId, string productID)
        {
            if (!viewAllEnable)
            {
                viewAllEnable = false;
            }
            else
            {
                viewAllEnable = true;
            }
            NetworkAccess accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (accessType == NetworkAccess.Internet)
            {
                packageList = await _packagesAPIService.GetPackDetailsList(languageId, productID);
                if (packageList.PostStatus)
                {
                    if (!string.IsNullOrEmpty(packageList.PackageJsonString))
                    {
                        packageList.PackagesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(packageList.PackageJsonString);
                        items = packageList.PackagesList;
                        var listData = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                        // The shared PackageList is replaced only when it exists, is empty and the
                        // fetched list has entries; a non-empty shared list keeps its current
                        // selection flags.
                        if (listData != null && listData.Count == 0 && items.Count > 0)
                        {
                            Application.Current.Properties["PackageList"] = items;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(packageList.PostMessage);
                }

            }
            else
            {
                packageList = await App.Database.GetPackageDetails();
                // Cached package details are used offline only when they were stored for the same
                // language and product as this request; otherwise the no-connection message is
                // shown.
                if (packageList != null && packageList.LanguageId.Equals(languageId) && packageList.ProductId.Equals(productID))
                {
                    if (packageList.PostStatus)
                    {
                        if (packageList.PackageJsonString != "" && !string.IsNullOrEmpty(packageList.PackageJsonString))
                        {
                            packageList.PackagesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(packageList.PackageJsonString);
                            items = packageList.PackagesList;
                            var listData = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
                            if (listData != null && listData.Count == 0 && items.Count > 0)
                            {
                                Application.Current.Properties["PackageList"] = items;
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(packageList.PostMessage);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            return packageList;
        }
        private async void SD_Clicked(object e, EventArgs eventArgs)
        {
            SDText.IsEnabled = false;
            channeltype = "SD+";
            NetworkAccess accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (accessType == NetworkAccess.Internet)
            {
                SDColorChange.TextColor = Color.FromHex("#EE3823");
                HDColorChange.TextColor = Color.FromHex("#B9B9B9");
                var productID = GetEnumDescription(ProductType.SD);
                packageList = await GetPackageList(sessionLanguageId, productID);
                BindingContext = packageList;
                if (SearchText.IsVisible)
                {
                    SearchText.Text = "";
                    SearchText.IsVisible = false;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            // Unlike GetPackageList, this always replaces the shared list with the result, even
            // when offline and the previous result is kept.
            Application.Current.Properties["PackageList"] = packageList.PackagesList;
            items = packageList.PackagesList;
            // Compare slots are cleared because the list has switched between SD and HD, and a
            // previous selection belongs to the other list.
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
            SDText.IsEnabled = true;
        }

        private async void HD_Clicked(object e, EventArgs eventArgs)
        {
            HDClick.IsEnabled = false;
            channeltype = "HD+";
            if (SearchText.IsVisible)
            {
                SearchText.Text = "";
                SearchText.IsVisible = false;
            }
            NetworkAccess accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

            if (accessType == NetworkAccess.Internet)
            {

                HDColorChange.TextColor = Color.FromHex("#EE3823");
                SDColorChange.TextColor = Color.FromHex("#B9B9B9");
                var productID = GetEnumDescription(ProductType.HD);
                packageList = await GetPackageList(sessionLanguageId, productID);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }


            BindingContext = packageList;
            Application.Current.Properties["PackageList"] = packageList.PackagesList;
            items = packageList.PackagesList;
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
            HDClick.IsEnabled = true;

        }
        async void CompareButton_Clicked(object e, EventArgs eventArgs)
        {

            var accessType = Xamarin.Essentials.Connectivity.NetworkAccess;
            Sdcustomer = false;
            // Sdcustomer marks an SD customer browsing the HD+ list; it is passed to the compare
            // page and popup.
            if (channeltype.Equals("HD+") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
            {
                Sdcustomer = true;
            }
            if (accessType == NetworkAccess.Internet)
            {
                items = ((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
                // The compare control's BindingContext is the row's package.
                var currentItem = (TalvitecBouquetsDto)((StackLayout)e).BindingContext;
                currentItem.ProductTypeName = channeltype;

                var currentId = -1;
                bool showToast = false;
                foreach (var dta in items)
                {
                    // A row counts as the same package only when both name and id match; if none
                    // matches, currentId stays -1 and no slot is touched.
                    if (currentItem.PackageName.Equals(dta.PackageName) && currentItem.PackageId == dta.PackageId)
                    {
                        currentId = items.IndexOf(dta);
                        break;
                    }
                }
                // Compare uses two shared slots, Package1 and Package2. First tap fills Package1
                // and stays on the page; second tap fills Package2 and opens ComparePage; a tap
                // with both filled shows ComparePackagePopup instead.
                if (Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2") && currentId > -1)
                {
                    // Turns true when a slot was already filled before this tap, so filling the
                    // remaining slot here completes a pair and leads to ComparePage below.
                    if (Application.Current.Properties["Package1"] != null || Application.Current.Properties["Package2"] != null)
                    {
                        showToast = true;
                    }
                    if (Application.Current.Properties["Package1"] == null)
                    {
                        Application.Current.Properties["Package1"] = currentItem;
                        currentItem.IsSelected = true;
                        currentItem.IsNotSelected = false;
                        // Removing and reinserting at the same index keeps the row in place while
                        // storing the changed selection flags back into the shared list, which is
                        // then rebound to refresh the rows.
                        items.Remove(currentItem);
                        items.Insert(currentId, currentItem);
                        Application.Current.Properties["PackageList"] = items;
                        TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(items);
                    }
                    else if (Application.Current.Properties["Package2"] == null)
                    {
                        Application.Current.Properties["Package2"] = currentItem;
                        currentItem.IsSelected = true;
                        currentItem.IsNotSelected = false;
                        items.Remove(currentItem);
                        items.Insert(currentId, currentItem);
                        Application.Current.Properties["PackageList"] = items;
                        TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(items);
                    }
                    else
                    {
                        // Both slots are full, so this tap opens the popup rather than
                        // ComparePage.
                        showToast = false;
                        PopupNavigation.Instance.PushAsync(new ComparePackagePopup(currentItem, Sdcustomer), true);
                    }
                }
                if ((Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2") && currentId > -1) && showToast)
                {
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    ComparePage.ComparePage page = new ComparePage.ComparePage(false, Sdcustomer);
                    await Task.Run(() =>
                    {
                        page.GetCompareDetails();
                        page.Comparelogic(true);
                    });
                    await Navigation.PushModalAsync(page);
                    ProgressBarLoader.SetBusyStateOff();
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        async void RechargeSelectButton_Clicked(object e, EventArgs eventArgs)
        {
            // IsInBusyState ignores further taps until this handler finishes, so a double tap
            // opens one popup or page, not two.
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                var accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

                if (accessType == NetworkAccess.Internet)
                {
                    // The recharge control's BindingContext is the row's package.
                    Image currentImage = (Image)e;
                    packagedetails = (TalvitecBouquetsDto)currentImage.BindingContext;

                    // An SD customer viewing HD+ packages cannot recharge and gets the upgrade
                    // alert instead.
                    if (!(channeltype.Equals("HD+") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD")))
                    {
                        if (packagedetails.PackageName.Equals(MYFTA))
                        {
                            AddOnDetail listAddon = new AddOnDetail();
                            listAddon.PackageName = packagedetails.PackageName;
                            listAddon.AddonChannelCount = Convert.ToInt32(packagedetails.ChannelCount);
                            listAddon.PackageNewPrice = Convert.ToDouble(packagedetails.Packprice);

                            // Connectivity is read again because the earlier check happened before
                            // the package was resolved.
                            accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

                            if (accessType == NetworkAccess.Internet)
                            {
                                var PackChannelsList = new PackChannelsListDto();
                                await Task.Run(() =>
                                {
                                    ProgressBarLoader.SetBusyStateOn("Loading");
                                });
                                await Task.Run(async () =>
                                {
                                    PackChannelsList = await _packagesAPIService.GetFTAPackChannelDetailsList(packagedetails.PackageId.ToString(), packagedetails.PackageName, smartCard);
                                });

                                if (PackChannelsList.PostStatus)
                                {
                                    if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                                    {
                                        // The genre JSON holds a list; only the first entry's
                                        // Genres are used.
                                        PackChannelsList.Genres = new List<PackChannelsListDto>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString)).FirstOrDefault().Genres;


                                        listAddon.Genres = PackChannelsList.Genres;

                                        MyFTAPackageDetailAnimationPage myftapackagedetail = new MyFTAPackageDetailAnimationPage(listAddon, false, false);
                                        await Navigation.PushModalAsync(myftapackagedetail);
                                        ProgressBarLoader.SetBusyStateOff();
                                    }
                                    else
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {
                                var packChannelsDB = await App.Database.GetMyFTaChannelDetails();
                                if (packChannelsDB != null)
                                {
                                    if (packChannelsDB.PostStatus)
                                    {

                                        if (!string.IsNullOrEmpty(packChannelsDB.GenreJsonString))
                                        {
                                            packChannelsDB.Genres = new List<PackChannelsListDto>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(packChannelsDB.GenreJsonString)).FirstOrDefault().Genres;


                                            listAddon.Genres = packChannelsDB.Genres;

                                            MyFTAPackageDetailAnimationPage myftapackagedetail = new MyFTAPackageDetailAnimationPage(listAddon, false, false);
                                            await Navigation.PushModalAsync(myftapackagedetail);
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                    else
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                        DependencyService.Get<IMessage>().ToastMessage(packChannelsDB.PostMessage);
                                    }
                                }
                                else
                                {
                                    ProgressBarLoader.SetBusyStateOff();

                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                }
                            }
                        }
                        else
                        {
                            if (!IsRecommendedPacks)
                            {
                                await PopupNavigation.Instance.PushAsync(new RechargePopup(packagedetails, channeltype), true);
                            }
                            else
                            {
                                await Task.Run(() =>
                                {
                                    ProgressBarLoader.SetBusyStateOn("Loading");
                                });

                                accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

                                RecommendedPackPriceListDto recommendedPackDetails = new RecommendedPackPriceListDto();
                                var recommendedProductsList = new List<PriceListDto>();

                                if (accessType == NetworkAccess.Internet)
                                {
                                    recommendedPackDetails = await _homeAPIService.GetRecommendedPacksLDRListAsync(packagedetails.PackageName);

                                    if (recommendedPackDetails.PostStatus)
                                    {
                                        // An empty recommended price list only hides the loader;
                                        // no popup is shown.
                                        if (recommendedPackDetails.RecommendedPackPriceList != null && recommendedPackDetails.RecommendedPackPriceList.Count > 0)
                                        {
                                            // Prices are parsed with the invariant culture so a
                                            // value such as "199.50" reads as 199.5 even on a
                                            // device whose locale uses a comma as decimal
                                            // separator.
                                            recommendedProductsList = recommendedPackDetails.RecommendedPackPriceList.Select(a => new PriceListDto { PriceDescription = a.PriceDescription, PackagePrice = float.Parse(a.Pack_rate, CultureInfo.InvariantCulture.NumberFormat), PackageTotalPrice = float.Parse(a.PackageTotalPrice, CultureInfo.InvariantCulture.NumberFormat), Poid = a.Poid }).ToList();

                                            await PopupNavigation.Instance.PushAsync(new RechargePopup(packagedetails.PackageName, recommendedProductsList, false, packagedetails.PackageId, packagedetails.Poid), true);
                                            ProgressBarLoader.SetBusyStateOff();

                                        }
                                        else
                                        {
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ToastMessage(recommendedPackDetails.PostMessage);
                                        ProgressBarLoader.SetBusyStateOff();

                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert(resourceManager.GetString("Alert"), resourceManager.GetString("Upgrade_set_top_Box"), resourceManager.GetString("Click_Ok"));
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
                IsInBusyState = false;
            }
        }

        private void SearchButton_Clicked(object e, EventArgs eventArgs)
        {
            isvisible = true;
            SearchText.Text = "";
            SearchText.IsVisible = !SearchText.IsVisible;
        }
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Clearing the search text restores the full items list and hides the no-package
            // message.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(items);
                NoPackage.IsVisible = false;
            }
            else
            {
                if (!viewAllEnable)
                {
                    // Matching is case-insensitive; Contains already covers the StartsWith and
                    // Equals cases, so a name matches whenever it contains the typed text.
                    var packList = items.Where(x => x.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Equals(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                    if (packList.Count > 0)
                    {
                        hdsdenable = false;
                        NoPackage.IsVisible = false;
                        TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(packList);
                    }
                    else
                    {
                        // hdsdenable is set only in the non-recommended branch and is true only
                        // while the search has no match.
                        TalviTecCuratePackage.ItemsSource = null;
                        hdsdenable = true;
                        NoPackage.IsVisible = true;
                    }

                }
                else
                {
                    var packageList = items.Where(x => x.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Equals(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                    if (packageList.Count > 0)
                    {
                        NoPackage.IsVisible = false;
                        TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>(packageList);
                    }
                    else
                    {
                        TalviTecCuratePackage.ItemsSource = null;
                        NoPackage.IsVisible = true;
                    }
                }
            }

        }

        /// <summary>
        /// Opens ComparePage directly with the current compare slots, using the same SD-customer
        /// rule as the compare button.
        /// </summary>
        private async void GotoCompareButton_Clicked(object sender, EventArgs e)
        {
            Sdcustomer = false;
            if (channeltype.Equals("HD+") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
            {
                Sdcustomer = true;
            }
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            ComparePage.ComparePage page = new ComparePage.ComparePage(false, Sdcustomer);
            await Task.Run(() =>
            {
                page.GetCompareDetails();
                page.Comparelogic(true);
            });
            await Navigation.PushModalAsync(page);
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Pull-to-refresh only rebinds the shared list; it does not fetch again.
        /// </summary>
        private void RefreshList_refreshed(object sender, EventArgs e)
        {
            TalviTecCuratePackage.ItemsSource = new ObservableCollection<TalvitecBouquetsDto>((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
        }

        private async void PackagesTapGestureRecognizer(object sender, EventArgs e)
        {

            if (!IsInBusyState)
            {
                IsInBusyState = true;
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                Frame frm = (Frame)sender;
                var packagesData = (TalvitecBouquetsDto)frm.BindingContext;
                AddOnDetail listAddon = new AddOnDetail();
                await Task.Run(() =>
                {
                });

                Sdcustomer = false;
                if (channeltype.Equals("HD+") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
                {
                    Sdcustomer = true;
                }
                await Task.Run(() =>
                {
                    listAddon.PackageId = Convert.ToInt32(packagesData.PackageId);
                    listAddon.PackageName = packagesData.PackageName;
                    // Price is rounded to two decimals, e.g. "153.456" becomes 153.46.
                    listAddon.PackageNewPrice = Math.Round(Convert.ToDouble(packagesData.Packprice), 2);
                    listAddon.PackageSmsCode = packagesData.SMSCode;
                    listAddon.AddonChannelCount = Convert.ToInt32(packagesData.ChannelCount);
                    listAddon.IsSelected = packagesData.IsSelected;
                    listAddon.IsNotSelected = packagesData.IsNotSelected;
                    listAddon.Pricelist = packagesData.listprice;
                    listAddon.ISBasePlan = false;
                    listAddon.IsRecommendedPackNavigation = IsRecommendedPacks;
                    listAddon.SDCustomer = Sdcustomer;
                    listAddon.IsBasepack = true;
                });
                Genrelists = new List<Genrelist>();
                SearchText.IsVisible = false;
                var accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

                if (accessType == NetworkAccess.Internet)
                {
                    PackChannelsList = await _packagesAPIService.GetPackChannelDetailsList(packagesData.PackageId.ToString(), packagesData.PackageName, Convert.ToInt32(GetEnumDescription(PackChannelDetails.TalvitecCuratePackage)));

                    if (PackChannelsList.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                        {
                            PackChannelsList.Genres = new List<PackChannelsListDto>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString)).FirstOrDefault().Genres;
                            Genrelists = PackChannelsList.Genres;
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);
                    }
                }
                else
                {
                    PackChannelsList = await App.Database.GetCuratePackChannelDetails();

                    // Cached channel details are used offline only when they belong to the tapped
                    // package.
                    if (PackChannelsList != null && PackChannelsList.PackageId == Convert.ToInt32(packagesData.PackageId))
                    {
                        if (PackChannelsList.PostStatus)
                        {
                            if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                            {
                                PackChannelsList.Genres = new List<PackChannelsListDto>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString)).FirstOrDefault().Genres;
                                Genrelists = PackChannelsList.Genres;
                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
                listAddon.Genres = Genrelists;
                // Connectivity is read again after the fetch; online the detail page opens even
                // with no genres, while offline it needs at least one genre.
                accessType = Xamarin.Essentials.Connectivity.NetworkAccess;

                if (accessType == NetworkAccess.Internet)
                {

                    PackageDetailAnimationPage objectPackageDetailAnimationPage = new PackageDetailAnimationPage(listAddon, true, langid, langName, langImage, false);

                    // The loader is hidden before the modal push so it does not cover the detail
                    // page.
                    ProgressBarLoader.SetBusyStateOff();
                    await Navigation.PushModalAsync(objectPackageDetailAnimationPage);
                }
                else
                {
                    if (listAddon != null && listAddon.Genres.Count > 0)
                    {
                        PackageDetailAnimationPage objectPackageDetailAnimationPage = new PackageDetailAnimationPage(listAddon, true, langid, langName, langImage, false);
                        ProgressBarLoader.SetBusyStateOff();
                        await Navigation.PushModalAsync(objectPackageDetailAnimationPage);
                    }
                    else
                    {

                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
                IsInBusyState = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();

            // Returning true stops the platform's default back handling; BackButtonPressed decides
            // what closes.
            return true;
        }

        public async Task BackButtonPressed()
        {
            // An open popup is closed first; the page itself is popped only when no popup is on
            // the stack.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync(true);
            }
            else
            {
                MessagingCenter.Unsubscribe<App>(this, "OnPopUpClosed");
                await Navigation.PopModalAsync(true);
            }

        }
        void SubscribeUndoButton_Clicked(object sender, System.EventArgs e)
        {


        }
    }
}
