/*
 * Shows one add-on package's details and lets the user add it to the cart or mark it for
 * comparison. Each constructor copies the package's name, id, channel count and rounded price into
 * labels and fields, picks which add, select and compare buttons show, starts fade animations, and
 * subscribes to app-wide messages that refresh the price and month label. Compare state comes from
 * the "Package1" and "Package2" entries in Application.Current.Properties, checked on appearing
 * and when a popup-closed message arrives. Adding opens a cycle popup when the package has cycles;
 * otherwise AddPackageToCart saves a ShoppingCart row through App.Database.
 */
namespace Talvitec.Views.Package.PackageDetailAnimationPage
{
    using AiForms.Layouts;
    using Newtonsoft.Json;
    using Rg.Plugins.Popup.Services;
    using Talvitec.Model;
    using Talvitec.Resource;
    using Talvitec.Services;
    using Talvitec.Views.Popups;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageDetailAnimationPage : ContentPage
    {
        private readonly PackagesAPIServices _packagesAPIService;

        public StackBindingContent obj = new StackBindingContent();
        private int langid;
        private string langName;
        private string langImage;
        private List<TalvitecBouquetsDto> items = new List<TalvitecBouquetsDto>();


        /// <summary>
        /// Looks up localized strings under the Talvitec.Resource.Resources base name in this
        /// page's assembly; GetString returns null for a key it cannot find.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(PackageDetailAnimationPage).GetTypeInfo().Assembly);
        /// <summary>
        /// Read once when the page instance is created, so later changes to the stored preference
        /// are not seen by this page.
        /// </summary>
        private string smartCard = Preferences.Get("smartcard", "");
        private bool IsgenresCountZero;
        private readonly HomeAPIService _homeAPIService;
        public double x1;
        public double y;
        public double _width;
        public double _height;
        private bool isSizeAllocated = false;
        /// <summary>
        /// True puts the page in select mode, with the select buttons shown and the add buttons
        /// hidden; the value-taking constructors set it from their value argument.
        /// </summary>
        public bool buttonvalue =false;
        public bool IsBasePlanNavigation = false;

        private int id;
        /// <summary>
        /// Copied from AddonChannelCount by the constructors that take a package.
        /// </summary>
        private int? ChannelsCount = 0;
        private string packagename;
        private bool isscrollEnable;
        private bool SDcustomer = false;
        private bool SpecificCustomer = false;
        private static bool IsInBusyState;
        /// <summary>
        /// Static, so it is shared by every instance of this page; the month-tap handlers rebind
        /// OuterStackLayout to it only when it is not null.
        /// </summary>
        public static AddOnDetail BindingObject;
        private bool IsBroadcasterBouquet;



        /// <summary>
        /// Readonly, but the package constructors may still replace it; it ends up holding the same
        /// DTO instance passed to them.
        /// </summary>
        private readonly AddOnDetail addOnDetailsList = new AddOnDetail();

        private readonly List<Genrelist> Genrelists = new List<Genrelist>();

        private AddOnDetail adddetails = new AddOnDetail();
        /// <summary>
        /// Default billing label; the third constructor compares the package's Date against it.
        /// </summary>
        public string month = "1 month";


        public PackageDetailAnimationPage()
        {
            InitializeComponent();
            InitializeHeading();
            _homeAPIService = new HomeAPIService();
            _packagesAPIService = new PackagesAPIServices();
           
            // Zero duration sets opacity to 0 at once, so the label starts invisible.
            ChannelCount.FadeTo(0, 0);
            // At this point buttonvalue still holds its false initializer, so addButton2 is the
            // button that gets faded.
            if (!buttonvalue)
            {
                addButton2.FadeTo(0, 0);
            }
            else
            {
                selectButton2.FadeTo(0, 0);
            }
            // No space is inserted, so the label reads "For1 month".
            Month.Text = "For" + month;
            // This handler rebuilds the price from adddetails rather than from its data argument.
            MessagingCenter.Subscribe<App, AddOnDetail>(Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked", (sender, data) =>
            {

                // Rounds to two places, then formats with group separators, e.g. 1234.567 becomes
                // 1234.57 and shows as "1,234.57" under an en-US culture.
                PackageNewPrice.Text = Math.Round(Convert.ToDouble(adddetails.PackageNewPrice), 2).ToString("N2");
                Month.Text = adddetails.Month;
                if (BindingObject != null)
                {
                    BindingObject.IsInCart = true;
                    BindingObject.IsInUnsubscribeCart = false;
                    // Clearing the context first makes the bindings re-read BindingObject even
                    // when that same instance is already bound.
                    this.OuterStackLayout.BindingContext = null;
                    this.OuterStackLayout.BindingContext = BindingObject;
                }

            });
        }

        /// <summary>
        /// Constructor that also records the language id, name and image, and copies the SD
        /// customer flag from the package.
        /// </summary>
        public PackageDetailAnimationPage(AddOnDetail addOnDetailsListDto, bool value, int languageId, string languageName, string languageImage, bool BroadCasterBoquetsShowPackName)
        {
            InitializeComponent();
            SetGenreAndChannelTemplates();
            _homeAPIService = new HomeAPIService();
            _packagesAPIService = new PackagesAPIServices();
            ChannelsCount = addOnDetailsListDto.AddonChannelCount;
            SDcustomer = addOnDetailsListDto.SDCustomer;
            OuterStackLayout.BindingContext = addOnDetailsListDto;
            // Three compare states: IsSelected shows the go-to-compare control, IsNotSelected
            // shows add-to-compare, and neither hides both; IsSelected wins if both are set.
            if (addOnDetailsListDto.IsSelected)
            {
                addcompare.IsVisible = false;
                gocompare.IsVisible = true;
            }
            else if (addOnDetailsListDto.IsNotSelected)
            {
                addcompare.IsVisible = true;
                gocompare.IsVisible = false;
            }
            else
            {
                addcompare.IsVisible = false;
                gocompare.IsVisible = false;
            }
            langid = languageId;
            langName = languageName;
            langImage = languageImage;
            buttonvalue = value;
            // Select mode swaps the add buttons for the select buttons and hides the NA notice.
            if (value == true)
            {
                addButton.IsVisible = false;
                addButton2.IsVisible = false;
                selectButton.IsVisible = true;
                selectButton2.IsVisible = true;
                NARequired.IsVisible = false;
            }
            else
            {
                addButton.IsVisible = true;
                addButton2.IsVisible = true;
                selectButton.IsVisible = false;
                selectButton2.IsVisible = false;
            }
            addOnDetailsList = addOnDetailsListDto;
            adddetails = addOnDetailsListDto;
            PackName.Text = addOnDetailsListDto.PackageName;
            packagename = addOnDetailsListDto.PackageName;
            id = addOnDetailsListDto.PackageId;
            IsBroadcasterBouquet = BroadCasterBoquetsShowPackName;

            // Broadcaster bouquets hide the detail package name.
            if (BroadCasterBoquetsShowPackName == true)
            {
                DetailPackName.IsVisible = false;
            }
            AddonChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString();
            PackageNewPrice.Text = Math.Round(Convert.ToDouble(addOnDetailsListDto.PackageNewPrice), 2).ToString("N2");
            // For example, 12 channels gives "12 " followed by the localized channel_small text.
            ChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString() + " " + resourceManager.GetString("channel_small");
            Genrelists = addOnDetailsList.Genres;

            InitializeHeading();
            // The fades are not awaited, so the constructor continues while the label fades over
            // 1000 ms and the active second button over 250 ms.
            ChannelCount.FadeTo(0, 1000);
            if (!value)
            {
                addButton2.FadeTo(0, 250);
            }
            else
            {
                selectButton2.FadeTo(0, 250);
            }
            // These subscriptions target Application.Current, so they outlive this page; each new
            // instance first drops the handlers of the page opened before it.
            MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "OnPopUpClosed");
            // A closed popup may have changed the stored compare packages, so the add/go compare
            // toggle is re-evaluated.
            MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "OnPopUpClosed", (sender) =>
            {
                checkComparepackage();
            });
            MessagingCenter.Unsubscribe<App>(Xamarin.Forms.Application.Current, "OnTwoPop");
            MessagingCenter.Subscribe<App>(Xamarin.Forms.Application.Current, "OnTwoPop", (sender) =>
            {
                // The returned task is not awaited; the modal pop runs while the handler returns.
                Navigation.PopModalAsync(true);
            });
            MessagingCenter.Unsubscribe<App, AddOnDetail>(Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked");
            MessagingCenter.Subscribe<App, AddOnDetail>(Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked", (sender, data) =>
            {

                // This handler takes price and month from the message payload, e.g. a payload
                // price of 299.999 shows as "300.00".
                PackageNewPrice.Text = Math.Round(Convert.ToDouble(data.PackageNewPrice), 2).ToString("N2");
                Month.Text = data.Month;
                if (BindingObject != null)
                {
                    BindingObject.IsInCart = true;
                    BindingObject.IsInUnsubscribeCart = false;
                    this.OuterStackLayout.BindingContext = null;
                    this.OuterStackLayout.BindingContext = BindingObject;
                }

            });
        }

