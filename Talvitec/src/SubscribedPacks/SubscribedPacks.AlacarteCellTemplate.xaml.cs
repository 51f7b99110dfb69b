/*
 * Builds, entirely in code, one list cell for an à la carte channel entry and returns it as a
 * ViewCell. LoadDataTemplate creates a Frame around a two-column grid: the bound channel logo on
 * the left, and on the right a header row (channel name plus three action buttons) above a detail
 * block (price, tax note, date or message). Values come from bindings resolved against each item's
 * BindingContext. The button click handlers live on the page held in root, so root must be
 * assigned before LoadDataTemplate runs. CreateActionButton gives the three buttons one shared
 * look and a bound visibility.
 */
using Talvitec.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    public partial class SubscribedPacks : ContentPage
    {
        private sealed partial class ei
        {
            /// <summary>
            /// Page whose handlers receive the clicks of every cell built here; a null value makes
            /// the handler hookups in LoadDataTemplate throw.
            /// </summary>
            internal SubscribedPacks root;
            /// <summary>
            /// Each call builds a fresh, unshared tree of views, so every cell gets its own
            /// controls bound to its own item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Image logoImage = new Image
                {
                    HeightRequest = 100d,
                    WidthRequest = 100d
                };
                // The logo path is bound, not fixed, so each row shows its own item's image at a
                // fixed 100 by 100 request.
                logoImage.SetBinding(Image.SourceProperty, "DisplayChannelLogoName");

                AbsoluteLayout logoLayout = new AbsoluteLayout();
                logoLayout.Children.Add(logoImage);

                StackLayout logoStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                logoStack.Children.Add(logoLayout);
                // The logo sits in column 0 of contentGrid, which the star widths make the
                // narrower column.
                Grid.SetColumn(logoStack, 0);

                Label channelNameLabel = new Label
                {
                    TextColor = new Color(0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1d),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 13d,
                    Margin = new Thickness(0d, 25d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                channelNameLabel.SetBinding(Label.TextProperty, "ChannelName");

                // Add, selected and unsubscribe buttons all share one slot in the header; which
                // ones show depends only on the item's three boolean flags, so the item must keep
                // those flags consistent to avoid none or several showing.
                ImageButton addButton = CreateActionButton("bt_add_unselected", "IsNotSelected");
                // Handlers are instance methods of root, so clicks reach the page rather than the
                // item; the handler must find the item itself, for example through the sender's
                // BindingContext.
                addButton.Clicked += root.AddButton_Clicked_Alacarte;

                ImageButton selectButton = CreateActionButton("bt_selected.png", "IsSelected");
                selectButton.Clicked += root.SelectButton_Clicked_Alacarte;

                ImageButton unsubscribeButton = CreateActionButton("ic_unsubscribe.png", "IsUnSubscribed");
                unsubscribeButton.Clicked += root.UnSubscribe_Clicked_Alacarte;

                StackLayout headerStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // Row 0 of infoGrid; the name label expands and pushes the buttons, aligned End,
                // to the right.
                Grid.SetRow(headerStack, 0);
                headerStack.Children.Add(channelNameLabel);
                headerStack.Children.Add(addButton);
                headerStack.Children.Add(selectButton);
                headerStack.Children.Add(unsubscribeButton);

                Image currencyImage = new Image
                {
                    Source = ImageSource.FromFile("india_rupee_currency_symbol_color.png")
                };

                Label priceLabel = new Label
                {
                    TextColor = new Color(0.9333333373069763, 0.21960784494876862, 0.13725490868091583, 1d),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 16d
                };
                priceLabel.SetBinding(Label.TextProperty, "ChannelPrice");

                Label gstLabel = new Label
                {
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "GstExtra" }).ProvideValue(null),
                    TextColor = new Color(0.6000000238418579, 0.6000000238418579, 0.6000000238418579, 1d),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10d,
                    VerticalTextAlignment = TextAlignment.End
                };

                StackLayout priceStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                priceStack.Children.Add(currencyImage);
                priceStack.Children.Add(priceLabel);
                priceStack.Children.Add(gstLabel);

                Label dateLabel = new Label
                {
                    TextColor = new Color(0.6000000238418579, 0.6000000238418579, 0.6000000238418579, 1d),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10d
                };
                dateLabel.SetBinding(Label.TextProperty, "Date");
                // The date shows only while IsValid is true, and the message only while IsExpired
                // is true; if both are true both appear side by side.
                dateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsValid");

                Label messageLabel = new Label
                {
                    TextColor = new Color(0.9450980424880981, 0.3803921639919281, 0.13333334028720856, 1d),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10d
                };
                messageLabel.SetBinding(Label.TextProperty, "Message");
                messageLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExpired");

                StackLayout statusStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                statusStack.Children.Add(dateLabel);
                statusStack.Children.Add(messageLabel);

                StackLayout detailStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0d, 0d, 0d, 5d)
                };
                detailStack.Children.Add(priceStack);
                detailStack.Children.Add(statusStack);

                StackLayout detailRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // Row 1 places the price and status block under the header row.
                Grid.SetRow(detailRow, 1);
                detailRow.Children.Add(detailStack);

                Grid infoGrid = new Grid
                {
                    RowSpacing = 10d,
                    ColumnSpacing = 4d
                };
                Grid.SetColumn(infoGrid, 1);
                // Both rows are Auto, so each is only as tall as its content, with 10 units of
                // RowSpacing between them.
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                infoGrid.Children.Add(headerStack);
                infoGrid.Children.Add(detailRow);

                Grid contentGrid = new Grid();
                // Star widths 2 and 5 split the width in 2:7 and 5:7 shares; with 700 units free,
                // the logo column gets 200 and the info column 500.
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d, GridUnitType.Star) });
                contentGrid.Children.Add(logoStack);
                contentGrid.Children.Add(infoGrid);

                // HasShadow is off, leaving only the 5-unit margin and padding to separate
                // neighbouring cells.
                Frame frame = new Frame
                {
                    Margin = new Thickness(5d),
                    Padding = new Thickness(5d),
                    HasShadow = false,
                    Content = contentGrid
                };

                ViewCell viewCell = new ViewCell
                {
                    View = frame
                };
                return viewCell;
            }

            /// <summary>
            /// Turns the name into an ImageSource through the same converter XAML uses for strings,
            /// and binds IsVisible to the given item property so the item decides when the button
            /// appears.
            /// </summary>
            private static ImageButton CreateActionButton(string source, string visibilityPath)
            {
                ImageButton button = new ImageButton
                {
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString(source),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    BackgroundColor = Color.Transparent
                };
                button.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
                return button;
            }
        }
    }
}
