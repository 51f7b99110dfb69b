/*
 * Builds, in code, the two item templates this page uses: one for the genre tab strip shown by
 * StackLayWidth and one for the channel tiles placed in ChannelFlexLAyout. Each template is a
 * factory delegate, so every bound item gets its own fresh set of views, bound to that item's
 * genreName, IsSelected and IsNotSelected, or to its ImageUrl and ChannelName. Taps on a genre tab
 * go to GenreSelected with the tapped item as the parameter. Whether a tab looks selected comes
 * only from the item's IsSelected and IsNotSelected values; the template keeps no selection state
 * of its own.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Resource;
using Rg.Plugins.Popup.Extensions;
using Talvitec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Layouts;
using CollectionView = Xamarin.Forms.CollectionView;

namespace Talvitec.Views.Package.PackageDetailAnimationPage
{
    public partial class PackageDetailAnimationPage : ContentPage
    {
        /// <summary>
        /// Only assigns templates and loads no data; items bound to StackLayWidth and
        /// ChannelFlexLAyout are drawn with these views.
        /// </summary>
        private void SetGenreAndChannelTemplates()
        {
            StackLayWidth.ItemTemplate = new DataTemplate(() =>
            {
                RepeatableStack repeatableStack = new RepeatableStack();

                repeatableStack.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Binding CommandParameter to "." passes the whole bound item, so GenreSelected
                // can read from the Tapped event arguments' Parameter which genre was tapped.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The factory runs once per item, so each created tab gets its own recognizer and
                // its own subscription to GenreSelected.
                tapGestureRecognizer.Tapped += GenreSelected;
                repeatableStack.GestureRecognizers.Add(tapGestureRecognizer);

                StackLayout outerStackLayout = new StackLayout();

                // A minimum width of 100 keeps short genre names from making narrow tabs, and the
                // right margin of 10 spaces each tab from the next.
                outerStackLayout.SetValue(StackLayout.MinimumWidthRequestProperty, 100.0);
                outerStackLayout.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(1, 0, 10, 0));

                // Two copies of the same tab follow, and only the copy whose bound flag is true is
                // shown. IsSelected and IsNotSelected must therefore stay opposite on the item, or
                // both copies or neither will appear.
                StackLayout innerStackLayout1 = new StackLayout();

                innerStackLayout1.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                innerStackLayout1.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.Center);
                innerStackLayout1.SetBinding(Xamarin.Forms.View.IsVisibleProperty, "IsSelected");

                Label label1 = new Label();

                label1.SetBinding(Label.TextProperty, "genreName");
                label1.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.Center);
                label1.SetValue(Label.TextColorProperty, Color.FromHex("#ee3823"));
                label1.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0, 0));

                innerStackLayout1.Children.Add(label1);

                BoxView boxView1 = new BoxView();

                // In the selected copy, the red label sits above a red bar 3 units high that marks
                // the active tab.
                boxView1.SetValue(Xamarin.Forms.VisualElement.BackgroundColorProperty, Color.FromHex("#ee3823"));
                boxView1.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 3.0);
                boxView1.SetValue(Xamarin.Forms.BoxView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));

                innerStackLayout1.Children.Add(boxView1);
                outerStackLayout.Children.Add(innerStackLayout1);

                StackLayout innerStackLayout2 = new StackLayout();

                innerStackLayout2.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                innerStackLayout2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.Center);
                // The unselected copy binds the opposite flag and uses grey text for the same
                // genreName.
                innerStackLayout2.SetBinding(Xamarin.Forms.View.IsVisibleProperty, "IsNotSelected");

                Label label2 = new Label();

                label2.SetBinding(Label.TextProperty, "genreName");
                label2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.Center);
                label2.SetValue(Label.TextColorProperty, Color.FromHex("#b9b9b9"));
                label2.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0, 0));

                innerStackLayout2.Children.Add(label2);

                BoxView boxView2 = new BoxView();

                // The white bar has the same 3-unit height as the red one, so switching between
                // the copies does not change the tab's height.
                boxView2.SetValue(Xamarin.Forms.VisualElement.BackgroundColorProperty, Color.FromHex("#ffffff"));
                boxView2.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 3.0);
                boxView2.SetValue(Xamarin.Forms.BoxView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));

                innerStackLayout2.Children.Add(boxView2);
                outerStackLayout.Children.Add(innerStackLayout2);
                repeatableStack.Children.Add(outerStackLayout);
                return repeatableStack;
            });
            // Channel tiles go through BindableLayout, so the flex layout creates one tile for
            // each item in its ItemsSource.
            BindableLayout.SetItemTemplate(ChannelFlexLAyout, new DataTemplate(() =>
            {
                Frame frame = new Frame();

                frame.SetValue(Frame.HasShadowProperty, true);
                // Each tile is fixed at 50 wide and 90 high. With padding 5 on every side, the
                // content gets about 40 units of width and 80 of height.
                frame.SetValue(VisualElement.WidthRequestProperty, 50.0);
                frame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(5));
                frame.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(5));
                frame.SetValue(VisualElement.HeightRequestProperty, 90.0);

                StackLayout stackLayout = new StackLayout();

                stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                stackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0));
                stackLayout.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                stackLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

                Image image = new Image();

                image.SetBinding(Image.SourceProperty, new Binding("ImageUrl"));
                // AspectFill at a fixed height of 40 scales the logo to cover the whole area and
                // crops what overflows, so logos of different shapes take up equal space.
                image.SetValue(Image.AspectProperty, Aspect.AspectFill);
                image.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                image.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
                image.SetValue(VisualElement.HeightRequestProperty, 40.0);
                stackLayout.Children.Add(image);

                Label label = new Label();

                label.SetBinding(Label.TextProperty, new Binding("ChannelName"));
                label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // Long channel names wrap at word boundaries, up to three lines, in the space left
                // under the image.
                label.SetValue(Label.MaxLinesProperty, 3);
                label.SetValue(Label.TextColorProperty, Color.FromHex("#999"));
                // These converters parse the same strings XAML would: a font size of 10, no font
                // attributes, and text centred on both axes.
                label.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("10") );
                label.SetValue(Label.FontFamilyProperty, "Nunito");
                label.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("None"));
                label.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                label.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                label.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                stackLayout.Children.Add(label);

                // The stack becomes the frame's single child, and the frame is the root view of
                // each tile.
                frame.SetValue(ContentView.ContentProperty, stackLayout);
                return frame;
            }));
        }
    }
}
