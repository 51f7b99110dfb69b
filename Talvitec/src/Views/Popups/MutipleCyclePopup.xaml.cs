/*
 * Shows a popup where the user picks a billing cycle for one item, lists each cycle with its
 * price, and passes the chosen month and price back. Each item constructor sets one mode flag and
 * stores the item. It then finds a per-month price by dividing the item's current price by the
 * months in its current cycle, and builds the rows from the cycle list. Tapping a row closes the
 * popup and writes the chosen month and total onto the stored item. Depending on the mode, it then
 * saves the item to the local cart database, adds it to the cart through the package detail page,
 * or sends it through MessagingCenter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MutipleCyclePopup
    {
        #region Declaration
        int PackIndex;
        int GenreIndex;
        bool IsAlacarte;
        bool IsBroadcasterBouquet;
        bool IsTalvitecBouquet;
        bool IsPackageAnimationPage;
        /// <summary>
        /// Blocks a second tap while the first is being handled; it is set back to false only when
        /// the tap handler catches an exception.
        /// </summary>
        bool IsInBusyState;
        bool IsEditMonth;
        /// <summary>
        /// The single-month price worked out in an item constructor, written back as the item's
        /// baseprice when a row is tapped; the cart-edit constructor never sets it.
        /// </summary>
        double? PerMonthPrice;

        List<AlacarteChannelDetail> alacarteChannelDetails = new List<AlacarteChannelDetail>();
        AlacarteChannelDetail alacarteChannelDetail = new AlacarteChannelDetail();

        List<Packages> packages = new List<Packages>();
        Packages package = new Packages();

        List<AddOnDetail> addOnDetails = new List<AddOnDetail>();
        AddOnDetail addOnDetail = new AddOnDetail();
        /// <summary>
        /// Replaced by the caller's cart in the edit constructor, so edits change that same object
        /// before it is saved.
        /// </summary>
        ShoppingCart ShoppingCart = new ShoppingCart();
        #endregion

        #region Constructor
        public MutipleCyclePopup()
        {
            InitializeComponent();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Cart-edit mode: cart.BasePrice is used directly as the per-month price with no division,
        /// and IsEditMonth makes the tap handler take the cart branch.
        /// </summary>
        public MutipleCyclePopup(List<string> Cycles, ShoppingCart cart,bool IseditMonth)
        {
            InitializeComponent();
            ShoppingCart = cart;
            IsEditMonth = IseditMonth;
            GetMultipleMonthsAsync(Cycles, cart.BasePrice);
        }
        /// <summary>
        /// Package detail page mode: the chosen cycle is added to the cart through the package
        /// detail page rather than only sent as a message.
        /// </summary>
        public MutipleCyclePopup(List<string> Cycles, AddOnDetail addOnDetailobj)
        {
            InitializeComponent();
            IsTalvitecBouquet = false;
            IsBroadcasterBouquet = false;
            IsAlacarte = false;
            IsPackageAnimationPage = true;

            string month = addOnDetailobj.Month;
            var price = addOnDetailobj.PackageNewPrice;
            // With no cycles the price is passed on undivided.
            if (Cycles.Any())
            {
                // Keeps only the first run of digits, so "6 months" becomes "6". An "Unlimited"
                // cycle becomes "0", which skips the division below.
                if (month.Contains(Regex.Match(month, @"\d+").Value) && !month.Contains("Unlimited"))
                {
                    month = Regex.Match(month, @"\d+").Value;

                }
                else if (month.Contains("Unlimited"))
                {
                    month = "0";
                }
                if (double.Parse(month) > 0)
                {
                    // Turns the current total back into a one-month price, for example 600 for "6
                    // months" gives 100.
                    price = price / double.Parse(month);
                }
            }
            this.PerMonthPrice = price;
            GetMultipleMonthsAsync(Cycles, price.ToString());
            this.addOnDetail = addOnDetailobj;
        }
        /// <summary>
        /// Opens for a Talvitec bouquet. The list and index are kept alongside the item, and the
        /// result goes back through messaging.
        /// </summary>
        public MutipleCyclePopup(List<string> Cycles, List<AddOnDetail> items, AddOnDetail obj, int index)
        {
            InitializeComponent();
            IsTalvitecBouquet = true;
            IsBroadcasterBouquet = false;
            IsAlacarte = false;
            IsPackageAnimationPage = false;

            string month = obj.Month;
            var price = obj.PackageNewPrice;
            if (Cycles.Any())
            {
                if (month.Contains(Regex.Match(month, @"\d+").Value) && !month.Contains("Unlimited"))
                {
                    month = Regex.Match(month, @"\d+").Value;

                }
                else if (month.Contains("Unlimited"))
                {
                    month = "0";
                }
                if (double.Parse(month) > 0)
                {
                    price = price / double.Parse(month);
                }
            }
            this.PerMonthPrice = price;
            GetMultipleMonthsAsync(Cycles, price.ToString());
            this.addOnDetails = items;
            this.addOnDetail = obj;
            this.PackIndex = index;
        }
        /// <summary>
        /// Opens for a broadcaster bouquet. It works out the per-month price in the same way as the
        /// other item constructors.
        /// </summary>
        public MutipleCyclePopup(List<string> Cycles, List<Packages> channels, Packages obj, int index)
        {
            InitializeComponent();
            IsTalvitecBouquet = false;
            IsBroadcasterBouquet = true;
            IsAlacarte = false;
            IsPackageAnimationPage = false;

            // Same month parsing as the other constructors, reading Packages.Month and Price.
            string month = obj.Month;
            double price = obj.Price;
            if (Cycles.Any())
            {
                if (month.Contains(Regex.Match(month, @"\d+").Value) && !month.Contains("Unlimited"))
                {
                    month = Regex.Match(month, @"\d+").Value;

                }
                else if (month.Contains("Unlimited"))
                {
                    month = "0";
                }
                if (double.Parse(month) > 0)
                {
                    price = price / double.Parse(month);
                }
            }
            this.PerMonthPrice = price;
            GetMultipleMonthsAsync(Cycles, price.ToString());
            this.packages = channels;
            this.package = obj;
            this.PackIndex = index;
        }
        /// <summary>
        /// À la carte mode: mainIndex is kept as GenreIndex next to the channel's own index.
        /// </summary>
        public MutipleCyclePopup(List<string> Cycles, List<AlacarteChannelDetail> channels, AlacarteChannelDetail obj, int index, int mainIndex)
        {
            InitializeComponent();
            IsTalvitecBouquet = false;
            IsBroadcasterBouquet = false;
            IsAlacarte = true;
            IsPackageAnimationPage = false;

            string month = obj.month;
            double price = obj.ChannelPrice;
            if (Cycles.Any())
            {
                if (month.Contains(Regex.Match(month, @"\d+").Value) && !month.Contains("Unlimited"))
                {
                    month = Regex.Match(month, @"\d+").Value;

                }
                else if (month.Contains("Unlimited"))
                {
                    month = "0";
                }
                if (double.Parse(month) > 0)
                {
                    price = price / double.Parse(month);
                }
            }
            this.PerMonthPrice = price;
            GetMultipleMonthsAsync(Cycles, price.ToString());
            this.alacarteChannelDetails = channels;
            this.alacarteChannelDetail = obj;
            this.PackIndex = index;
            this.GenreIndex = mainIndex;
        }
        #endregion

        #region Getting Multicycle for Bouquet
        /// <summary>
        /// Runs synchronously and builds one MonthPriceDto per cycle string, in the order given.
        /// </summary>
        private void GetMultipleMonthsAsync(List<string> Cycles, string BasePrice)
        {
            var MultipleCycleOutputDto = new MultipleCycleOutputDto();
            foreach (var CyclesList in Cycles)
            {
                MonthPriceDto monthPrice = new MonthPriceDto();
                // A "0" cycle is shown as "Unlimited", with the base price left unformatted and
                // the price and rupee symbol hidden.
                if (CyclesList.Equals("0"))
                {
                    monthPrice.Month = "Unlimited";
                    monthPrice.RupeeSymbol = false;
                    monthPrice.Price = BasePrice;
                    monthPrice.PriceVisibility = false;
                }
                else
                {
                    // Uses the singular only for exactly "1".
                    string s = CyclesList.Equals("1") ? " month" : " months";
                    monthPrice.Month = CyclesList + s;
                    // The row price is cycles times the per-month price, for example "3" and "100"
                    // give "3 months" and "300.00". N2 formatting follows the current culture, so
                    // it can include group separators.
                    var value = Convert.ToDouble(CyclesList) * Convert.ToDouble(BasePrice);
                    monthPrice.Price = String.Format("{0:N2}", value);
                    monthPrice.RupeeSymbol = true;
                    monthPrice.PriceVisibility = true;
                }
                MultipleCycleOutputDto.monthList.Add(monthPrice);
            }
            // Gives StackBinding's bindings the finished row list.
            StackBinding.BindingContext = MultipleCycleOutputDto;

        }
        #endregion

        #region Month Click Event
        async void MonthTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                // The popup is dismissed at once without awaiting; the rest of the handler still
                // runs on this instance.
                PopupNavigation.Instance.PopAsync();
                Frame frameSender = (Frame)sender;

                // The tapped frame's binding context is the row built in GetMultipleMonthsAsync.
                MonthPriceDto monthData = (MonthPriceDto)frameSender.BindingContext;
                try
                {
                    // Awaited so the loader is started before any item is changed.
                    await Task.Run(() =>
                
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");

                            });
                    // Edit mode is checked first, so it takes priority over the other flags.
                    if (IsEditMonth)
                    {
                        var cartpage = new Views.Shoppingcart.Cart();
                        ShoppingCart.Month = monthData.Month;
                        ShoppingCart.Price = monthData.Price;
                        // A cart row matches when its PackageId equals the cart's id and its name
                        // contains the cart's name; a match is updated, otherwise a new row is
                        // saved.
                        var CheckListItem = App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.PackageId == ShoppingCart.PackageId.ToString() && a.PackageName.Contains(ShoppingCart.PackageName));
                        if (CheckListItem != null)
                        {
                            await App.Database.Cart_UpdatePackage(ShoppingCart);
                        }
                        else
                        {
                            await App.Database.Cart_SavePackge(ShoppingCart);
                        }
                        ProgressBarLoader.SetBusyStateOff();
                        // "IsEdited" carries no payload, so subscribers must read the cart again
                        // to see the change.
                        MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "IsEdited");
                    }
                    else if (IsTalvitecBouquet)
                    {
                        // baseprice keeps the one-month price while PackageNewPrice gets the
                        // chosen cycle's total, parsed back from the formatted row text.
                        addOnDetail.baseprice = PerMonthPrice.ToString();
                        addOnDetail.PackageNewPrice = Convert.ToDouble(monthData.Price);
                        addOnDetail.Month = monthData.Month;
                        ProgressBarLoader.SetBusyStateOff();
                        // Subscribers receive the same AddOnDetail instance this popup changed.
                        MessagingCenter.Send<App, AddOnDetail>((App)Xamarin.Forms.Application.Current, "OnTalvitecBouqMonthSelected", addOnDetail);
                    }
                    else if (IsBroadcasterBouquet)
                    {
                        package.baseprice = PerMonthPrice.ToString();
                        package.Price = Convert.ToDouble(monthData.Price);
                        package.Month = monthData.Month;
                        ProgressBarLoader.SetBusyStateOff();
                        MessagingCenter.Send<App, Packages>((App)Xamarin.Forms.Application.Current, "OnBouquetMonthSelected", package);
                    }
                    else if (IsAlacarte)
                    {
                        alacarteChannelDetail.baseprice = PerMonthPrice.ToString();
                        // The channel's price field is overwritten with the chosen cycle's total.
                        alacarteChannelDetail.ChannelPrice = double.Parse(monthData.Price);
                        alacarteChannelDetail.month = monthData.Month;
                        ProgressBarLoader.SetBusyStateOff();
                        MessagingCenter.Send<App, AlacarteChannelDetail>((App)Xamarin.Forms.Application.Current, "OnAlacarteMonthSelected", alacarteChannelDetail);
                    }
                    else if (IsPackageAnimationPage)
                    {
                        addOnDetail.baseprice = PerMonthPrice.ToString();
                        addOnDetail.PackageNewPrice = Convert.ToDouble(monthData.Price);
                        addOnDetail.Month = monthData.Month;
                        // A new page instance is created only to call AddPackageToCart, which is
                        // awaited before the loader is turned off and the message is sent.
                        var addpack = new Views.Package.PackageDetailAnimationPage.PackageDetailAnimationPage();
                        await addpack.AddPackageToCart(addOnDetail);
                        ProgressBarLoader.SetBusyStateOff();
                        MessagingCenter.Send<App, AddOnDetail>((App)Xamarin.Forms.Application.Current, "OnPackageDetailMonthTapClicked", addOnDetail);
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the flag lets a later tap run again, though the popup has already
                    // been dismissed; the exception text is shown as a toast.
                    IsInBusyState = false;
                    var toastMessage = ex.Message;
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(toastMessage);
                }
            }
        }
        #endregion

        #region Back Click Event
        void BackButton_Clicked(object sender, System.EventArgs e)
        {
            // Closing this way sends no message and changes nothing on the item or cart.
            PopupNavigation.Instance.PopAsync();
        }
        #endregion
    }
}
