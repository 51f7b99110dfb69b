/*
 * Builds, in code, the visual tree for one row of a pack list: a ViewCell whose frame is split
 * into a narrow card showing the channel count over a background image and a wider grid holding
 * the name, price, GST note, compare controls and add/renew/delete action images. Every shown
 * value comes from bindings against the row item, and most visibility is switched by boolean
 * properties on that item, some in pairs where one side goes through a converter found in
 * resources. Taps are wired to handler methods on the owning CuratePacks held in root, which must
 * be set before LoadDataTemplate runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Talvitec.Resource;

namespace Talvitec.Views.Package.ContentViews
{
    public partial class CuratePacks
    {
        private sealed partial class tc
        {
            /// <summary>
            /// Owning page whose handler methods and Resources the template uses; LoadDataTemplate
            /// dereferences it at once, so a null here throws a NullReferenceException.
            /// </summary>
            internal CuratePacks root;
            /// <summary>
            /// Each call creates a fresh ViewCell with its own controls, handlers and name scope,
            /// so rows share no view objects and all bindings resolve against whatever
            /// BindingContext the cell is given.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell viewCell = new ViewCell();
                // A scope per cell lets every row register the same names without clashing;
                // registering one name twice within a single scope throws.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                // Looked up once per cell. It can be null, and then each Binding that uses it
                // passes the raw property value through unchanged.
                IValueConverter converter = FindConverter();

                TapGestureRecognizer packtap = new TapGestureRecognizer();
                // This recognizer gets no CommandParameter, so the handler receives no row item
                // through the tap arguments.
                packtap.Tapped += root.PackagesTapGestureRecognizer;

                Image packdetail = new Image
                {
                    Source = "card_bg.png",
                    Aspect = Aspect.AspectFit
                };
                // With AbsoluteLayoutFlags.All, every bounds value is proportional. Width and
                // height of 1 fill the parent, and an x of 1 then gives an offset of (parentWidth
                // - childWidth) * 1 = 0, so the image covers the whole card.
                AbsoluteLayout.SetLayoutFlags(packdetail, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(packdetail, new Rectangle(1, 1, 1, 1));

                Label channelcount = new Label
                {
                    TextColor = new Color(1.0, 1.0, 1.0, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 26,
                    HorizontalOptions = LayoutOptions.Center
                };
                channelcount.SetBinding(Label.TextProperty, "ChannelCount");

                Label channeltext = new Label
                {
                    Text = Translate("Label_Channels"),
                    TextColor = new Color(1.0, 1.0, 1.0, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center
                };

                StackLayout channelStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { channelcount, channeltext }
                };
                // Same proportional bounds as the background image, so the stack lies directly on
                // top of it; children added later are drawn above earlier ones.
                AbsoluteLayout.SetLayoutFlags(channelStack, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(channelStack, new Rectangle(1, 1, 1, 1));

                Frame packFrame = new Frame
                {
                    CornerRadius = 15f,
                    Padding = new Thickness(3, 3, 3, 3),
                    Margin = new Thickness(5, 0, 0, 0),
                    HasShadow = false,
                    Content = new AbsoluteLayout
                    {
                        Children = { packdetail, channelStack }
                    }
                };
                // Column 0 is the 1-star column of the outer grid set up below.
                Grid.SetColumn(packFrame, 0);

                Label packname = new Label
                {
                    TextColor = new Color(0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 13,
                    Margin = new Thickness(0, 25, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // Binding paths are property names on the row item; a missing property is not an
                // error, and the label simply stays empty.
                packname.SetBinding(Label.TextProperty, "PackageName");

                Label packprice = new Label
                {
                    TextColor = new Color(0.9333333373069763, 0.21960784494876862, 0.13725490868091583, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 16
                };
                packprice.SetBinding(Label.TextProperty, "Packprice");

                StackLayout priceStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 25, 5, 0),
                    Children =
                    {
                        new Image { Source = "india_rupee_currency_symbol_color.png" },
                        packprice
                    }
                };

                StackLayout nameStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { packname, priceStack }
                };
                // Rows 0 to 2 of detailGrid are all Auto height, so each row is only as tall as
                // its content.
                Grid.SetRow(nameStack, 0);

                Label gstextra = new Label
                {
                    Text = Translate("GstExtra"),
                    TextColor = new Color(0.6000000238418579, 0.6000000238418579, 0.6000000238418579, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10
                };

                Label month = new Label
                {
                    TextColor = new Color(0.6000000238418579, 0.6000000238418579, 0.6000000238418579, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 10
                };
                month.SetBinding(Label.TextProperty, "Month");

                StackLayout gstStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = { gstextra, month }
                };

                Label compareText = new Label
                {
                    Text = Translate("Label_AddCompare"),
                    TextColor = new Color(0.6000000238418579, 0.6000000238418579, 0.6000000238418579, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 12
                };

                TapGestureRecognizer comparetap = new TapGestureRecognizer();
                comparetap.Tapped += root.CompareButton_Clicked;
                // Binding to "." makes the row item itself the CommandParameter, which the Tapped
                // handler then receives as the Parameter of its TappedEventArgs.
                comparetap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                StackLayout compareStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),
                    Children =
                    {
                        new Image { Source = "ic_compare.png" },
                        compareText
                    }
                };
                // This stack and gotoCompareStack read separate properties, IsNotSelected and
                // IsSelected, so whether exactly one of them shows depends on the item keeping
                // both flags consistent.
                compareStack.SetBinding(VisualElement.IsVisibleProperty, "IsNotSelected");
                compareStack.GestureRecognizers.Add(comparetap);

                TapGestureRecognizer gotocomparetap = new TapGestureRecognizer();
                // As with packtap, no CommandParameter is bound here.
                gotocomparetap.Tapped += root.GotoCompareButton_Clicked;

                Image compareHide = new Image
                {
                    Source = "ic_compare_selected.png",
                    StyleId = "CompareHide"
                };
                compareHide.SetBinding(VisualElement.IsVisibleProperty, "CompareHide");
                ((INameScope)nameScope).RegisterName("CompareHide", compareHide);

                Label compareTextHide = new Label
                {
                    Text = "Go to compare",
                    TextColor = new Color(0.9333333373069763, 0.21960784494876862, 0.13725490868091583, 1.0),
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    FontSize = 12,
                    StyleId = "CompareTextHide"
                };
                // Inside gotoCompareStack, the icon and the text each have their own visibility
                // flag on top of the stack's IsSelected.
                compareTextHide.SetBinding(VisualElement.IsVisibleProperty, "CompareTextHide");
                ((INameScope)nameScope).RegisterName("CompareTextHide", compareTextHide);

                StackLayout gotoCompareStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),
                    Children = { compareHide, compareTextHide }
                };
                gotoCompareStack.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                gotoCompareStack.GestureRecognizers.Add(gotocomparetap);

                StackLayout compareRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { gstStack, compareStack, gotoCompareStack }
                };
                Grid.SetRow(compareRow, 1);

                // Add and renew both call RechargeSelectButton_Clicked, and the undo images for
                // each call SubscribeUndoButton_Clicked; the handler has to tell the cases apart
                // from the row item passed as parameter.
                Image selectFrame = CreateActionImage("bt_add.png", LayoutOptions.EndAndExpand, root.RechargeSelectButton_Clicked);
                selectFrame.StyleId = "selectFrame";
                selectFrame.SetBinding(VisualElement.IsVisibleProperty, "IsAdd");
                ((INameScope)nameScope).RegisterName("selectFrame", selectFrame);

                Image undoFrame = CreateActionImage("bt_added.png", LayoutOptions.EndAndExpand, root.SubscribeUndoButton_Clicked);
                undoFrame.StyleId = "undoFrame";
                // The select and undo images both read IsAdd, one directly and one through the
                // converter, so which of the two shows depends on that converter's output; with a
                // null converter both follow IsAdd alike.
                undoFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAdd", converter: converter));
                ((INameScope)nameScope).RegisterName("undoFrame", undoFrame);

                StackLayout addStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 5, 0),
                    Children = { selectFrame, undoFrame }
                };
                // addStack and subscriptionStack both depend on IsInSubscription, one through the
                // converter and one directly, so the converter decides whether the add controls or
                // the subscription controls appear.
                addStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInSubscription", converter: converter));

                Image renewImage = CreateActionImage("bt_renew.png", LayoutOptions.End, root.RechargeSelectButton_Clicked);
                renewImage.SetBinding(VisualElement.IsVisibleProperty, "IsRenew");

                Image renewUndoImage = CreateActionImage("bt_added.png", LayoutOptions.End, root.SubscribeUndoButton_Clicked);
                // Renew and delete each pair a direct IsX binding with a converted one, in the
                // same way as the add and undo images.
                renewUndoImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRenew", converter: converter));

                Image deleteImage = CreateActionImage("bt_delete.png", LayoutOptions.End, root.DeleteButton_Clicked);
                deleteImage.SetBinding(VisualElement.IsVisibleProperty, "IsDelete");

                Image deleteUndoImage = CreateActionImage("bt_deleted.png", LayoutOptions.End, root.UnsubscribeUndoButton_Clicked);
                deleteUndoImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDelete", converter: converter));

                StackLayout subscriptionStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 5, 0),
                    Children =
                    {
                        new Label
                        {
                            // Always visible whenever subscriptionStack is, since it has no
                            // binding of its own.
                            Text = "Active",
                            BackgroundColor = Color.Green,
                            TextColor = Color.White,
                            Padding = new Thickness(5, 2),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.End,
                            Orientation = StackOrientation.Horizontal,
                            Children = { renewImage, renewUndoImage, deleteImage, deleteUndoImage }
                        }
                    }
                };
                subscriptionStack.SetBinding(VisualElement.IsVisibleProperty, "IsInSubscription");

                StackLayout actionRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { addStack, subscriptionStack }
                };
                Grid.SetRow(actionRow, 2);

                // Row spacing 0 keeps the three Auto rows touching; their vertical gaps come only
                // from child margins, such as the 25 top margin on the name and price.
                Grid detailGrid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Children = { nameStack, compareRow, actionRow }
                };
                // Column 1 is the 4-star column. For a row 300 wide, the grid splits the space
                // left after column spacing 1:4, giving about 60 to the card and 240 to these
                // details.
                Grid.SetColumn(detailGrid, 1);

                Frame frame = new Frame
                {
                    Margin = new Thickness(5),
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Padding = new Thickness(0),
                    Content = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                        },
                        Children = { packFrame, detailGrid }
                    }
                };
                // Added to the outer frame, so a tap anywhere in the row that no inner recognizer
                // handles reaches PackagesTapGestureRecognizer.
                frame.GestureRecognizers.Add(packtap);

                viewCell.View = frame;
                return viewCell;
            }

            /// <summary>
            /// Gives every action button the same 45-unit height and zero margin, and attaches a
            /// tap that passes the row item bound as CommandParameter to the given handler. Setting
            /// Source from a string goes through the implicit conversion to an ImageSource.
            /// </summary>
            private static Image CreateActionImage(string source, LayoutOptions horizontalOptions, EventHandler tapped)
            {
                Image image = new Image
                {
                    Source = source,
                    Margin = new Thickness(0),
                    HeightRequest = 45,
                    HorizontalOptions = horizontalOptions
                };
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                // Each call makes its own recognizer, so bindings are per image and per cell.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                image.GestureRecognizers.Add(tap);
                return image;
            }

            private static string Translate(string key)
            {
                // Runs the markup extension from code with a null service provider, so whatever
                // text it produces depends only on the key. The cast throws if ProvideValue
                // returns a non-string.
                return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// Checks the page's own Resources first and falls back to the application's, returning
            /// null when neither holds the key "Converter". The search does not walk other parent
            /// elements.
            /// </summary>
            private IValueConverter FindConverter()
            {
                object value;
                // The null checks skip a dictionary that was never created.
                if (root.Resources != null && root.Resources.TryGetValue("Converter", out value))
                    return (IValueConverter)value;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("Converter", out value))
                    return (IValueConverter)value;
                // Callers pass this null straight into Binding, where no conversion is then
                // applied.
                return null;
            }
        }
    }
}
