/*
 * Builds one list row that compares a single language across two packages, all as code rather than
 * XAML. Every value is a path binding resolved against the row's BindingContext. A tinted header
 * shows the language name and a plus or minus button, and the button clicks go to the page's
 * PlusButton_Clicked and MinusButton_Clicked handlers. Below the header, two equal columns show
 * each package's count and, while the item is selected, that package's channel list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talvitec.ViewModel;
using Talvitec.Model;
using Talvitec.Service;

using Rg.Plugins.Popup.Extensions;

namespace Talvitec.ComparePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComparePage : ContentPage
    {
        /// <summary>
        /// Each call builds a fresh view tree, so no control is shared between cells. Nothing binds
        /// until the returned cell receives a BindingContext.
        /// </summary>
        private ViewCell CreateLanguageCompareCell()
        {
            var languageGrid = new Grid
            {
                Margin = new Thickness(0)
            };
            // Two star columns split the width evenly: column 0 is package 1 and column 1 is
            // package 2.
            languageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            languageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The three auto rows are the header, the counts and the channel lists, each sized to
            // its content.
            languageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            languageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var headerGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#EAF8FF"),
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetRow(headerGrid, 0);
            // The span lets the header stretch across both package columns.
            Grid.SetColumnSpan(headerGrid, 2);

            // The label and both buttons sit in the header grid's single cell and overlap.
            // CenterAndExpand keeps the name centred, while End pushes the buttons to the right
            // edge.
            var languageLabel = new Label
            {
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            languageLabel.SetBinding(Label.TextProperty, "LanguageName");
            headerGrid.Children.Add(languageLabel);

            var plusBtn = new ImageButton
            {
                Source = "ic_plus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0)
            };
            plusBtn.Clicked += PlusButton_Clicked;
            // The plus button shows on IsNotSelected and the minus button on IsSelected. If both
            // flags were true, the two icons would draw on top of each other in the same spot.
            plusBtn.SetBinding(VisualElement.IsVisibleProperty, "IsNotSelected");
            // The "." path makes the parameter the whole bound item, so a click handler can read
            // the row's data from the button.
            plusBtn.SetBinding(ImageButton.CommandParameterProperty, ".");
            headerGrid.Children.Add(plusBtn);

            var minusBtn = new ImageButton
            {
                Source = "ic_minus.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0)
            };
            minusBtn.Clicked += MinusButton_Clicked;
            minusBtn.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
            minusBtn.SetBinding(ImageButton.CommandParameterProperty, ".");
            headerGrid.Children.Add(minusBtn);

            languageGrid.Children.Add(headerGrid);

            var package1Count = new Label
            {
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            package1Count.SetBinding(Label.TextProperty, "Package1Count");
            // Each count label is wrapped in a shadowless Frame, so the frame's default padding
            // surrounds the number.
            var package1Frame = new Frame
            {
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Content = package1Count
            };
            Grid.SetColumn(package1Frame, 0);
            Grid.SetRow(package1Frame, 1);
            languageGrid.Children.Add(package1Frame);

            var package2Count = new Label
            {
                TextColor = Color.FromHex("#666666"),
                FontFamily = "Nunito",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            package2Count.SetBinding(Label.TextProperty, "Package2Count");
            var package2Frame = new Frame
            {
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Content = package2Count
            };
            Grid.SetColumn(package2Frame, 1);
            Grid.SetRow(package2Frame, 1);
            languageGrid.Children.Add(package2Frame);

            var channels1Grid = new Grid();
            Grid.SetColumn(channels1Grid, 0);
            Grid.SetRow(channels1Grid, 2);
            // The channel grids follow IsSelected, so this row only grows to show channels while
            // the minus button is visible.
            channels1Grid.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            // With Wrap set, channel items flow left to right and break onto new lines when the
            // column width runs out. SpaceEvenly spreads the spare space on each line.
            var channels1Layout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceEvenly,
                AlignItems = FlexAlignItems.Start,
                AlignContent = FlexAlignContent.Start
            };
            channels1Layout.SetBinding(BindableLayout.ItemsSourceProperty, "Channels1");
            // BindableLayout creates one view per element of Channels1 through
            // CreateChannel1ItemView. The list is rebuilt when the bound collection changes, if
            // that collection raises change notifications.
            BindableLayout.SetItemTemplate(channels1Layout, new DataTemplate(CreateChannel1ItemView));
            channels1Grid.Children.Add(channels1Layout);
            languageGrid.Children.Add(channels1Grid);

            var channels2Grid = new Grid();
            Grid.SetColumn(channels2Grid, 1);
            Grid.SetRow(channels2Grid, 2);
            channels2Grid.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var channels2Layout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceEvenly,
                AlignItems = FlexAlignItems.Center,
                AlignContent = FlexAlignContent.Start
            };
            channels2Layout.SetBinding(BindableLayout.ItemsSourceProperty, "Channels2");
            BindableLayout.SetItemTemplate(channels2Layout, new DataTemplate(CreateChannel2ItemView));
            channels2Grid.Children.Add(channels2Layout);
            languageGrid.Children.Add(channels2Grid);

            // The whole grid is returned as the cell's single view, ready to be used as a list
            // item.
            return new ViewCell
            {
                View = languageGrid
            };
        }
    }
}
