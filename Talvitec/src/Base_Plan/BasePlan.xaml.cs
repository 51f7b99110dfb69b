/*
 * Shows the subscriber's base plan and offers three actions on it: opening its channel details,
 * recharging it again, and changing it through the language packs page. The plan list comes either
 * from the caller or, with the parameterless constructor, from the login record saved in the local
 * database. It is kept in bs so the repeat recharge can use its first entry. Each action checks
 * Connectivity first, reads from the server when online and from the local database otherwise, and
 * parses the JSON payloads with Newtonsoft.Json. Each handler disables its control and turns on
 * ProgressBarLoader while it works, then turns the loader off around navigation.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package.PackageDetailAnimationPage;
using Talvitec.Views.Popups;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Base_Plan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePlan : ContentPage
    {
        /// <summary>
        /// Client for package, channel and language requests; created in both constructors and used
        /// by the tap and change-plan handlers.
        /// </summary>
        readonly PackagesAPIServices _packagesAPIService;
        /// <summary>
        /// Month details from the last recharge lookup; replaced on each tap or repeat, and its
        /// rechargeMonthString is parsed into ByMonthDetailsList every time.
        /// </summary>
        RechargeByMonthOutputDto byMonthDetailsList = new RechargeByMonthOutputDto();
        /// <summary>
        /// Looks up localized texts such as the no-connection message and the labels built into the
        /// plan card.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Genres of the plan whose channel details were last loaded; attached to the detail object
        /// when the tapped plan matches.
        /// </summary>
        List<Genrelist> Genrelists = new List<Genrelist>();
        /// <summary>
        /// Plans currently shown in BasePlanList; the repeat recharge uses only the entry at index
        /// 0.
        /// </summary>
        List<TalvitecBouquetsDto> bs=new  List<TalvitecBouquetsDto>();
        /// <summary>
        /// The plan taken by the last repeat recharge.
        /// </summary>
        TalvitecBouquetsDto packagedetails = new TalvitecBouquetsDto();
        /// <summary>
        /// With no plans passed in, the list is filled later from the stored login details; the
        /// call is not awaited, so the page can appear before the list is set.
        /// </summary>
        public BasePlan()
        {
            InitializeComponent();
            _packagesAPIService = new PackagesAPIServices();
            SetPushNotificationDataInOffline();
        }

        /// <summary>
        /// Channel details of the last tapped plan: first the raw response, then, after parsing,
        /// the first entry of its GenreJsonString.
        /// </summary>
        PackChannelsListDto PackChannelsList = new PackChannelsListDto();
        /// <summary>
        /// Shows the given plans as they are, with nothing read from the database; ItemsSource is
        /// set after InitializeComponent because the named list control exists only once the XAML
        /// is loaded.
        /// </summary>
        public BasePlan(List<TalvitecBouquetsDto> BasePlanDetails)
        {
            bs = BasePlanDetails;
            InitializeComponent();
            _packagesAPIService = new PackagesAPIServices();

            BasePlanList.ItemsSource = BasePlanDetails;
        }
        /// <summary>
        /// Builds a single plan card from the saved login record; nothing is shown when the package
        /// name or ID is missing or the ID is not above zero.
        /// </summary>
        private async void SetPushNotificationDataInOffline()
        {
            LoginDetailsOutputDto GetLoginDetails = new LoginDetailsOutputDto();
            GetLoginDetails = await App.Database.GetLoginDetails();
            List<TalvitecBouquetsDto> basePlansDetailsList = new List<TalvitecBouquetsDto>();

            // Filling Base Pack Details
            if (!string.IsNullOrEmpty(GetLoginDetails.Package_Name) && !string.IsNullOrEmpty(GetLoginDetails.Package_ID) && Convert.ToInt64(GetLoginDetails.Package_ID) > 0)
            {
                TalvitecBouquetsDto basePlanDto = new TalvitecBouquetsDto();

                basePlanDto.PackageId = GetLoginDetails.Package_ID;
                basePlanDto.PackageName = GetLoginDetails.Package_Name;

                // Each optional field is set only when its text is present, so missing values keep
                // the DTO's defaults.
                if (!string.IsNullOrEmpty(GetLoginDetails.Channel_Count))
                {
                    basePlanDto.ChannelCount = Convert.ToInt32(GetLoginDetails.Channel_Count);
                }
                if (!string.IsNullOrEmpty(GetLoginDetails.CUST_PLAN_AMOUNT))
                {
                    // CUST_PLAN_AMOUNT has to hold a whole number, since Convert.ToInt64 parses
                    // the text as an integer.
                    basePlanDto.Price = Convert.ToInt64(GetLoginDetails.CUST_PLAN_AMOUNT);
                }
                if (!string.IsNullOrEmpty(GetLoginDetails.CUST_PLAN_MONTH))
                {
                    // Built as prefix, a space, the month count and the suffix with no space
                    // before the suffix; a count of "3" gives the Package_For text, " 3" and the
                    // Package_Month text run together.
                    basePlanDto.Month = resourceManager.GetString("Package_For") + " " + GetLoginDetails.CUST_PLAN_MONTH + resourceManager.GetString("Package_Month");
                }
                if (!string.IsNullOrEmpty(GetLoginDetails.dateFormat))
                {
                    basePlanDto.DueDate = resourceManager.GetString("Validity") + " " + GetLoginDetails.dateFormat;
                }
                if (!string.IsNullOrEmpty(GetLoginDetails.Language_Name) && !string.IsNullOrEmpty(GetLoginDetails.CUST_TYPE))
                {
                    // Set only when both parts are present, joined as language name, a comma and a
                    // space, then customer type.
                    basePlanDto.PlanLanguageAndType = GetLoginDetails.Language_Name + ", " + GetLoginDetails.CUST_TYPE;
                }

                basePlansDetailsList.Add(basePlanDto);
                // Kept in bs as well, so the repeat recharge uses this plan.
                bs = basePlansDetailsList;
                BasePlanList.ItemsSource = basePlansDetailsList;
            }
        }

        /// <summary>
        /// Pops the top modal page when either navigation stack holds pages, and opens MainPage
        /// when both are empty or popping throws; the button stays disabled for the whole step.
        /// </summary>
        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            ProgressBarLoader.SetBusyStateOn("Loading Home");
            Back_Button.IsEnabled = false;
            try
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopModalAsync(true);
                }
                else if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync(true);
                }
                else
                {
                    await Navigation.PushModalAsync(new MainPage());
                }
            }
            catch (Exception)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
            Back_Button.IsEnabled = true;
            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// The tapped Frame's binding context is taken as the plan row, so the item template must
        /// bind a TalvitecBouquetsDto to a Frame.
        /// </summary>
        private async void BasePlan_Tapped(object sender, EventArgs e)
        {
            var senderObject = (Frame)sender;
            var basePlanDetails = (TalvitecBouquetsDto)senderObject.BindingContext;

            // Set inside the background task and read after it, so the error state leaves the task
            // through these locals.
            bool IsError = false;
            string ErrorMessage = string.Empty;

            await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
            await Task.Run(async () =>
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Online, channel details come from the server for this plan, with the
                    // BasePlan enum description converted to an int as the detail type.
                    PackChannelsList = await _packagesAPIService.GetPackChannelDetailsList(basePlanDetails.PackageId.ToString(), basePlanDetails.PackageName, Convert.ToInt32(Enums.GetEnumDescription(Enums.PackChannelDetails.BasePlan)));

                    if (PackChannelsList.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                        {
                            // GenreJsonString holds a JSON array; only its first entry is kept,
                            // and its genres become Genrelists.
                            List<PackChannelsListDto> Obj_PackChannelsList = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString);

                            PackChannelsList = Obj_PackChannelsList.FirstOrDefault();

                            Genrelists = PackChannelsList.Genres;
                        }
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = PackChannelsList.PostMessage;
                    }

                }
                else
                {
                    // Offline, the cached base pack details are used the same way; a null cache
                    // becomes the no-connection error.
                    PackChannelsList = await App.Database.GetBasePackChannelDetails();

                    if (PackChannelsList != null)
                    {
                        if (PackChannelsList.PostStatus)
                        {
                            if (!string.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                            {
                                List<PackChannelsListDto> Obj_PackChannelsList = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString);

                                PackChannelsList = Obj_PackChannelsList.FirstOrDefault();

                                Genrelists = PackChannelsList.Genres;
                            }
                        }
                        else
                        {
                            IsError = true;
                            ErrorMessage = PackChannelsList.PostMessage;
                        }
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = resourceManager.GetString("NoInternetConnection");
                    }
                }
            });

            if (!IsError)
            {
                // Details open only when the parsed entry belongs to the tapped plan, e.g. an
                // entry with PackageId 101 for a plan whose PackageId is "101"; otherwise the
                // no-connection toast appears.
                if (PackChannelsList.PackageId == Convert.ToInt32(basePlanDetails.PackageId))
                {
                    // Disabled so further taps are ignored until navigation has been started.
                    BasePlanList.IsEnabled = false;

                    // Smart card number saved in preferences, sent only with the free-to-air
                    // request; empty when none is saved.
                    string smartCard = Preferences.Get("smartcard", "");

                    AddOnDetail obj_basePlanDetail = new AddOnDetail();

                    obj_basePlanDetail.PackageId = Convert.ToInt32(basePlanDetails.PackageId);
                    obj_basePlanDetail.PackageName = basePlanDetails.PackageName;
                    obj_basePlanDetail.PackageNewPrice = (double)basePlanDetails.Price;
                    obj_basePlanDetail.PackageSmsCode = basePlanDetails.SMSCode;
                    obj_basePlanDetail.AddonChannelCount = Convert.ToInt32(basePlanDetails.ChannelCount);
                    obj_basePlanDetail.Date = basePlanDetails.DueDate;

                    // Marks the detail object as a base plan for the detail page that receives it.
                    obj_basePlanDetail.ISBasePlan = true;


                    byMonthDetailsList = await App.Database.GetMonthDetailAsync() ?? await new RechargeAPIServices().GetBYMonthDetails(basePlanDetails.PackageName);
                    // Month prices come from the cached recharge table, fetched from the server
                    // when nothing is cached yet. Amounts are parsed with the invariant culture, so
                    // "199.00" reads as 199 on a device whose locale uses a comma as its decimal
                    // mark.
                    byMonthDetailsList.ByMonthDetailsList = JsonConvert.DeserializeObject<List<ByMonthDetails>>(byMonthDetailsList.rechargeMonthString);
                    obj_basePlanDetail.Pricelist = byMonthDetailsList.ByMonthDetailsList.Select(a => new PriceListDto
                    {
                        PriceDescription = a.fld_month,
                        PackagePrice = float.Parse(a.fld_amount, CultureInfo.InvariantCulture.NumberFormat),
                    }).ToList();

                    obj_basePlanDetail.Genres = Genrelists;

                    // A plan named Common.Constants.MYFTA takes its genres from the free-to-air
                    // channel list instead of Genrelists and opens its own detail page.
                    if (basePlanDetails.PackageName.Equals(Common.Constants.MYFTA))
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            PackChannelsListDto DbFreePackDetails = await _packagesAPIService.GetFTAPackChannelDetailsList(obj_basePlanDetail.PackageId.ToString(), obj_basePlanDetail.PackageName, smartCard);
                            if (DbFreePackDetails.PostStatus)
                            {
                                if (!string.IsNullOrEmpty(DbFreePackDetails.GenreJsonString))
                                {
                                    List<PackChannelsListDto> Obj_PackChannelsList = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(DbFreePackDetails.GenreJsonString);

                                    // Only the first entry of the free-to-air JSON array supplies
                                    // the genres.
                                    DbFreePackDetails.Genres = Obj_PackChannelsList.FirstOrDefault().Genres;

                                    obj_basePlanDetail.Genres.Clear();
                                    obj_basePlanDetail.Genres = DbFreePackDetails.Genres;

                                    Views.Package.MyFTAPackageDetailAnimationPage tmpPackageDetailAnimationPage = new Views.Package.MyFTAPackageDetailAnimationPage(obj_basePlanDetail, true, false);

                                    ProgressBarLoader.SetBusyStateOff();

                                    await Navigation.PushModalAsync(tmpPackageDetailAnimationPage);
                                }
                                else
                                {
                                    // With an empty genre payload nothing opens; only the loader
                                    // is turned off.
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {

                                DependencyService.Get<IMessage>().ToastMessage(DbFreePackDetails.PostMessage);
                                ProgressBarLoader.SetBusyStateOff();
                            }
                        }
                        else
                        {
                            // Offline, cached free-to-air details are used in the same way; a null
                            // cache shows the no-connection toast.
                            PackChannelsListDto DbFreePackDetails = await App.Database.GetMyFTaChannelDetails();
                            if (DbFreePackDetails != null)
                            {
                                if (DbFreePackDetails.PostStatus)
                                {
                                    if (!string.IsNullOrEmpty(DbFreePackDetails.GenreJsonString))
                                    {
                                        List<PackChannelsListDto> Obj_PackChannelsList = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(DbFreePackDetails.GenreJsonString);

                                        DbFreePackDetails.Genres = Obj_PackChannelsList.FirstOrDefault().Genres;

                                        obj_basePlanDetail.Genres.Clear();
                                        obj_basePlanDetail.Genres = DbFreePackDetails.Genres;

                                        Views.Package.MyFTAPackageDetailAnimationPage tmpPackageDetailAnimationPage = new Views.Package.MyFTAPackageDetailAnimationPage(obj_basePlanDetail, true, false);

                                        ProgressBarLoader.SetBusyStateOff();

                                        await Navigation.PushModalAsync(tmpPackageDetailAnimationPage);
                                    }
                                    else
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                    }
                                }
                                else
                                {
                                    ProgressBarLoader.SetBusyStateOff();
                                    DependencyService.Get<IMessage>().ToastMessage(DbFreePackDetails.PostMessage);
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
                        // Every other plan opens the general detail page with the month prices and
                        // the Genrelists genres.
                        Views.Package.PackageDetailAnimationPage.PackageDetailAnimationPage tmpPackageDetailAnimationPage = new Views.Package.PackageDetailAnimationPage.PackageDetailAnimationPage(obj_basePlanDetail, true, false, true);

                        ProgressBarLoader.SetBusyStateOff();

                        await Navigation.PushModalAsync(tmpPackageDetailAnimationPage, true);
                    }

                    // Re-enabled once the push call returns, so the list takes taps again when
                    // this page is shown.
                    BasePlanList.IsEnabled = true;
                }
                else
                {

                    // Reached when the parsed entry's PackageId differs from the tapped plan's.
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            else
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(ErrorMessage);
            }
        }

        /// <summary>
        /// Repeats the recharge of the first listed plan: month prices come from the cache or the
        /// server, then RechargePopup opens with them.
        /// </summary>
        private async void RepeatPlanclicked(object sender, EventArgs e) 
        {

            RepeatEnable.IsEnabled = false;

            // Network state is read once, before the loader starts.
            var networkAccess = Connectivity.NetworkAccess;

            // The loader is switched on before the network check, so it cannot come on after
            // the handler has switched it off.
            await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });

            if (networkAccess == NetworkAccess.Internet)
            {

                List<PriceListDto> PriceList = new List<PriceListDto>();

                // The first listed plan is the one recharged; nothing is recharged while bs is
                // empty.
                if (bs.Count == 0)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    RepeatEnable.IsEnabled = true;
                    return;
                }
                packagedetails = bs[0];

                // Cached month details are used when present; otherwise they are requested from
                // the server by this plan's name.
                byMonthDetailsList = await App.Database.GetMonthDetailAsync() ?? await new RechargeAPIServices().GetBYMonthDetails(packagedetails.PackageName);
                byMonthDetailsList.ByMonthDetailsList = JsonConvert.DeserializeObject<List<ByMonthDetails>>(byMonthDetailsList.rechargeMonthString);

                if (byMonthDetailsList.PostStatus)
                {
                    if (byMonthDetailsList != null && byMonthDetailsList.ByMonthDetailsList != null && byMonthDetailsList.ByMonthDetailsList.Count > 0)
                    {
                        PriceList = byMonthDetailsList.ByMonthDetailsList.Select(a => new PriceListDto
                        {
                            PriceDescription = a.fld_month,
                            PackagePrice = float.Parse(a.fld_amount, CultureInfo.InvariantCulture.NumberFormat),
                        }).ToList();
                    }
                }
                else
                {
                    // A failed status shows the server message, but the popup below still opens
                    // with whatever month list was parsed.
                    DependencyService.Get<IMessage>().ToastMessage(byMonthDetailsList.PostMessage);
                }
                // This list, built from ByMonthDetailsList or from an empty list when that is
                // null, is the one passed to the popup; amounts parse with the invariant culture,
                // so "199.50" gives 199.5.
                PriceList = (byMonthDetailsList.ByMonthDetailsList ?? new List<ByMonthDetails>()).Select(a => new PriceListDto
                {
                    PriceDescription = a.fld_month,
                    PackagePrice = float.Parse(a.fld_amount, CultureInfo.InvariantCulture.NumberFormat),
                }).ToList();
                await PopupNavigation.Instance.PushAsync(new RechargePopup(packagedetails.PackageName, PriceList, true, "", ""), true);
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }

            ProgressBarLoader.SetBusyStateOff();
            RepeatEnable.IsEnabled = true;
        }

        /// <summary>
        /// Returning true stops the platform's default back handling; BackButtonPressed runs
        /// without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        /// <summary>
        /// Closes the top popup first when one is open, otherwise pops the top modal page, and
        /// falls back to MainPage when nothing is left to close or closing throws.
        /// </summary>
        public async void BackButtonPressed()
        {
            ProgressBarLoader.SetBusyStateOn("Loading Home");
            try
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                else if (this.Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopModalAsync(true);
                }
                else if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync(true);
                }
                else
                {
                    await Navigation.PushModalAsync(new MainPage());
                }
            }
            catch
            {
                await Navigation.PushModalAsync(new MainPage());
            }

            ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Opens the language packs page, with languages from the server when online or from the
        /// local database when offline.
        /// </summary>
        private async void ChangePlanclicked(object sender, EventArgs e)
        {
            ChangePlanEnable.IsEnabled = false;

            await Task.Run(() => {});

            // The loader start is not awaited, so the language load below begins without waiting
            // for it.
            _ = Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });

            LanguageListDto languagelist = new LanguageListDto(); 
            // The language chosen on the packs page opens its packs once that page has closed.
            MessagingCenter.Unsubscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection");
            // Removing the handler before adding it keeps a single LanguageSelection handler for
            // this subscriber, however often the button is pressed.
            MessagingCenter.Subscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection", (sender, arg) =>
            {
                // The push is marshalled to the main thread, whatever thread sends the message.
                Device.BeginInvokeOnMainThread(() => Navigation.PushModalAsync(new Views.Package.ViewPackage.ViewPackage(arg.ILANGUAGEID, arg.VLANGUAGENAME, arg.VLanguageImage)));
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await Task.Run(async () =>
                {
                    // Online, the list from the server goes to the packs page as returned.
                    languagelist = await _packagesAPIService.GetLanguagesList();
                });

                Package.TalviTecCuartePacks talviTecCuartePack = new Package.TalviTecCuartePacks(languagelist);
                await Navigation.PushModalAsync(talviTecCuartePack);
            }
            else
            {
                await Task.Run(async () =>
                {
                    languagelist = await App.Database.GetPacksDetailsAsync();

                });

                // Offline, a null cached list opens nothing and shows the no-connection toast.
                if (languagelist != null)
                {
                    Package.TalviTecCuartePacks talviTecCuartePack = new Package.TalviTecCuartePacks(languagelist);
                    await Navigation.PushModalAsync(talviTecCuartePack);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }

            // Loader and button are restored once the packs page push returns or the toast has
            // been shown.
            ProgressBarLoader.SetBusyStateOff();
            ChangePlanEnable.IsEnabled = true;
        }
    }
}
