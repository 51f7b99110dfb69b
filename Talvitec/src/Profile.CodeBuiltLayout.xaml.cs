/*
 * Builds and runs a customer profile screen in Xamarin.Forms. InitializeComponent lays out a
 * header, a name banner and a grid of framed detail rows in code, and keeps the containers it
 * needs later in private fields. Most values reach the screen through bindings on property paths
 * such as CUST_RMN, so they show whatever the inherited binding context supplies. On each
 * appearance OnAppearing either hands off to backbtnClicked, when APIClass.backPage is set, or
 * calls currentPage, which appends more name and detail frames to the Profile found by name on the
 * main page. The tap and click handlers go to the dashboard, a popup, TabPage screens on the
 * parent NavigationPage, or a fresh MainPage on logout.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Layouts;
using Talvitec.Resource;
using Rg.Plugins.Popup.Services;
using Talvitec.Class;
using Talvitec.APIClasses;

namespace Talvitec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        
        /// <summary>
        /// Holds the tab name last passed to TabPage; in this class only
        /// TransactionClickGestureRecognizer_Clicked writes it.
        /// </summary>
        string btnName = string.Empty;

        /// <summary>
        /// InitializeComponent assigns these containers. currentPage adds to UserName and
        /// Accountdetails of the looked-up Profile, so that instance must have run
        /// InitializeComponent or the Children access throws.
        /// </summary>
        private Frame Header;
        private ImageButton BackBtn;
        private StackLayout LogoutBtn;
        private StackLayout UserName;
        private Grid Accountdetails;
        private Label ChangeNumBtn;
        private Label ChangePWBtn;
        private Frame TransactionFrame;

        /// <summary>
        /// Returns to the dashboard by replacing the application's main page rather than popping,
        /// so the navigation stack that holds this page is discarded.
        /// </summary>
        public void BackButton_Clicked(object sender, EventArgs e)
        {
            // Cleared before leaving so that the next OnAppearing on a Profile takes the
            // currentPage branch instead of backbtnClicked.
            APIClass.backPage = string.Empty;
            var page = new Dashboard(string.Empty);
            page.pageStatus = 3;
            App.Current.MainPage = page;
        }

        public void ChangePassword_Clicked(object sender, EventArgs e)
        {
            var page = new Changepassword();
            // The returned task is not awaited, so the handler returns before the popup has
            // finished appearing.
            PopupNavigation.Instance.PushAsync(page);
        }

        public void ChangeNumber_Clicked(object sender, EventArgs e)
        {
            var page = new TabPage("PaymentMode");
            // The cast requires this page's direct parent to be a NavigationPage. Any other parent
            // throws InvalidCastException, and a null parent gives null and then a
            // NullReferenceException on the next line.
            var currentPage = (NavigationPage)this.Parent;
            currentPage.Navigation.PushAsync(page);
        }
        protected override void OnAppearing()
        {
            // The branch is checked again on every appearance. A non-empty APIClass.backPage sends
            // control to backbtnClicked and builds no rows; BackButton_Clicked is what resets it
            // to empty.
            if (APIClass.backPage != string.Empty)
            {
                backbtnClicked();
            }
            else
            {
                currentPage();
            }

            base.OnAppearing();


        }
        // load profile page
        private void currentPage()
        {
            // The page is looked up by name on the current main page rather than using this
            // instance, so the rows below go into whichever Profile that lookup returns. If the
            // main page holds no Profile by that name, nothing is added.
            var local = App.Current.MainPage.FindByName("Profile") as Profile;
            if (local == null)
            {
                return;
            }

            // Application.Current.Properties is an IDictionary, so CUST_FNAME and CUST_LNAME must
            // both be stored before this runs, or the indexer throws. The text is the first name,
            // one space, then the last name. The banner label from InitializeComponent binds to
            // CUST_FNAME only.
            var label = new Label()
            {
                Text = Application.Current.Properties["CUST_FNAME"].ToString() + " " + Application.Current.Properties["CUST_LNAME"].ToString(),
                FontFamily = "Nunito",
                FontSize = 18,
                TextColor = Color.FromRgb(250, 69, 118),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)

            };

            // UserName is a vertical StackLayout that already holds the bound name label, so this
            // label goes in beneath it.
            local.UserName.Children.Add(label);


            Label AcctLabel = new Label()
            {
                Text = Translation.GetTranslateText("Label_SmartCard"),
                TextColor = Color.FromRgb(153, 153, 153),
                FontSize = 12,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 10, 0, 0),
            };

            Label AcctNo = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
            };
            // Text is not set directly. It follows the CUST_SMARTCARD property of the binding
            // context that the label inherits once it is in the page's tree, and stays empty while
            // no context supplies that path.
            AcctNo.SetBinding(Label.TextProperty, "CUST_SMARTCARD");
            Grid acctGrid = new Grid();
            // InputTransparent makes this grid and its children ignore touches, so taps on the
            // card row pass through to whatever lies beneath.
            acctGrid.InputTransparent = true;
            acctGrid.BackgroundColor = Color.Transparent;
            acctGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            // Two auto rows and two auto columns make a 2x2 layout. Grid.Children.Add takes the
            // column first, then the row, so the icon goes to (0,0), the caption to column 1 row
            // 0, and the bound value under it to column 1 row 1.
            acctGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            acctGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            acctGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            acctGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Image acctNum = new Image()
            {

                Source = "ic_card.png",
                WidthRequest = 38,
                Aspect = Aspect.Fill,
                Margin = new Thickness(10, 0, 0, 10),
            };
            acctNum.VerticalOptions = LayoutOptions.CenterAndExpand;
            acctGrid.Children.Add(acctNum, 0, 0);
            acctGrid.Children.Add(AcctLabel, 1, 0);
            acctGrid.Children.Add(AcctNo, 1, 1);

            var frame = new Frame
            {
                HasShadow = true,
                Content = acctGrid,
                Margin = new Thickness(0,0,0,0),
            };
            
            local.Accountdetails.Children.Add(frame);
            // Phone No
            Label MobNo = new Label()
            {
                Text = Translation.GetTranslateText("Label_RegMobNo"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",
            };

            Label MobileNumber = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),

            };
            // Same caption-over-value pattern as the smart card row, bound to CUST_RMN. This grid
            // is not input-transparent, so its children take their own touches.
            MobileNumber.SetBinding(Label.TextProperty, "CUST_RMN");


            Grid mobGrid = new Grid();
            mobGrid.BackgroundColor = Color.Transparent;
            mobGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mobGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Image mobImage = new Image()
            {
                Source = "ic_mobile.png",
                WidthRequest = 38,
                Margin = new Thickness(10, 0, 0, 10),

            };
            mobGrid.Children.Add(mobImage, 0, 0);


            mobGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            mobGrid.Children.Add(MobNo, 1, 0);
            mobGrid.Children.Add(MobileNumber, 1, 1);


            var frame2 = new Frame
            {
                HasShadow = true,
                Content = mobGrid,
                Margin = new Thickness(0,0,0,0),
            };

            local.Accountdetails.Children.Add(frame2);
            // CRID
            Label Crid = new Label()
            {
                Text = Translation.GetTranslateText("Label_CRID"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",

            };

            Label Cridnumber = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
            };
            // Bound to CUST_CRID in the same way as the card and mobile values.
            Cridnumber.SetBinding(Label.TextProperty, "CUST_CRID");


            Grid cridGrid = new Grid();
            cridGrid.BackgroundColor = Color.Transparent;
            cridGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cridGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cridGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cridGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Image cridImage = new Image()
            {
                Source = "ic_crid.png",
                WidthRequest = 38,
                Margin = new Thickness(10, 0, 0, 10),
            };
            cridGrid.Children.Add(cridImage, 0, 0);


            cridGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            cridGrid.Children.Add(Crid, 1, 0);
            cridGrid.Children.Add(Cridnumber, 1, 1);

            var frame5 = new Frame
            {
                HasShadow = true,
                Content = cridGrid,
                Margin = new Thickness(0, 0, 0, 0),
            };
            local.Accountdetails.Children.Add(frame5);


            // The second row is Star, so it takes whatever height the frame gives beyond the auto
            // first row; only the password icon is placed, at column 0 row 0.
            Grid chnPWGrid = new Grid();
            chnPWGrid.BackgroundColor = Color.Transparent;
            chnPWGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            chnPWGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            chnPWGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            chnPWGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Image pwdImage = new Image()
            {
                Source = "ic_password.png",
                WidthRequest = 38,
                Margin = new Thickness(10, 0, 0, 10),
            };
            chnPWGrid.Children.Add(pwdImage, 0, 0);


            var frame6 = new Frame
            {
                HasShadow = true,
                Content = chnPWGrid,
                Margin = new Thickness(0, 0, 0, 0),
            };
            local.Accountdetails.Children.Add(frame6);

            Label Address = new Label()
            {
                Text = Translation.GetTranslateText("Label_Address"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",
            };

            Label CustAddress = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            // The address value wraps at word boundaries, so a long address grows the auto row
            // instead of being cut off.
            CustAddress.SetBinding(Label.TextProperty, "CUST_ADDRESS");

            Grid addressGrid = new Grid();
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Image addImage = new Image()
            {
                Source = "ic_address.png",
                WidthRequest = 38,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 10),
            };
            addressGrid.BackgroundColor = Color.Transparent;
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            addressGrid.Children.Add(addImage, 0, 0);

            // The icon spans rows 0 and 1, the rows of the Address caption and the bound address;
            // VerticalOptions Start keeps it at the top of that span.
            Grid.SetRowSpan(addImage, 2);

            addressGrid.Children.Add(Address, 0, 0);

            // Spanning both columns lets the caption use the full width of the first two columns.
            Grid.SetColumnSpan(Address, 2);

            addressGrid.Children.Add(CustAddress, 0, 1);

            Label City = new Label()
            {
                Text = Translation.GetTranslateText("Label_City"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",
            };
            Label CustCity = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            CustCity.SetBinding(Label.TextProperty, "CUST_CITY");

            // The City caption and its value take rows 2 and 3, below the address, and each spans
            // both columns like the Address caption.
            addressGrid.Children.Add(City, 0, 2);
            Grid.SetColumnSpan(City, 2);
            addressGrid.Children.Add(CustCity, 0, 3);
            Grid.SetColumnSpan(CustCity, 2);

            Label State = new Label()
            {
                Text = Translation.GetTranslateText("Label_State"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",
            };
            Label custState = new Label()
            {

                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            custState.SetBinding(Label.TextProperty, "CUST_STATE");

            Label Pincode = new Label()
            {
                Text = Translation.GetTranslateText("Label_Pincode"),
                TextColor = Color.FromRgb(153, 153, 153),
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 12,
                FontFamily = "Nunito",


            };
            Label custZip = new Label()
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                Margin = new Thickness(20, 2, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            custZip.SetBinding(Label.TextProperty, "CUST_ZIP");

            // The auto first column is as wide as the State caption or value, and the Star second
            // column gives Pincode and its value the remaining width. Row 0 holds the captions and
            // row 1 the bound values.
            Grid stateGrid = new Grid();
            stateGrid.BackgroundColor = Color.Transparent;
            stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateGrid.Children.Add(State, 0, 0);
            stateGrid.Children.Add(custState, 0, 1);
            stateGrid.Children.Add(Pincode, 1, 0);
            stateGrid.Children.Add(custZip, 1, 1);
            // The state and pincode block becomes row 4 of the address grid and spans both
            // columns.
            addressGrid.Children.Add(stateGrid, 0, 4);
            Grid.SetColumnSpan(stateGrid, 2);

            var frame9 = new Frame
            {
                HasShadow = true,
                Content = addressGrid,
                Margin = new Thickness(0, 0, 0, 0),
            };
            local.Accountdetails.Children.Add(frame9);

            // The tap handler is attached to the surrounding frame below, not to the ImageButton
            // inside it.
            var TransactionGesture = new TapGestureRecognizer();
            TransactionGesture.Tapped += TransactionClickGestureRecognizer_Clicked;

            var btn = new ImageButton
            {
                Source = "ic_transaction.png",
                BackgroundColor = Color.Transparent,
            };

            var Transaction = new Label()
            {
                Text = Translation.GetTranslateText("Label_TransactionDetail"),
                TextColor = Color.FromRgb(51, 51, 51),
                FontSize = 14,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            StackLayout stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
    btn,
    Transaction,
  },
                Margin = new Thickness(20, 20, 20, 20),
            };
            var frame10 = new Frame
            {
                Content = stack,
                Margin = new Thickness(0, 0, 0, 0),
               
            };

            frame10.StyleId = "TransactionFrame";
            frame10.GestureRecognizers.Add(TransactionGesture);
            local.Accountdetails.Children.Add(frame10);
            // Set after all frames are added. StartAndExpand keeps the grid at the top of any
            // extra vertical space, and FillAndExpand stretches it across the width.
            local.Accountdetails.VerticalOptions = LayoutOptions.StartAndExpand;
            local.Accountdetails.HorizontalOptions = LayoutOptions.FillAndExpand;


        }

        private void backbtnClicked()
        {

        }
        /// <summary>
        /// Stores the tab name in btnName and opens a TabPage with that name on the parent
        /// navigation stack; PushAsync is not awaited.
        /// </summary>
        public void TransactionClickGestureRecognizer_Clicked(object sender, EventArgs e)
        {
            btnName = "ProfileTransactionPage";
            var page = new TabPage(btnName);
            // Same requirement as ChangeNumber_Clicked: the direct parent must be a
            // NavigationPage.
            var currentPage = (NavigationPage)this.Parent;
            currentPage.Navigation.PushAsync(page);
        }
        /// <summary>
        /// Logs out by writing two markers into the persisted application properties and replacing
        /// the whole main page with a new MainPage that has no navigation bar.
        /// </summary>
        public void LogoutClickGestureRecognizer_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["logout"] = "logout";
            Application.Current.Properties["isFirstTime"] = false;
            // The save task is not awaited, so the page swap below runs without waiting for the
            // properties to reach storage.
            Application.Current.SavePropertiesAsync();
            App.Current.MainPage = new MainPage();
            NavigationPage.SetHasNavigationBar(App.Current.MainPage, false);
        }

        /// <summary>
        /// Builds the whole page in code and assigns the container fields; on iOS it adds a top
        /// padding of 30. Both the back button and the title label call BackButton_Clicked.
        /// Accountdetails has six auto rows, each holding a framed row: card in row 0, mobile 1,
        /// CRID 2, password 3 and address 5. The transaction frame is added last but placed in row
        /// 4, so it shows between password and address. Everything sits in one vertical stack
        /// inside a ScrollView: header, banner, then the details.
        /// </summary>
        private void InitializeComponent()
        {
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0);

            // Header bar
            BackBtn = new ImageButton
            {
                StyleId = "BackBtn",
                Source = "ic_back.png",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
            };
            BackBtn.Clicked += BackButton_Clicked;

            var titleLabel = new Label
            {
                Text = Translation.GetTranslateText("Profile"),
                TextColor = Color.FromRgb(238, 56, 35),
                FontSize = 16,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            var titleGesture = new TapGestureRecognizer();
            titleGesture.Tapped += BackButton_Clicked;
            titleLabel.GestureRecognizers.Add(titleGesture);

            LogoutBtn = new StackLayout
            {
                StyleId = "LogoutBtn",
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Children =
                {
                    new ImageButton
                    {
                        Source = "ic_logout.png",
                        BackgroundColor = Color.Transparent,
                    },
                    new Label
                    {
                        Text = Translation.GetTranslateText("Logout"),
                        TextColor = Color.FromRgb(238, 56, 35),
                        FontSize = 14,
                        FontFamily = "Nunito",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                    },
                },
            };
            var logoutGesture = new TapGestureRecognizer();
            logoutGesture.Tapped += LogoutClickGestureRecognizer_Clicked;
            LogoutBtn.GestureRecognizers.Add(logoutGesture);

            Header = new Frame
            {
                StyleId = "Header",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = true,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(20),
                    Children = { BackBtn, titleLabel, LogoutBtn },
                },
            };
            RelativeLayout.SetWidthConstraint(Header, Constraint.RelativeToParent(parent => parent.Width));

            // Banner with customer name
            var backgroundImage = new Image
            {
                Source = "profile_bg.png",
                Aspect = Aspect.AspectFill,
            };

            var nameLabel = new Label
            {
                TextColor = Color.FromRgb(249, 69, 118),
                FontFamily = "Nunito",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
            };
            nameLabel.SetBinding(Label.TextProperty, "CUST_FNAME");

            UserName = new StackLayout
            {
                StyleId = "UserName",
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Children = { nameLabel },
            };

            var banner = new RelativeLayout
            {
                Margin = new Thickness(-5),
                Padding = new Thickness(0),
            };
            banner.Children.Add(backgroundImage,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));
            banner.Children.Add(UserName,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width));

            var spacerGrid = new Grid();
            spacerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            spacerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Account details
            Accountdetails = new Grid
            {
                StyleId = "Accountdetails",
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Fill,
            };
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Accountdetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Smart card
            var cardTexts = TextGrid(2);
            cardTexts.Children.Add(CaptionLabel("Label_SmartCard"), 0, 0);
            cardTexts.Children.Add(ValueLabel("CUST_SMARTCARD"), 0, 1);

            var cardGrid = new Grid();
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cardGrid.Children.Add(new Image { Source = "ic_card.png" }, 0, 0);
            cardGrid.Children.Add(cardTexts, 1, 0);
            Accountdetails.Children.Add(new Frame { Content = cardGrid }, 0, 0);

            // Phone No
            var mobileTexts = TextGrid(2);
            mobileTexts.Children.Add(CaptionLabel("Label_RegMobNo"), 0, 0);
            mobileTexts.Children.Add(ValueLabel("CUST_RMN"), 0, 1);

            ChangeNumBtn = new Label
            {
                StyleId = "ChangeNumBtn",
                Text = Translation.GetTranslateText("Label_ChangeNo"),
                TextColor = Color.FromRgb(238, 56, 35),
                FontSize = 12,
                FontFamily = "Nunito",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            var changeNumberGesture = new TapGestureRecognizer();
            changeNumberGesture.Tapped += ChangeNumber_Clicked;
            ChangeNumBtn.GestureRecognizers.Add(changeNumberGesture);

            var mobileGrid = new Grid();
            mobileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mobileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mobileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mobileGrid.Children.Add(new Image { Source = "ic_mobile.png" }, 0, 0);
            mobileGrid.Children.Add(mobileTexts, 1, 0);
            mobileGrid.Children.Add(ChangeNumBtn, 2, 0);
            Accountdetails.Children.Add(new Frame { Content = mobileGrid }, 0, 1);

            // CRID
            var cridTexts = TextGrid(2);
            cridTexts.Children.Add(CaptionLabel("Label_CRID"), 0, 0);
            cridTexts.Children.Add(ValueLabel("CUST_CRID"), 0, 1);

            var cridGrid = new Grid();
            cridGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cridGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cridGrid.Children.Add(new Image { Source = "ic_crid.png" }, 0, 0);
            cridGrid.Children.Add(cridTexts, 1, 0);
            Accountdetails.Children.Add(new Frame { Content = cridGrid }, 0, 2);

            // Password
            ChangePWBtn = new Label
            {
                StyleId = "ChangePWBtn",
                Text = Translation.GetTranslateText("Label_ChangePassword"),
                TextColor = Color.FromRgb(238, 56, 35),
                FontSize = 12,
                FontFamily = "Nunito",
                BackgroundColor = Color.Transparent,
            };
            var changePasswordGesture = new TapGestureRecognizer();
            changePasswordGesture.Tapped += ChangePassword_Clicked;
            ChangePWBtn.GestureRecognizers.Add(changePasswordGesture);

            var passwordTexts = TextGrid(2);
            passwordTexts.Children.Add(CaptionLabel("Label_Password"), 0, 0);
            passwordTexts.Children.Add(ChangePWBtn, 0, 1);

            var passwordGrid = new Grid();
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            passwordGrid.Children.Add(new Image { Source = "ic_password.png" }, 0, 0);
            passwordGrid.Children.Add(passwordTexts, 1, 0);
            Accountdetails.Children.Add(new Frame { Content = passwordGrid }, 0, 3);

            // Address
            var addressValue = ValueLabel("CUST_ADDRESS");
            addressValue.LineBreakMode = LineBreakMode.CharacterWrap;
            var cityValue = ValueLabel("CUST_CITY");
            cityValue.LineBreakMode = LineBreakMode.CharacterWrap;
            var stateValue = ValueLabel("CUST_STATE");
            stateValue.LineBreakMode = LineBreakMode.CharacterWrap;
            var zipValue = ValueLabel("CUST_ZIP");
            zipValue.LineBreakMode = LineBreakMode.CharacterWrap;

            var stateZipGrid = new Grid();
            stateZipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateZipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateZipGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stateZipGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stateZipGrid.Children.Add(CaptionLabel("Label_State"), 0, 0);
            stateZipGrid.Children.Add(stateValue, 0, 1);
            stateZipGrid.Children.Add(CaptionLabel("Label_Pincode"), 1, 0);
            stateZipGrid.Children.Add(zipValue, 1, 1);

            var addressTexts = TextGrid(5);
            addressTexts.Children.Add(CaptionLabel("Label_Address"), 0, 0);
            addressTexts.Children.Add(addressValue, 0, 1);
            addressTexts.Children.Add(CaptionLabel("Label_City"), 0, 2);
            addressTexts.Children.Add(cityValue, 0, 3);
            addressTexts.Children.Add(stateZipGrid, 0, 4);

            var addressGrid = new Grid();
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            addressGrid.Children.Add(new Image { Source = "ic_address.png", VerticalOptions = LayoutOptions.Start }, 0, 0);
            addressGrid.Children.Add(addressTexts, 1, 0);
            Accountdetails.Children.Add(new Frame { Content = addressGrid }, 0, 5);

            // Transaction history
            TransactionFrame = new Frame
            {
                StyleId = "TransactionFrame",
                Padding = new Thickness(0),
                HasShadow = true,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(20),
                    Children =
                    {
                        new ImageButton
                        {
                            Source = "ic_transaction.png",
                            BackgroundColor = Color.Transparent,
                        },
                        new Label
                        {
                            Text = Translation.GetTranslateText("Label_TransactionDetail"),
                            TextColor = Color.FromRgb(51, 51, 51),
                            FontSize = 14,
                            FontFamily = "Nunito",
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                        },
                    },
                },
            };
            var transactionGesture = new TapGestureRecognizer();
            transactionGesture.Tapped += TransactionClickGestureRecognizer_Clicked;
            TransactionFrame.GestureRecognizers.Add(transactionGesture);
            Accountdetails.Children.Add(TransactionFrame, 0, 4);

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Children =
                    {
                        Header,
                        banner,
                        new StackLayout
                        {
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            Children =
                            {
                                spacerGrid,
                                new StackLayout
                                {
                                    Padding = new Thickness(0),
                                    Margin = new Thickness(0),
                                    Children = { Accountdetails },
                                },
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Returns a grid with rowCount auto-height rows and no column definitions, so its children
        /// share one implicit column. A rowCount of zero or less gives no row definitions. For
        /// example, TextGrid(5) gives rows 0 to 4 for the address caption, address value, city
        /// caption, city value and the state block.
        /// </summary>
        private static Grid TextGrid(int rowCount)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            for (int row = 0; row < rowCount; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            return grid;
        }

        /// <summary>
        /// Caption style. The text is translated once from key through Translation.GetTranslateText
        /// and is not bound, so it does not change after the label is created.
        /// </summary>
        private static Label CaptionLabel(string key)
        {
            return new Label
            {
                Text = Translation.GetTranslateText(key),
                TextColor = Color.FromRgb(153, 153, 153),
                FontSize = 12,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
            };
        }

        /// <summary>
        /// Value style. path is a binding path, not display text, so ValueLabel("CUST_ZIP") shows
        /// the CUST_ZIP property of the inherited binding context. Callers may change LineBreakMode
        /// afterwards, as the address values do.
        /// </summary>
        private static Label ValueLabel(string path)
        {
            var label = new Label
            {
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 14,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }

}
