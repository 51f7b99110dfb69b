/*
 * Builds, in code, the cell template for a list of package cards. Each card shows a channel-count
 * badge, the package name, price, period and a tax label, plus action buttons whose visibility
 * follows flag properties on the item bound to the cell. GetConverter supplies the value converter
 * used by half of those visibility bindings. Taps and button clicks are routed to handler methods
 * elsewhere in this page class, which must find the affected item from the sender or event
 * arguments because every card shares them.
 */
using System;
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    public partial class CurrentSubscription : ContentPage
    {
        /// <summary>
        /// Looks up the resource keyed "Converter", preferring the page's own dictionary and
        /// falling back to the application-wide one, so a page-level entry overrides an app-level
        /// one. It runs four times for every card the template builds.
        /// </summary>
        private IValueConverter GetConverter()
        {
            // Resources can be null when the page defines no dictionary, so it is checked before
            // TryGetValue.
            if (Resources != null && Resources.TryGetValue("Converter", out var value))
            {
                // The cast throws if the stored resource is not an IValueConverter.
                return (IValueConverter)value;
            }
            // The dictionary indexer throws if no app-level "Converter" exists either, which would
            // fail cell creation rather than return null.
            return (IValueConverter)Application.Current.Resources["Converter"];
        }

        /// <summary>
        /// The returned template's factory lambda runs once for each cell the list creates. Every
        /// card therefore gets its own controls, bindings and event subscriptions, all reading from
        /// whichever item the list assigns as that cell's binding context.
        /// </summary>
        private DataTemplate CreatePackageItemTemplate()
        {
            // A ViewCell is returned at the end, so this template is meant for a list that hosts
            // cells.
            return new DataTemplate(() =>
            {
                var cardFrame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5),
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += Pack_TapGestureRecognizer;
                // Binding the parameter to "." passes the whole bound item. Tapped then delivers
                // it as TappedEventArgs.Parameter, which lets the shared handler know which
                // package was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                cardFrame.GestureRecognizers.Add(tapGesture);

                var cardGrid = new Grid();
                // The star widths split the card 1:4, so the badge column gets a fifth of the
                // usable width. For example, 400 units of width give about 80 to the badge and 320
                // to the details.
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                // Channel count badge
                var channelFrame = new Frame
                {
                    CornerRadius = 15f,
                    Padding = new Thickness(3, 3, 3, 3),
                    Margin = new Thickness(5, 0, 0, 0),
                    HasShadow = false
                };
                Grid.SetColumn(channelFrame, 0);

                var channelLayout = new AbsoluteLayout();

                var cardBackground = new Image
                {
                    Source = "card_bg.png",
                    Aspect = Aspect.AspectFit
                };
                // With all flags proportional, bounds (1,1,1,1) mean full width and height
                // anchored at the far edge. The image therefore fills the whole badge.
                AbsoluteLayout.SetLayoutFlags(cardBackground, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(cardBackground, new Rectangle(1, 1, 1, 1));
                channelLayout.Children.Add(cardBackground);

                var channelStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                AbsoluteLayout.SetLayoutFlags(channelStack, AbsoluteLayoutFlags.All);
                // The same bounds make the text stack cover the image exactly. It is added after
                // the image, so it draws on top of it.
                AbsoluteLayout.SetLayoutBounds(channelStack, new Rectangle(1, 1, 1, 1));

                var channelCountLabel = new Label
                {
                    TextColor = Color.White,
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 26,
                    HorizontalOptions = LayoutOptions.Center
                };
                // This is a plain path binding, so whatever AddonChannelCount holds is shown as
                // its string form.
                channelCountLabel.SetBinding(Label.TextProperty, "AddonChannelCount");
                channelStack.Children.Add(channelCountLabel);

                var channelsLabel = new Label
                {
                    Text = (string)new TranslateExtension { Text = "Label_Channels" }.ProvideValue(null),
                    TextColor = Color.White,
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center
                };
                channelStack.Children.Add(channelsLabel);

                channelLayout.Children.Add(channelStack);
                channelFrame.Content = channelLayout;
                cardGrid.Children.Add(channelFrame);

                // Package details
                var detailGrid = new Grid { RowSpacing = 1 };
                Grid.SetColumn(detailGrid, 1);
                // All three detail rows size to their content: title and price, then period and
                // tax, then actions.
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var titleStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0, 0, 0, 0)
                };
                Grid.SetRow(titleStack, 0);

                var packageNameLabel = new Label
                {
                    TextColor = Color.FromHex("#666666"),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 13,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                packageNameLabel.SetBinding(Label.TextProperty, "PackageName");
                titleStack.Children.Add(packageNameLabel);

                var priceStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 5, 0)
                };
                priceStack.Children.Add(new Image { Source = "india_rupee_currency_symbol_color.png" });

                var priceLabel = new Label
                {
                    TextColor = Color.FromHex("#EE3823"),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 16
                };
                // F2 applies when PackageNewPrice is numeric, giving two decimals in the current
                // culture. For example, 299 becomes "299.00". A string value is shown unformatted.
                priceLabel.SetBinding(Label.TextProperty, new Binding("PackageNewPrice", stringFormat: "{0:F2}"));
                priceStack.Children.Add(priceLabel);

                titleStack.Children.Add(priceStack);
                detailGrid.Children.Add(titleStack);

                var periodStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 5, 5, 0)
                };
                Grid.SetRow(periodStack, 1);

                var monthLabel = new Label
                {
                    TextColor = Color.FromHex("#999999"),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                monthLabel.SetBinding(Label.TextProperty, "Month");
                periodStack.Children.Add(monthLabel);

                var gstLabel = new Label
                {
                    TextColor = Color.FromHex("#999999"),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };
                // GstExtraLabel is bound directly, so its text comes from the item, unlike the
                // translated badge caption.
                gstLabel.SetBinding(Label.TextProperty, "GstExtraLabel");
                periodStack.Children.Add(gstLabel);

                detailGrid.Children.Add(periodStack);

                // Action buttons
                var actionStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(actionStack, 2);

                var addStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
                // This container and activeStack are both driven by IsInSubscription, this one
                // through the converter and activeStack directly. Both visibilities therefore hang
                // on that single flag.
                addStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInSubscription", converter: GetConverter()));

                var addButton = new ImageButton
                {
                    StyleId = "addButton",
                    Source = "bt_add.png",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 5, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                // Each card subscribes its own button to the shared page handler. The handler sees
                // only the sender, whose BindingContext is the card's item.
                addButton.Clicked += addButton_Clicked;
                // addButton reads IsAdd directly, while tickFrame reads the same flag through the
                // converter. That ties the two buttons to one value in the same slot.
                addButton.SetBinding(VisualElement.IsVisibleProperty, "IsAdd");
                addStack.Children.Add(addButton);

                var tickFrame = new ImageButton
                {
                    StyleId = "tickFrame",
                    Source = "bt_added.png",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 5, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                // This button and renewedButton both route to selectButton_Clicked, so that
                // handler serves two different visual states.
                tickFrame.Clicked += selectButton_Clicked;
                tickFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAdd", converter: GetConverter()));
                addStack.Children.Add(tickFrame);

                actionStack.Children.Add(addStack);

                var activeStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // With IsInSubscription shown directly here, the "Active" badge and the renew and
                // delete controls appear only through this flag.
                activeStack.SetBinding(VisualElement.IsVisibleProperty, "IsInSubscription");

                var activeLabel = new Label
                {
                    Text = "Active",
                    BackgroundColor = Color.Green,
                    TextColor = Color.White,
                    Padding = new Thickness(5, 2),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                activeStack.Children.Add(activeLabel);

                var manageStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal
                };

                var renewButton = new ImageButton
                {
                    Source = "bt_renew.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                renewButton.Clicked += RenewewButton_Clicked;
                // renewButton and renewedButton form a pair on IsRenew, one direct and one
                // converted, occupying the same position in manageStack.
                renewButton.SetBinding(VisualElement.IsVisibleProperty, "IsRenew");
                manageStack.Children.Add(renewButton);

                var renewedButton = new ImageButton
                {
                    Source = "bt_added.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                renewedButton.Clicked += selectButton_Clicked;
                // The converter is fetched again here rather than reused, so each binding resolves
                // it at cell-build time.
                renewedButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRenew", converter: GetConverter()));
                manageStack.Children.Add(renewedButton);

                var deleteButton = new ImageButton
                {
                    Source = "bt_delete.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                deleteButton.Clicked += DeleteButton_Clicked;
                // deleteButton and undeleteButton pair on IsDelete in the same way as the renew
                // pair. Toggling that flag on the item switches which image is shown.
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, "IsDelete");
                manageStack.Children.Add(deleteButton);

                var undeleteButton = new ImageButton
                {
                    Source = "bt_deleted.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 10),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                undeleteButton.Clicked += UndeleteButton_Clicked;
                // UndeleteButton_Clicked is the counterpart handler. Like the others, it must
                // recover the item from the sender.
                undeleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDelete", converter: GetConverter()));
                manageStack.Children.Add(undeleteButton);

                activeStack.Children.Add(manageStack);
                actionStack.Children.Add(activeStack);
                // The action row goes into row 2 of the detail grid, below the title and period
                // rows.
                detailGrid.Children.Add(actionStack);

                cardGrid.Children.Add(detailGrid);
                // Both the badge and the details live in one grid set as the frame's content. The
                // frame carries the tap gesture, so taps anywhere on the card body reach
                // Pack_TapGestureRecognizer unless a button handles them first.
                cardFrame.Content = cardGrid;

                // Wrapping the frame in a ViewCell completes one card. The list calls this factory
                // again for each further cell it needs.
                return new ViewCell { View = cardFrame };
            });
        }
    }
}
