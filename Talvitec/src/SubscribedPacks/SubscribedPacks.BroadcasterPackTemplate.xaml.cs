/*
 * Builds, in code, the card that the page's broadcaster pack list shows for each bound item. The
 * template's factory lambda runs once per cell the list creates, so every cell gets its own view
 * tree, its own tap recognizer and its own subscriptions to the page's click and tap handlers.
 * Each card has two parts: a channel-count badge on the left and, on the right, the pack name,
 * action buttons, price and validity text. Almost every value comes from a binding on the item, so
 * the item type fixes what appears. The only fixed strings are two translated labels that are read
 * when the cell is built.
 */
using Talvitec.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    public partial class SubscribedPacks : ContentPage
    {
        /// <summary>
        /// Builds the card template in code rather than XAML. Every binding path below resolves
        /// against the item object of BroadcasterPacksList's ItemsSource, so the item type must expose each
        /// named property or that field stays empty or keeps its default.
        /// </summary>
        private DataTemplate CreateBroadcasterPackTemplate()
        {

            // The lambda is a factory, not a shared instance, so nothing built inside it is reused
            // between rows; every object and handler below is created again for each new cell.
            return new DataTemplate(() =>
            {
                // A tap anywhere on the outer frame raises the page's tap handler. The
                // Binding(".") sets CommandParameter to the whole bound item, so the Tapped event
                // args carry that item as their Parameter without any lookup.
                TapGestureRecognizer tappedEvent = new TapGestureRecognizer();
                tappedEvent.Tapped += BroadcasterSpecificLanguageList_Tapped;
                tappedEvent.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                Frame frame = new Frame
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    HasShadow = false,
                    GestureRecognizers = {
                            tappedEvent
                    }
                };

                // Two star columns split the width 2:5, so the badge gets 2/7 and the details get
                // 5/7. For example, 350 units of width (ignoring padding) gives 100 and 250.
                Grid gridSubscribedLanguage = new Grid();
                gridSubscribedLanguage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                gridSubscribedLanguage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

                // The AbsoluteLayout bounds (0,0,1,1) with AbsoluteLayoutFlags.All are
                // proportional and fill the whole layout. The channel stack later gets the same
                // bounds, so the two overlap and the text draws over the image because it is added
                // after it.
                Image cardBackground = new Image { Source = "card_bg.png", Aspect = Aspect.AspectFit };
                AbsoluteLayout.SetLayoutBounds(cardBackground, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(cardBackground, AbsoluteLayoutFlags.All);

                Label labelChannelCount = new Label
                {
                    TextColor = new Color(1, 1, 1, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 26,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The count is taken from the item's AddonChannelCount; with no such property the
                // large label stays empty.
                labelChannelCount.SetBinding(Label.TextProperty, new Binding("AddonChannelCount"));

                Label labelChannels = new Label
                {
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_Channels" }).ProvideValue(null),
                    TextColor = new Color(1, 1, 1, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                StackLayout stackLayoutChannels = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                            labelChannelCount,
                            labelChannels
                    }
                };
                AbsoluteLayout.SetLayoutBounds(stackLayoutChannels, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(stackLayoutChannels, AbsoluteLayoutFlags.All);

                // This rounded frame holds the overlapped background and count, and it becomes
                // column 0 of the outer grid.
                Frame frameSubscriptionDetails = new Frame
                {
                    CornerRadius = 11,
                    Padding = new Thickness(3),
                    Margin = new Thickness(5),
                    HasShadow = false,
                    Content = new AbsoluteLayout
                    {
                        Children = {
                                cardBackground,
                                stackLayoutChannels
                            }
                    }
                };
                // Grid.Column is an attached property set before the frame is added, and the grid
                // reads it when the child is placed.
                Grid.SetColumn(frameSubscriptionDetails, 0);

                // Both rows size to their content. Row 0 holds the name and buttons, and row 1
                // holds price and validity.
                Grid gridSubscription = new Grid
                {
                    RowDefinitions =
                            {
                                new RowDefinition {Height = GridLength.Auto},
                                new RowDefinition {Height = GridLength.Auto}
                            },
                    RowSpacing = 10,
                    ColumnSpacing = 4
                };
                Grid.SetColumn(gridSubscription, 1);

                StackLayout stackLayoutSubscribedPackDetail = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(stackLayoutSubscribedPackDetail, 0);
                // The 25-unit top margin moves the name down inside row 0. StartAndExpand with
                // WordWrap lets a long name take the free width and wrap, while the buttons stay
                // at the end.
                Label subscribedPackName = new Label
                {
                    TextColor = new Color(0.4, 0.4, 0.4, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 13,
                    Margin = new Thickness(0, 25, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.Center
                };
                subscribedPackName.SetBinding(Label.TextProperty, new Binding("PackageName"));
                stackLayoutSubscribedPackDetail.Children.Add(subscribedPackName);

                // Each of the three image buttons below has its visibility bound to its own item
                // flag: IsNotSelected, IsSelected and IsUnSubscribed. These flags are independent,
                // so the item must keep them consistent, or several buttons or none will show at
                // once.
                ImageButton buttonAdd = new ImageButton
                {
                    Source = "bt_add_unselected",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                };
                // Clicked carries no item parameter. A handler can reach the row's item through
                // the sender's BindingContext, which the button inherits from the ViewCell.
                buttonAdd.Clicked += AddButton_Clicked_BroadcasterBouquets;
                buttonAdd.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotSelected"));
                stackLayoutSubscribedPackDetail.Children.Add(buttonAdd);

                ImageButton buttonSelected = new ImageButton
                {
                    Source = "bt_selected.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                };
                // The selected-state button is wired to a separate handler from the add button.
                buttonSelected.Clicked += SelectButton_Clicked_BroadcasterBouquets;
                buttonSelected.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                stackLayoutSubscribedPackDetail.Children.Add(buttonSelected);

                ImageButton buttonUnSubscribe = new ImageButton
                {
                    Source = "ic_unsubscribe.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                };
                // The unsubscribe icon shows only while the item's IsUnSubscribed is true.
                buttonUnSubscribe.Clicked += UnSubscribe_Clicked_BroadcasterBouquets;
                buttonUnSubscribe.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnSubscribed"));
                stackLayoutSubscribedPackDetail.Children.Add(buttonUnSubscribe);

                // Row 1 is a horizontal stack holding one vertical column: the price line on top
                // and the validity line below it.
                StackLayout stackLayoutPackageDetails = new StackLayout() { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(stackLayoutPackageDetails, 1);

                StackLayout stackLayoutPackagePrice = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 5)
                };

                // The price label shows PackageExistPrice as given, between a currency image and
                // the translated extra-tax note.
                Label labelPackagePrice = new Label
                {
                    TextColor = new Color(0.933333, 0.219608, 0.137255, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 16
                };
                labelPackagePrice.SetBinding(Label.TextProperty, new Binding("PackageExistPrice"));

                StackLayout stackLayoutPackageAmount = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                            {
                                new Image
                                {
                                    // This currency image is fixed and is not bound, so every card
                                    // shows the same symbol whatever the item holds.
                                    Source = "india_rupee_currency_symbol_color.png"
                                },
                                labelPackagePrice,
                                new Label
                                {
                                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "GstExtra" }).ProvideValue(null),
                                    TextColor = new Color(0.6, 0.6, 0.6, 1),
                                    FontFamily = "Nunito",
                                    FontAttributes = FontAttributes.None,
                                    FontSize = 10,
                                    VerticalTextAlignment = TextAlignment.End,
                                }
                            }
                };
                stackLayoutPackagePrice.Children.Add(stackLayoutPackageAmount);

                StackLayout stackLayoutPackageValidity = new StackLayout { Orientation = StackOrientation.Horizontal };
                Label labelPackageValidity = new Label
                {
                    TextColor = new Color(0.6, 0.6, 0.6, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10
                };
                // Date and IsValid drive the grey validity text, and the orange label below uses
                // Message and IsExpired. Both labels share one horizontal stack, so when both
                // flags are true the texts appear side by side, and when neither is true the line
                // is empty.
                labelPackageValidity.SetBinding(Label.TextProperty, new Binding("Date"));
                labelPackageValidity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValid"));
                stackLayoutPackageValidity.Children.Add(labelPackageValidity);

                Label labelPackageExpire = new Label
                {
                    TextColor = new Color(0.945098, 0.380392, 0.133333, 1),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10
                };
                labelPackageExpire.SetBinding(Label.TextProperty, new Binding("Message"));
                labelPackageExpire.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpired"));
                stackLayoutPackageValidity.Children.Add(labelPackageExpire);

                stackLayoutPackagePrice.Children.Add(stackLayoutPackageValidity);
                stackLayoutPackageDetails.Children.Add(stackLayoutPackagePrice);

                // The two stacks are placed by the Grid.Row values set earlier, so the order of
                // these Add calls does not change which row each one lands in.
                gridSubscription.Children.Add(stackLayoutSubscribedPackDetail);
                gridSubscription.Children.Add(stackLayoutPackageDetails);

                gridSubscribedLanguage.Children.Add(frameSubscriptionDetails);
                gridSubscribedLanguage.Children.Add(gridSubscription);

                // The tap recognizer sits on this outer frame, so taps on the badge or the text
                // reach it; the three buttons fire their own Clicked handlers.
                frame.Content = gridSubscribedLanguage;
                // A list's DataTemplate factory has to return a Cell, so the frame is wrapped in a
                // ViewCell, whose BindingContext becomes the item that every binding above reads.
                return new ViewCell { View = frame };
            });
        }
    }
}