        /// <summary>
        /// Constructor used with a base-plan flag and no language data; it also records whether the
        /// package is for a specific user.
        /// </summary>
        public PackageDetailAnimationPage(AddOnDetail addOnDetailsListDto, bool value, bool BroadCasterBoquetsShowPackName, bool isBasePlanNavigation = false)
        {
            InitializeComponent();
            SetGenreAndChannelTemplates();
            adddetails = addOnDetailsListDto;
            IsBasePlanNavigation = isBasePlanNavigation;
            _homeAPIService = new HomeAPIService();
            _packagesAPIService = new PackagesAPIServices();
            ChannelsCount = addOnDetailsListDto.AddonChannelCount;
            buttonvalue = value;
            OuterStackLayout.BindingContext = addOnDetailsListDto;
            // SpecificCustomer later makes AddButton_Clicked show an alert instead of adding to
            // the cart.
            if (addOnDetailsListDto.SpecificUser)
            {
                SpecificCustomer = true;
            }
            if (value == true)
            {
                addButton.IsVisible = false;
                addButton2.IsVisible = false;
                selectButton.IsVisible = true;
                selectButton2.IsVisible = true;
                NARequired.IsVisible = false;
            }
            else
            {
                selectButton.IsVisible = false;
                selectButton2.IsVisible = false;
                // When neither IsNotSelected nor IsSelected is set, the add buttons keep whatever
                // visibility the markup gave them.
                if (adddetails.IsNotSelected)
                {
                    addButton.IsVisible = true;
                    addButton2.IsVisible = true;
                }
                else if (adddetails.IsSelected)
                {
                    addButton.IsVisible = false;
                    addButton2.IsVisible = false;
                }
            }
            // A null Date shows the default month text; a Date equal to "1 month" leaves the label
            // as the markup set it; any other Date is shown as is.
            if (addOnDetailsListDto.Date != null)
            {
                if (!addOnDetailsListDto.Date.Equals(month))
                {
                    Month.Text = addOnDetailsListDto.Date;
                }
            }
            else
            {
                Month.Text = month;
            }

            addOnDetailsList = addOnDetailsListDto;
            PackName.Text = addOnDetailsListDto.PackageName;
            packagename = addOnDetailsListDto.PackageName;
            id = addOnDetailsListDto.PackageId;
            IsBroadcasterBouquet = BroadCasterBoquetsShowPackName;
            // Outside broadcaster bouquets the NA notice is always hidden; inside them it stays
            // visible unless select mode hid it above.
            if (BroadCasterBoquetsShowPackName == true)
            {
                DetailPackName.IsVisible = false;
            }
            else
            {
                NARequired.IsVisible = false;
            }
            AddonChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString();
            PackageNewPrice.Text = Math.Round(Convert.ToDouble(addOnDetailsListDto.PackageNewPrice), 2).ToString("N2");
            ChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString() + " " + resourceManager.GetString("channel_small");
            Genrelists = addOnDetailsList.Genres;

            InitializeHeading();
            ChannelCount.FadeTo(0, 1000);
            if (!value)
            {
                addButton2.FadeTo(0, 250);
            }
            else
            {
                selectButton2.FadeTo(0, 250);
            }
            MessagingCenter.Unsubscribe<App, AddOnDetail>(Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked");
            MessagingCenter.Subscribe<App, AddOnDetail>(Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked", (sender, data) =>
            {

                // Here adddetails is the package passed to this constructor, so the refreshed
                // price and month come from that object.
                PackageNewPrice.Text = Math.Round(Convert.ToDouble(adddetails.PackageNewPrice), 2).ToString("N2");
                Month.Text = adddetails.Month;
                if (BindingObject != null)
                {
                    BindingObject.IsInCart = true;
                    BindingObject.IsInUnsubscribeCart = false;
                    this.OuterStackLayout.BindingContext = null;
                    this.OuterStackLayout.BindingContext = BindingObject;
                }

            });
        }


        /// <summary>
        /// Shows a no-channel toast when the genre flag is set, then re-checks whether the
        /// go-to-compare state still holds.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (IsgenresCountZero)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoChannel"));
            }
            // Only the go-to-compare state is re-evaluated here; if neither compare slot exists
            // the controls stay unchanged.
            if (gocompare.IsVisible == true)
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Package1") || Xamarin.Forms.Application.Current.Properties.ContainsKey("Package2"))
                {
                    TalvitecBouquetsDto package1 = Xamarin.Forms.Application.Current.Properties.ContainsKey("Package1") ? (TalvitecBouquetsDto)Xamarin.Forms.Application.Current.Properties["Package1"] : null;
                    TalvitecBouquetsDto package2 = Xamarin.Forms.Application.Current.Properties.ContainsKey("Package2") ? (TalvitecBouquetsDto)Xamarin.Forms.Application.Current.Properties["Package2"] : null;
                    // Matching is by package name against the displayed name; a match in either
                    // slot keeps go-to-compare, otherwise the page falls back to add-to-compare.
                    if (package1 != null && package1.PackageName.Equals(PackName.Text))
                    {
                        addcompare.IsVisible = false;
                        gocompare.IsVisible = true;
                    }
                    else if (package2 != null && package2.PackageName.Equals(PackName.Text))
                    {
                        addcompare.IsVisible = false;
                        gocompare.IsVisible = true;
                    }
                    else
                    {
                        addcompare.IsVisible = true;
                        gocompare.IsVisible = false;
                    }
                }
            }
        }
        /// <summary>
        /// comparepackage check
        /// </summary>
        public void checkComparepackage()
        {
            // Counterpart to OnAppearing: it only acts while add-to-compare is showing and only
            // when both compare slots are filled, switching to go-to-compare if either slot names
            // this package.
            if (addcompare.IsVisible == true)
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Package1") && Xamarin.Forms.Application.Current.Properties.ContainsKey("Package2"))
                {
                    // Both entries are cast straight to TalvitecBouquetsDto, so each slot must
                    // hold that type.
                    TalvitecBouquetsDto package1 = (TalvitecBouquetsDto)Xamarin.Forms.Application.Current.Properties["Package1"];
                    TalvitecBouquetsDto package2 = (TalvitecBouquetsDto)Xamarin.Forms.Application.Current.Properties["Package2"];
                    if (package1.PackageName.Equals(PackName.Text))
                    {
                        addcompare.IsVisible = false;
                        gocompare.IsVisible = true;
                    }
                    else if (package2.PackageName.Equals(PackName.Text))
                    {
                        addcompare.IsVisible = false;
                        gocompare.IsVisible = true;
                    }
                    else
                    {
                        addcompare.IsVisible = true;
                        gocompare.IsVisible = false;
                    }
                }
            }
        }
        private void ChannelScrollview_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Returning to the top disables the channel scroll view and clears isscrollEnable;
            // nothing in this page re-enables it.
            if (e.ScrollY == 0)
            {
                ChannelScrollview.IsEnabled = false;
                isscrollEnable = false;
            }
        }
        private async void AddButton_Clicked(object e, EventArgs eventArgs)
        {
            // Both add buttons are disabled while the awaited work runs so a second tap cannot
            // start another add, and are re-enabled once the popup has been pushed or the cart
            // save finishes.
            addButton2.IsEnabled = false;
            addButton.IsEnabled = false;
            if (!SpecificCustomer)
            {
                // A package with one or more billing cycles lets the user pick one in
                // MutipleCyclePopup; without cycles it is added directly at its current price.
                if (adddetails.Cycle != null && adddetails.Cycle.Count > 0)
                {
                    MutipleCyclePopup MutipleCyclePopup = new MutipleCyclePopup(adddetails.Cycle, adddetails);
                    await PopupNavigation.Instance.PushAsync(MutipleCyclePopup);
                }
                else
                {
                    // The base price becomes the current price as text, e.g. 199 becomes "199".
                    adddetails.baseprice = adddetails.PackageNewPrice.ToString();
                    await AddPackageToCart(adddetails);
                }
            }
            else
            {
                await DisplayAlert(resourceManager.GetString("Alert"), "NCF/ MY FTA subscribers cannot purchase any packs from Contoso TV Bouquet", "OK");
            }
            
            addButton.IsEnabled = true; addButton2.IsEnabled = true;
        }

        /// <summary>
        /// On success, marks the passed package as selected and hides the add buttons; on failure,
        /// only shows a try-again toast and leaves the flags as they were.
        /// </summary>
        public async Task AddPackageToCart(AddOnDetail adddetails)
        {
            var item = await AddPacktoCart(adddetails);
            if (item == true)
            {
                adddetails.IsSelected = true;
                adddetails.IsNotSelected = false;
                addButton.IsVisible = false;
                addButton2.IsVisible = false;
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("AddedCart"));
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
        }

        /// <summary>
        /// Builds a cart row from the package, storing Cycle both as the object and as a Json.NET
        /// string, and reports whether the database save succeeded.
        /// </summary>
        public async Task<bool> AddPacktoCart(AddOnDetail obj)
        {
            ShoppingCart cart = new ShoppingCart()
            {
                PackageName = obj.PackageName,
                BasePrice = obj.baseprice,
                Price = Convert.ToString(obj.PackageNewPrice),
                PackageId = Convert.ToString(obj.PackageId),
                Poid = Convert.ToString(obj.Poid),
                Month = obj.Month,
                Cycle = obj.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(obj.Cycle)

            };
            var item = await App.Database.Cart_SavePackge(cart);
            // A positive save result means success, e.g. 1 returns true and 0 returns false.
            if (item > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
