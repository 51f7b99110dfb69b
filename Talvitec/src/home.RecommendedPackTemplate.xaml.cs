/*
 * Builds in code the view for one recommended-pack item: an outer frame holds a red frame, whose
 * white grid shows the pack's name, its channel count and its monthly rate. Label text is bound to
 * the item's data, so the returned view must be used where each item's data becomes its binding
 * context, as in a data template. Tapping the red frame sends the whole item to the page's
 * RecommendedPacks_Tapped handler.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Talvitec.Login;
using Talvitec.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec
{
    public partial class home : ContentPage
    {
        private sealed partial class bl
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because the tap handler is taken from it;
            /// a null root throws when the handler is attached.
            /// </summary>
            internal home root;
            internal object LoadDataTemplate()
            {
                var mainFrame = new Frame { CornerRadius = 0, Margin = new Thickness(5), Padding = new Thickness(0) };
                var channelStack = new Frame { BackgroundColor = new Color(.9333, .2196, .1373, 1), CornerRadius = 0, Margin = new Thickness(0), Padding = new Thickness(0) };

                var tap = new TapGestureRecognizer();
                tap.Tapped += root.RecommendedPacks_Tapped;
                // The "." path makes the command parameter the bound item itself, so the handler
                // gets the whole pack object rather than one of its properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                channelStack.GestureRecognizers.Add(tap);
                // The 5-unit left margin lets the red background of channelStack show as a strip
                // down the left edge, since that frame has no padding.
                var img_inside = new Grid { Margin = new Thickness(5, 0, 0, 0), BackgroundColor = new Color(1, 1, 1, 1), Padding = new Thickness(5) };
                // Three auto rows, each sized to its content, hold the title, the channel count
                // and the price row, in that order.
                img_inside.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
                img_inside.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
                img_inside.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });

                var txt_title = new Label { FontSize = 14, TextColor = new Color(.9333, .2196, .1373, 1), FontFamily = "Nunito", Margin = new Thickness(5, 0, 0, 0) };
                // Binding paths are looked up on the item at run time; if a property name is wrong
                // or missing, the label stays empty and no error is thrown.
                txt_title.SetBinding(Label.TextProperty, "packageName");
                txt_title.SetValue(Grid.RowProperty, 0);
                img_inside.Children.Add(txt_title);

                var txt_channelCount = new Label { FontSize = 14, TextColor = new Color(.2, .2, .2, 1), FontFamily = "Nunito", Margin = new Thickness(5, 0, 0, 0) };
                txt_channelCount.SetBinding(Label.TextProperty, "ChannelsCount");
                txt_channelCount.SetValue(Grid.RowProperty, 1);
                img_inside.Children.Add(txt_channelCount);

                var stack_month = new Grid();
                stack_month.SetValue(Grid.RowProperty, 2);
                // Three auto columns keep the rupee symbol, the rate and the month text side by
                // side, each at its natural width.
                stack_month.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
                stack_month.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
                stack_month.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });

                var rupee = new Image { Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("india_rupee_currency_symbol.png"), WidthRequest = 8, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(5, 0, 0, 0) };
                rupee.SetValue(Grid.ColumnProperty, 0);
                var txt_rate = new Label { FontSize = 12, TextColor = new Color(.4, .4, .4, 1), FontFamily = "Nunito", VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
                txt_rate.SetBinding(Label.TextProperty, "Pack_rate");
                txt_rate.SetValue(Grid.ColumnProperty, 1);
                // The month text is translated once, while the view is built, and is not bound to
                // the item, so it is the same for every pack.
                var txt_month = new Label { Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_monthHome" }).ProvideValue(null), FontSize = 10, TextColor = new Color(.6, .6, .6, 1), FontFamily = "Nunito", VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
                txt_month.SetValue(Grid.ColumnProperty, 2);
                stack_month.Children.Add(rupee);
                stack_month.Children.Add(txt_rate);
                stack_month.Children.Add(txt_month);
                img_inside.Children.Add(stack_month);

                channelStack.Content = img_inside;
                // The outer frame's 5-unit margin makes the gap between neighbouring items.
                mainFrame.Content = channelStack;
                return mainFrame;
            }
        }
    }
}
