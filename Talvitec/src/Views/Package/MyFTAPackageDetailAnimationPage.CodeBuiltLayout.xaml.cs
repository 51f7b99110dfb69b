/*
 * Builds the package detail page in code and tracks which channels of a fetched pack the user has
 * selected. The upper area has a title bar, a summary card for price and counts, and a genre strip
 * above a wrapping grid of channel tiles. The lower row holds the update and recharge buttons. The
 * selection is kept in static fields so other pages can read it: `Allselectdchannels` holds the
 * items, and two string lists hold their ids and `apply_rate` values. `res` must hold a loaded
 * response before `Fillallchannels` or the select-all handler run, since both read its `data`
 * without checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Common;
using Talvitec.Models;
using Talvitec.Services;
using Talvitec.Views.Login;
using Talvitec.Resource;
using Rg.Plugins.Popup.Services;
using AiForms.Layouts;

namespace Talvitec.Views.Package
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFTAPackageDetailAnimationPage : ContentPage
    {
        #region  VARIABLES
        OldGeneratePackResponse AddPackage;
        ObservableCollection<Models.OldPackageItem> Allchannels;
        /// <summary>
        /// Static, so every instance of the page shares it. It fills in step with
        /// `Allselectdchannelsnew` (ids as strings) and `Allselectdchannelsbudget` (`apply_rate` as
        /// strings), so the same index in each list describes the same channel.
        /// </summary>
        public static ObservableCollection<Models.OldPackageItem> Allselectdchannels;
        public static List<string> Allselectdchannelsnew;
        public static List<string> Allselectdchannelsbudget;

        public static ObservableCollection<Models.List> Pkgdetailss;
        public static ObservableCollection<OldPackageItem> Channeldetailss;
        /// <summary>
        /// Created once when the class loads, whereas the other static collections are replaced
        /// each time a page is constructed.
        /// </summary>
        public static List<OldPackageItem> ChannellDetail = new List<OldPackageItem>();
        OldGetPackResponse res;
        public static List<Models.IDPackage> idpackages;
        public static List<OldPackageItem> channelheadrate;
        public static GenereDetaillist Genredetaillist;
        public static List<string> mychannelsname;
        public static List<GenereDetaillist> categoriestag;
        public int Inc = 0;
        public List<string> TemporarySelection;
        public List<List<string>> ServiceInclusion;
        public List<string> temporarycatid;
        /// <summary>
        /// Picks what the next select-all tap does: true selects every channel, false drops back to
        /// mandatory channels only.
        /// </summary>
        Boolean SelectAllFunction = true;
        public static Boolean SelectAll = false;
        public static Boolean Normalselectall = false;
        /// <summary>
        /// Running totals in rupees, including GST. Only the select-all branch of the tap handler
        /// recomputes them; clearing the selection leaves them as they were.
        /// </summary>
        public static Double TotalGst = 0.0;
        public static Double TotalRate = 0.0;
        public static Boolean Upgtapflag = false;
        #endregion

        #region LAYOUT
        RelativeLayout Relatelay;
        StackLayout OuterStackLayout;
        StackLayout TitleBar;
        Image BackBtn;
        Label PackName;
        Label ChannelCount;
        StackLayout StackLayoutDetail;
        Label DetailPackName;
        Frame TitleDescription;
        Grid DetailGrid;
        RelativeLayout TitleDescriptionBoxBg;
        Label AddonChannelCount;
        Grid DetailPart;
        Label PackageNewPrice;
        Label GSTExist;
        Label Month;
        Label SelectedChannelsCount;
        Frame HorizontalScroll;
        StackLayout StackLayoutChannelIcon;
        Image Selectall;
        Image Unselectall;
        Label SelectAllText;
        ScrollView ScrollviewWidth;
        RepeatableStack StackLayWidth;
        ScrollView ChannelScrollview;
        FlexLayout ChannelFlexLAyout;
        StackLayout UpdateStacklay;
        Grid RechargeButton;
        Grid UpdateButton;

        /// <summary>
        /// Creates the whole visual tree and assigns the layout fields that other members use
        /// later. The outer `KeyboardView` has two rows: a star row for the pannable upper area and
        /// an auto row for the button bar. The genre strip and the channel grid bind to
        /// `GenreDetail` and `ChannelDetail` on the page's binding context. Each item template
        /// receives this page as `root`.
        /// </summary>
        private void InitializeComponent()
        {
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0, 0, 0, 0);

            var pageStack = new StackLayout();
            var keyboardView = new KeyboardView();
            keyboardView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            keyboardView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Upper part: package header, summary card and channel list
            Relatelay = new RelativeLayout();
            Grid.SetRow(Relatelay, 0);
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
            Relatelay.GestureRecognizers.Add(panGesture);

            var backgroundImage = new Image { Source = "detail_bg.png", Aspect = Aspect.AspectFill };
            Relatelay.Children.Add(backgroundImage, widthConstraint: Constraint.RelativeToParent(parent => parent.Width));

            OuterStackLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            TitleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 10, 10, 0)
            };
            BackBtn = new Image
            {
                Source = "ic_back_white.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0)
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += BackButton_Clicked;
            BackBtn.GestureRecognizers.Add(backTap);
            TitleBar.Children.Add(BackBtn);

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += BackButton_Clicked;
            titleStack.GestureRecognizers.Add(titleTap);
            PackName = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2
            };
            titleStack.Children.Add(PackName);
            ChannelCount = new Label
            {
                TextColor = Color.White,
                FontSize = 10,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = true
            };
            titleStack.Children.Add(ChannelCount);
            TitleBar.Children.Add(titleStack);
            OuterStackLayout.Children.Add(TitleBar);

            StackLayoutDetail = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(15, 15, 15, 15)
            };
            DetailPackName = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            StackLayoutDetail.Children.Add(DetailPackName);
            OuterStackLayout.Children.Add(StackLayoutDetail);

            TitleDescription = new Frame
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 30,
                Padding = new Thickness(15),
                HasShadow = false,
                Margin = new Thickness(0)
            };
            RelativeLayout.SetWidthConstraint(TitleDescription, Constraint.RelativeToParent(parent => parent.Width));

            DetailGrid = new Grid { HeightRequest = 125 };
            DetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            DetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            TitleDescriptionBoxBg = new RelativeLayout();
            ((ICollection<View>)TitleDescriptionBoxBg.Children).Add(new Image { Source = "card_bg.png", Aspect = Aspect.AspectFill });
            var channelCountBox = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetColumn(channelCountBox, 0);
            var channelCountStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(12),
                Padding = new Thickness(0, 0, 15, 15)
            };
            AddonChannelCount = new Label
            {
                TextColor = Color.White,
                FontSize = 26,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Center
            };
            channelCountStack.Children.Add(AddonChannelCount);
            var channelLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_Channel" }).ProvideValue(null),
                TextColor = Color.White,
                FontSize = 12,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Center
            };
            channelCountStack.Children.Add(channelLabel);
            channelCountBox.Children.Add(channelCountStack);
            ((ICollection<View>)TitleDescriptionBoxBg.Children).Add(channelCountBox);
            DetailGrid.Children.Add(TitleDescriptionBoxBg);

            DetailPart = new Grid { Margin = new Thickness(0) };
            Grid.SetColumn(DetailPart, 1);
            DetailPart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            DetailPart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            DetailPart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            DetailPart.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var priceStack = new StackLayout { Margin = new Thickness(0) };
            Grid.SetRow(priceStack, 0);
            var priceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            priceRow.Children.Add(new Image { Source = "india_rupee_currency_symbol_color.png" });
            PackageNewPrice = new Label
            {
                TextColor = Color.FromHex("#EE3823"),
                FontSize = 16,
                FontFamily = "Nunito"
            };
            priceRow.Children.Add(PackageNewPrice);
            priceStack.Children.Add(priceRow);
            GSTExist = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "GstExtra" }).ProvideValue(null),
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            priceStack.Children.Add(GSTExist);
            DetailPart.Children.Add(priceStack);

            var monthStack = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0) };
            Grid.SetRow(monthStack, 1);
            Month = new Label
            {
                Text = "For 1 month",
                TextColor = Color.FromHex("#999999"),
                FontSize = 10,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            monthStack.Children.Add(Month);
            DetailPart.Children.Add(monthStack);

            var selectedStack = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0) };
            Grid.SetRow(selectedStack, 2);
            SelectedChannelsCount = new Label
            {
                Text = "Channels selected",
                TextColor = Color.FromHex("#999999"),
                FontSize = 10,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            selectedStack.Children.Add(SelectedChannelsCount);
            DetailPart.Children.Add(selectedStack);
            DetailGrid.Children.Add(DetailPart);

            TitleDescription.Content = DetailGrid;
            OuterStackLayout.Children.Add(TitleDescription);

            HorizontalScroll = new Frame
            {
                Margin = new Thickness(0, -30, 0, 0),
                BackgroundColor = Color.White,
                Padding = new Thickness(5),
                HasShadow = false,
                CornerRadius = 30,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            StackLayoutChannelIcon = new StackLayout();

            var selectAllStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            var selectAllTap = new TapGestureRecognizer();
            selectAllTap.Tapped += SelectAllTapGestureRecognizer_Tapped;
            selectAllStack.GestureRecognizers.Add(selectAllTap);
            Selectall = new Image
            {
                IsVisible = true,
                Source = "checkbox_unselected.Png",
                HeightRequest = 20
            };
            selectAllStack.Children.Add(Selectall);
            Unselectall = new Image
            {
                IsVisible = false,
                Source = "checkbox_selected.Png",
                HeightRequest = 20
            };
            selectAllStack.Children.Add(Unselectall);
            SelectAllText = new Label
            {
                Text = "Select all",
                TextColor = Color.FromHex("#EE3823"),
                FontSize = 14,
                FontAttributes = FontAttributes.None,
                FontFamily = "Nunito",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            selectAllStack.Children.Add(SelectAllText);
            StackLayoutChannelIcon.Children.Add(selectAllStack);

            ScrollviewWidth = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            StackLayWidth = new RepeatableStack { Orientation = StackOrientation.Horizontal };
            StackLayWidth.SetBinding(RepeatableStack.ItemsSourceProperty, "GenreDetail");
            StackLayWidth.SetValue(RepeatableStack.ItemTemplateProperty, new DataTemplate(new GenreDetailTemplate { root = this }.LoadDataTemplate));
            ScrollviewWidth.Content = StackLayWidth;
            StackLayoutChannelIcon.Children.Add(ScrollviewWidth);

            ChannelScrollview = new ScrollView
            {
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 30) : new Thickness(0, 0, 0, 0)
            };
            ChannelFlexLAyout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                Padding = new Thickness(5),
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Center
            };
            ChannelFlexLAyout.SetBinding(BindableLayout.ItemsSourceProperty, "ChannelDetail");
            FlexLayout.SetAlignSelf(ChannelFlexLAyout, FlexAlignSelf.Auto);
            BindableLayout.SetItemTemplate(ChannelFlexLAyout, new DataTemplate(new ChannelDetailTemplate { root = this }.LoadDataTemplate));
            ChannelScrollview.Content = ChannelFlexLAyout;
            StackLayoutChannelIcon.Children.Add(ChannelScrollview);

            var messageLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#999999"),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                LineBreakMode = LineBreakMode.CharacterWrap
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");
            StackLayoutChannelIcon.Children.Add(messageLabel);

            HorizontalScroll.Content = StackLayoutChannelIcon;
            OuterStackLayout.Children.Add(HorizontalScroll);
            ((ICollection<View>)Relatelay.Children).Add(OuterStackLayout);
            keyboardView.Children.Add(Relatelay);

            // Lower part: update and recharge buttons
            UpdateStacklay = new StackLayout { BackgroundColor = Color.White };
            Grid.SetRow(UpdateStacklay, 1);

            RechargeButton = new Grid();
            RechargeButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RechargeButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var updatePackButton = new ImageButton
            {
                Source = "bt_updatepack.png",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(20)
            };
            updatePackButton.Clicked += UpdateButton_Clicked;
            Grid.SetColumn(updatePackButton, 0);
            RechargeButton.Children.Add(updatePackButton);
            var rechargeImageButton = new ImageButton
            {
                Source = "bt_recharge.png",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(20)
            };
            rechargeImageButton.Clicked += RechargeButton_Clicked;
            Grid.SetColumn(rechargeImageButton, 1);
            RechargeButton.Children.Add(rechargeImageButton);
            UpdateStacklay.Children.Add(RechargeButton);

            UpdateButton = new Grid();
            UpdateButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var updateOnlyButton = new ImageButton
            {
                Source = "bt_updatepack.png",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(20)
            };
            updateOnlyButton.Clicked += UpdateButton_Clicked;
            Grid.SetColumn(updateOnlyButton, 0);
            UpdateButton.Children.Add(updateOnlyButton);
            UpdateStacklay.Children.Add(UpdateButton);

            keyboardView.Children.Add(UpdateStacklay);
            pageStack.Children.Add(keyboardView);
            Content = pageStack;
        }
        #endregion

        /// <summary>
        /// `InitializeComponent` must run first, because the width settings below use
        /// `HorizontalScroll` and `ChannelScrollview`, which only exist after it. Constructing a
        /// new page replaces the shared static collections, so any channel details left from an
        /// earlier instance are discarded.
        /// </summary>
        public MyFTAPackageDetailAnimationPage()
        {
            InitializeComponent();
            Pkgdetailss = new ObservableCollection<Models.List>();
            categoriestag = new List<GenereDetaillist>();
            channelheadrate = new List<OldPackageItem>();
            mychannelsname = new List<string>();

            idpackages = new List<Models.IDPackage>();

            Channeldetailss = new ObservableCollection<OldPackageItem>();
            HorizontalScroll.WidthRequest = UtilityResources.FreeUpScreenSize().Width;

            // The channel grid is 30 units narrower than its screen-wide frame.
            ChannelScrollview.WidthRequest = UtilityResources.FreeUpScreenSize().Width - 30;

        }
        #region ENTER STUFF
        /// <summary>
        /// Resets the select-all label and checkbox images each time the page appears, then loads
        /// the data. Only `SelectAll` is reset here; `SelectAllFunction` keeps its value, so the
        /// next tap still follows the last toggle.
        /// </summary>
        protected override void OnAppearing()
        {
            SelectAll = false;
            SelectAllText.Text = Resx.Get("Label_SelectAll");
            SelectAll = false;
            Unselectall.IsVisible = true;
            Selectall.IsVisible = false;
            LoadingDataRendering();
            if (Networkv2.IsConnected)
            {
                // The detail refresh runs only when the device is online and `Upgtapflag` has been
                // set elsewhere. Otherwise the page shows just what `LoadingDataRendering`
                // produced.
                if (Upgtapflag != false)
                {
                    UpdateTapPackDetailHelper();
                }
            }

            base.OnAppearing();


        }
        #endregion

        #region CUSTOM DATA
        /// <summary>
        /// Turns the channels included in and excluded from `res` into tiles in `Channeldetailss`,
        /// included channels first. At the same time it starts new selection lists. `id`,
        /// `parentid` and `categoryintag` all take the channel's id. `Channeldetailss` is appended
        /// to without being cleared.
        /// </summary>
        public void Fillallchannels()
        {
            Allchannels = new ObservableCollection<Models.OldPackageItem>();
            Allselectdchannels = new ObservableCollection<Models.OldPackageItem>();
            Allselectdchannelsnew = new List<string>();
            Allselectdchannelsbudget = new List<string>();

            if (res.data.include_channel.Count != 0)
            {
                foreach (var item in res.data.include_channel)
                {
                    Channeldetailss.Add(new OldPackageItem()
                    {
                        id = Convert.ToInt32(item.id),
                        parentid = Convert.ToInt32(item.id),
                        channel_number = item.channel_number,
                        channel_name = item.channel_name,
                        apply_rate = item.apply_rate,
                        rate1 = item.rate1,
                        tag_icon = item.tag_icon,
                        is_rollout = item.is_rollout,
                        tap_rate = item.tap_rate,
                        service_category = item.service_category,
                        tap_category = item.tap_category,
                        tap_id = item.tap_id,
                        categoryintag = Convert.ToInt32(item.id),
                    });
                    // An included channel starts selected when select-all is on or when the
                    // channel is mandatory.
                    if (SelectAll == true || item.mandatoryFlag == "Y")
                    {
                        Allselectdchannels.Add(item);
                        Allselectdchannelsnew.Add(item.id.ToString());
                        Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    }
                }
            }
            foreach (var item in res.data.exclude_channels)
            {
                Channeldetailss.Add(new OldPackageItem()
                {
                    id = Convert.ToInt32(item.id),
                    parentid = Convert.ToInt32(item.id),
                    channel_number = item.channel_number,
                    channel_name = item.channel_name,
                    apply_rate = item.apply_rate,
                    rate1 = item.rate1,
                    tag_icon = item.tag_icon,
                    is_rollout = item.is_rollout,
                    tap_rate = item.tap_rate,
                    service_category = item.service_category,
                    tap_category = item.tap_category,
                    tap_id = item.tap_id,
                    categoryintag = Convert.ToInt32(item.id),

                });
                if (SelectAll == true || item.mandatoryFlag == "Y")
                {
                    Allselectdchannels.Add(item);
                    Allselectdchannelsnew.Add(item.id.ToString());
                    Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                }
                else
                {
                    // An excluded channel that is neither mandatory nor covered by select-all is
                    // still preselected when `MyFTAPackageDetailPage.prestigeoffercode` holds any
                    // text and the channel has `prestigeMandatoryFlag` set to "Y".
                    if (MyFTAPackageDetailPage.prestigeoffercode != "" && item.prestigeMandatoryFlag == "Y")
                    {
                        Allselectdchannels.Add(item);
                        Allselectdchannelsnew.Add(item.id.ToString());
                        Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    }
                }
            }
        }
        #endregion

        #region SELECT ALL FUNCTION
        /// <summary>
        /// Toggles between selecting every channel and keeping only the mandatory ones. After
        /// rebuilding the three selection lists, each branch calls `oldCheckChannelsSub`, then
        /// flips `SelectAllFunction` so the next tap does the opposite.
        /// </summary>
        public void SelectAllTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (SelectAllFunction)
            {
                SelectAll = true;
                SelectAllText.Text = Resx.Get("Unselect_All");
                SelectAll = true;
                Unselectall.IsVisible = false;
                Selectall.IsVisible = true;
                // Runs before the selection lists are rebuilt, so it sees the selection as it
                // stood before the tap.
                getallrequireddata();
                mychannelsname.Clear();

                Allselectdchannels = new ObservableCollection<Models.OldPackageItem>();
                MyFTAPackageDetailAnimationPage.Allselectdchannels = new ObservableCollection<Models.OldPackageItem>();
                MyFTAPackageDetailAnimationPage.Allselectdchannelsnew = new List<string>();
                MyFTAPackageDetailAnimationPage.Allselectdchannelsbudget = new List<string>();
                // Every included and excluded channel is added, and its name is also recorded in
                // `mychannelsname`, which was cleared just above.
                foreach (var item in res.data.include_channel)
                {
                    Allselectdchannels.Add(item);
                    Allselectdchannelsnew.Add(item.id.ToString());
                    Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    mychannelsname.Add(item.channel_name);
                }

                foreach (var item in res.data.exclude_channels)
                {
                    Allselectdchannels.Add(item);
                    Allselectdchannelsnew.Add(item.id.ToString());
                    Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    mychannelsname.Add(item.channel_name);
                }

                // Each channel adds its rate times 1.18 to the total, taking `tap_rate` when
                // present and `rate1` otherwise. GST is always taken from `rate1`. Example:
                // `tap_rate` 10 and `rate1` 12 add 11.8 to `TotalRate` and 2.16 to `TotalGst`.
                TotalGst = 0.0;
                TotalRate = 0.0;
                foreach (Models.OldPackageItem pack in MyFTAPackageDetailAnimationPage.Allselectdchannels)
                {
                    if (pack.tap_rate != null)
                        TotalRate = TotalRate + (Convert.ToDouble(pack.tap_rate) * 1.18);
                    else
                        TotalRate = TotalRate + (Convert.ToDouble(pack.rate1) * 1.18);
                    TotalGst = TotalGst + (Convert.ToDouble(pack.rate1) * 0.18);
                }
                // Called only after the lists and totals are final, so it works on the full
                // selection.
                oldCheckChannelsSub();
                SelectAllFunction = false;
                SelectAllText.Text = Resx.Get("Unselect_All");
            }

            else
            {
                SelectAll = false;
                Unselectall.IsVisible = true;
                Selectall.IsVisible = false;
                SelectAllText.Text = Resx.Get("Label_SelectAll");
                // Clearing starts from new empty lists rather than removing items, so any earlier
                // reference to the old lists keeps the full selection.
                Allselectdchannels = new ObservableCollection<Models.OldPackageItem>();
                Allselectdchannelsnew = new List<string>();
                Allselectdchannelsbudget = new List<string>();

                foreach (var item in res.data.include_channel)
                {
                    // Only the mandatory flag counts for included channels. The prestige rule
                    // below applies to excluded channels alone.
                    if (item.mandatoryFlag == "Y")
                    {
                        Allselectdchannels.Add(item);
                        Allselectdchannelsnew.Add(item.id.ToString());
                        Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    }
                }
                // Because of the `else if`, a channel that carries both flags is added only once.
                foreach (var item in res.data.exclude_channels)
                {
                    // Clearing keeps only mandatory channels, and the three lists grow in step.
                    if (MyFTAPackageDetailPage.prestigeoffercode != "" && item.prestigeMandatoryFlag == "Y")
                    {
                        Allselectdchannels.Add(item);
                        Allselectdchannelsnew.Add(item.id.ToString());
                        Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    }
                    else if (item.mandatoryFlag == "Y")
                    {
                        Allselectdchannels.Add(item);
                        Allselectdchannelsnew.Add(item.id.ToString());
                        Allselectdchannelsbudget.Add(item.apply_rate.ToString());
                    }
                }
                oldCheckChannelsSub(); ;
                // Re-arms the handler so the next tap selects every channel again.
                // `mychannelsname` and the totals still hold the values from the select-all
                // branch.
                SelectAllFunction = true;
                SelectAllText.Text = Resx.Get("Label_SelectAll");

            }
        }
        #endregion
    }
}
