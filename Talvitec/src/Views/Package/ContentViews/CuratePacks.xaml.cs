/*
 * Shows curated base packs for a chosen language and an SD or HD product type, opens a pack's
 * detail page on tap, and reacts to cart changes. A LanguageId binding change or an SD or HD tap
 * loads packages, and the SD and HD taps store the fetched list in Application.Current.Properties
 * under "PackageList". The "ComparePackChanged" handler later reads that key to rebuild the same
 * list, showing only the first three packs unless ViewMoreClicked is true. A "BasePackChanged"
 * message removes the base pack from the cart and records it in the unsubscribe cart, then either
 * broadcasts ComparePackChanged or calls AddMyFTAPack. All four tap handlers share one
 * ButtonClicked flag, and network access decides between API calls and the local database.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Package;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CuratePacks : ContentView
    {
        /// <summary>
        /// Language id passed to GetPackageList by the SD and HD taps; it starts empty.
        /// </summary>
        string sessionLanguageId = "";
        string sessionProductId = "";
        /// <summary>
        /// Current product type, "SD" or "HD", set by the SD and HD taps; a pack tap reads it to
        /// decide whether an SD customer is opening an HD pack.
        /// </summary>
        string channeltype = "SD";
        /// <summary>
        /// Looks up localized toast texts such as "TryAgain" and "NoInternetConnection" from the
        /// app's resource set.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        readonly PackagesAPIServices _packagesAPIService;
        PackDetailsListDto packageList = new PackDetailsListDto();
        List<TalvitecBouquetsDto> items = new List<TalvitecBouquetsDto>();
        PackChannelsListDto PackChannelsList = new PackChannelsListDto();
        List<Genrelist> Genrelists = new List<Genrelist>();
        TalvitecBouquetsDto packagedetails = new TalvitecBouquetsDto();
        public bool Sdcustomer;
        public bool IsRecommendedPacks;

        /// <summary>
        /// Read once when the view is created, so a smart card value saved later is not seen by
        /// this instance.
        /// </summary>
        string smartCard = Preferences.Get("smartcard", "");

        readonly HomeAPIService _homeAPIService;
        string SearchKey = string.Empty;
        /// <summary>
        /// When false, every list rebuild keeps only the first three packs; when true, the full
        /// list is bound.
        /// </summary>
        bool ViewMoreClicked;
        /// <summary>
        /// Re-entrancy guard shared by all four tap handlers: it is set on entry and cleared on
        /// exit or in the catch block, so a tap that arrives while an earlier async tap is still
        /// running is dropped rather than queued.
        /// </summary>
        bool ButtonClicked = false;
        Log_Firebase log = new Log_Firebase();

        //simple bindable property
        public static readonly BindableProperty ImagePathProperty =
            BindableProperty.Create(nameof(ImagePath), typeof(string), typeof(CuratePacks), string.Empty);

        public static readonly BindableProperty LanguageNameProperty =
            BindableProperty.Create(nameof(LanguageName), typeof(string), typeof(CuratePacks), string.Empty);

        /// <summary>
        /// Setting LanguageId, for example through binding, triggers OnPropertyChanged, which loads
        /// that language's packages.
        /// </summary>
        public static readonly BindableProperty LanguageIdProperty =
            BindableProperty.Create(nameof(LanguageId), typeof(string), typeof(CuratePacks), string.Empty);

        public CuratePacks()
        {
            InitializeComponent();
            // The footer comes from CreateShowMoreView and each row from the LoadDataTemplate
            // method of a helper whose root is this view.
            TalviTecCuratePackage.FooterTemplate = new DataTemplate(CreateShowMoreView);
            TalviTecCuratePackage.ItemTemplate = new DataTemplate(new tc { root = this }.LoadDataTemplate);
          
            _packagesAPIService = new PackagesAPIServices();
            IsRecommendedPacks = false;
            _homeAPIService = new HomeAPIService();

            // Resets the MyFtaSelected preference to false each time the view is built.
            Preferences.Set("MyFtaSelected", false);

            // Subscriptions are keyed on App.Current rather than on this view, so removing them
            // first leaves only the newest instance's handlers; without this, each new CuratePacks
            // would add another handler and each message would run once per instance created.
            MessagingCenter.Unsubscribe<App>(App.Current, "ComparePackChanged");
            MessagingCenter.Unsubscribe<App, UnsubscribeShoppingCart>(App.Current, "BasePackChanged");

            // Rebuilds the list from the shared "PackageList" property; it does nothing when that
            // key is missing or null, for example before any list has been stored.
            MessagingCenter.Subscribe<App>(App.Current, "ComparePackChanged", (sender) =>
            {
            if (Application.Current.Properties.ContainsKey("PackageList") && Application.Current.Properties["PackageList"] != null)
                    {
                if (!ViewMoreClicked)
                {

                    TalviTecCuratePackage.ItemsSource =
                        ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"])
                        .Take(3);
                }
                else
                {
                    TalviTecCuratePackage.ItemsSource =
                        ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
                }
            }
            });

            // Handles a base pack being moved to the unsubscribe cart. PackStatus picks a plain
            // move (AddToCart) or a switch (AddToCartSwitch) that ends in AddMyFTAPack; any other
            // status value does nothing.
            MessagingCenter.Subscribe<App, UnsubscribeShoppingCart>(App.Current, "BasePackChanged", async (Sender, cartobject) =>
            {

                if(cartobject.PackStatus == (int)Common.Enums.AddToCart.AddToCart)
                {
                    // Only a cart row that is a base pack with the same name is removed, so add-on
                    // rows with that name stay in the cart.
                    var item = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack && a.PackageName == cartobject.PackageName);

                    if (item != null)
                    {
                        await App.Database.Cart_DeletePackage(item);
                    }
                    var unsubscribeitem = App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack && a.PackageName == cartobject.PackageName);

                    // Saving only when no matching base pack is already in the unsubscribe cart
                    // keeps duplicates out; in both cases the list is refreshed through
                    // ComparePackChanged.
                    if (unsubscribeitem == null)
                    {
                        // A save result of zero or less counts as failure: the user gets a retry
                        // toast and the list is not refreshed.
                        if (await App.Database.UnsubscribeCart_SavePackge(cartobject) > 0)
                        {
                            MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "ComparePackChanged");
                        }
                            
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }
                    }
                    else
                    {
                        MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "ComparePackChanged");
                    }

                }

                else if(cartobject.PackStatus == (int)Common.Enums.AddToCart.AddToCartSwitch)
                {
                    // The switch path turns the busy indicator on, runs the same cart removal and
                    // unsubscribe save as above, then hands over to AddMyFTAPack instead of
                    // refreshing the list.
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });

                    await Task.Run(() =>
                    {
                       
                    });

                    var item = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack && a.PackageName == cartobject.PackageName);
                    if (item != null)
                    {
                        await App.Database.Cart_DeletePackage(item);
                    }

                    var unsubscribeitem = App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a =>a.IsBasepack && a.PackageName == cartobject.PackageName);

                    if (unsubscribeitem == null)
                    {
                        if (await App.Database.UnsubscribeCart_SavePackge(cartobject) > 0)
                        {
                            AddMyFTAPack();
                        }
                        else
                        {
                            // This branch turns the indicator off only when the save fails; on the
                            // success paths it stays on when AddMyFTAPack is called.
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                        }
                    }
                    else
                    {
                        AddMyFTAPack();
                    }
                }
             
            });
        }
        
        /// <summary>
        /// Reacts only to LanguageId changes; the other bindable properties just store their
        /// values.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == LanguageIdProperty.PropertyName)
            {
                // An empty or null id skips the load, but the busy indicator is still turned off
                // below.
                if (!string.IsNullOrEmpty(LanguageId))
                    GetLanguagePackageList(LanguageId);



                ProgressBarLoader.SetBusyStateOff();
            }
        }

        //simple bindable property
        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        public string LanguageName
        {
            get { return (string)GetValue(LanguageNameProperty); }
            set { SetValue(LanguageNameProperty, value); }
        }

        public string LanguageId
        {
            get { return (string)GetValue(LanguageIdProperty); }
            set { SetValue(LanguageIdProperty, value); }
        }
        /// <summary>
        /// Opens the language picker as a modal page. Online it fetches languages from the API;
        /// offline it falls back to the list cached in the local database and shows a no-internet
        /// toast when nothing is cached.
        /// </summary>
        async void Language_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    LanguageListDto languageListDto = new LanguageListDto();

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        languageListDto = await _packagesAPIService.GetLanguagesList();
                        TalviTecCuartePacks pack = new TalviTecCuartePacks(languageListDto);
                        await this.Navigation.PushModalAsync(pack);
                    }
                    else
                    {
                        languageListDto = await App.Database.GetPacksDetailsAsync();

                        if (languageListDto != null)
                        {
                            TalviTecCuartePacks pack = new TalviTecCuartePacks(languageListDto);
                            await this.Navigation.PushModalAsync(pack);
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    // Cleared only after the modal push completes; if anything throws, the catch
                    // clears it and logs the exception instead.
                    ButtonClicked = false;
                }

            }
            catch (Exception ex)
            {
                ButtonClicked = false;
                await log.AddExceptionLog(ex);
            }
        }

        /// <summary>
        /// Switches the list to SD packs: it disables the SD label during the load, fetches
        /// packages when online, then publishes and renders the result.
        /// </summary>
        async void SD_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    this.SDText.IsEnabled = false;
                    channeltype = "SD";

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // SD is highlighted and HD greyed only when online; offline the label
                        // colours stay as they were.
                        SDColorChange.TextColor = Color.FromHex("#EE3823");
                        HDColorChange.TextColor = Color.FromHex("#B9B9B9");

                        string prodid = Common.Enums.GetEnumDescription(Common.Enums.ProductType.SD);
                        sessionProductId = prodid;
                        // The product id is the description text of ProductType.SD, and it is also
                        // kept in sessionProductId.
                        packageList = await GetPackageList(sessionLanguageId, prodid);
                    }
                    else
                    {
                        // Offline, packageList keeps whatever the last fetch returned, so the
                        // steps below publish and render that earlier list again.
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }

                    // Stored in the shared properties so that the ComparePackChanged handler can
                    // later rebuild from this same list.
                    Application.Current.Properties["PackageList"] = packageList.PackagesList;

                    items = packageList.PackagesList;

                    // The Package1 and Package2 entries are cleared on every SD tap, even when SD
                    // was already selected.
                    Application.Current.Properties["Package1"] = null;
                    Application.Current.Properties["Package2"] = null;

                    // Same three-item rule as the ComparePackChanged handler: with five packs,
                    // only the first three are bound unless ViewMoreClicked is true.
                    if (!ViewMoreClicked)
                    {
                        this.TalviTecCuratePackage.ItemsSource =
                      ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"])
                      .Take(3);
                    }
                    else
                    {
                        this.TalviTecCuratePackage.ItemsSource =
                       ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
                    }



                    this.SDText.IsEnabled = true;
                    ButtonClicked = false;
                }

            }
            catch (Exception ex)
            {
                ButtonClicked = false;
                await log.AddExceptionLog(ex);
            }
        }


        /// <summary>
        /// Same steps as SD_Tapped, but with the HD colours, ProductType.HD, and the HDClick
        /// control disabled during the load.
        /// </summary>
        async void HD_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    this.HDClick.IsEnabled = false;
                    channeltype = "HD";

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        HDColorChange.TextColor = Color.FromHex("#EE3823");
                        SDColorChange.TextColor = Color.FromHex("#B9B9B9");

                        string prodid = Common.Enums.GetEnumDescription(Common.Enums.ProductType.HD);
                        sessionProductId = prodid;
                        packageList = await GetPackageList(sessionLanguageId, prodid);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }

                    Application.Current.Properties["PackageList"] = packageList.PackagesList;

                    items = packageList.PackagesList;

                    Application.Current.Properties["Package1"] = null;
                    Application.Current.Properties["Package2"] = null;

                    if (!ViewMoreClicked)
                    {                    
                        this.TalviTecCuratePackage.ItemsSource =
                        ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"])
                            .Take(3);
                    }
                    else
                    {
                        this.TalviTecCuratePackage.ItemsSource =
                        ItemSourceBuilder((List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"]);
                    }

                    



                    this.HDClick.IsEnabled = true;
                    ButtonClicked = false;
                }

            }
            catch (Exception ex)
            {
                ButtonClicked = false;
                await log.AddExceptionLog(ex);
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped pack. It copies the pack's fields into an
        /// AddOnDetail, attaches the pack's channel genres from the API or the local cache, then
        /// pushes PackageDetailAnimationPage as a modal page.
        /// </summary>
        async void PackagesTapGestureRecognizer(object sender, System.EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // The sender must be a Frame whose BindingContext is a TalvitecBouquetsDto;
                    // any other sender throws an InvalidCastException, which the catch logs.
                    Frame view = (Frame)sender;
                    TalvitecBouquetsDto packagesData = (TalvitecBouquetsDto)view.BindingContext;
                    AddOnDetail addOnDetail = new AddOnDetail();

                    // Customer_Type is upper-cased before the check, so "sd" and "SD" both match;
                    // nothing in this handler sets Sdcustomer back to false, so once set it stays
                    // true for later taps.
                    if (channeltype.Equals("HD") && Preferences.Get("Customer_Type", "").ToUpper().Contains("SD"))
                    {
                        Sdcustomer = true;
                    }

                    addOnDetail.PackageId = Convert.ToInt32(packagesData.PackageId);
                    addOnDetail.PackageName = packagesData.PackageName;
                    // The price is rounded to two decimals, e.g. 199.456 becomes 199.46.
                    addOnDetail.PackageNewPrice = Math.Round(Convert.ToDouble(packagesData.Packprice), 2);
                    addOnDetail.PackageSmsCode = packagesData.SMSCode;
                    addOnDetail.AddonChannelCount = Convert.ToInt32(packagesData.ChannelCount);
                    addOnDetail.IsSelected = packagesData.IsSelected;
                    addOnDetail.IsNotSelected = packagesData.IsNotSelected;
                    addOnDetail.Pricelist = packagesData.listprice;
                    // Every pack opened from this list is marked as both base plan and base pack.
                    addOnDetail.ISBasePlan = true;
                    addOnDetail.IsBasepack = true;
                    addOnDetail.IsRecommendedPackNavigation = IsRecommendedPacks;
                    addOnDetail.SDCustomer = Sdcustomer;
                    addOnDetail.IsInSubscription = packagesData.IsInSubscription;
                    addOnDetail.IsInCart = packagesData.IsInCart;
                    addOnDetail.IsInUnsubscribeCart = packagesData.IsInUnsubscribeCart;
                    Genrelists = new List<Genrelist>();

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The third argument is the description text of
                        // PackChannelDetails.TalvitecCuratePackage, converted to int.
                        PackChannelsList = await _packagesAPIService.GetPackChannelDetailsList(packagesData.PackageId.ToString(), packagesData.PackageName, Convert.ToInt32(Common.Enums.GetEnumDescription(Common.Enums.PackChannelDetails.TalvitecCuratePackage)));

                        if (PackChannelsList.PostStatus)
                        {
                            if (!String.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                            {
                                // GenreJsonString holds a JSON array of PackChannelsListDto; only
                                // the Genres of its first element are used.
                                PackChannelsList.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString).FirstOrDefault().Genres;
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
                        // Offline, the cached curated pack details are used only when their
                        // PackageId matches the tapped pack; otherwise a no-internet toast is
                        // shown and Genres stays empty.
                        PackChannelsList = await App.Database.GetCuratePackChannelDetails();

                        if (PackChannelsList != null && PackChannelsList.PackageId == Convert.ToInt32(packagesData.PackageId))
                        {
                            if (PackChannelsList.PostStatus)
                            {

                                if (!String.IsNullOrEmpty(PackChannelsList.GenreJsonString))
                                {
                                    PackChannelsList.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(PackChannelsList.GenreJsonString).FirstOrDefault().Genres;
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
                            // packages are empty

                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    // Genrelists is an instance field and is cleared per tap. When the current
                    // fetch yields no genres, an empty list is attached to this pack.
                    addOnDetail.Genres = Genrelists;
                    // Online, the detail page opens even when there are no genres; offline, it
                    // opens only when the cache supplied at least one genre.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // int.Parse(LanguageId) throws when LanguageId is empty or not numeric;
                        // the catch then clears ButtonClicked, logs the exception and turns off
                        // the busy indicator.
                        PackageDetailAnimationPage.PackageDetailAnimationPage packageDetailAnimationPage = new PackageDetailAnimationPage.PackageDetailAnimationPage(addOnDetail, true, int.Parse(LanguageId), LanguageName, ImagePath, false);
                        ProgressBarLoader.SetBusyStateOff();

                        await this.Navigation.PushModalAsync(packageDetailAnimationPage);
                    }
                    else
                    {
                        if (addOnDetail != null && addOnDetail.Genres.Count > 0 )
                        {
                            PackageDetailAnimationPage.PackageDetailAnimationPage packageDetailAnimationPage = new PackageDetailAnimationPage.PackageDetailAnimationPage(addOnDetail, true, int.Parse(LanguageId), LanguageName, ImagePath, false);
                            ProgressBarLoader.SetBusyStateOff();

                            await this.Navigation.PushModalAsync(packageDetailAnimationPage);
                        }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                        
                    }

                    ButtonClicked = false;
                }

            }
            catch (Exception ex)
            {
                // Besides clearing the guard and logging, this turns off the busy indicator so
                // that a failed tap does not leave the loader showing.
                ButtonClicked = false;
                await log.AddExceptionLog(ex);
                ProgressBarLoader.SetBusyStateOff();
            }
        }
    }
}
