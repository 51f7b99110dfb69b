/*
 * Builds the subscription page in code: a header with a back control, two collapsible sections
 * (active packs and subscription history), and cancel/proceed buttons. Each section has a list, an
 * empty-state label and a plus/minus button pair. InitializeComponent creates the controls and
 * stores them in fields, which the handlers later read to switch visibility. The back image, title
 * tap and cancel button all lead to BackButton_Clicked. Every handler passes exceptions to
 * Results.manageException instead of rethrowing.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Service;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentSubscription : ContentPage
    {
        #region Variables
        private NavigationParameter _objNavigationParameter = null;

        /// <summary>
        /// Kept as fields so handlers can toggle them later; in each section the plus and minus
        /// buttons are meant to show one at a time.
        /// </summary>
        private StackLayout BackBtn;
        private ImageButton ActivePackPlusButton;
        private ImageButton ActivePackMinusButton;
        private ListView Activelist;
        private Label NoactiveList;
        private ImageButton InactivePackPlusButton;
        private ImageButton InactivePackMinusButton;
        private ListView Inactivelist;
        private Label NoinactiveList;
        private ImageButton cancel;
        private ImageButton proceed;
        #endregion

        #region Constructor
        public CurrentSubscription(NavigationParameter pobjNavigationParameter)
        {
            // The layout is built before anything else so the control fields are set before any
            // handler can run.
            InitializeComponent();
            _objNavigationParameter = pobjNavigationParameter;
        }
        #endregion

        #region Layout
        /// <summary>
        /// Children are added to contentLayout in display order, top to bottom. Both sections start
        /// expanded, with minus shown and plus hidden.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Resources.Add("Converter", new BoolConverter());

            var backImage = new ImageButton
            {
                Source = "ic_back.png",
                BackgroundColor = Color.Transparent
            };
            backImage.Clicked += BackButton_Clicked;

            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += BackButton_Clicked;

            var titleLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "CurrentSubscription_Title" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            titleLayout.GestureRecognizers.Add(titleTap);
            titleLayout.Children.Add(titleLabel);

            BackBtn = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center
            };
            BackBtn.Children.Add(backImage);
            BackBtn.Children.Add(titleLayout);

            var headerFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                Content = BackBtn
            };

            var activeHeaderTap = new TapGestureRecognizer();
            activeHeaderTap.Tapped += ActivePackTapped;

            var activeHeaderLabel = new Label
            {
                Text = "Active Packs",
                TextColor = Color.FromHex("#333333"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            var activeHeaderTextLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            activeHeaderTextLayout.Children.Add(activeHeaderLabel);

            ActivePackPlusButton = new ImageButton
            {
                Source = "ic_plus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Padding = new Thickness(7),
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40
            };
            ActivePackPlusButton.Clicked += ActivePackPlusButton_Clicked;
            ActivePackPlusButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            ActivePackMinusButton = new ImageButton
            {
                Source = "ic_minus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = true,
                Padding = new Thickness(7),
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40
            };
            ActivePackMinusButton.Clicked += ActivePackMinusButton_Clicked;
            ActivePackMinusButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            var activeHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#EAF8FF"),
                Padding = new Thickness(15, 0, 15, 0),
                Margin = new Thickness(0),
                HeightRequest = 40
            };
            activeHeader.GestureRecognizers.Add(activeHeaderTap);
            activeHeader.Children.Add(activeHeaderTextLayout);
            activeHeader.Children.Add(ActivePackPlusButton);
            activeHeader.Children.Add(ActivePackMinusButton);

            Activelist = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                Margin = new Thickness(5, 0, 5, 0),
                HasUnevenRows = true,
                Footer = "",
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(LoadActivePackTemplate)
            };

            NoactiveList = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontSize = 10,
                Text = "No packs available",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var inactiveHeaderTap = new TapGestureRecognizer();
            inactiveHeaderTap.Tapped += InactivePackTapped;

            var inactiveHeaderLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "Label_SubscriptionHistory" }.ProvideValue(null),
                TextColor = Color.FromHex("#333333"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            var inactiveHeaderTextLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            inactiveHeaderTextLayout.Children.Add(inactiveHeaderLabel);

            InactivePackPlusButton = new ImageButton
            {
                Source = "ic_plus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Padding = new Thickness(7),
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40
            };
            InactivePackPlusButton.Clicked += InactivePackPlusButton_Clicked;
            InactivePackPlusButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            InactivePackMinusButton = new ImageButton
            {
                Source = "ic_minus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = true,
                Padding = new Thickness(7),
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40
            };
            InactivePackMinusButton.Clicked += InactivePackMinusButton_Clicked;
            InactivePackMinusButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            var inactiveHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#EAF8FF"),
                Padding = new Thickness(15, 0, 15, 0),
                HeightRequest = 40
            };
            inactiveHeader.GestureRecognizers.Add(inactiveHeaderTap);
            inactiveHeader.Children.Add(inactiveHeaderTextLayout);
            inactiveHeader.Children.Add(InactivePackPlusButton);
            inactiveHeader.Children.Add(InactivePackMinusButton);

            Inactivelist = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                Margin = new Thickness(5, 0, 5, 0),
                HasUnevenRows = true,
                Footer = "",
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(LoadInactivePackTemplate)
            };

            NoinactiveList = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontSize = 10,
                Text = "No packs available",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            cancel = new ImageButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "bt_cancel.png",
                VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFill
            };
            cancel.Clicked += BackButton_Clicked;
            RelativeLayout.SetWidthConstraint(cancel, Constraint.RelativeToParent(parent => parent.Width));

            proceed = new ImageButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "bt_proceed.png",
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill
            };
            proceed.Clicked += ProceedButton_Clicked;
            RelativeLayout.SetWidthConstraint(proceed, Constraint.RelativeToParent(parent => parent.Width));

            var buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            buttonLayout.Children.Add(cancel);
            buttonLayout.Children.Add(proceed);

            var contentLayout = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(contentLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentLayout, AbsoluteLayoutFlags.All);
            contentLayout.Children.Add(headerFrame);
            contentLayout.Children.Add(activeHeader);
            contentLayout.Children.Add(Activelist);
            contentLayout.Children.Add(NoactiveList);
            contentLayout.Children.Add(inactiveHeader);
            contentLayout.Children.Add(Inactivelist);
            contentLayout.Children.Add(NoinactiveList);
            contentLayout.Children.Add(buttonLayout);

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.Children.Add(contentLayout);

            Content = rootLayout;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears App.DidAppJustResume before CancelActivePack runs.
        /// </summary>
        public void BackButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                App.DidAppJustResume = false;
                CancelActivePack();
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        private void ActivePackTapped(object sender, EventArgs e)
        {
            try
            {
                // Toggles the section based on the list's current visibility. Collapsing also
                // hides NoactiveList, but expanding does not show it again.
                if (Activelist.IsVisible)
                {
                    Activelist.IsVisible = false;
                    NoactiveList.IsVisible = false;
                    ActivePackMinusButton.IsVisible = false;
                    ActivePackPlusButton.IsVisible = true;
                }
                else
                {
                    Activelist.IsVisible = true;
                    ActivePackPlusButton.IsVisible = false;
                    ActivePackMinusButton.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        /// <summary>
        /// Same toggle as ActivePackTapped, applied to the history section's controls.
        /// </summary>
        private void InactivePackTapped(object sender, EventArgs e)
        {
            try
            {
                if (Inactivelist.IsVisible)
                {
                    Inactivelist.IsVisible = false;
                    NoinactiveList.IsVisible = false;
                    InactivePackMinusButton.IsVisible = false;
                    InactivePackPlusButton.IsVisible = true;
                }
                else
                {
                    Inactivelist.IsVisible = true;
                    InactivePackMinusButton.IsVisible = true;
                    InactivePackPlusButton.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        /// <summary>
        /// Always leaves the section expanded, whatever its current state, and hides the empty
        /// label.
        /// </summary>
        private void ActivePackPlusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                NoactiveList.IsVisible = false;
                ActivePackMinusButton.IsVisible = true;
                ActivePackPlusButton.IsVisible = false;
                Activelist.IsVisible = true;
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        private void InactivePackPlusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                NoinactiveList.IsVisible = false;
                InactivePackMinusButton.IsVisible = true;
                InactivePackPlusButton.IsVisible = false;
                Inactivelist.IsVisible = true;
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        /// <summary>
        /// Collapses the list but leaves NoactiveList as it was, unlike the header-tap path, which
        /// hides it.
        /// </summary>
        private void ActivePackMinusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ActivePackMinusButton.IsVisible = false;
                ActivePackPlusButton.IsVisible = true;
                Activelist.IsVisible = false;
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }

        /// <summary>
        /// Mirrors ActivePackMinusButton_Clicked; NoinactiveList keeps its current visibility.
        /// </summary>
        private void InactivePackMinusButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                InactivePackMinusButton.IsVisible = false;
                InactivePackPlusButton.IsVisible = true;
                Inactivelist.IsVisible = false;
            }
            catch (Exception ex)
            {
                Results.manageException(ex);
            }
        }
        #endregion
    }
}
