/*
 * Builds a login screen in code where the user picks one of three identifiers (mobile number,
 * smart card number or customer id), sends it encrypted to a login service, and then opens a
 * follow-up popup or shows an error. InitializeComponent creates the layout and stores the panels
 * in fields, and the constructors then set the login button image and caption scale for the
 * current local id. Tapping a caption panel changes which entry panel is visible, and
 * Login_Clicked later reads that visibility to choose the text to send and the number type to
 * report. The login runs on background tasks while a loader is shown, and every UI change is sent
 * back through Device.InvokeOnMainThreadAsync. The assembly attribute registers Nunito.ttf under
 * the alias that the FontFamily settings use.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.ViewModel.Login;
using Talvitec.Helper;
using Talvitec.Loader;
using Xamarin.Essentials;
using Talvitec.Resource;

[assembly: ExportFont("Nunito.ttf", Alias = "Nunito")]


namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageNew : ContentPage
    {
        /// <summary>
        /// Accent colour for typed text, the prefix label and its separator, while CaptionColor is
        /// the grey used for the tappable captions.
        /// </summary>
        static readonly Color AccentColor = Color.FromRgb(0xEE, 0x38, 0x23);
        static readonly Color CaptionColor = Color.FromRgb(0x66, 0x66, 0x66);

        /// <summary>
        /// These fields are assigned only in InitializeComponent, so each constructor must call it
        /// before touching them. Each identifier has an entry panel and a caption panel in the same
        /// grid rows, and at any time just one entry panel is visible while the other two
        /// identifiers show their captions.
        /// </summary>
        Image TopLine;
        Grid Logingrid;
        RelativeLayout Mobileno_Entry;
        Talvitec.Login.CustomEntry phoneNumberEntry;
        RelativeLayout Mobileno_Label;
        RelativeLayout SmartCard_Entry;
        Talvitec.Login.CustomEntry SmartCardNumberEntry;
        RelativeLayout SmartCard_Label;
        RelativeLayout Crid_Entry;
        Talvitec.Login.CustomEntry CRIDNumberEntry;
        RelativeLayout Crid_Label;
        Image EndLine;
        ImageButton Login_Btn;

        /// <summary>
        /// Loader shown while a login is in flight. It is replaced on each click and again before a
        /// retry, and the queued Hide calls read this field when they run, so they act on whichever
        /// loader was stored last.
        /// </summary>
        MainLoaderPage myLoader = new MainLoaderPage();

        /// <summary>
        /// Incremented once for each first-attempt request in Login_Clicked; the retry after code 9
        /// does not change it.
        /// </summary>
        int loginButtonClicked = 0;
        /// <summary>
        /// Set only by the bool constructor and passed on to the popup built after a successful
        /// login.
        /// </summary>
        bool isFromDashBoard = false;
        /// <summary>
        /// Default entry point: builds the page and applies the local-id styling, leaving
        /// isFromDashBoard false.
        /// </summary>
        public LoginPageNew()
        {
            InitializeComponent();

            // Local ids 2 and 3 get the alternate _m button image and caption panels scaled to
            // 80%, and any other id keeps the default image at full scale. This must follow
            // InitializeComponent, because Login_Btn and the caption panels stay null until it
            // assigns them.
            if (LocalIdHelper.GetLocalId() == 2 || LocalIdHelper.GetLocalId() == 3)
            {
                Login_Btn.Source = "bt_login_withbg_m.png";
                Mobileno_Label.Scale = 0.8;
                SmartCard_Label.Scale = 0.8;
                Crid_Label.Scale = 0.8;
            }
            else
            {
                Login_Btn.Source = "bt_login_withbg.png";
                Mobileno_Label.Scale = 1;
                SmartCard_Label.Scale = 1;
                Crid_Label.Scale = 1;
            }

            
        }

        /// <summary>
        /// Same setup as the default constructor, but it marks the page as opened from the
        /// dashboard whatever value isFrom carries.
        /// </summary>
        public LoginPageNew(bool isFrom)
        {
            InitializeComponent();
            isFromDashBoard = true;

            if (LocalIdHelper.GetLocalId() == 2 || LocalIdHelper.GetLocalId() == 3)
            {
                Login_Btn.Source = "bt_login_withbg_m.png";
                Mobileno_Label.Scale = 0.8;
                SmartCard_Label.Scale = 0.8;
                Crid_Label.Scale = 0.8;
            }
            else
            {
                Login_Btn.Source = "bt_login_withbg.png";
                Mobileno_Label.Scale = 1;
                SmartCard_Label.Scale = 1;
                Crid_Label.Scale = 1;
            }
        }

        /// <summary>
        /// Builds the whole visual tree by hand and assigns the control fields. The outer
        /// KeyboardView splits the height 2:6:1 in stars between the logo, the scrolling input area
        /// and the login button. Logingrid rows run star 7, 1, auto, 7, 1, auto, 7, 1: each entry
        /// panel spans a 7 row plus the 1 row after it, an "or" divider spans that 1 row and the
        /// next auto row, and a 15-high transparent spacer gives each auto row its height. Later
        /// panels get a -15 top margin that pulls them up over the divider.
        /// </summary>
        private void InitializeComponent()
        {
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0);

            var keyboardView = new Talvitec.Common.KeyboardView();
            keyboardView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            keyboardView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            keyboardView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Logo area
            TopLine = new Image
            {
                VerticalOptions = LayoutOptions.End,
                Source = "login_line.png",
                Aspect = Aspect.Fill,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var logoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            logoLayout.Children.Add(new Image
            {
                Source = "logo.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            });
            logoLayout.Children.Add(TopLine);
            Grid.SetRow(logoLayout, 0);
            keyboardView.Children.Add(logoLayout);

            // Login options
            Logingrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0
            };
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            Logingrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Registered mobile number
            phoneNumberEntry = CreateNumberEntry(TextAlignment.Start, 10);
            phoneNumberEntry.Keyboard = Keyboard.Numeric;
            var countryCodeLabel = new Label
            {
                Text = "+91",
                TextColor = AccentColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };
            var separator = new BoxView
            {
                WidthRequest = 1,
                BackgroundColor = AccentColor
            };
            Mobileno_Entry = CreateEntryPanel("Label_RegMobNo", countryCodeLabel, separator, phoneNumberEntry);
            Grid.SetRow(Mobileno_Entry, 0);
            Grid.SetRowSpan(Mobileno_Entry, 2);
            Mobileno_Entry.IsVisible = true;
            Logingrid.Children.Add(Mobileno_Entry);

            Mobileno_Label = CreateCaptionPanel("Label_RegMobNo", RMN_TapGestureRecognizer_Tapped);
            Grid.SetRow(Mobileno_Label, 0);
            Grid.SetRowSpan(Mobileno_Label, 2);
            Mobileno_Label.IsVisible = false;
            Logingrid.Children.Add(Mobileno_Label);

            // Smart card number
            SmartCardNumberEntry = CreateNumberEntry(TextAlignment.Center, 11);
            SmartCardNumberEntry.Keyboard = Keyboard.Numeric;
            SmartCard_Entry = CreateEntryPanel("Label_YourSMC", SmartCardNumberEntry);
            Grid.SetRow(SmartCard_Entry, 3);
            Grid.SetRowSpan(SmartCard_Entry, 2);
            SmartCard_Entry.Margin = new Thickness(0, -15, 0, 0);
            SmartCard_Entry.IsVisible = false;
            Logingrid.Children.Add(SmartCard_Entry);

            SmartCard_Label = CreateCaptionPanel("Label_YourSMC", SMC_TapGestureRecognizer_Tapped_1);
            Grid.SetRow(SmartCard_Label, 3);
            Grid.SetRowSpan(SmartCard_Label, 2);
            SmartCard_Label.Margin = new Thickness(0, -15, 0, 0);
            SmartCard_Label.IsVisible = true;
            Logingrid.Children.Add(SmartCard_Label);

            var firstOrLine = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Source = "login_linewithor.png",
                Aspect = Aspect.Fill
            };
            Grid.SetRow(firstOrLine, 1);
            Grid.SetRowSpan(firstOrLine, 2);
            Logingrid.Children.Add(firstOrLine);

            var firstSpacer = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 15
            };
            Grid.SetRow(firstSpacer, 2);
            Logingrid.Children.Add(firstSpacer);

            // Customer ID
            CRIDNumberEntry = CreateNumberEntry(TextAlignment.Center, 11);
            CRIDNumberEntry.Text = "CR-";
            CRIDNumberEntry.IsSpellCheckEnabled = false;
            Crid_Entry = CreateEntryPanel("Label_YourCRID", CRIDNumberEntry);
            Grid.SetRow(Crid_Entry, 6);
            Grid.SetRowSpan(Crid_Entry, 2);
            Crid_Entry.Margin = new Thickness(0, -15, 0, 0);
            Crid_Entry.IsVisible = false;
            Logingrid.Children.Add(Crid_Entry);

            Crid_Label = CreateCaptionPanel("Label_YourCRID", CR_ID_TapGestureRecognizer_Tapped_2);
            Grid.SetRow(Crid_Label, 6);
            Crid_Label.Margin = new Thickness(0, -15, 0, 0);
            Crid_Label.IsVisible = true;
            Logingrid.Children.Add(Crid_Label);

            var secondOrLine = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Source = "login_linewithor.png",
                Aspect = Aspect.Fill
            };
            Grid.SetRow(secondOrLine, 4);
            Grid.SetRowSpan(secondOrLine, 2);
            Logingrid.Children.Add(secondOrLine);

            var secondSpacer = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 15
            };
            Grid.SetRow(secondSpacer, 5);
            Logingrid.Children.Add(secondSpacer);

            EndLine = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Source = "login_line.png",
                Aspect = Aspect.Fill,
                IsVisible = true
            };
            Grid.SetRow(EndLine, 7);
            Logingrid.Children.Add(EndLine);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Padding = new Thickness(0),
                Content = Logingrid
            };
            Grid.SetRow(scrollView, 1);
            keyboardView.Children.Add(scrollView);

            // Login button
            Login_Btn = new ImageButton
            {
                Source = "bt_login_withbg.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45
            };
            Login_Btn.Clicked += Login_Clicked;
            var buttonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            buttonLayout.Children.Add(Login_Btn);
            Grid.SetRow(buttonLayout, 2);
            keyboardView.Children.Add(buttonLayout);

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(keyboardView);
            Content = rootLayout;
        }

        /// <summary>
        /// Turns a resource key into display text by calling the translate markup extension's
        /// ProvideValue directly, with no service provider, and casting the result to string.
        /// </summary>
        static string Translate(string key)
        {
            return (string)((IMarkupExtension)new Talvitec.Resource.TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Adds a view sized to the parent's full width and height with no position constraints, so
        /// successive children lie on top of each other. CreateEntryPanel relies on this to draw
        /// its content over the background image.
        /// </summary>
        static void AddFilling(RelativeLayout layout, View view)
        {
            layout.Children.Add(view,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));
        }

        /// <summary>
        /// Creates one of the three input boxes with shared styling. It is an instance method
        /// because it hooks Completed to OnEnterPressed, so pressing return in any box starts the
        /// same login as the button. maxLength caps the whole text: 10 for the mobile number and 11
        /// for the others. For the customer id the prefilled "CR-" uses 3 of those 11, which leaves
        /// 8 typed characters.
        /// </summary>
        Talvitec.Login.CustomEntry CreateNumberEntry(TextAlignment alignment, int maxLength)
        {
            var entry = new Talvitec.Login.CustomEntry();
            entry.SetValue(Talvitec.Login.CustomEntry.CornerRadiusProperty, 18d);
            entry.SetValue(Talvitec.Login.CustomEntry.IsCurvedCornersEnabledProperty, true);
            entry.SetValue(Talvitec.Login.CustomEntry.BorderColorProperty, Color.Transparent);
            entry.HorizontalTextAlignment = alignment;
            entry.FontSize = 13;
            entry.TextColor = AccentColor;
            entry.FontAttributes = FontAttributes.None;
            entry.FontFamily = "Nunito";
            entry.MaxLength = maxLength;
            entry.HorizontalOptions = LayoutOptions.FillAndExpand;
            entry.VerticalOptions = LayoutOptions.Center;
            entry.Completed += OnEnterPressed;
            return entry;
        }

        /// <summary>
        /// Builds the active form of an identifier: a background image that fills the panel, and
        /// over it a centred stack with the translated caption in white above a white rounded
        /// frame. The inputViews go side by side in that frame in the order given, so the mobile
        /// panel shows the prefix label, then the separator, then the entry.
        /// </summary>
        static RelativeLayout CreateEntryPanel(string captionKey, params View[] inputViews)
        {
            var panel = new RelativeLayout();
            // Added first so that the content added at the end draws over it.
            AddFilling(panel, new Image
            {
                Source = "bg_one.png",
                Aspect = Aspect.AspectFill
            });

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 0)
            };
            content.Children.Add(new Label
            {
                Text = Translate(captionKey),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontFamily = "Nunito",
                FontSize = 12
            });

            var inputRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            RelativeLayout.SetWidthConstraint(inputRow, Constraint.RelativeToParent(parent => parent.Width));
            foreach (var view in inputViews)
            {
                inputRow.Children.Add(view);
            }

            // Only the input row sits in the white card; the caption above it lies directly on the
            // background image.
            content.Children.Add(new Frame
            {
                HasShadow = true,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 0),
                BackgroundColor = Color.White,
                Content = inputRow
            });

            AddFilling(panel, content);
            return panel;
        }

        /// <summary>
        /// Builds the inactive form of an identifier: a grey translated caption that fills the
        /// panel. The tap recognizer sits on the whole panel, so a tap anywhere in it calls the
        /// given handler, which swaps this panel for the matching entry panel.
        /// </summary>
        static RelativeLayout CreateCaptionPanel(string captionKey, EventHandler tapped)
        {
            var panel = new RelativeLayout();
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            panel.GestureRecognizers.Add(tapGesture);

            AddFilling(panel, new Label
            {
                Text = Translate(captionKey),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = CaptionColor,
                FontFamily = "Nunito",
                FontSize = 14
            });
            return panel;
        }

        /// <summary>
        /// Starts a login and returns at once, because nothing awaits the task chain. The first
        /// task shows the loader and swallows any failure, and ContinueWith then runs the request
        /// whatever that outcome was, since no continuation options restrict it. Each result comes
        /// back as a UI action queued onto the main thread, and each such action hides the loader
        /// and pops the top popup before showing its own message or page.
        /// </summary>
        void Login_Clicked(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                try
                {
                    // A fresh loader for each click. The queued Hide calls further on read the
                    // field, not this instance.
                    myLoader = new MainLoaderPage();

                    await myLoader.ShowDefaultAlert();
                }
                catch (Exception ex)
                {
                }
            }).ContinueWith(async (arg) =>
            {
                // These stay empty unless the matching branch below fills them, and the request
                // then takes only the one for the visible panel.
                string mobileNo = string.Empty;
                string crId = string.Empty;
                string smartCardNo = string.Empty;
                string result = string.Empty;
                try
                {
                    // Only the visible entry is used, checked in the order mobile, customer id,
                    // smart card; the tap handlers keep exactly one entry panel visible. The
                    // trimmed text is encrypted, and an encrypted result of "0" leaves the field
                    // empty.
                    if (!string.IsNullOrEmpty(phoneNumberEntry.Text) && Mobileno_Entry.IsVisible == true)
                    {
                        string encyPhoneNumberEntryText = TripleDES.Encrypt(phoneNumberEntry.Text.Trim());
                        if (encyPhoneNumberEntryText != "0")
                        {
                            mobileNo = TripleDES.Encrypt(phoneNumberEntry.Text.Trim());
                        }
                    }
                    else if (!string.IsNullOrEmpty(CRIDNumberEntry.Text) && Crid_Entry.IsVisible == true)
                    {
                        // The customer id box starts with "CR-", so this non-empty check passes
                        // unless the user deletes the prefix.
                        string encyCridNumberEntryText = TripleDES.Encrypt(CRIDNumberEntry.Text.Trim());
                        if (encyCridNumberEntryText != "0")
                        {
                            crId = TripleDES.Encrypt(CRIDNumberEntry.Text.Trim());
                        }
                    }
                    else if (!string.IsNullOrEmpty(SmartCardNumberEntry.Text) && SmartCard_Entry.IsVisible == true)
                    {
                        string smartCardNumberEntry = TripleDES.Encrypt(SmartCardNumberEntry.Text.Trim());
                        if (smartCardNumberEntry != "0")
                        {
                            smartCardNo = TripleDES.Encrypt(SmartCardNumberEntry.Text.Trim());
                        }
                    }

                    // Tests the raw text again, not the encrypted values, so a request goes out
                    // whenever the visible box has text, even if encryption left the value empty.
                    // An empty visible box falls through to the message asking for valid details.
                    if ((!string.IsNullOrEmpty(phoneNumberEntry.Text) && Mobileno_Entry.IsVisible == true) ||
                       (!string.IsNullOrEmpty(CRIDNumberEntry.Text) && Crid_Entry.IsVisible == true) ||
                       (!string.IsNullOrEmpty(SmartCardNumberEntry.Text) && SmartCard_Entry.IsVisible == true))
                    {
                        loginButtonClicked += 1;
                        // In the request, number is the encrypted value for the visible panel.
                        // numberType is 1 for mobile on every platform. On the one platform name
                        // compared here the customer id reports 3 and the smart card 2, and on any
                        // other platform both report 2. The device fields come from the
                        // IGetDeviceInfo dependency service.
                        LoginResponseViewModel loginResponseVM = new LoginResponseViewModel();
                        // Make Login call here getLogin
                        LoginDetailsRequestViewModel requestVM = new LoginDetailsRequestViewModel()
                        {
                            number = (Mobileno_Entry.IsVisible == true ? mobileNo : (Crid_Entry.IsVisible == true) ? crId : smartCardNo),
                            fcmtoken = SavePreferences.GetFCMUUID(),
                            deviceDetails = DependencyService.Get<IGetDeviceInfo>().DeviceModel + "-" + DependencyService.Get<IGetDeviceInfo>().OSVersion,
                            deviceId = DependencyService.Get<IGetDeviceInfo>().Identifier,
                            osType = DependencyService.Get<IGetDeviceInfo>().GetOSType(),
                            numberType = CommonPref.PlatFormName.ToLower().Equals("recteq") == true ? (Mobileno_Entry.IsVisible == true) ? 1 : (Crid_Entry.IsVisible == true) ? 3 : 2 : (Mobileno_Entry.IsVisible == true) ? 1 : 2,
                            othernotificationid = "",
                            appVersion = DependencyService.Get<IGetDeviceInfo>().GetAppVersion()
                        };
                        // Awaited on the continuation's pool thread. A null result goes to the
                        // generic error branch, and any exception goes to the outer catch.
                        loginResponseVM = await LoginViewModel.GetLogin(requestVM);
                        if (loginResponseVM != null)
                        {
                            // Result codes: 0 opens the follow-up popup, 1 to 4 show the server's
                            // message, 9 waits for the confirmation prompt further down, and any
                            // other value shows a generic pair of error texts. For code 0 with no
                            // response object nothing is queued in this branch, so the hide and
                            // pop come only from the final else further down.
                            if (loginResponseVM.result == 0)
                            {
                                if (loginResponseVM.myRespObj != null)
                                {
                                    LoginRepObj objList = loginResponseVM.myRespObj;
                                    if (objList != null)
                                    {
                                        // On the main thread this hides the loader and pops the
                                        // top popup, then builds the popup from the response
                                        // fields. It adds the request's numberType and the trimmed
                                        // plain text of the visible box, not the encrypted value.
                                        _ = Device.InvokeOnMainThreadAsync(async () =>
                                         {
                                             await myLoader.Hide();
                                             await Application.Current.MainPage.Navigation.PopPopupAsync();

                                        //Open popup

                                        // New Changes in Login Response - 20 Sep 23
                                        CustomPopupPage myPopup_new = new CustomPopupPage(batchno: objList.batchno, regdate: objList.regdate, endDate: objList.endDate, otpchannel: objList.otpchannel, planName: objList.planname, amount: objList.lccnt, hdcnt: objList.hdcnt, nextCyclecnt: objList.nextcyclecnt, regName: objList.name, number: objList.number, numberType: (int)requestVM.numberType, subscriberCode: objList.subscribercode, inputNumber: (Mobileno_Entry.IsVisible == true ? phoneNumberEntry.Text.Trim() : (Crid_Entry.IsVisible == true) ? CRIDNumberEntry.Text.Trim() : SmartCardNumberEntry.Text.Trim()), isFromDashBoard: isFromDashBoard, isLoginResendClicked: false, planSummary: objList.plansummary);
                                        // Runs after the new popup is constructed, so it acts on
                                        // whatever CustomPopupPage.instance refers to at that
                                        // point. The push that follows is neither animated nor
                                        // awaited.
                                        CustomPopupPage.instance.Destroy();
                                        _ = Application.Current.MainPage.Navigation.PushPopupAsync(myPopup_new, false);
                                         }).ConfigureAwait(false);
                                    }
                                }
                            }
                            else if (loginResponseVM.result == 1)
                            {
                                // Codes 1 to 4 all take this form: hide, pop, then show
                                // loginResponseVM.message under the error title.
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                }).ConfigureAwait(false);
                            }
                            else if (loginResponseVM.result == 2)
                            {
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                }).ConfigureAwait(false);
                            }
                            else if (loginResponseVM.result == 3)
                            {
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                }).ConfigureAwait(false);
                            }
                            else if (loginResponseVM.result == 4)
                            {
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                }).ConfigureAwait(false);
                            }
                            else if (loginResponseVM.result == 9)
                            {
                                // Only records the code; the prompt for it is queued after this
                                // chain.
                                result = "9";
                            }
                            else
                            {
                                // Any code not listed shows the generic pair of error texts
                                // instead of the server message.
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error_crud, AppResource.Message_Error_crud_cont, AppResource.Label_Ok);
                                }).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // A null response shows the generic error text as the body.
                            _ = Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await myLoader.Hide();
                                await Application.Current.MainPage.Navigation.PopPopupAsync();
                                await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, AppResource.Message_Error_crud, AppResource.Label_Ok);
                            }).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // The visible box is empty, so an info alert asks for valid details and no
                        // request is sent.
                        _ = Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await myLoader.Hide();
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                            await App.Current.MainPage.DisplayAlert(AppResource.Message_Info, AppResource.Message_EnterValidDetails, AppResource.Label_Ok);
                        }).ConfigureAwait(false);
                    }

                    // For code 9 the loader is hidden and the user is asked Yes or No whether to
                    // proceed. Yes shows a second loader and repeats the request, and No only
                    // hides and pops.
                    if (result == "9")
                    {
                        _ = Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await myLoader.Hide();
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                            bool isOut = await App.Current.MainPage.DisplayAlert(AppResource.Alert_AppName, AppResource.Label_Customerproceed, AppResource.Label_Yes, AppResource.Label_No);
                            if (isOut)
                            {

                                // A loader of a different style replaces the field, so later Hide
                                // calls target it.
                                myLoader = new MainLoaderPage();
                                await myLoader.ShowSMDefaultAlert();

                                // The retry runs on a background task that nothing awaits.
                                // Failures inside it are caught and shown using the exception's
                                // message.
                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        // Built from the same encrypted values captured before, so
                                        // the retry sends the same number and number type as the
                                        // first request.
                                        LoginResponseViewModel loginResponseVM = new LoginResponseViewModel();
                                        // Make Login call here getLogin
                                        LoginDetailsRequestViewModel requestVM = new LoginDetailsRequestViewModel()
                                        {
                                            number = (Mobileno_Entry.IsVisible == true ? mobileNo : (Crid_Entry.IsVisible == true) ? crId : smartCardNo),
                                            fcmtoken = SavePreferences.GetFCMUUID(),
                                            deviceDetails = DependencyService.Get<IGetDeviceInfo>().DeviceModel + "-" + DependencyService.Get<IGetDeviceInfo>().OSVersion,
                                            deviceId = DependencyService.Get<IGetDeviceInfo>().Identifier,
                                            osType = DependencyService.Get<IGetDeviceInfo>().GetOSType(),
                                            numberType = CommonPref.PlatFormName.ToLower().Equals("recteq") == true ? (Mobileno_Entry.IsVisible == true) ? 1 : (Crid_Entry.IsVisible == true) ? 3 : 2 : (Mobileno_Entry.IsVisible == true) ? 1 : 2,
                                            othernotificationid = "",
                                            appVersion = DependencyService.Get<IGetDeviceInfo>().GetAppVersion()
                                        };
                                        loginResponseVM = await LoginViewModel.GetLogin(requestVM);
                                        if (loginResponseVM != null)
                                        {
                                            if (loginResponseVM.result == 0)
                                            {
                                                if (loginResponseVM.myRespObj != null)
                                                {
                                                    LoginRepObj objList = loginResponseVM.myRespObj;
                                                    if (objList != null)
                                                    {
                                                        _ = Device.InvokeOnMainThreadAsync(async () =>
                                                        {
                                                            await myLoader.Hide();
                                                            await Application.Current.MainPage.Navigation.PopPopupAsync();

                                                        // New Changes in Login Response - 20 Sep 23
                                                        //Open popup
                                                        CustomPopupPage myPopup_new = new CustomPopupPage(batchno: objList.batchno, regdate: objList.regdate, endDate: objList.endDate, otpchannel: objList.otpchannel, planName: objList.planname, amount: objList.lccnt, hdcnt: objList.hdcnt, nextCyclecnt: objList.nextcyclecnt, regName: objList.name, number: objList.number, numberType: (int)requestVM.numberType, isFromDashBoard: isFromDashBoard, subscriberCode: objList.subscribercode, inputNumber: (Mobileno_Entry.IsVisible == true ? phoneNumberEntry.Text.Trim() : (Crid_Entry.IsVisible == true) ? CRIDNumberEntry.Text.Trim() : SmartCardNumberEntry.Text.Trim()), isLoginResendClicked: false, planSummary: objList.plansummary);
                                                        CustomPopupPage.instance.Destroy();
                                                        _ = Application.Current.MainPage.Navigation.PushPopupAsync(myPopup_new, false);
                                                        }).ConfigureAwait(false);
                                                    }
                                                }
                                            }
                                            else if (loginResponseVM.result == 1)
                                            {
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                            else if (loginResponseVM.result == 2)
                                            {
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                            else if (loginResponseVM.result == 3)
                                            {
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                            else if (loginResponseVM.result == 4)
                                            {
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                            else if (loginResponseVM.result == 9)
                                            {
                                                // On the retry, code 9 shows the server message
                                                // instead of asking again, which limits the exchange
                                                // to one retry.
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, loginResponseVM.message, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                            else
                                            {
                                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await myLoader.Hide();
                                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                    await App.Current.MainPage.DisplayAlert(AppResource.Message_Error_crud, AppResource.Message_Error_crud_cont, AppResource.Label_Ok);
                                                }).ConfigureAwait(false);
                                            }
                                        }
                                        else
                                        {
                                            _ = Device.InvokeOnMainThreadAsync(async () =>
                                            {
                                                await myLoader.Hide();
                                                await Application.Current.MainPage.Navigation.PopPopupAsync();
                                                await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, AppResource.Message_Error_crud, AppResource.Label_Ok);
                                            }).ConfigureAwait(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Unlike the outer catch, this catch shows ex.Message to
                                        // the user.
                                        _ = Device.InvokeOnMainThreadAsync(async () =>
                                        {
                                            await myLoader.Hide();
                                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                                            await App.Current.MainPage.DisplayAlert(AppResource.Message_Error, ex.Message, AppResource.Label_Ok);
                                        }).ConfigureAwait(false);
                                    }
                                });
                            }
                            else
                            {
                                // No closes the loader without sending anything.
                                _ = Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await myLoader.Hide();
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                }).ConfigureAwait(false);
                            }
                        }).ConfigureAwait(false);
                    }
                    else
                    {
                        // Any code other than 9, including 0 with no response object, queues a
                        // hide and pop here, and in that last case it is the only cleanup.
                        _ = Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await myLoader.Hide();
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the continuation closes the loader without a message, and a
                    // failure while queueing that cleanup is swallowed as well.
                    try
                    {
                        _ = Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await myLoader.Hide();
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }).ConfigureAwait(false);
                    }
                    catch (Exception ex1)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Completed handler for all three entries: it starts the same login as the button and
        /// passes the entry as sender.
        /// </summary>
        void OnEnterPressed(object sender, EventArgs e)
        {
            var element = (Element)sender;
            Login_Clicked(element, null);
        }

        /// <summary>
        /// Each tap handler keeps the state Login_Clicked relies on: one entry panel visible with
        /// its caption hidden, and the other two captions shown. This one activates the smart card
        /// panel and focuses its box.
        /// </summary>
        void SMC_TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Mobileno_Entry.IsVisible = false;
            Crid_Entry.IsVisible = false;
            SmartCard_Entry.IsVisible = true;
            Crid_Label.IsVisible = true;
            Mobileno_Label.IsVisible = true;
            SmartCard_Label.IsVisible = false;
            Login_Btn.IsVisible = true;
            SmartCardNumberEntry.Focus();
        }

        /// <summary>
        /// Activates the mobile number panel, the state in which the page starts.
        /// </summary>
        void RMN_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Mobileno_Entry.IsVisible = true;
            Crid_Entry.IsVisible = false;
            SmartCard_Entry.IsVisible = false;
            Crid_Label.IsVisible = true;
            Mobileno_Label.IsVisible = false;
            SmartCard_Label.IsVisible = true;
            Login_Btn.IsVisible = true;
            phoneNumberEntry.Focus();
        }

        /// <summary>
        /// Activates the customer id panel. Its box keeps whatever text it holds, which is "CR-" at
        /// first.
        /// </summary>
        void CR_ID_TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            Mobileno_Entry.IsVisible = false;
            Crid_Entry.IsVisible = true;
            SmartCard_Entry.IsVisible = false;
            Crid_Label.IsVisible = false;
            Mobileno_Label.IsVisible = true;
            SmartCard_Label.IsVisible = true;
            Login_Btn.IsVisible = true;
            CRIDNumberEntry.Focus();
        }


    }
}
