/*
 * Builds in code the data template for one channel card: an image, a name, a default-channel
 * marker and a selection checkbox, stacked inside a shadowed frame. Each card binds to its item's
 * MemoryStreamImageUrl, ChannelName, IsDefaultChannel, IsChannelSelected and IsChannelNotSelected
 * properties. User actions go to the page handlers DefaultCheckBox_Tapped and
 * CheckBox_CheckedChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec;
using System.Net.Http.Headers;
using Talvitec.Model;
using Xamarin.Forms.Internals;
using Talvitec.Common;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvitec.Resource;
using Newtonsoft.Json.Converters;

namespace Talvitec.Views.Package
{
    public partial class MyFTAPackageDetailAnimationPage : ContentPage
    {
        private DataTemplate CreateChannelItemTemplate()
        {
            // The factory runs once for each card the list creates, so every card gets its own
            // controls and handler subscriptions. Its bindings resolve against the item set as
            // that card's BindingContext.
            return new DataTemplate(() =>
            {
                var channelImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 40
                };
                channelImage.SetBinding(Image.SourceProperty, "MemoryStreamImageUrl");

                var channelNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    MaxLines = 3,
                    TextColor = Color.FromHex("#999999"),
                    FontSize = 10,
                    FontFamily = "Nunito",
                    FontAttributes = FontAttributes.None,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                channelNameLabel.SetBinding(Label.TextProperty, "ChannelName");

                var defaultChannelLayout = new AbsoluteLayout
                {
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End
                };
                // The whole default area, its checkbox and its overlay all show only when
                // IsDefaultChannel is true.
                defaultChannelLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDefaultChannel");

                // Always checked and disabled, so the default channel shows as selected and cannot
                // be unticked here.
                var defaultCheckBox = new CheckBox
                {
                    HeightRequest = 20,
                    Color = Color.FromHex("#999999"),
                    IsChecked = true,
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };
                defaultCheckBox.SetBinding(VisualElement.IsVisibleProperty, "IsDefaultChannel");
                defaultChannelLayout.Children.Add(defaultCheckBox);

                // Transparent box added after the checkbox, so the AbsoluteLayout draws it on top.
                // It gives the disabled checkbox a tappable surface.
                var defaultCheckBoxOverlay = new BoxView
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    BackgroundColor = Color.Transparent
                };
                defaultCheckBoxOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsDefaultChannel");
                var defaultCheckBoxTap = new TapGestureRecognizer();
                // Raised with the BoxView as sender, whose BindingContext is the tapped card's
                // item.
                defaultCheckBoxTap.Tapped += DefaultCheckBox_Tapped;
                defaultCheckBoxOverlay.GestureRecognizers.Add(defaultCheckBoxTap);
                defaultChannelLayout.Children.Add(defaultCheckBoxOverlay);

                var channelCheckBox = new CheckBox
                {
                    HeightRequest = 20,
                    Color = Color.FromHex("#EE3823"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };
                // IsChecked tracks IsChannelSelected. Visibility uses the separate
                // IsChannelNotSelected flag, so the box is hidden whenever that flag is false,
                // whatever its checked state.
                channelCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsChannelSelected");
                channelCheckBox.SetBinding(VisualElement.IsVisibleProperty, "IsChannelNotSelected");
                // CheckedChanged fires on every change of IsChecked, including values pushed by
                // the binding when a card is bound, not only on user taps.
                channelCheckBox.CheckedChanged += CheckBox_CheckedChanged;

                var cardLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Children stack top to bottom in this order: image, name, default area, selection
                // checkbox.
                cardLayout.Children.Add(channelImage);
                cardLayout.Children.Add(channelNameLabel);
                cardLayout.Children.Add(defaultChannelLayout);
                cardLayout.Children.Add(channelCheckBox);

                // The fixed 50 by 130 size keeps every card the same size; long names wrap to at
                // most three lines.
                return new Frame
                {
                    HasShadow = true,
                    WidthRequest = 50,
                    Padding = new Thickness(5),
                    Margin = new Thickness(5),
                    HeightRequest = 130,
                    Content = cardLayout
                };
            });
        }
    }
}
