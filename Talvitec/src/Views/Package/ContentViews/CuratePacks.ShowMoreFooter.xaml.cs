/*
 * Builds a right-aligned horizontal row of a small arrow image followed by a red "Show more"
 * button on a transparent background, with the button's clicks sent to Button_Clicked.
 */
using Rg.Plugins.Popup.Extensions;
using Talvitec.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package.ContentViews
{
    public partial class CuratePacks : ContentView
    {
        /// <summary>
        /// Builds the "Show more" row used inside the package list template.
        /// </summary>
        private View CreateShowMoreView()
        {
            // EndAndExpand pushes the row to the trailing edge of the space its parent gives it.
            var showMoreLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var arrowImage = new Image
            {
                Source = "ic_rightarrow.png",
                WidthRequest = 10,
                HeightRequest = 10
            };
            // The arrow is added first, so it sits to the left of the button text.
            showMoreLayout.Children.Add(arrowImage);

            var showMoreButton = new Button
            {
                Text = "Show more",
                FontSize = 10,
                TextColor = Color.FromHex("#EE3823"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 75
            };
            // Every row built here subscribes the same handler, which receives the clicked button
            // as sender.
            showMoreButton.Clicked += Button_Clicked;
            showMoreLayout.Children.Add(showMoreButton);

            return showMoreLayout;
        }
    }
}
