/*
 * A popup that lists a package's price options by month and acts on the one the user taps. Each
 * constructor maps its input into ByMonthDetails rows for MonthListview and sets the mode flags
 * (select, IsBasePlanNavigation, IsEditMonth) that Popup_Clicked reads. A tap does one of four
 * things: it updates the month of an existing cart item, adds a base pack through AddPacktoCart,
 * opens payment directly, or replaces the whole cart and opens the summary. When the user already
 * has an active plan and picks a different base pack, that plan is also queued in the unsubscribe
 * cart. The static fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Views.Recharge;
using Talvitec.Views.Shoppingcart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargePopup
    {
        #region Variable
        ComparePageDto comparePageDetails = new ComparePageDto();
        TalvitecBouquetsDto packagedetails = new TalvitecBouquetsDto();
        private string channeltype;
        /// <summary>
        /// Only the constructor that takes a package name sets this to true. That sends a tap down
        /// the direct-purchase branch instead of the add-to-cart branches.
        /// </summary>
        public bool select;
        /// <summary>
        /// Read only when select is true. True sends the tapped price straight to payment; false
        /// rebuilds the cart and opens the summary.
        /// </summary>
        public bool IsBasePlanNavigation;
        /// <summary>
        /// packageId and packagePoid come from the package-name constructor and become the
        /// PackageId and Poid of the cart object built in the direct-purchase branch.
        /// </summary>
        public string packageId = "";
        public string packagePoid = "";
        /// <summary>
        /// Resolves the keys "Pack1", "Type_SD" and "NoInternetConnection" from the assembly's
        /// Resources table, so these comparisons depend on the current resource strings.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// The rows shown in the list. AddPacktoCart also stores the whole list on the saved cart
        /// item, both as an object and as JSON, so every offered cycle stays with the item.
        /// </summary>
        List<ByMonthDetails> bymonth = new List<ByMonthDetails>();
        /// <summary>
        /// These fields are static, so a value written by one popup can be seen by every other
        /// instance and by other classes until it is overwritten.
        /// </summary>
        public static string packagename = "", months = "", prices = "";
        public static string Pack = "";

        /// <summary>
        /// In edit mode this is the existing cart item that the tapped row rewrites. The edit
        /// constructor supplies it.
        /// </summary>
        ShoppingCart ShoppingCart = new ShoppingCart();
        Log_Firebase log = new Log_Firebase();
        /// <summary>
        /// Set while a tap is being handled, so a second tap that arrives before the awaits finish
        /// is ignored.
        /// </summary>
        private bool IsInBusyState;
        /// <summary>
        /// True only from the edit constructor. It takes priority over the channel-type branches
        /// when select is false.
        /// </summary>
        bool IsEditMonth;
        #endregion

        #region Constructor
        public RechargePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor and the TalvitecBouquetsDto one both leave select false, so a tap adds
        /// packagedetails to the cart. Here packagedetails is the compare slot (Package1 or
        /// Package2) that packType names.
        /// </summary>
        public RechargePopup(List<PriceListDto> pricelist, ComparePageDto pck, string type, string packType)
        {
            InitializeComponent();
            comparePageDetails = pck;
            channeltype = type;
            Pack = packType;
            // packType equal to the "Pack1" resource string reads the "Package1" property, and any
            // other value reads "Package2". The entry must exist and hold a TalvitecBouquetsDto,
            // or the constructor throws.
            packagedetails = (TalvitecBouquetsDto)Application.Current.Properties[packType == resourceManager.GetString("Pack1") ? "Package1" : "Package2"];
            // Each price becomes a row with its amounts as strings. For example, PackagePrice 250
            // and PackageTotalPrice 295 become fld_amount "250" and fld_amount_gst "295". Later
            // code parses fld_amount back with double.Parse.
            bymonth = (from a in pricelist
                       select new ByMonthDetails
                       {
                           fld_poid = a.Poid,
                           fld_month = a.PriceDescription,
                           fld_amount = a.PackagePrice.ToString(),
                           fld_amount_gst = a.PackageTotalPrice.ToString()
                       })
                                      .ToList();

            MonthListview.ItemsSource = bymonth;
        }

        public RechargePopup(TalvitecBouquetsDto pck, string type)
        {
            InitializeComponent();
            packagedetails = pck;
            channeltype = type;
            // pck.listprice supplies the rows, so it must not be null here.
            bymonth = (from a in pck.listprice
                       select new ByMonthDetails
                       {
                           fld_poid = a.Poid,
                           fld_month = a.PriceDescription,
                           fld_amount = a.PackagePrice.ToString(),
                           fld_amount_gst = a.PackageTotalPrice.ToString()
                       })
                                      .ToList();

            MonthListview.ItemsSource = bymonth;
        }

        public RechargePopup(string packname, List<PriceListDto> priceList, bool isBasePlanNavigation = false, string packageId = "", string PackagePoid = "")
        {
            InitializeComponent();
            select = true;
            IsBasePlanNavigation = isBasePlanNavigation;
            packagename = packname;
            this.packageId = packageId;
            packagePoid = PackagePoid;
            bymonth = (from a in priceList
                       select new ByMonthDetails
                       {
                           fld_poid = a.Poid,
                           fld_month = a.PriceDescription,
                           fld_amount = a.PackagePrice.ToString(),
                           fld_amount_gst = a.PackageTotalPrice.ToString()
                       })
                                      .ToList();
            
            MonthListview.ItemsSource = bymonth;
        }

        /// <summary>
        /// The edit constructor takes ready-made rows instead of a price list. It leaves select
        /// false and sets IsEditMonth from the caller.
        /// </summary>
        public RechargePopup(List<ByMonthDetails> byMonths, ShoppingCart cart, bool IsEdit)
        {
            InitializeComponent();
            bymonth = byMonths;
            IsEditMonth = IsEdit;
            ShoppingCart = cart;
            MonthListview.ItemsSource = bymonth;
        }
        #endregion

        #region Event
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // The button is disabled while the popup pop is requested, and re-enabled right after.
            BackBtn.IsEnabled = false;
            PopupNavigation.Instance.PopAsync(true);
            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// The sender is the tapped row's StackLayout. Its BindingContext is the ByMonthDetails row
        /// the user picked.
        /// </summary>
        private async void Popup_Clicked(object e, EventArgs eventArgs)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                try
                {
                    // The popup is dismissed first, and the rest of the handler still runs with
                    // the tapped data.
                    PopupNavigation.Instance.PopAsync(true);
                    StackLayout tappedData = (StackLayout)e;
                    ByMonthDetails data = (ByMonthDetails)tappedData.BindingContext;
                    if (!select)
                    {
                        if (IsEditMonth)
                        {
                            Cart cart = new Cart();
                            // Month, price and poid on the passed cart item are replaced with the
                            // tapped row's values before the item is saved.
                            ShoppingCart.Month = data.fld_month;
                            ShoppingCart.Price = data.fld_amount;
                            ShoppingCart.Poid = data.fld_poid;
                            // The item counts as already in the cart when an entry has the same
                            // PackageId and a name that contains this item's name. In that case it
                            // is updated in place.
                            if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageId == ShoppingCart.PackageId.ToString() && a.PackageName.Contains(ShoppingCart.PackageName)) != null)
                            {
                                await App.Database.Cart_UpdatePackage(ShoppingCart);
                            }
                            else
                            {
                                // Otherwise every base pack is deleted before the item is saved,
                                // which leaves it as the only base pack.
                                var temp = App.Database.Cart_GetAllCartItems().Where(a => a.IsBasepack);
                                foreach (var t in temp)
                                {
                                    await App.Database.Cart_DeletePackage(t);
                                }
                                await App.Database.Cart_SavePackge(ShoppingCart);
                                // The current plan counts as active when the "plan" preference is
                                // non-empty and the PlanExpires date is today or later. An empty
                                // or unparsable PlanExpires makes DateTime.Parse throw into the
                                // outer catch.
                                if (!string.IsNullOrEmpty(Preferences.Get("plan", "")))
                                {
                                    if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date >= DateTime.Now.Date)
                                    {

                                        LoginDetailsOutputDto output = await App.Database.GetLoginDetails();
                                        // A different pack from the subscribed one queues the
                                        // current plan for unsubscribing, once only, as a
                                        // one-month base pack at CUST_PLAN_AMOUNT.
                                        if (!output.Package_ID.ToString().Equals(ShoppingCart.PackageId))
                                        {
                                            if (App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a => a.PackageId == output.Package_ID) == null)
                                            {
                                                UnsubscribeShoppingCart unsubscribeShoppingCart = new UnsubscribeShoppingCart()
                                                {
                                                    PackageName = output.Package_Name,
                                                    PackageId = output.Package_ID.ToString(),
                                                    Poid = string.Empty,
                                                    Price = output.CUST_PLAN_AMOUNT.ToString(),
                                                    Month = "For 1 Month",
                                                    IsBasepack = true
                                                };
                                                await App.Database.UnsubscribeCart_SavePackge(unsubscribeShoppingCart);
                                            }
                                        }
                                        else
                                        {
                                            // Choosing the pack already subscribed removes its
                                            // queued unsubscribe entries, so a renewal doesn't
                                            // also cancel it.
                                            var temp1 = App.Database.UnsubscribeCart_GetAllCartItems().Where(a => a.IsBasepack && ShoppingCart.PackageId == a.PackageId);
                                            foreach (var item in temp1)
                                            {
                                                await App.Database.UnsubscribeCart_DeletePackage(item);
                                            }
                                        }
                                    }
                                }
                            }
                            // Subscribers to "IsEdited" are told that an edit finished, whichever
                            // save path ran.
                            MessagingCenter.Send((App)Application.Current, "IsEdited");
                        }
                        else if (channeltype == resourceManager.GetString("Type_SD"))
                        {
                            // On a successful add, compare-page listeners get "ComparePackChanged"
                            // and the user sees a toast. A failed add shows nothing.
                            if (await AddPacktoCart(packagedetails, data))
                            {
                                MessagingCenter.Send((App)Application.Current, "ComparePackChanged");
                                DependencyService.Get<IMessage>().ToastMessage("Added to cart");
                            }
                        }
                        else
                        {
                            if (await AddPacktoCart(packagedetails, data))
                            {
                                MessagingCenter.Send((App)Application.Current, "ComparePackChanged");
                                DependencyService.Get<IMessage>().ToastMessage("Added to cart");
                            }
                        }
                    }
                    else
                    {
                        if (IsBasePlanNavigation)
                        {
                            // Payment opens only with internet access. Without it, only the
                            // resource toast is shown.
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                // The tapped row's pre-tax amount string is the amount passed to
                                // payment.
                                Payments r = new Payments(Convert.ToString(data.fld_amount));
                                await Navigation.PushModalAsync(r);
                            }
                            else
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                        else
                        {
                            // Both carts are emptied first, so the chosen plan becomes the only
                            // cart item and no earlier unsubscribe entries remain.
                            await App.Database.Cart_DeleteAllCartItems();
                            await App.Database.UnsubscribeCart_DeleteAllCartItems();
                            TalvitecBouquetsDto cartobject = new TalvitecBouquetsDto
                            {
                                PackageId = packageId,
                                PackageName = packagename,
                                Poid = packagePoid,
                            };
                            // After a successful add, this repeats the active-plan unsubscribe
                            // bookkeeping from the edit path, but compares against the new cart
                            // object's PackageId.
                            if (await AddPacktoCart(cartobject, data))
                            {
                                if (!string.IsNullOrEmpty(Preferences.Get("plan", "")))
                                {
                                    if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date >= DateTime.Now.Date)
                                    {
                                        LoginDetailsOutputDto output = await App.Database.GetLoginDetails();
                                        if (!output.Package_ID.ToString().Equals(cartobject.PackageId))
                                        {
                                            if (App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a => a.PackageId == output.Package_ID) == null)
                                            {
                                                UnsubscribeShoppingCart temp = new UnsubscribeShoppingCart()
                                                {
                                                    PackageName = output.Package_Name,
                                                    PackageId = output.Package_ID.ToString(),
                                                    Poid = string.Empty,
                                                    Price = output.CUST_PLAN_AMOUNT.ToString(),
                                                    Month = "For 1 Month",
                                                    IsBasepack = true
                                                };
                                                await App.Database.UnsubscribeCart_SavePackge(temp);
                                            }
                                        }
                                        else
                                        {
                                            var temp1 = App.Database.UnsubscribeCart_GetAllCartItems().Where(a => a.IsBasepack && cartobject.PackageId == a.PackageId);
                                            foreach (var temp in temp1)
                                            {
                                                await App.Database.UnsubscribeCart_DeletePackage(temp);
                                            }
                                        }
                                    }
                                }

                                // The summary page opens only when AddPacktoCart returned true.
                                SummaryPage r = new SummaryPage();
                                await Navigation.PushModalAsync(r);
                            }
                        }
                    }
                }
                catch (Exception ew)
                {
                    // Exceptions are logged and swallowed. The busy flag is cleared so the next
                    // tap is accepted.
                    IsInBusyState = false;
                    log.AddExceptionLog(ew);
                }
                IsInBusyState = false;
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// Makes the tapped price the cart's base pack. It first deletes the first base pack it
        /// finds in the cart and any unsubscribe entry with the same package name. It then saves a
        /// new item built from obj and the tapped row. Returns true only when the save reports a
        /// result above zero. Any exception, including a failed price parse, is logged and gives
        /// false.
        /// </summary>
        public async Task<bool> AddPacktoCart(TalvitecBouquetsDto obj, ByMonthDetails data)
        {
            try
            {
                // Only the first matching base pack is removed here, not all of them.
                var basepack = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack);
                if (basepack != null)
                {
                    await App.Database.Cart_DeletePackage(basepack);
                }
                // Re-adding a pack that was queued for unsubscribing takes it off that queue,
                // matched by package name.
                var unsubscribeObj = App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack && a.PackageName == obj.PackageName);
                if (unsubscribeObj != null)
                {
                    await App.Database.UnsubscribeCart_DeletePackage(unsubscribeObj);
                }
                // IsBasepack is always true for items saved here. BasePackCycle carries the full
                // bymonth list this popup was built with.
                ShoppingCart cart = new ShoppingCart()
                {
                    PackageName = obj.PackageName,
                    PackageId = obj.PackageId,
                    Poid = data.fld_poid,
                    Price = data.fld_amount,
                    Month = data.fld_month,
                    IsBasepack = true,
                    BasePackCycle = bymonth,
                    BasePackCycleJsonString = JsonConvert.SerializeObject(bymonth)
                };
                if (await App.Database.Cart_SavePackge(cart) > 0)
                {
                    // A successful save clears the "MyFtaSelected" preference to false.
                    Preferences.Set("MyFtaSelected", false);
                    // Listeners get the new price as a double. For example, fld_amount "299.5" is
                    // sent as 299.5 with the tapped month. A price that doesn't parse throws into
                    // the catch.
                    MessagingCenter.Send((App)Application.Current, "OnPackageDetailMonthTapClicked", new AddOnDetail
                    {
                        PackageNewPrice = double.Parse(cart.Price),
                        Month = cart.Month
                    });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false, so callers skip their success messages.
                log.AddExceptionLog(ex);
                return false;
            }
        }
        #endregion
    }
}
