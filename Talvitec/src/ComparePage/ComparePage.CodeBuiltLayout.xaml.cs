using Rg.Plugins.Popup.Extensions;
using Talvitec.Helpers;
using Talvitec.Resource;
using Talvitec.Service;
using Talvitec.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Talvitec.Resource.AllEnums;
using ListView = Xamarin.Forms.ListView;

namespace Talvitec.ComparePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComparePage : ContentPage
    {
        private StackLayout ComparePackageDetails;
        private ImageButton Back_Btn;
        private ImageButton InfoBtn;
        private StackLayout LeftHeaderPackage;
        private Label PackageNameLeft;
        private ImageButton PackageImageLeft;
        private StackLayout RightHeaderPackage;
        private Label PackageNameRight;
        private ImageButton PackageImageRight;
        private StackLayout LeftAddPackage;
        private StackLayout LeftAddPackageClose;
        private StackLayout RightAddPackage;
        private StackLayout RightAddPackageClose;
        private ListView langaugeWise;
        private ContentView InformationPopup;
        private ImageButton Backk_Btn;
        private Label OKBtn;

        public ComparePage()
        {
            try
            {
                InitializeComponent();

                #if __IOS__
                this.Padding = new Thickness(0, 30, 0, 0);
                #else
                this.Padding = new Thickness(0, 0, 0, 0);
                #endif
                NavigationPage.SetHasNavigationBar(this, false);

                LeftAddPackage.IsVisible = true;
                LeftAddPackageClose.IsVisible = false;
                RightAddPackage.IsVisible = true;
                RightAddPackageClose.IsVisible = false;
            }
            catch(Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(st.FrameCount - 1);
                int line = frame.GetFileLineNumber();

                _ = APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
            }

        }
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
            }
            catch(Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(st.FrameCount - 1);
                int line = frame.GetFileLineNumber();

                _ = APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
            }

        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (FunctionList.LanguageName == "ar" || FunctionList.LanguageName == "kur")
                {
                    this.FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    this.FlowDirection = FlowDirection.LeftToRight;
                }
                ComparePackages();
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(st.FrameCount - 1);
                int line = frame.GetFileLineNumber();

                await APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
            }
        }

        //Compare screen
        private void StartLoading()
        {
            try
            {
                for (int i = 0; i <= 5; i++)
                {
                    this.ComparePackageDetails.IsEnabled = false;
                    this.ComparePackageDetails.Opacity = 0.4;
                }
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(st.FrameCount - 1);
                int line = frame.GetFileLineNumber();

                _ = APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
            }
        }

        private void StopLoading()
        {
            try
            {
                this.ComparePackageDetails.IsEnabled = true;
                this.ComparePackageDetails.Opacity = 1;
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(st.FrameCount - 1);
                int line = frame.GetFileLineNumber();

                _ = APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
            }
        }
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            ClickHelper.TryClick(sender, async (s) =>
            {
                try
                {
                    await Navigation.PopModalAsync();
                }
                catch (Exception ex)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(st.FrameCount - 1);
                    int line = frame.GetFileLineNumber();

                    await APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
                }
            });
        }

        private void AddPackage_Clicked(object sender, EventArgs e)
        {
            ClickHelper.TryClick(sender, async (s) =>
            {
                try
                {
                    if (this.LeftAddPackage.IsVisible == true && this.LeftAddPackageClose.IsVisible == false)
                    {
                        LeftAddPackage.IsVisible = false;
                        LeftAddPackageClose.IsVisible = true;

                        await Task.FromResult(true);
                    }
                    else if (this.RightAddPackage.IsVisible == true && this.RightAddPackageClose.IsVisible == false && (sender as Element)?.Parent != this.LeftAddPackageClose)
                    {
                        RightAddPackage.IsVisible = false;
                        RightAddPackageClose.IsVisible = true;

                        await Task.FromResult(true);
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new PackageListPage(false), false);
                    }
                }
                catch (Exception ex)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(st.FrameCount - 1);
                    int line = frame.GetFileLineNumber();

                    await APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
                }
            });
        }

        private void information_Clicked(object sender, EventArgs e)
        {
            ClickHelper.TryClick(sender, async (s) =>
            {
                try
                {
                    PackageInformationClick();
                }
                catch (Exception ex)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(st.FrameCount - 1);
                    int line = frame.GetFileLineNumber();

                    await APIInteraction.LogError(LogOnAPIEnum.Platform.Catch, this.GetType().Namespace + "." + this.GetType().Name, line, (int)APIInteraction.UserType.CUSTOMER, ex.Message, ex.StackTrace, -1);
                }
            });
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0);

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var centerDivider = new BoxView
            {
                WidthRequest = 1,
                BackgroundColor = Color.Black,
                Opacity = 0.2
            };
            AbsoluteLayout.SetLayoutBounds(centerDivider, new Rectangle(0.5, 0, 0.001, 1));
            AbsoluteLayout.SetLayoutFlags(centerDivider, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(centerDivider);

            ComparePackageDetails = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(ComparePackageDetails, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ComparePackageDetails, AbsoluteLayoutFlags.All);

            // Header bar
            var headerFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10)
            };
            var headerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };

            Back_Btn = new ImageButton
            {
                Source = "ic_back.png",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            Back_Btn.Clicked += BackButton_Clicked;
            headerRow.Children.Add(Back_Btn);

            var titleLabel = new Label
            {
                Text = Translate("Compare_Title"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += BackButton_Clicked;
            titleLabel.GestureRecognizers.Add(titleTap);
            headerRow.Children.Add(titleLabel);

            InfoBtn = new ImageButton
            {
                Source = "ic_info.png",
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            InfoBtn.Clicked += information_Clicked;
            headerRow.Children.Add(InfoBtn);

            headerFrame.Content = headerRow;
            ComparePackageDetails.Children.Add(headerFrame);

            // Package headers and summaries
            var packageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            packageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            packageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            packageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            packageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            LeftHeaderPackage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFF2F0"),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            Grid.SetRow(LeftHeaderPackage, 0);
            Grid.SetColumn(LeftHeaderPackage, 0);
            var leftHeaderGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            leftHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            leftHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            PackageNameLeft = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = true,
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14,
                Margin = new Thickness(5)
            };
            PackageNameLeft.SetBinding(Label.TextProperty, "Package1Name");
            Grid.SetColumn(PackageNameLeft, 0);
            leftHeaderGrid.Children.Add(PackageNameLeft);

            PackageImageLeft = new ImageButton
            {
                Source = "ic_close.png",
                HorizontalOptions = LayoutOptions.End,
                IsVisible = true,
                BackgroundColor = Color.Transparent
            };
            PackageImageLeft.Clicked += LeftCloseButton_Clicked;
            Grid.SetColumn(PackageImageLeft, 1);
            leftHeaderGrid.Children.Add(PackageImageLeft);

            LeftHeaderPackage.Children.Add(leftHeaderGrid);
            packageGrid.Children.Add(LeftHeaderPackage);

            RightHeaderPackage = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFF2F0"),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };
            Grid.SetRow(RightHeaderPackage, 0);
            Grid.SetColumn(RightHeaderPackage, 1);
            var rightHeaderGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            rightHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rightHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            PackageNameRight = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = true,
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14,
                Margin = new Thickness(5)
            };
            PackageNameRight.SetBinding(Label.TextProperty, "Package2Name");
            Grid.SetColumn(PackageNameRight, 0);
            rightHeaderGrid.Children.Add(PackageNameRight);

            PackageImageRight = new ImageButton
            {
                Source = "ic_close.png",
                HorizontalOptions = LayoutOptions.End,
                IsVisible = true,
                BackgroundColor = Color.Transparent,
                AnchorY = 0
            };
            PackageImageRight.Clicked += RightCloseButton_Clicked;
            Grid.SetColumn(PackageImageRight, 1);
            rightHeaderGrid.Children.Add(PackageImageRight);

            RightHeaderPackage.Children.Add(rightHeaderGrid);
            packageGrid.Children.Add(RightHeaderPackage);

            LeftAddPackage = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                IsVisible = true
            };
            Grid.SetRow(LeftAddPackage, 1);
            Grid.SetColumn(LeftAddPackage, 0);
            var leftPriceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            leftPriceRow.Children.Add(new Image { Source = "india_rupee_currency_symbol_color.png" });
            var leftPriceLabel = new Label
            {
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            };
            leftPriceLabel.SetBinding(Label.TextProperty, "Package1Price");
            leftPriceRow.Children.Add(leftPriceLabel);
            var leftPeriodLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                VerticalOptions = LayoutOptions.End
            };
            leftPeriodLabel.SetBinding(Label.TextProperty, "Package1Period");
            leftPriceRow.Children.Add(leftPeriodLabel);
            LeftAddPackage.Children.Add(leftPriceRow);
            var leftChannelCountLabel = new Label
            {
                TextColor = Color.FromHex("#F94576"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            leftChannelCountLabel.SetBinding(Label.TextProperty, "Package1channelCount");
            LeftAddPackage.Children.Add(leftChannelCountLabel);
            packageGrid.Children.Add(LeftAddPackage);

            LeftAddPackageClose = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                IsVisible = false
            };
            Grid.SetRow(LeftAddPackageClose, 1);
            Grid.SetColumn(LeftAddPackageClose, 0);
            var leftAddLabel = new Label
            {
                Text = "+ Add Package",
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center
            };
            var leftAddTap = new TapGestureRecognizer();
            leftAddTap.Tapped += AddPackage_Clicked;
            leftAddLabel.GestureRecognizers.Add(leftAddTap);
            LeftAddPackageClose.Children.Add(leftAddLabel);
            packageGrid.Children.Add(LeftAddPackageClose);

            RightAddPackage = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                IsVisible = true
            };
            Grid.SetRow(RightAddPackage, 1);
            Grid.SetColumn(RightAddPackage, 1);
            var rightPriceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            rightPriceRow.Children.Add(new Image { Source = "india_rupee_currency_symbol_color.png" });
            var rightPriceLabel = new Label
            {
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            };
            rightPriceLabel.SetBinding(Label.TextProperty, "Package2Price");
            rightPriceRow.Children.Add(rightPriceLabel);
            var rightPeriodLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                VerticalOptions = LayoutOptions.End
            };
            rightPeriodLabel.SetBinding(Label.TextProperty, "Package2Period");
            rightPriceRow.Children.Add(rightPeriodLabel);
            RightAddPackage.Children.Add(rightPriceRow);
            var rightChannelCountLabel = new Label
            {
                TextColor = Color.FromHex("#F94576"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            rightChannelCountLabel.SetBinding(Label.TextProperty, "Package2channelCount");
            RightAddPackage.Children.Add(rightChannelCountLabel);
            packageGrid.Children.Add(RightAddPackage);

            RightAddPackageClose = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                IsVisible = false
            };
            Grid.SetRow(RightAddPackageClose, 1);
            Grid.SetColumn(RightAddPackageClose, 1);
            var rightAddLabel = new Label
            {
                Text = "+ Add Package",
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            };
            var rightAddTap = new TapGestureRecognizer();
            rightAddTap.Tapped += AddPackage_Clicked;
            rightAddLabel.GestureRecognizers.Add(rightAddTap);
            RightAddPackageClose.Children.Add(rightAddLabel);
            packageGrid.Children.Add(RightAddPackageClose);

            ComparePackageDetails.Children.Add(packageGrid);

            ComparePackageDetails.Children.Add(new BoxView
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Opacity = 0.2
            });

            // Side-by-side comparison rows
            langaugeWise = new ListView
            {
                HasUnevenRows = true,
                Margin = new Thickness(0),
                SelectionMode = ListViewSelectionMode.None,
                Footer = ""
            };
            langaugeWise.ItemTemplate = new DataTemplate(CreateCompareRow);
            ComparePackageDetails.Children.Add(langaugeWise);

            rootLayout.Children.Add(ComparePackageDetails);

            // Information popup
            InformationPopup = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(InformationPopup, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(InformationPopup, AbsoluteLayoutFlags.All);

            var popupFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(5),
                CornerRadius = 3,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var popupContent = new StackLayout();

            var popupHeaderFrame = new Frame();
            var popupHeaderRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Backk_Btn = new ImageButton
            {
                Source = "ic_back.png",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            Backk_Btn.Clicked += InformationbackButton_Clicked;
            popupHeaderRow.Children.Add(Backk_Btn);
            popupHeaderRow.Children.Add(new Label
            {
                Text = Translate("Information_Title"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            });
            popupHeaderFrame.Content = popupHeaderRow;
            popupContent.Children.Add(popupHeaderFrame);

            var popupBody = new StackLayout
            {
                Margin = new Thickness(20),
                Padding = new Thickness(0)
            };
            popupBody.Children.Add(new BoxView { Margin = new Thickness(0), HeightRequest = 2, BackgroundColor = Color.White });
            popupBody.Children.Add(new Label
            {
                Text = Translate("Label_Compare"),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14
            });
            popupBody.Children.Add(new BoxView { Margin = new Thickness(0), HeightRequest = 1, BackgroundColor = Color.White });
            popupBody.Children.Add(new BoxView { Margin = new Thickness(0), HeightRequest = 1, BackgroundColor = Color.FromHex("#666666") });
            popupBody.Children.Add(new BoxView { Margin = new Thickness(0), HeightRequest = 3, BackgroundColor = Color.White });

            OKBtn = new Label
            {
                Text = Translate("Click_Ok"),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 14
            };
            var okTap = new TapGestureRecognizer();
            okTap.Tapped += OkButton_ClickEvent;
            OKBtn.GestureRecognizers.Add(okTap);
            popupBody.Children.Add(OKBtn);

            popupContent.Children.Add(popupBody);
            popupFrame.Content = popupContent;
            InformationPopup.Content = popupFrame;
            rootLayout.Children.Add(InformationPopup);

            Content = rootLayout;
        }
    }
}
