/*
 * Builds, in code, the visual template for one subscription package row: a left badge showing a
 * channel count over a card image, and a right-hand grid with the package name, price, end date,
 * GST note and action buttons. No data is read directly; every text and visibility value comes
 * from bindings to the cell's binding context, so one template shape serves every item. Each
 * action is a pair of buttons bound to the same flag, one directly and one through the converter
 * from GetConverter(), so the flag's value decides which button of the pair shows. Taps and clicks
 * go to page handlers such as Pack_TapGestureRecognizer, addButton_Clicked and
 * DeleteButton_Clicked.
 */
using Talvitec.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    public partial class CurrentSubscription : ContentPage
    {
        /// <summary>
        /// Each call builds a new, separate control tree and wraps it in a new ViewCell, so every
        /// returned cell has its own controls and its own event subscriptions to this page's
        /// handlers.
        /// </summary>
        private ViewCell CreatePackageCell()
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Pack_TapGestureRecognizer;
            // Binding "." ties the gesture's CommandParameter to the whole binding context of the
            // row, so the item behind the tapped card travels with the gesture rather than any
            // single property of it.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var cardImage = new Image
            {
                Source = "card_bg.png",
                Aspect = Aspect.AspectFit
            };
            // With AbsoluteLayoutFlags.All, every value in the bounds is proportional to the
            // parent layout.
            AbsoluteLayout.SetLayoutFlags(cardImage, AbsoluteLayoutFlags.All);
            // Width and height of 1 make the image as large as the layout, and a proportional
            // position of 1 then places it at (parentWidth - childWidth) * 1 = 0; for an
            // 80-unit-wide badge that is x = (80 - 80) * 1 = 0, so the image fills the badge.
            AbsoluteLayout.SetLayoutBounds(cardImage, new Rectangle(1, 1, 1, 1));

            var channelCountLabel = new Label
            {
                TextColor = Color.White,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 26,
                HorizontalOptions = LayoutOptions.Center
            };
            // The count is shown as given by AddonChannelCount; no string format is applied here.
            channelCountLabel.SetBinding(Label.TextProperty, "AddonChannelCount");

            var channelsLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_Channels" }).ProvideValue(null),
                TextColor = Color.White,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center
            };

            var badgeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AbsoluteLayout.SetLayoutFlags(badgeStack, AbsoluteLayoutFlags.All);
            // Same full-size proportional bounds as the card image, so this stack sits on top of
            // the image; the image was added to the layout first and is therefore drawn
            // underneath.
            AbsoluteLayout.SetLayoutBounds(badgeStack, new Rectangle(1, 1, 1, 1));
            badgeStack.Children.Add(channelCountLabel);
            badgeStack.Children.Add(channelsLabel);

            var badgeLayout = new AbsoluteLayout();
            badgeLayout.Children.Add(cardImage);
            badgeLayout.Children.Add(badgeStack);

            var badgeFrame = new Frame
            {
                CornerRadius = 15f,
                Padding = new Thickness(3, 3, 3, 3),
                Margin = new Thickness(5, 0, 0, 0),
                HasShadow = false,
                Content = badgeLayout
            };
            // Column 0 of the card grid is the narrow 1-star column defined further down.
            Grid.SetColumn(badgeFrame, 0);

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

            var rupeeImage = new Image { Source = "india_rupee_currency_symbol_color.png" };

            var priceLabel = new Label
            {
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            };
            // The F2 format gives two decimal places for a numeric value, so a price of 499 shows
            // as 499.00; the rupee image before it supplies the currency symbol.
            priceLabel.SetBinding(Label.TextProperty, new Binding("PackageNewPrice", stringFormat: "{0:F2}"));

            var priceStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 5, 0)
            };
            priceStack.Children.Add(rupeeImage);
            priceStack.Children.Add(priceLabel);

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 8, 0, 0) : new Thickness(0)
            };
            // Rows 0, 1 and 2 of the detail grid hold the title, the date/GST line and the
            // buttons; each child gets its row here before being added to the grid.
            Grid.SetRow(titleStack, 0);
            titleStack.Children.Add(packageNameLabel);
            titleStack.Children.Add(priceStack);

            var endDateLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            endDateLabel.SetBinding(Label.TextProperty, "Enddate");

            var gstLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End
            };
            gstLabel.SetBinding(Label.TextProperty, "GstExtraLabel");

            var detailStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 5, 0)
            };
            Grid.SetRow(detailStack, 1);
            detailStack.Children.Add(endDateLabel);
            detailStack.Children.Add(gstLabel);

            var addButton = new ImageButton
            {
                StyleId = "addButton",
                Source = "bt_add.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.Transparent
            };
            addButton.Clicked += addButton_Clicked;
            // Together with tickFrame below, this forms the add/added pair driven by IsAdd.
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsAdd");

            var tickFrame = new ImageButton
            {
                StyleId = "tickFrame",
                Source = "bt_added.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.Transparent
            };
            // The "added" tick shares selectButton_Clicked with renewedButton, so both handlers
            // receive a click from either button.
            tickFrame.Clicked += selectButton_Clicked;
            tickFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAdd", converter: GetConverter()));

            var addStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // addStack binds IsInSubscription through the converter while activeStack binds it
            // directly, so the value of that one flag decides whether the add controls or the
            // active-package controls are shown.
            addStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInSubscription", converter: GetConverter()));
            addStack.Children.Add(addButton);
            addStack.Children.Add(tickFrame);

            // Unlike the channels label, this text is a fixed string and is not passed through
            // TranslateExtension.
            var activeLabel = new Label
            {
                Text = "Active",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Padding = new Thickness(5, 2),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var renewButton = new ImageButton
            {
                Source = "bt_renew.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.Transparent
            };
            // Renew and renewed form a pair on IsRenew in the same way that add and added do on
            // IsAdd.
            renewButton.Clicked += RenewewButton_Clicked;
            renewButton.SetBinding(VisualElement.IsVisibleProperty, "IsRenew");

            var renewedButton = new ImageButton
            {
                Source = "bt_added.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.Transparent
            };
            renewedButton.Clicked += selectButton_Clicked;
            renewedButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRenew", converter: GetConverter()));

            var deleteButton = new ImageButton
            {
                Source = "bt_delete.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = new Thickness(0, 0, 5, 0),
                BackgroundColor = Color.Transparent
            };
            // Delete and undelete form a third pair, this one on IsDelete; both carry a 5-unit
            // right padding so they sit clear of the card edge.
            deleteButton.Clicked += DeleteButton_Clicked;
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, "IsDelete");

            var undeleteButton = new ImageButton
            {
                Source = "bt_deleted.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = new Thickness(0, 0, 5, 0),
                BackgroundColor = Color.Transparent
            };
            undeleteButton.Clicked += UndeleteButton_Clicked;
            undeleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDelete", converter: GetConverter()));

            var actionStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            // Child order sets the left-to-right order of the buttons: the renew pair first, then
            // the delete pair.
            actionStack.Children.Add(renewButton);
            actionStack.Children.Add(renewedButton);
            actionStack.Children.Add(deleteButton);
            actionStack.Children.Add(undeleteButton);

            var activeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            activeStack.SetBinding(VisualElement.IsVisibleProperty, "IsInSubscription");
            activeStack.Children.Add(activeLabel);
            activeStack.Children.Add(actionStack);

            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(buttonStack, 2);
            buttonStack.Children.Add(addStack);
            buttonStack.Children.Add(activeStack);

            // RowSpacing 1 keeps the three auto-height rows nearly touching; each row takes the
            // height of its own content.
            var detailGrid = new Grid { RowSpacing = 1 };
            // Column 1 is the wide 4-star column of the card grid.
            Grid.SetColumn(detailGrid, 1);
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // These children keep the Grid.Row values set on them earlier, so the order of these
            // Add calls does not decide which row each one lands in.
            detailGrid.Children.Add(titleStack);
            detailGrid.Children.Add(detailStack);
            detailGrid.Children.Add(buttonStack);

            var cardGrid = new Grid();
            // The star widths split the space left after column spacing in a 1:4 ratio; with 400
            // units left, the badge gets 80 and the details get 320.
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            cardGrid.Children.Add(badgeFrame);
            cardGrid.Children.Add(detailGrid);

            var cardFrame = new Frame
            {
                Padding = 0,
                Margin = 5,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Content = cardGrid
            };
            // The tap gesture covers the whole card; the image buttons inside it raise their own
            // Clicked events.
            cardFrame.GestureRecognizers.Add(tapGesture);

            // The frame becomes the cell's View, so the bindings set above resolve against
            // whatever binding context the cell is given.
            return new ViewCell { View = cardFrame };
        }
    }
}
