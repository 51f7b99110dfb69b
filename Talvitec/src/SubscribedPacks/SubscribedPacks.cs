/*
 * Builds in code the list cell for one subscribed pack. The cell is a card with a channel-count
 * badge on the left and the pack's name, action buttons, price and validity on the right. Every
 * piece of item data reaches the views through bindings on the cell's BindingContext. Taps on the
 * card and clicks on the buttons go to the page's event handlers. Each call creates a new,
 * unshared view tree, so one cell can be built per item.
 */
using Rg.Plugins.Popup.Extensions;
using Talvitec.Resource;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    public partial class SubscribedPacks : ContentPage
    {
        /// <summary>
        /// Nothing here reads the item directly. Until a BindingContext is assigned, the bound
        /// labels stay empty and the bound visibilities keep their defaults.
        /// </summary>
        private ViewCell CreateSubscribedPackCell()
        {
            var cardFrame = new Frame
            {
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                HasShadow = false
            };

            // Binding CommandParameter to "." passes the whole bound item as the tap parameter, so
            // the handler can tell which pack was tapped without searching the list.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TalvitecBouquets_TapGestureRecognizer;
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            cardFrame.GestureRecognizers.Add(tapGesture);

            var cardGrid = new Grid();
            // With star widths 2 and 5, the badge column gets 2/7 of the width and the details
            // column gets 5/7. For example, a 350-unit-wide grid gives about 100 and 250, before
            // margins.
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            // Channel count badge
            var badgeFrame = new Frame
            {
                CornerRadius = 15f,
                Padding = new Thickness(3),
                Margin = new Thickness(5),
                HasShadow = false
            };
            // The badge sits in column 0. The details grid is put in column 1 further down.
            Grid.SetColumn(badgeFrame, 0);

            var badgeLayout = new AbsoluteLayout();

            var badgeBackground = new Image
            {
                Source = "card_bg.png",
                Aspect = Aspect.AspectFit
            };
            // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the background image
            // fill the whole badge area.
            AbsoluteLayout.SetLayoutBounds(badgeBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(badgeBackground, AbsoluteLayoutFlags.All);
            badgeLayout.Children.Add(badgeBackground);

            var badgeTextStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            // The text stack gets the same full-size bounds and is added after the image, so the
            // labels are drawn on top of the background.
            AbsoluteLayout.SetLayoutBounds(badgeTextStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(badgeTextStack, AbsoluteLayoutFlags.All);

            var channelCountLabel = new Label
            {
                TextColor = Color.White,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 26,
                HorizontalOptions = LayoutOptions.Center
            };
            // Shows the item's AddonChannelCount as large white text over the badge image.
            channelCountLabel.SetBinding(Label.TextProperty, "AddonChannelCount");
            badgeTextStack.Children.Add(channelCountLabel);

            var channelCaptionLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_Channel" }).ProvideValue(null),
                TextColor = Color.White,
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center
            };
            badgeTextStack.Children.Add(channelCaptionLabel);

            badgeLayout.Children.Add(badgeTextStack);
            badgeFrame.Content = badgeLayout;
            cardGrid.Children.Add(badgeFrame);

            // Pack details
            var detailsGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 4
            };
            Grid.SetColumn(detailsGrid, 1);
            // Both rows size to their content. Row 0 holds the name and buttons, row 1 holds the
            // price and validity.
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(headerStack, 0);

            // StartAndExpand lets the name take the spare horizontal space, which pushes the
            // End-aligned buttons to the right edge.
            var packageNameLabel = new Label
            {
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            packageNameLabel.SetBinding(Label.TextProperty, "PackageName");
            headerStack.Children.Add(packageNameLabel);

            var addButton = new ImageButton
            {
                Source = "bt_add_unselected",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            // The add, selected and unsubscribe buttons share the header row. Their visibility is
            // bound to the item's IsNotSelected, IsSelected and IsUnSubscribed flags, so the item
            // alone decides which ones show. Several can appear together if more than one flag is
            // true.
            addButton.Clicked += AddButton_Clicked_SundircetBouquet;
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotSelected");
            headerStack.Children.Add(addButton);

            var selectedButton = new ImageButton
            {
                Source = "bt_selected.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            // The selected button has its own click handler, separate from the add button's, so
            // each state triggers a different action.
            selectedButton.Clicked += SelectButton_Clicked_SundircetBouquet;
            selectedButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
            headerStack.Children.Add(selectedButton);

            var unsubscribeButton = new ImageButton
            {
                Source = "ic_unsubscribe.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            // Clicking the unsubscribe icon is routed to its own handler, apart from the add and
            // select actions.
            unsubscribeButton.Clicked += UnSubscribed_Clicked_TalvitecBouquets;
            unsubscribeButton.SetBinding(VisualElement.IsVisibleProperty, "IsUnSubscribed");
            headerStack.Children.Add(unsubscribeButton);

            detailsGrid.Children.Add(headerStack);

            var footerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5)
            };
            Grid.SetRow(footerStack, 1);

            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var priceStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var rupeeImage = new Image
            {
                Source = "india_rupee_currency_symbol_color.png"
            };
            priceStack.Children.Add(rupeeImage);

            // Only the amount is bound, to PackageExistPrice. The rupee symbol image beside it is
            // fixed for every item.
            var priceLabel = new Label
            {
                TextColor = Color.FromHex("#EE3823"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 16
            };
            priceLabel.SetBinding(Label.TextProperty, "PackageExistPrice");
            priceStack.Children.Add(priceLabel);

            // End text alignment keeps the 10-point GST caption level with the bottom of the
            // 16-point price text beside it. Its text is translated once, like the channel
            // caption.
            var gstLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "GstExtra" }).ProvideValue(null),
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10,
                VerticalTextAlignment = TextAlignment.End
            };
            priceStack.Children.Add(gstLabel);

            infoStack.Children.Add(priceStack);

            var validityStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var dateLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10
            };
            dateLabel.SetBinding(Label.TextProperty, "Date");
            // The date and the message are controlled by two separate flags, IsValid and
            // IsExpired. Depending on the item, either label, both or neither can be visible.
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsValid");
            validityStack.Children.Add(dateLabel);

            var messageLabel = new Label
            {
                TextColor = Color.FromHex("#F16122"),
                FontFamily = "Nunito",
                FontAttributes = FontAttributes.None,
                FontSize = 10
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");
            // The message shows in an orange tone, while the date uses grey.
            messageLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExpired");
            validityStack.Children.Add(messageLabel);

            infoStack.Children.Add(validityStack);
            footerStack.Children.Add(infoStack);
            // The footer fills row 1, under the header row set earlier.
            detailsGrid.Children.Add(footerStack);

            cardGrid.Children.Add(detailsGrid);
            cardFrame.Content = cardGrid;

            // The card frame becomes the cell's view. The caller receives a new ViewCell each time
            // this method runs.
            return new ViewCell { View = cardFrame };
        }
    }
}
