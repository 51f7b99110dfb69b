/*
 * Shows a customer's subscribed packages in three collapsible sections, each a grouped ListView
 * built entirely in code. The constructor builds the layout, prepares the local SQLite cart tables
 * and sets the cart badge from the current user's cart rows. It then starts
 * GetSubscribedBouquetList, which calls two package services at once and fills or hides each
 * section from the results. Expand and collapse state lives in page-level bool flags, and the
 * header DataTemplates read those flags each time the ListView creates a header, so the click
 * handlers reset flags before rebinding ItemsSource. The cart button copies CustomerPackageInfo
 * data into Core.AvailableBrandels and opens the cart page modally, while back and submit both pop
 * this modal page.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Talvitec.Model.Skip2_Watch.CustomerProfile;
using Talvitec.Model.Skip2_Watch.Subscribe_Bouquet;
using Talvitec.Services.Cashier;
using Talvitec.Services.Customercare;
using Talvitec.Services.Package;
using Talvitec.Services.Skip2Watch;
using Talvitec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Dialogs;
using Talvitec.Views.API.Skip2_Watch.CAF;
using Talvitec.Util.XamFormsHelpers;
using Talvitec.Util.KeyConstants;
using Talvitec.Services.Cashier.Exceptions;
using Talvitec.Model.Skip2_Watch.CAF;
using Talvitec.Services.Counters;
using Talvitec.Services.Counters.Exceptions;
using Talvitec.Setting;
using Talvitec.Model.StockManagement;
using Talvitec.Services.Package.Exceptions;
using SQLite;
using System.IO;
using Talvitec.Bouquet;
using Talvitec.Model.Skip2_Watch.SmartCardValidate;
using Talvitec.Views.API.Skip2_Watch.CAF.Confirm_Transaction;
using static Talvitec.Util.PrintConstants;
using Talvitec.StockManagement.QueryStockToVerify;
using Talvitec.Model.Skip2_Watch.StockManagement.CheckStock;
using Talvitec.Services.StockManagement;
using Talvitec.Services.StockManagement.Exceptions;
using static Talvitec.Util.API_EndPoints.URLConstants;
using Talvitec.SubscribedPackageDetails;
using Talvitec.Model.Skip2_Watch.ClientCallout;
using Talvitec.Replacement_Standard.MakeReplacement;
using Talvitec.Repair_Package;
using static Talvitec.Util.CustomersConstants;
using static Talvitec.Util.RechargeConstants;
using Xfx;
using Talvitec.Services.Sales;
using Talvitec.Resource;

namespace Talvitec.SubscribedPacks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribedPacks : ContentPage
    {
        /// <summary>
        /// Package state used as the source of the rebound lists in the plus/minus handlers, and
        /// whose Brandel cartButton_Clicked copies into Core.AvailableBrandels.
        /// </summary>
        PackageDetails CustomerPackageInfo;
        PackageData NonTalvitecBouquetList;

        /// <summary>
        /// Expanded state of the first section; it starts false and flips on each tap of that
        /// section, and the broadcaster and à la carte plus/minus handlers reset it to false.
        /// </summary>
        bool isTalvitecBouquetsList;
        /// <summary>
        /// Expanded state of the à la carte section, toggled by AlacarteExapandCollapse and cleared
        /// by the broadcaster plus/minus handlers.
        /// </summary>
        bool isAlacarteList;

        /// <summary>
        /// Every control field below is created and assigned in InitializeComponent, so none may be
        /// touched before it runs; BroadcasterBouquetsCount and BroadcasterAlacarteCount are later
        /// reassigned by the header templates.
        /// </summary>
        ImageButton Back_Btn;
        RelativeLayout CartBtn;
        ImageButton Cart;
        Frame Cartbadge;
        Label Cartbadgevalue;
        StackLayout TalvitecBouquets;
        Label TalvitecBouquetsCount;
        ImageButton TalvitecBouquetsPlusButton;
        ImageButton TalvitecBouquetsMinusButton;
        Label SunBouquetsNOData;
        ListView TalvitecBouquestlist;
        StackLayout BouquetHeight;
        Label BroadcasterBouquetsCount;
        ImageButton BroadcasterBouquetsPlusButton;
        ImageButton BroadcasterBouquetsMinusButton;
        Label BouquetsNOData;
        ListView BroadcasterPacksList;
        StackLayout AlacarteHeight;
        Label BroadcasterAlacarteCount;
        ImageButton AlacartePlusButton;
        ImageButton AlacarteMinusButton;
        Label AlacarteNOData;
        ListView AlacartePacksList;
        ImageButton SubmitBtn;

        /// <summary>
        /// Opened when the page object is created, before the constructor body runs, on the cart
        /// database file in the app's read-write folder; the constructor's table setup and cart
        /// query share this one connection.
        /// </summary>
        SQLiteConnection cartConnection = new SQLiteConnection(Path.Combine(XamFormsLeafAppProperties.AppReadWriteDBfolder, XamFormsLeafAppProperties.AppDbDeviceCartName));

        /// <summary>
        /// Order matters here: InitializeComponent must run first because every control field is
        /// assigned there and the lines after it dereference them.
        /// </summary>
        public SubscribedPacks()
        {
            InitializeComponent();
            CartBadge_checking();

            // SQLite-net CreateTable creates a table only when it is absent, so the count query
            // below works on a fresh database as well as an existing one.
            cartConnection.CreateTable<PackageTempBridge>();
            cartConnection.CreateTable<PackageTempBridgeArrays>();
            // The header templates are set before any ItemsSource is bound, so every group header
            // the three lists build uses these code-made layouts.
            TalvitecBouquestlist.GroupHeaderTemplate = TalvitecGroupHeader();

            BroadcasterPacksList.GroupHeaderTemplate = BroadcasterPackIDHeader();

            AlacartePacksList.GroupHeaderTemplate = AlacartePackIDHeader();

            Back_Btn.Margin = new Thickness(XamFormsLeafAppMargins.BarBackBtnSingleMargin);
            CartBtn.Margin = new Thickness(XamFormsLeafAppMargins.BarCartBtnMargin);
            // Counts only rows flagged isUserDefinedCart that belong to Core.User.Username; for
            // example 3 such rows for this user plus 2 for another user gives a badge text of "3".
            int chartCount = cartConnection.GetAllWithChildren<PackageTempBridge>(cartduplicationReck => cartduplicationReck.isUserDefinedCart == true
                                && cartduplicationReck.deviceUserIDName == Core.User.Username).Count;
            Cartbadgevalue.Text = chartCount.ToString();

            // The method is async void, so the constructor returns before the services answer; all
            // failures are caught inside the method rather than surfacing here.
            GetSubscribedBouquetList();
        }

        /// <summary>
        /// Loads both subscription lists and fills the three sections. Each section either gets a
        /// single-group ItemsSource and becomes visible, or hides its list and shows its no-data
        /// label, and a matching Core.AvailableBrandels flag records which happened. Failures end
        /// in a popup chosen by exception type and message.
        /// </summary>
        async void GetSubscribedBouquetList()
        {

            try
            {
                // The spinner task and both service calls are started before any await, so the two
                // requests run concurrently while the spinner appears.
                Task startSpinner = Helpers.StartSpinner(this);

                GetBroadcastBouquets_RequestPayload payloadData = new GetBroadcastBouquets_RequestPayload()
                {
                    customerID = Core.Customer.CustomerId
                };

                Task<CustomerPackageResponse> subscribedTalvitecPacksTask = new GetTalvitecPackages_Service().GetTalvitecSubscribedBouquets(payloadData);

                Task<GetSubscribedBroadcastPacks_ResponseModal> subscribedBroadCastPacksTask = new GetSubscribedPackages_Service().GetSubscribedBroadcastPackages(payloadData);

                await startSpinner;
                // WhenAll waits for both requests; if either faults, the await rethrows and
                // control jumps to the catch blocks with the spinner still running.
                await Task.WhenAll(subscribedTalvitecPacksTask, subscribedBroadCastPacksTask);
                await Helpers.StopSpinner(this);

                // Only the first service's response code is checked; when it is rejected the
                // method returns with all three sections as InitializeComponent built them, lists
                // and no-data labels both hidden.
                if (!CodeStatusIsValid(subscribedTalvitecPacksTask.Result.responseHeader.responseCode)) 
                    return;

                GetSubscribedBroadcastPacks_ResponseModal subscribedBroadcastResult = subscribedBroadCastPacksTask.Result;

                // This single description, taken from the first response, becomes the empty-state
                // text for all three sections, including the two fed by the broadcaster response.
                string descriptionText = subscribedTalvitecPacksTask.Result.responseHeader.responseDescription;

                // A null list and an empty list are treated alike: both hide the list and show
                // descriptionText instead.
                if (subscribedTalvitecPacksTask.Result.SmartCardSubscribedPackageList == null || subscribedTalvitecPacksTask.Result.SmartCardSubscribedPackageList.Count == 0)
                {
                    Core.AvailableBrandels.isTalvitecandBroadcasterAPackageAvailable = false;
                    TalvitecBouquestlist.IsVisible = false;
                    SunBouquetsNOData.Text = descriptionText;
                    SunBouquetsNOData.IsVisible = true;
                }
                else
                {
                    Core.AvailableBrandels.isTalvitecandBroadcasterAPackageAvailable = true;
                    ITalvitecGroupHeaderList iTalvitecGroupHeader = TalvitecGroupHeadingSort(subscribedTalvitecPacksTask.Result);
                    // Grouping must be on for the ListView to treat each outer item as a group
                    // with a header; uneven rows let each package row take its own height.
                    TalvitecBouquestlist.IsGroupingEnabled = true;
                    TalvitecBouquestlist.HasUnevenRows = true;
                    TalvitecBouquestlist.ItemsSource = iTalvitecGroupHeader;

                    TalvitecBouquestlist.IsVisible = true;
                    SunBouquetsNOData.IsVisible = false;

                    // When the first section has data, the broadcaster section container
                    // BouquetHeight is switched to StartAndExpand; the empty case leaves it
                    // unchanged.
                    BouquetHeight.VerticalOptions = LayoutOptions.StartAndExpand;
                }

                // Same pattern for the broadcaster bouquet list of the second response, with
                // descriptionText still coming from the first response.
                if (subscribedBroadcastResult.SmartCardSubscribedPackageList == null || subscribedBroadcastResult.SmartCardSubscribedPackageList.Count == 0)
                {
                    Core.AvailableBrandels.isBroadCastPackageAvailable = false;
                    BroadcasterPacksList.IsVisible = false;
                    BouquetsNOData.Text = descriptionText;
                    BouquetsNOData.IsVisible = true;
                }
                else
                {
                    Core.AvailableBrandels.isBroadCastPackageAvailable = true;
                    IBroadCasterGroupHeaderList iBroadCasterGroupHeader = BroadCasterGroupHeadingSort(subscribedBroadcastResult);
                    BroadcasterPacksList.IsGroupingEnabled = true;
                    BroadcasterPacksList.HasUnevenRows = true;
                    BroadcasterPacksList.ItemsSource = iBroadCasterGroupHeader;

                    BroadcasterPacksList.IsVisible = true;
                    BouquetsNOData.IsVisible = false;
                }

                // À la carte entries come from SmartCardSubscribedAlacarteList of the same
                // broadcaster response, so one call feeds two sections.
                if (subscribedBroadcastResult.SmartCardSubscribedAlacarteList == null || subscribedBroadcastResult.SmartCardSubscribedAlacarteList.Count == 0)
                {
                    Core.AvailableBrandels.isAlacartePackageAvailable = false;
                    AlacartePacksList.IsVisible = false;
                    AlacarteNOData.Text = descriptionText;
                    AlacarteNOData.IsVisible = true;
                }
                else
                {
                    Core.AvailableBrandels.isAlacartePackageAvailable = true;
                    IAlacarteGroupHeaderList iAlacarteGroupHeader = AlacarteGroupHeadingSort(subscribedBroadcastResult);
                    AlacartePacksList.IsGroupingEnabled = true;
                    AlacartePacksList.HasUnevenRows = true;
                    AlacartePacksList.ItemsSource = iAlacarteGroupHeader;

                    AlacartePacksList.IsVisible = true;
                    AlacarteNOData.IsVisible = false;
                }
            }
            catch (BaseServiceException exception)
            {
                Helpers.LogException(exception);
                // Service failures are told apart by their message string. "OFFLINE" gets the
                // offline dialog with service code 103 and the message appended after
                // "Flowerror:". NORESPONSE, INVALIDRESPONSE and every other message use code 104
                // with a retry button.
                if (exception.message == "OFFLINE")
                {
                    await Helpers.StopSpinner(this);
                    // The body text picks the tablet variant when the device type is any of the
                    // four tablet densities listed, otherwise the phone variant; the same test is
                    // repeated in every branch below.
                    await ActionPopupDialog($"{string.Concat(PageFlowConstants.SubscribedPacks, StatusCodesConstants.ServiceCode103)}\nFlowerror: {exception.message}",
                        "SubscribedPacks_Offline",
                        AppResources.General_Exclamation,
                        AppResources.DialogCancelReverseButtonOK,
                        Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablehdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxxhdpi
                            ? AppResources.SubscribedPacks_OfflineMessage_tablet
                            : AppResources.SubscribedPacks_OfflineMessage,
                        "",
                        "",
                        "");
                }
                else if (exception.message == "NORESPONSE" || exception.message == "INVALIDRESPONSE")
                {
                    await Helpers.StopSpinner(this);
                    // The no-response and invalid-response cases show the same dialog with empty
                    // detail text.
                    await ActionPopupDialog(string.Concat(PageFlowConstants.SubscribedPacks, StatusCodesConstants.ServiceCode104),
                        "SubscribedPacks_Error",
                        AppResources.General_OOPS,
                        AppResources.General_Retry,
                        Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablehdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxxhdpi
                            ? AppResources.General_ERROR_RetryMessage_Tablet
                            : AppResources.General_ERROR_RetryMessage,
                        "",
                        "",
                        "");
                }
                else
                {
                    await Helpers.StopSpinner(this);
                    // Unlike the branch above, the raw service message is passed as the extra
                    // detail argument.
                    await ActionPopupDialog(string.Concat(PageFlowConstants.SubscribedPacks, StatusCodesConstants.ServiceCode104),
                        "SubscribedPacks_Error",
                        AppResources.General_OOPS,
                        AppResources.General_Retry,
                        Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablehdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxhdpi
                        || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxxhdpi
                            ? AppResources.General_ERROR_RetryMessage_Tablet
                            : AppResources.General_ERROR_RetryMessage,
                        exception.message,
                        "",
                        "");
                }
            }
            catch (Exception exception)
            {
                // Any non-service exception lands here with code 109 and the exception's type name
                // and message as detail, including a NullReferenceException from reading a null
                // response or header above.
                Helpers.LogException(exception);
                // The spinner is stopped in every catch branch and also once both requests of
                // this method complete.
                await Helpers.StopSpinner(this);
                await ActionPopupDialog(string.Concat(PageFlowConstants.SubscribedPacks, StatusCodesConstants.ServiceCode109),
                    "SubscribedPacks_Exception",
                    AppResources.General_OOPS,
                    AppResources.General_Retry,
                    Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablehdpi
                    || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexhdpi
                    || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxhdpi
                    || Core.CurrentDevice.DeviceType == AppConstants.ListDeviceType.tablexxxhdpi
                        ? AppResources.General_ERROR_RetryMessage_Tablet
                        : AppResources.General_ERROR_RetryMessage,
                    exception.GetType().Name + ": " + exception.Message,
                    "",
                    "");
            }
        }

        #region TalvitecBouquet
        /// <summary>
        /// Tap handler for the whole first section. Flipping the flag shows or hides its list. On
        /// collapse it also returns the broadcaster container BouquetHeight to Start and sets both
        /// broadcaster flags to the now-false value of isTalvitecBouquetsList.
        /// </summary>
        void TalvitecBouquetExapandCollapse(object sender, EventArgs e)
        {
            isTalvitecBouquetsList = !isTalvitecBouquetsList;

            TalvitecBouquestlist.IsVisible = isTalvitecBouquetsList;

            if (isTalvitecBouquetsList)
            {
                BouquetHeight.VerticalOptions = LayoutOptions.StartAndExpand;
            }
            else
            {
                BouquetHeight.VerticalOptions = LayoutOptions.Start;
                isBroadcasterAlacarteList = isBroadcastBouquetsList = isTalvitecBouquetsList;
            }
        }
        #region Button Click Events
        /// <summary>
        /// Marks the tapped package as expanded, refreshes through GetCAFCustomerPacks, then
        /// rebinds the first list. When the sender's CommandParameter is not a CustomerPackage,
        /// options is null and no package changes, but the list is still cleared and rebound.
        /// </summary>
        private void TalvitecBouquetsPlusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as CustomerPackage);

            if (options != null) options.isExpanded = true;

            // Clearing ItemsSource first makes the later assignment a real property change, so the
            // ListView rebuilds its rows even when the same list instance is set again.
            TalvitecBouquestlist.ItemsSource = null;

            GetCAFCustomerPacks();

            TalvitecBouquestlist.IsGroupingEnabled = true;
            // After the refresh the source is CustomerPackageInfo.TalvitecPackageGroupedList, not
            // the single-group list built by TalvitecGroupHeadingSort during the initial load.
            TalvitecBouquestlist.ItemsSource = CustomerPackageInfo.TalvitecPackageGroupedList;
        }

        /// <summary>
        /// Mirror of the plus handler with isExpanded set to false, and the same clear, refresh and
        /// rebind order.
        /// </summary>
        private void TalvitecBouquetsMinusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as CustomerPackage);

            if (options != null) options.isExpanded = false;

            TalvitecBouquestlist.ItemsSource = null;

            GetCAFCustomerPacks();

            TalvitecBouquestlist.IsGroupingEnabled = true;
            TalvitecBouquestlist.ItemsSource = CustomerPackageInfo.TalvitecPackageGroupedList;
        }
        #endregion
        #region Group Header Heading
        /// <summary>
        /// Wraps the whole subscribed list in one group named "Bouquet(s)", keeping the service's
        /// order. A null list produces an empty outer list, so the ListView shows no group at all.
        /// </summary>
        ITalvitecGroupHeaderList TalvitecGroupHeadingSort(CustomerPackageResponse CustomerPackageData)
        {
            List<CustomerPackage> _headingResults = CustomerPackageData.SmartCardSubscribedPackageList;

            List<TalvitecGroupHeader> GroupingItem = new List<TalvitecGroupHeader>();

            if (CustomerPackageData.SmartCardSubscribedPackageList != null)
                GroupingItem.Add(new TalvitecGroupHeader(_headingResults) { Name = "Bouquet(s)" });

            return new ITalvitecGroupHeaderList(GroupingItem);
        }



        #endregion

        #endregion

        #region BroadCasterBouquet
        /// <summary>
        /// Tap handler for the broadcaster section: flips its flag, shows or hides the list, and
        /// sets the count text to grey #A0A0A0 when collapsed or black when expanded. The label it
        /// recolors is whichever one BroadcasterBouquetsCount last pointed at, which after binding
        /// is the count label of the most recently built group header.
        /// </summary>
        void BroadCasterBouquetExapandCollapse(object sender, EventArgs e)
        {
            isBroadcastBouquetsList = !isBroadcastBouquetsList;

            BroadcasterPacksList.IsVisible = isBroadcastBouquetsList;

            if (isBroadcastBouquetsList)
            {
                BroadcasterBouquetsCount.TextColor = Color.Black;
            }
            else
            {
                BroadcasterBouquetsCount.TextColor = Color.FromHex("#A0A0A0");
            }
        }

        #region Button Click Events
        /// <summary>
        /// Plus and minus both pass the tapped PackageDetails to Helpers.UpdateExpandedState with
        /// the Discretionary type, so the direction of the change is decided there, not by which
        /// button was pressed.
        /// </summary>
        private void BroadcasterBouquetsPlusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as PackageDetails);

            if (options != null) Helpers.UpdateExpandedState(Enums.PackagesType.Discretionary, options);

            BroadcasterPacksList.ItemsSource = null;
            // The flags are cleared before rebinding because BroadcasterPackIDHeader reads
            // isBroadcasterAlacarteList when the new header is built; with it false the header
            // gets only a hidden plus button, with no minus button and no tap command.
            isBroadcasterAlacarteList = isTalvitecBouquetsList = isAlacarteList = false;
            GetBroadcastCustomerPacks();

            BroadcasterPacksList.IsGroupingEnabled = true;
            // Rebinds to CustomerPackageInfo.DiscretionaryPackageList once
            // GetBroadcastCustomerPacks returns; the null assignment above forces the ListView to
            // rebuild.
            BroadcasterPacksList.ItemsSource = CustomerPackageInfo.DiscretionaryPackageList;
        }

        /// <summary>
        /// Identical to the plus handler, step for step, including the flag reset before the
        /// rebind.
        /// </summary>
        private void BroadcasterBouquetsMinusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as PackageDetails);

            if (options != null) Helpers.UpdateExpandedState(Enums.PackagesType.Discretionary, options);

            BroadcasterPacksList.ItemsSource = null;
            isBroadcasterAlacarteList = isTalvitecBouquetsList = isAlacarteList = false;
            GetBroadcastCustomerPacks();

            BroadcasterPacksList.IsGroupingEnabled = true;
            BroadcasterPacksList.ItemsSource = CustomerPackageInfo.DiscretionaryPackageList;
        }
        #endregion
        #region Grouping items

        /// <summary>
        /// Outer ItemsSource type for the grouped broadcaster list; it is a plain list of groups
        /// and adds nothing to List.
        /// </summary>
        public class IBroadCasterGroupHeaderList : List<BroadCasterGroupHeader>
        {
            public IBroadCasterGroupHeaderList(List<BroadCasterGroupHeader> controllers) : base(controllers)
            {
            }
        }

        /// <summary>
        /// One group: its items are the packages and Name is the header text. It derives from
        /// List&lt;object&gt;, so a List&lt;CustomerPackage&gt; is accepted through IEnumerable
        /// covariance; the list passed in must not be null, which the caller checks.
        /// </summary>
        public class BroadCasterGroupHeader : List<object>
        {
            public string Name { get; set; }

            public BroadCasterGroupHeader(List<CustomerPackage> controllers) : base(controllers)
            {
            }

        }

        /// <summary>
        /// Puts every broadcaster package into a single "Bouquet(s)" group, and a null package list
        /// yields no groups; GetSubscribedBouquetList calls it only with a non-empty list.
        /// </summary>
        IBroadCasterGroupHeaderList BroadCasterGroupHeadingSort(GetSubscribedBroadcastPacks_ResponseModal BroadcastPackageData)
        {
            List<CustomerPackage> _headingResults = BroadcastPackageData.SmartCardSubscribedPackageList;

            List<BroadCasterGroupHeader> GroupingItem = new List<BroadCasterGroupHeader>();

            if (BroadcastPackageData.SmartCardSubscribedPackageList != null)
                GroupingItem.Add(new BroadCasterGroupHeader(_headingResults) { Name = "Bouquet(s)" });

            return new IBroadCasterGroupHeaderList(GroupingItem);
        }



        #region HeaderSoring

        /// <summary>
        /// Returns the DataTemplate for broadcaster group headers. The lambda runs each time the
        /// ListView creates a header, so the page flags are read at that moment, not when the
        /// template is assigned in the constructor. Each header is a Frame holding the package name
        /// label and a horizontal stack of the count label followed by the toggle buttons.
        /// </summary>
        DataTemplate BroadcasterPackIDHeader()
        {
            var broadcasterHeaderHeading = new DataTemplate(() =>
            {
                var packagename = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };

                var count = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var editGuid = new Guid();
                var stack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { count },
                    ClassId = editGuid.ToString()
                }; ;

                // This first recognizer has no command; tap behaviour comes only from the second
                // recognizer added further down, and only in headers that get a minus button.
                stack.GestureRecognizers.Add(new TapGestureRecognizer { Command = null });

                // Repoints the page field at this header's label, so after several headers are
                // built the field refers to the last one created.
                BroadcasterBouquetsCount = count;

                SetBinding(BroadcasterBouquetsCount, Label.TextProperty, "DiscretionaryPackageCount");

                // count_1 records which branch below ran: it stays 3 when
                // isBroadcasterAlacarteList is true and drops to 2 otherwise. Example: with the
                // flag false the plus button is built hidden, count_1 becomes 2, and the header
                // ends with just that hidden plus.
                int count_1 = 3;
                var imgButton = new ImageButton();
                // With the flag set the plus button starts visible; otherwise it is still created
                // and wired but starts hidden.
                if (isBroadcasterAlacarteList)
                {
                    imgButton = new ImageButton
                    {
                        Source = "ic_plus.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                    };
                    if (editGuid.ToString() == "00000000-0000-0000-0000-000000000000")
                        imgButton.Clicked += BroadcasterBouquetsPlusButton_Clicked;
                    else
                        imgButton.Clicked += BroadcasterAlacartePlusButton_Clicked;

                    // The "." binding makes the header's own binding context the CommandParameter;
                    // the click handlers cast it with "as PackageDetails", so any other type
                    // leaves their options null.
                    imgButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                    imgButton.IsVisible = true;
                    imgButton.MinimumWidthRequest = 40;
                    imgButton.MinimumHeightRequest = 40;
                }
                else
                {
                    count_1--;
                    imgButton = new ImageButton
                    {
                        Source = "ic_plus.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                    };

                    imgButton.Clicked += BroadcasterBouquetsPlusButton_Clicked;
                    imgButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                    imgButton.IsVisible = false;
                    imgButton.MinimumWidthRequest = 40;
                    imgButton.MinimumHeightRequest = 40;
                }

                // The minus button and its tap command are added only when the branch above kept
                // count_1 at 3.
                if (count_1 == 3)
                {
                    var imgButtonMinus = new ImageButton();
                    if (isBroadcasterAlacarteList)
                    {
                        imgButtonMinus = new ImageButton
                        {
                            Source = "ic_minus.png",
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                        };
                        if (editGuid.ToString() == "00000000-0000-0000-0000-000000000000")
                            imgButtonMinus.Clicked += BroadcasterBouquetsMinusButton_Clicked;
                        else
                            imgButtonMinus.Clicked += BroadcasterAlacarteMinusButton_Clicked;

                        imgButtonMinus.SetBinding(ImageButton.CommandParameterProperty, ".");
                        // The minus button always starts hidden; the tap command below is what
                        // swaps it with the plus button.
                        imgButtonMinus.IsVisible = false;
                        imgButtonMinus.MinimumWidthRequest = 40;
                        imgButtonMinus.MinimumHeightRequest = 40;
                    }
                    else
                    {
                        imgButtonMinus = new ImageButton
                        {
                            Source = "ic_minus.png",
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                        };
                        imgButtonMinus.Clicked += BroadcasterBouquetsMinusButton_Clicked;
                        imgButtonMinus.SetBinding(ImageButton.CommandParameterProperty, ".");
                        imgButtonMinus.IsVisible = false;
                        imgButtonMinus.MinimumWidthRequest = 40;
                        imgButtonMinus.MinimumHeightRequest = 40;
                    }
                    // The command runs on each tap of the stack and reads the flags at tap time.
                    // When the relevant flag is false it shows plus, hides minus and greys the
                    // count; otherwise it shows minus, hides plus and blacks the count.
                    TapGestureRecognizer tab = new TapGestureRecognizer();
                    tab.Command = new Command(() =>
                    {

                        if (editGuid.ToString() == "00000000-0000-0000-0000-000000000000")
                        {
                            if (isBroadcastBouquetsList == false)
                            {
                                imgButton.IsVisible = true;
                                imgButtonMinus.IsVisible = false;
                                count.TextColor = Color.FromHex("#A0A0A0");
                            }
                            else
                            {
                                imgButton.IsVisible = false;
                                imgButtonMinus.IsVisible = true;
                                count.TextColor = Color.Black;
                            }
                        }
                        else
                        {
                            if (isBroadcaterAlacarteList == false)
                            {
                                imgButton.IsVisible = true;
                                imgButtonMinus.IsVisible = false;
                                count.TextColor = Color.FromHex("#A0A0A0");
                            }
                            else
                            {
                                imgButton.IsVisible = false;
                                imgButtonMinus.IsVisible = true;
                                count.TextColor = Color.Black;
                            }
                        }
                    });
                    stack.GestureRecognizers.Add(tab);

                    // Children end up in the order count, minus, plus, so the minus button sits to
                    // the left of the plus button.
                    stack.Children.Add(imgButtonMinus);
                }
                stack.Children.Add(imgButton);

                // The outer Frame and its StackLayout have zero margin and padding and a
                // transparent outline, so the header adds no spacing of its own.
                return new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    OutlineColor = Color.Transparent,
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),

                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Children = { packagename, stack }
                    }
                };

            });

            return broadcasterHeaderHeading;
        }
        #endregion

        #endregion
        #endregion

        #region AlacarteBouquet
        /// <summary>
        /// Tap handler for the à la carte section: flips isAlacarteList, shows or hides its list,
        /// and lets its container expand when open or shrink back to Start when closed.
        /// </summary>
        void AlacarteExapandCollapse(object sender, EventArgs e)
        {
            isAlacarteList = !isAlacarteList;

            AlacartePacksList.IsVisible = isAlacarteList;

            if (isAlacarteList)
            {
                AlacarteHeight.VerticalOptions = LayoutOptions.StartAndExpand;
            }
            else
            {
                AlacarteHeight.VerticalOptions = LayoutOptions.Start;
                isAlacarteList = false;
            }
        }
        #region Button Click Events
        /// <summary>
        /// Same steps as the broadcaster handlers but for the à la carte list. It clears the other
        /// three flags while keeping isAlacarteList, refreshes through GetBroadcastCustomerPacks,
        /// and rebinds to CustomerPackageInfo.DiscretionaryPackageList, the same list the
        /// broadcaster handlers use.
        /// </summary>
        private void AlacartePlusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as PackageDetails);

            if (options != null) Helpers.UpdateExpandedState(Enums.PackagesType.Discretionary, options);

            AlacartePacksList.ItemsSource = null;
            // Clearing isBroadcastBouquetsList matters because AlacartePackIDHeader tests
            // !isBroadcastBouquetsList when the rebind rebuilds the header; false gives a visible
            // plus plus a minus button with a tap command.
            isBroadcasterAlacarteList = isTalvitecBouquetsList = isBroadcastBouquetsList = false;
            GetBroadcastCustomerPacks();

            AlacartePacksList.IsGroupingEnabled = true;
            AlacartePacksList.ItemsSource = CustomerPackageInfo.DiscretionaryPackageList;
        }

        /// <summary>
        /// Identical to the plus handler; the direction of the change is left to
        /// Helpers.UpdateExpandedState.
        /// </summary>
        private void AlacarteMinusButton_Clicked(object sender, EventArgs e)
        {
            var options = ((sender as ImageButton)?.CommandParameter as PackageDetails);

            if (options != null) Helpers.UpdateExpandedState(Enums.PackagesType.Discretionary, options);

            AlacartePacksList.ItemsSource = null;
            isBroadcasterAlacarteList = isTalvitecBouquetsList = isBroadcastBouquetsList = false;
            GetBroadcastCustomerPacks();

            AlacartePacksList.IsGroupingEnabled = true;
            AlacartePacksList.ItemsSource = CustomerPackageInfo.DiscretionaryPackageList;
        }

        #endregion
        #region Group Header Heading

        /// <summary>
        /// Outer ItemsSource type for the à la carte list, a plain list of groups.
        /// </summary>
        public class IAlacarteGroupHeaderList : List<AlacarteGroupHeader>
        {
            public IAlacarteGroupHeaderList(List<AlacarteGroupHeader> controllers) : base(controllers)
            {
            }
        }

        /// <summary>
        /// One à la carte group: the packages plus the Name shown in its header; the package list
        /// passed in must not be null.
        /// </summary>
        public class AlacarteGroupHeader : List<object>
        {
            public string Name { get; set; }

            public AlacarteGroupHeader(List<CustomerPackage> controllers) : base(controllers)
            {
            }

        }

        /// <summary>
        /// Wraps SmartCardSubscribedAlacarteList in a single "Alacarte Package(s)" group, and a
        /// null list gives no groups.
        /// </summary>
        IAlacarteGroupHeaderList AlacarteGroupHeadingSort(GetSubscribedBroadcastPacks_ResponseModal BroadcastPackageData)
        {
            List<CustomerPackage> _headingResults = BroadcastPackageData.SmartCardSubscribedAlacarteList;

            List<AlacarteGroupHeader> GroupingItem = new List<AlacarteGroupHeader>();

            if (BroadcastPackageData.SmartCardSubscribedAlacarteList != null)
                GroupingItem.Add(new AlacarteGroupHeader(_headingResults) { Name = "Alacarte Package(s)" });

            return new IAlacarteGroupHeaderList(GroupingItem);
        }
        #endregion

        #region HeaderSoring

        /// <summary>
        /// DataTemplate for à la carte group headers, built the same way as BroadcasterPackIDHeader
        /// but keyed on isBroadcastBouquetsList and wired to the à la carte click handlers. It runs
        /// once per header creation and repoints BroadcasterAlacarteCount at the newest header's
        /// count label.
        /// </summary>
        DataTemplate AlacartePackIDHeader()
        {
            var AlacarteHeaderHeading = new DataTemplate(() =>
            {
                var packagename = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };

                var count = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var editGuid = new Guid();
                var stack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { count },
                    ClassId = editGuid.ToString()
                }; ;

                stack.GestureRecognizers.Add(new TapGestureRecognizer { Command = null });

                BroadcasterAlacarteCount = count;

                SetBinding(BroadcasterAlacarteCount, Label.TextProperty, "DiscretionaryPackageCount");

                // Here the test is inverted: count_1 stays 3, and the minus button and tap command
                // are added, when isBroadcastBouquetsList is false; when it is true the header
                // gets only a hidden plus.
                int count_1 = 3;
                var imgButton = new ImageButton();
                if (!isBroadcastBouquetsList)
                {
                    imgButton = new ImageButton
                    {
                        Source = "ic_plus.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                    };
                    imgButton.Clicked += AlacartePlusButton_Clicked;
                    imgButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                    imgButton.IsVisible = true;
                    imgButton.MinimumWidthRequest = 40;
                    imgButton.MinimumHeightRequest = 40;
                }
                else
                {
                    count_1--;
                    imgButton = new ImageButton
                    {
                        Source = "ic_plus.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                    };
                    imgButton.Clicked += AlacartePlusButton_Clicked;
                    imgButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                    imgButton.IsVisible = false;
                    imgButton.MinimumWidthRequest = 40;
                    imgButton.MinimumHeightRequest = 40;
                }

                if (count_1 == 3)
                {
                    var imgButtonMinus = new ImageButton();
                    if (!isBroadcastBouquetsList)
                    {
                        imgButtonMinus = new ImageButton
                        {
                            Source = "ic_minus.png",
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                        };
                        imgButtonMinus.Clicked += AlacarteMinusButton_Clicked;
                        imgButtonMinus.SetBinding(ImageButton.CommandParameterProperty, ".");
                        imgButtonMinus.IsVisible = false;
                        imgButtonMinus.MinimumWidthRequest = 40;
                        imgButtonMinus.MinimumHeightRequest = 40;
                    }
                    else
                    {
                        imgButtonMinus = new ImageButton
                        {
                            Source = "ic_minus.png",
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.Transparent,
                        };
                        imgButtonMinus.Clicked += AlacarteMinusButton_Clicked;
                        imgButtonMinus.SetBinding(ImageButton.CommandParameterProperty, ".");
                        imgButtonMinus.IsVisible = false;
                        imgButtonMinus.MinimumWidthRequest = 40;
                        imgButtonMinus.MinimumHeightRequest = 40;
                    }
                    TapGestureRecognizer tab = new TapGestureRecognizer();
                    // Reads isBroadcaterAlacarteList at tap time: false shows plus and greys the
                    // count, true shows minus and blacks it.
                    tab.Command = new Command(() =>
                    {
                        if (isBroadcaterAlacarteList == false)
                        {
                            imgButton.IsVisible = true;
                            imgButtonMinus.IsVisible = false;
                            count.TextColor = Color.FromHex("#A0A0A0");
                        }
                        else
                        {
                            imgButton.IsVisible = false;
                            imgButtonMinus.IsVisible = true;
                            count.TextColor = Color.Black;
                        }
                    });
                    stack.GestureRecognizers.Add(tab);

                    stack.Children.Add(imgButtonMinus);
                }
                stack.Children.Add(imgButton);

                return new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    OutlineColor = Color.Transparent,
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),

                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Children = { packagename, stack }
                    }
                };

            });

            return AlacarteHeaderHeading;
        }
        #endregion

        #endregion

        #region Cart DB

        /// <summary>
        /// Hands the current package's Brandel to Core.AvailableBrandels with PageFrom set to
        /// Subscribed, then opens the cart page as an animated modal. The push is not awaited, so
        /// the handler returns before the page appears. Both the cart image's Clicked event and the
        /// tap on its container call this handler.
        /// </summary>
        void cartButton_Clicked(object sender, EventArgs e)
        {
            Core.AvailableBrandels.Brandels = CustomerPackageInfo.Brandel;
            Core.AvailableBrandels.PageFrom = Enums.PackagesType.Subscribed;

            Navigation.PushModalAsync(new Views.Customer.Subscribed_Packages(), true);
        }

        #endregion

        /// <summary>
        /// The submit button only closes this modal page, exactly as the back button does.
        /// </summary>
        void RepeatSubcribedClick(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Also wired to taps on the title label, so tapping the title goes back too.
        /// </summary>
        void BackButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        #region Layout

        /// <summary>
        /// Resolves a localization key by calling the TranslateExtension markup extension directly
        /// from code, with a null service provider, and casts the result to string.
        /// </summary>
        string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Section heading style: 14-point grey Nunito, with the text looked up through Translate.
        /// </summary>
        Label CreateSectionTitle(string key)
        {
            return new Label
            {
                Text = Translate(key),
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
        }

        /// <summary>
        /// Small 10-point grey label used for the "0 Packages" and "0 Channels" counts in the
        /// section headers.
        /// </summary>
        Label CreateCountLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontSize = 10,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
        }

        /// <summary>
        /// Builds a transparent toggle button with a 40 by 40 minimum size, wires its click
        /// handler, and binds CommandParameter to the button's own binding context, which the
        /// plus/minus handlers then cast.
        /// </summary>
        ImageButton CreateToggleButton(string source, EventHandler clicked, bool isVisible)
        {
            var button = new ImageButton
            {
                Source = source,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = isVisible,
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40
            };
            button.Clicked += clicked;
            button.SetBinding(ImageButton.CommandParameterProperty, ".");
            return button;
        }

        /// <summary>
        /// Empty-state label, hidden by default; GetSubscribedBouquetList replaces its text with
        /// the service description when its section has no data.
        /// </summary>
        Label CreateNoDataLabel()
        {
            return new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontSize = 10,
                Text = "No subscription available",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
        }

        /// <summary>
        /// Each list starts hidden, with no selection and no separators; GetSubscribedBouquetList
        /// makes it visible only when its section has data.
        /// </summary>
        ListView CreatePacksList()
        {
            return new ListView
            {
                HasUnevenRows = true,
                Margin = new Thickness(0),
                SelectionMode = ListViewSelectionMode.None,
                Footer = "",
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                IsVisible = false
            };
        }

        /// <summary>
        /// Header row with the title and count stacked on the left, then the plus and minus buttons
        /// at the end, on a light blue background.
        /// </summary>
        StackLayout CreateSectionHeader(Label title, Label count, ImageButton plusButton, ImageButton minusButton)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#EAF8FF"),
                Padding = new Thickness(10),
                Margin = new Thickness(0),
                Children =
                {
                    new StackLayout
                    {
                        // StartAndExpand lets this inner stack take the spare width, which pushes
                        // both buttons to the right end of the row.
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { title, count }
                    },
                    plusButton,
                    minusButton
                }
            };
        }

        /// <summary>
        /// Builds the whole page in code and assigns every control field. The layout is a vertical
        /// stack of the header bar, the three sections and the submit button. Each section is a
        /// header row, a no-data label and a list, with a tap recognizer on the section that
        /// toggles it. On iOS the page gets 30 units of top padding and other platforms get none.
        /// Only the à la carte section starts as StartAndExpand, so it takes the remaining height.
        /// </summary>
        void InitializeComponent()
        {
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0);

            Back_Btn = new ImageButton
            {
                Source = "ic_back.png",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            Back_Btn.Clicked += BackButton_Clicked;

            var titleLabel = new Label
            {
                Text = Translate("SubscribedPacks_Title"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                Margin = new Thickness(10)
            };
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += BackButton_Clicked;
            titleLabel.GestureRecognizers.Add(titleTap);

            CartBtn = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0)
            };
            var cartTap = new TapGestureRecognizer();
            cartTap.Tapped += cartButton_Clicked;
            CartBtn.GestureRecognizers.Add(cartTap);

            Cart = new ImageButton
            {
                Source = "ic_cart.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            Cart.Clicked += cartButton_Clicked;
            ((ICollection<View>)CartBtn.Children).Add(Cart);

            Cartbadgevalue = new Label
            {
                Text = "0",
                TextColor = Color.FromHex("#EE3823"),
                FontSize = 10,
                Margin = new Thickness(0)
            };

            Cartbadge = new Frame
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#EEEE23"),
                Margin = new Thickness(0, -5, -5, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(3),
                CornerRadius = 13,
                Content = Cartbadgevalue
            };
            RelativeLayout.SetXConstraint(Cartbadge, Constraint.RelativeToView(Cart, (parent, view) => view.Width * 0.5));
            ((ICollection<View>)CartBtn.Children).Add(Cartbadge);

            var headerFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10),
                    Children = { Back_Btn, titleLabel, CartBtn }
                }
            };

            TalvitecBouquetsCount = CreateCountLabel("0 Packages");
            TalvitecBouquetsPlusButton = CreateToggleButton("ic_plus.png", TalvitecBouquetsPlusButton_Clicked, true);
            TalvitecBouquetsMinusButton = CreateToggleButton("ic_minus.png", TalvitecBouquetsMinusButton_Clicked, false);
            SunBouquetsNOData = CreateNoDataLabel();
            TalvitecBouquestlist = CreatePacksList();

            TalvitecBouquets = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    CreateSectionHeader(CreateSectionTitle("Bouquets_Title"), TalvitecBouquetsCount, TalvitecBouquetsPlusButton, TalvitecBouquetsMinusButton),
                    SunBouquetsNOData,
                    TalvitecBouquestlist
                }
            };
            var talvitecTap = new TapGestureRecognizer();
            talvitecTap.Tapped += TalvitecBouquetExapandCollapse;
            TalvitecBouquets.GestureRecognizers.Add(talvitecTap);

            BroadcasterBouquetsCount = CreateCountLabel("0 Packages");
            BroadcasterBouquetsPlusButton = CreateToggleButton("ic_plus.png", BroadcasterBouquetsPlusButton_Clicked, true);
            BroadcasterBouquetsMinusButton = CreateToggleButton("ic_minus.png", BroadcasterBouquetsMinusButton_Clicked, false);
            BouquetsNOData = CreateNoDataLabel();
            BroadcasterPacksList = CreatePacksList();

            BouquetHeight = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    CreateSectionHeader(CreateSectionTitle("BroadCasterBouquets_Title"), BroadcasterBouquetsCount, BroadcasterBouquetsPlusButton, BroadcasterBouquetsMinusButton),
                    BouquetsNOData,
                    BroadcasterPacksList
                }
            };
            var broadcasterTap = new TapGestureRecognizer();
            broadcasterTap.Tapped += BroadCasterBouquetExapandCollapse;
            BouquetHeight.GestureRecognizers.Add(broadcasterTap);

            BroadcasterAlacarteCount = CreateCountLabel("0 Channels");
            AlacartePlusButton = CreateToggleButton("ic_plus.png", AlacartePlusButton_Clicked, true);
            AlacarteMinusButton = CreateToggleButton("ic_minus.png", AlacarteMinusButton_Clicked, false);
            AlacarteNOData = CreateNoDataLabel();
            AlacartePacksList = CreatePacksList();

            AlacarteHeight = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    CreateSectionHeader(CreateSectionTitle("BroadCasterAlacarte_Title"), BroadcasterAlacarteCount, AlacartePlusButton, AlacarteMinusButton),
                    AlacarteNOData,
                    AlacartePacksList
                }
            };
            var alacarteTap = new TapGestureRecognizer();
            alacarteTap.Tapped += AlacarteExapandCollapse;
            AlacarteHeight.GestureRecognizers.Add(alacarteTap);

            SubmitBtn = new ImageButton
            {
                Margin = new Thickness(10),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Source = "bt_repeatbus.png",
                VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFill
            };
            RelativeLayout.SetWidthConstraint(SubmitBtn, Constraint.RelativeToParent(parent => parent.Width));
            SubmitBtn.Clicked += RepeatSubcribedClick;

            Content = new StackLayout
            {
                Children = { headerFrame, TalvitecBouquets, BouquetHeight, AlacarteHeight, SubmitBtn }
            };
        }

        #endregion
    }
}
