/*
 * Shows a package's genres, the channels of the selected genre and how many channels are selected,
 * built from one AddOnDetail passed to the constructor. Genres flow through InitializeHeading or
 * GenreSelected into InitializeContent, whose itemsets are bound to StackLayoutChannelIcon through
 * the shared obj. Selection state lives on the ChannelDetail objects themselves: InitializeContent
 * writes IsChannelSelected back, and GetSelectedChannelDetail reads it when the update button
 * posts every channel to the packages API. A pan gesture collapses the header and expands the
 * channel panel, and the recharge button replaces the base pack in the local cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFTAPackageDetailAnimationPage : ContentPage {
        /// <summary>
        /// Shared binding source for StackLayoutChannelIcon; InitializeHeading fills it directly
        /// and GenreSelected copies its new genre and channel lists into it.
        /// </summary>
        public StackBindingContent obj = new StackBindingContent();
        private readonly AddOnDetail addOnDetailsList = new AddOnDetail();
        private readonly List<Genrelist> Genrelists = new List<Genrelist>();
        /// <summary>
        /// y holds the resting TranslationY of HorizontalScroll after the last pan, so the next pan
        /// continues from there instead of from zero.
        /// </summary>
        public double x1, y;
        public double _width, _height;
        public string month = "1 month";
        public bool IsPaymentsNavigation = false;
        /// <summary>
        /// Read once when the page is created, with an empty string when the preference is missing;
        /// an empty value makes the update button skip the API call.
        /// </summary>
        private string smartcard = Preferences.Get("smartcard", "");
        /// <summary>
        /// IsgenresCountZero is set by InitializeHeading when there are no genres and checked in
        /// OnAppearing; isscrollEnable records that the channel panel is expanded so the pan
        /// handler resizes it only once.
        /// </summary>
        private bool IsgenresCountZero = false, isscrollEnable;
        private int TotalChannels;
        private readonly PackagesAPIServices _PackagesAPIServices;
        private readonly HomeAPIService _homeAPIService;
        private int SelectedChannelCount;
        System.Resources.ResourceManager resourceManager
                   = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Name of the genre whose channels are shown; InitializeHeading(false) uses it to keep the
        /// same genre selected when headings are rebuilt.
        /// </summary>
        private string GenreLastSelected = "";

        /// <summary>
        /// With no package data Genrelists stays empty, so InitializeHeading sets IsgenresCountZero
        /// and OnAppearing shows the no-channel toast.
        /// </summary>
        public MyFTAPackageDetailAnimationPage() {
            InitializeComponent();
            InitializeHeading();
            UpdateSelectAllCheckboxes();
            _PackagesAPIServices = new PackagesAPIServices();
            ChannelCount.FadeTo(0, 0);
            Month.Text = "For" + month;
            SelectedChannelCount = 0;
            SelectedChannelsCount.Text = "";
        }
        /// <summary>
        /// value becomes IsPaymentsNavigation and also hides GSTExist; IsFromHomePage shows the
        /// update button instead of the recharge button.
        /// </summary>
        public MyFTAPackageDetailAnimationPage(AddOnDetail addOnDetailsListDto, bool value, bool IsFromHomePage = false) {
            InitializeComponent();
            StackLayWidth.ItemTemplate = GenreItemTemplate;
            // Templates are set before InitializeHeading binds data so the genre strip and channel
            // grid render with them.
            BindableLayout.SetItemTemplate(ChannelFlexLAyout, CreateChannelItemTemplate());
            _PackagesAPIServices = new PackagesAPIServices();
            _homeAPIService = new HomeAPIService();
            RechargeButton.IsVisible = !IsFromHomePage;
            UpdateButton.IsVisible = IsFromHomePage;
            // The inner channel scroll starts enabled on iOS but disabled on Android until the pan
            // gesture expands the panel.
            if (Device.RuntimePlatform == "iOS") {
                ChannelScrollview.IsEnabled = true;
            } else {
                ChannelScrollview.IsEnabled = false;
            }
            IsPaymentsNavigation = value;
            GSTExist.IsVisible = !value;
            // A non-empty Date is shown only when it differs from "1 month"; an empty or null Date
            // shows the default month text.
            if (!string.IsNullOrEmpty(addOnDetailsListDto.Date)) {
                if (!addOnDetailsListDto.Date.Equals(month)) {
                    Month.Text = addOnDetailsListDto.Date;
                }
            } else {
                Month.Text = month;
            }
            addOnDetailsList = addOnDetailsListDto;
            PackName.Text = addOnDetailsListDto.PackageName;
            // A null channel count becomes 0 for the total used in the "selected" label.
            TotalChannels = addOnDetailsListDto.AddonChannelCount.GetValueOrDefault();
            AddonChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString();
            // Example: a price of 149.456 is shown as 149.46.
            PackageNewPrice.Text = Math.Round(Convert.ToDouble(addOnDetailsListDto.PackageNewPrice), 2).ToString();
            ChannelCount.Text = addOnDetailsListDto.AddonChannelCount.ToString() + " " + resourceManager.GetString("channel_small");
            // The genres are replaced before InitializeHeading so the first genre becomes the
            // selected heading.
            Genrelists = addOnDetailsList.Genres;
            InitializeHeading();
            UpdateSelectAllCheckboxes();
            ChannelCount.FadeTo(0, 1000);
            // Channels not yet touched count by ChannelSelectStatus "1", touched ones by
            // IsChannelSelected. Example: statuses "1" and "0" untouched plus one touched and
            // selected give 2, shown as "2/10 Channels selected" when the total is 10.
            int channelCount = 0;
            foreach (Genrelist genreItem in Genrelists) {
                channelCount += genreItem.Channels.Where(a => !a.IsChannelUpdated).Count(a => a.ChannelSelectStatus.Equals("1"));
                channelCount += genreItem.Channels.Where(a => a.IsChannelUpdated).Count(a => a.IsChannelSelected);
            }
            SelectedChannelCount = channelCount;
            SelectedChannelsCount.Text = channelCount.ToString() + "/" + TotalChannels + " Channels selected";
        }

        /// <summary>
        /// The "OnTwoPop" subscription closes this modal; it is removed in OnDisappearing so a
        /// hidden page does not react to the message.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            MessagingCenter.Subscribe<App>(this, "OnTwoPop", (sender) => {
                Navigation.PopModalAsync();
            });
            if (IsgenresCountZero) {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoChannel"));
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "OnTwoPop");
        }

        /// <summary>
        /// With isSelectAll true the first genre is selected; with false the genre named
        /// GenreLastSelected is re-selected. Other genres get plain headings, and the selected
        /// genre's channels, or the no-channel message when it has none, go into obj.
        /// </summary>
        public void InitializeHeading(bool isSelectAll = true) {
            obj.GenreDetail.Clear();
            if (Genrelists != null && Genrelists.Count() > 0) {
                foreach (Genrelist item in Genrelists) {
                    if (item != null && Genrelists.IndexOf(item) == 0 && isSelectAll) {
                        obj.GenreDetail.Add(new HeadingScroll { genreName = item.GenreName, IsSelected = true, IsNotSelected = false });
                        GenreLastSelected = item.GenreName;
                        List<itemsets> itemSets = InitializeContent(item.Channels);
                        if (itemSets.Count > 0 && itemSets != null) {
                            obj.ChannelDetail = itemSets;
                        } else {
                            obj.ChannelDetail = null;
                            obj.Message = resourceManager.GetString("NoChannel");
                        }
                    } else if (item != null && item.GenreName.Equals(GenreLastSelected) && !isSelectAll) {
                        obj.GenreDetail.Add(new HeadingScroll { genreName = item.GenreName, IsSelected = true, IsNotSelected = false });
                        GenreLastSelected = item.GenreName;
                        List<itemsets> itemSets = InitializeContent(item.Channels);
                        if (itemSets.Count > 0 && itemSets != null) {
                            obj.ChannelDetail = itemSets;
                        } else {
                            obj.ChannelDetail = null;
                            obj.Message = resourceManager.GetString("NoChannel");
                        }
                    } else {
                        obj.GenreDetail.Add(new HeadingScroll { genreName = item.GenreName });
                    }
                }
                // Clearing the binding context before setting the same obj again forces the layout
                // to rebind the rebuilt lists.
                StackLayoutChannelIcon.BindingContext = null;
                StackLayoutChannelIcon.BindingContext = obj;
                StackLayWidth.MinimumWidthRequest = 100;
            } else {
                IsgenresCountZero = true;
            }
        }

        /// <summary>
        /// Turns a genre's channels into grid items and returns an empty list for null or empty
        /// input. A channel with Poid "0" and status "1" is marked default, not selected.
        /// </summary>
        protected List<itemsets> InitializeContent(List<ChannelDetail> channelDetails) {
            List<itemsets> ItemSet = new List<itemsets>();
            if (channelDetails != null && channelDetails.Count() > 0) {
                foreach (ChannelDetail item in channelDetails) {
                    // Untouched channels take their selection from ChannelSelectStatus; touched
                    // channels keep the IsChannelSelected the user set.
                    if (!item.IsChannelUpdated) {
                        itemsets itemSet = new itemsets {
                            IsDefaultChannel = item.Poid == "0" && item.ChannelSelectStatus == "1",
                            IsChannelSelected = item.ChannelSelectStatus == "1" && item.Poid != "0",
                            MemoryStreamImageUrl = item.MemoryStreamChannelLogoURL,
                            Poid = item.Poid,
                            ChannelName = item.ChannelName
                        };
                        ItemSet.Add(itemSet);
                        // Writing the flag back keeps ChannelDetail in step with the grid item for
                        // later counting and posting.
                        item.IsChannelSelected = itemSet.IsChannelSelected;
                    } else {
                        itemsets itemSet = new itemsets {
                            IsDefaultChannel = item.Poid == "0" && item.ChannelSelectStatus == "1",
                            IsChannelUpdated = item.IsChannelUpdated,
                            IsChannelSelected = item.IsChannelSelected,
                            MemoryStreamImageUrl = item.MemoryStreamChannelLogoURL,
                            Poid = item.Poid,
                            ChannelName = item.ChannelName
                        };
                        ItemSet.Add(itemSet);
                        item.IsChannelSelected = itemSet.IsChannelSelected;
                    }

                }
            }
            return ItemSet;
        }

        /// <summary>
        /// While dragging, HorizontalScroll moves up between 0 and minus its distance to just below
        /// the title bar, and the header fades and shrinks in proportion.
        /// </summary>
        void PanGestureRecognizer_PanUpdated(System.Object sender, Xamarin.Forms.PanUpdatedEventArgs e) {
            switch (e.StatusType) {
                case GestureStatus.Running:
                    var translateY = Math.Min(0, y + e.TotalY);
                    var translateMinY = -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10));
                    // Example: HorizontalScroll.Y 300 and TitleBar.Height 50 give a limit of -240;
                    // from y 0 a drag of -100 moves it to -100, and a drag of -300 stops at -240.
                    HorizontalScroll.TranslationY = Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10)));
                    var translateValueY = Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(HorizontalScroll.Y - (TitleBar.Height + 10)));
                    // With Relatelay.Height 400, a translation of -100 gives opacity and scale
                    // 0.75.
                    TitleDescription.FadeTo(1 + (translateValueY) / Relatelay.Height, 100);
                    DetailGrid.ScaleTo(1 + translateValueY / Relatelay.Height, 100);
                    StackLayoutDetail.FadeTo(1 + translateValueY / Relatelay.Height, 100);
                    StackLayoutDetail.ScaleTo(1 + translateValueY / Relatelay.Height, 100, Easing.Linear);
                    // ChannelCount becomes fully visible after 100 units of upward drag.
                    ChannelCount.FadeTo(-(translateValueY / 100), 100);
                    if (!isscrollEnable) {
                        // Once the drag passes the limit, the panel grows to the page height below
                        // the title bar, and inner scrolling is enabled only if the channel grid
                        // is taller than the space left.
                        if (translateY < translateMinY) {
                            HorizontalScroll.HeightRequest = (_height) - (TitleBar.Height + 10);
                            if (_height - (TitleBar.Height + 10) - ScrollviewWidth.Height - 50 < ChannelFlexLAyout.Height) {
                                ChannelScrollview.IsEnabled = true;
                                ChannelScrollview.Scrolled += ChannelScrollview_Scrolled;
                            }
                            isscrollEnable = true;
                            break;
                        }
                    }
                    break;
                // When the drag ends back at 0 the panel returns to its original height and the
                // Android inner scroll is disabled again so the outer pan works.
                case GestureStatus.Completed:
                    y = HorizontalScroll.TranslationY;
                    if (y == 0) {
                        HorizontalScroll.HeightRequest = _height - HorizontalScroll.Y;
                        isscrollEnable = false;
                        if (Device.RuntimePlatform == "Android") {
                            ChannelScrollview.IsEnabled = false;
                        } else {
                            ChannelScrollview.IsEnabled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Scrolling the channel list back to the top undoes the expanded state, letting the next
        /// pan resize the panel again.
        /// </summary>
        private void ChannelScrollview_Scrolled(object sender, ScrolledEventArgs e) {
            if (e.ScrollY == 0) {
                if (Device.RuntimePlatform == "Android") {
                    ChannelScrollview.IsEnabled = false;
                } else {
                    ChannelScrollview.IsEnabled = true;
                }
                isscrollEnable = false;
            }
        }

        /// <summary>
        /// Rebuilds the genre headings around the tapped genre, marking every other one as not
        /// selected, and shows the tapped genre's channels.
        /// </summary>
        private void GenreSelected(object sender, EventArgs e) {
            StackBindingContent stackBindingContent = new StackBindingContent();
            // The tapped StackLayout's binding context is the HeadingScroll created by
            // InitializeHeading or a previous call of this method.
            HeadingScroll headingScroll = (HeadingScroll)((StackLayout)sender).BindingContext;
            if (Genrelists != null && Genrelists.Count() > 0) {
                foreach (Genrelist item in Genrelists) {
                    if (item != null && item.GenreName == headingScroll.genreName) {
                        stackBindingContent.GenreDetail.Add(new HeadingScroll { genreName = item.GenreName, IsSelected = true, IsNotSelected = false });
                        GenreLastSelected = item.GenreName;
                        List<itemsets> itemSets = InitializeContent(item.Channels);
                        if (itemSets.Count > 0 && itemSets != null) {
                            stackBindingContent.ChannelDetail = itemSets;
                        } else {
                            stackBindingContent.ChannelDetail = null;
                            stackBindingContent.Message = resourceManager.GetString("NoChannel");
                        }
                    } else {
                        stackBindingContent.GenreDetail.Add(new HeadingScroll { genreName = item.GenreName, IsSelected = false, IsNotSelected = true });
                    }
                }
            }
            UpdateSelectAllCheckboxes();
            // Copying into obj keeps it current for a later InitializeHeading; the new object
            // itself becomes the binding context.
            obj.ChannelDetail = stackBindingContent.ChannelDetail;
            obj.GenreDetail = stackBindingContent.GenreDetail;
            StackLayoutChannelIcon.BindingContext = null;
            StackLayoutChannelIcon.BindingContext = stackBindingContent;
        }

        private void SelectAllTapGestureRecognizer_Tapped(object sender, EventArgs e) {
            Selectall_Clicked();
        }

        /// <summary>
        /// _height excludes the update bar, so the pan handler sizes the channel panel within the
        /// space above it.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            _width = width;
            _height = height - UpdateStacklay.Height;
            OuterStackLayout.WidthRequest = width;
        }

        /// <summary>
        /// Posts the channel choices only when at least one channel is selected and the device has
        /// internet; the loader is switched off on every path after it is switched on.
        /// </summary>
        private async void UpdateButton_Clicked(object sender, EventArgs e) {
            if (SelectedChannelCount == 0) {
                DependencyService.Get<IMessage>().ToastMessage("Select atleast one channel");
            } else {
                await Task.Run(() => Common.ProgressBarLoader.SetBusyStateOn("Loading"));
                if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                    FTAInputDto data = GetSelectedChannelDetail();
                    // An empty smartcard skips the request and only hides the loader.
                    if (!string.IsNullOrEmpty(data.Smartcard)) {
                        FTAOutputDto PackChannelsList = new FTAOutputDto();
                        // On Android the API call runs on a thread-pool task; the toast then shows
                        // the returned PostMessage.
                        if (Device.RuntimePlatform == "Android") {
                            await Task.Run(async () => {
                                PackChannelsList = await _PackagesAPIServices.InsertFtaAlacarteDetails(data);
                            });
                        } else {
                            PackChannelsList = await _PackagesAPIServices.InsertFtaAlacarteDetails(data);
                        }
                        DependencyService.Get<IMessage>().ToastMessage(PackChannelsList.PostMessage);

                        Common.ProgressBarLoader.SetBusyStateOff();
                    } else {
                        Common.ProgressBarLoader.SetBusyStateOff();
                    }

                } else {
                    Common.ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }

        }
        /// <summary>
        /// Replaces the base pack in the local cart with this package, then notifies listeners and
        /// closes the modal when the save returns a positive count.
        /// </summary>
        private async void RechargeButton_Clicked(object sender, EventArgs e) {
            await Task.Run(() => Common.ProgressBarLoader.SetBusyStateOn("Loading"));
            List<ShoppingCart> cartList = App.Database.Cart_GetAllCartItems();
            ShoppingCart basePack = cartList.FirstOrDefault(a => a.IsBasepack == true);
            if (basePack != null) {
                await App.Database.Cart_DeletePackage(basePack);
            }
            // Removes every remaining cart item whose IsAlacarte is false, in addition to the base
            // pack found above.
            var alaCarteList = cartList.Where(a => a.IsAlacarte == false);
            if (alaCarteList != null) {
                foreach (var item in alaCarteList) {
                    await App.Database.Cart_DeletePackage(item);
                }
            }

            // A pending unsubscribe entry for this same base pack is removed so the cart does not
            // both add and drop it.
            UnsubscribeShoppingCart unsubItemMyFTA = App.Database.UnsubscribeCart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack == true && a.PackageName == addOnDetailsList.PackageName);
            if (unsubItemMyFTA != null) {
                await App.Database.UnsubscribeCart_DeletePackage(unsubItemMyFTA);
            }

            Preferences.Set("MyFtaSelected", true);
            ShoppingCart basepack = new ShoppingCart {
                PackageName = addOnDetailsList.PackageName,
                Price = Convert.ToString(addOnDetailsList.PackageNewPrice),
                PackageId = Convert.ToString(addOnDetailsList.PackageId),
                Poid = Convert.ToString(addOnDetailsList.Poid),
                BasePrice = addOnDetailsList.baseprice,
                Cycle = addOnDetailsList.Cycle,
                CycleJsonString = JsonConvert.SerializeObject(addOnDetailsList.Cycle),
                Month = addOnDetailsList.Month,
                IsBasepack = true
            };
            if (await App.Database.Cart_SavePackge(basepack) > 0) {
                MessagingCenter.Send<App>((App)Application.Current, "ComparePackChanged");
                await Navigation.PopModalAsync();
            } else {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
            }
            Common.ProgressBarLoader.SetBusyStateOff();
        }

        /// <summary>
        /// Example: with a GST resource value of 0.18, a total of 100 gives a GST amount of 18 and
        /// a grand total of 118.
        /// </summary>
        private double GrandTotal_Calculation(double total, double gstAmount) {
            return total + gstAmount;
        }
        private double GstCalculation_Amount(double total) {
            return total * Convert.ToDouble(resourceManager.GetString("gstPercentage"));
        }

        /// <summary>
        /// Builds the request from every channel of every genre, not only the selected ones, each
        /// with status "1" or "0".
        /// </summary>
        private FTAInputDto GetSelectedChannelDetail() {
            try {
                FTAInputDto fTAInputDto = new FTAInputDto();
                fTAInputDto.Smartcard = smartcard;
                // Payments navigation sends the update button type, otherwise the submit type.
                fTAInputDto.ButtonType = IsPaymentsNavigation ? Constants.FTAButtonTypeUpdate : Constants.FTAButtonTypeSubmit;
                if (Genrelists != null && Genrelists.Count() > 0) {
                    foreach (Genrelist item in Genrelists) {
                        if (item.Channels != null && item.Channels.Count > 0) {
                            foreach (ChannelDetail item1 in item.Channels) {
                                fTAInputDto.fTAChannels.Add(new FTAChannelsList {
                                    Logo = item1.ChannelLogo,
                                    ChannelName = item1.ChannelName,
                                    ChannelPoid = item1.Poid,
                                    ChannelStatus = (item1.IsChannelUpdated && item1.IsChannelSelected || (!item1.IsChannelUpdated && item1.ChannelSelectStatus.Equals("1"))) ? "1" : "0",
                                });
                            }
                        }
                    }
                }
                return fTAInputDto;
            }
            catch {
                DependencyService.Get<IMessage>().ToastMessage("Updation Failed, Please try again");
                return new FTAInputDto();
            }

        }

        /// <summary>
        /// Opens the default channels popup with animation without awaiting it.
        /// </summary>
        private void DefaultCheckBox_Tapped(object sender, EventArgs e) => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DefaultDDChannelsPopup(), true);
    }

}
