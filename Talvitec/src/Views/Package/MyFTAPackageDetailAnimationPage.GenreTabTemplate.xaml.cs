/*
 * Builds the item template for the package detail page's genre tab strip, where each genre becomes
 * a tappable cell with a highlighted style and a greyed style. Both styles sit in one container
 * and are bound to the item's IsSelected and IsNotSelected properties, so the item's state alone
 * decides which one shows. Taps go to GenreSelected with the bound item as the command parameter.
 */
using AiForms.Layouts;
using Rg.Plugins.Popup.Services;
using Talvitec.Model;
using Talvitec.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Package
{
    public partial class MyFTAPackageDetailAnimationPage : ContentPage
    {
        /// <summary>
        /// Expression-bodied, so every read of this property builds a new DataTemplate rather than
        /// returning a cached one.
        /// </summary>
        private DataTemplate GenreItemTemplate => new DataTemplate(() =>
        {
            var genreStack = new RepeatableStack { Orientation = StackOrientation.Horizontal };

            var genreTap = new TapGestureRecognizer();
            genreTap.Tapped += GenreSelected;
            // Binding the parameter to "." passes the whole genre item, not one of its fields, to
            // the tap handler.
            genreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            genreStack.GestureRecognizers.Add(genreTap);

            var selectedGenreName = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#EE3823"),
                Margin = new Thickness(0, 0)
            };
            selectedGenreName.SetBinding(Label.TextProperty, "genreName");

            var selectedGenreLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    selectedGenreName,
                    new BoxView
                    {
                        BackgroundColor = Color.FromHex("#EE3823"),
                        HeightRequest = 3,
                        CornerRadius = new CornerRadius(5)
                    }
                }
            };
            // The unselected layout binds to the separate IsNotSelected property, so the two
            // values must stay opposite for exactly one style to show.
            selectedGenreLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var unselectedGenreName = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#B9B9B9"),
                Margin = new Thickness(0, 0)
            };
            unselectedGenreName.SetBinding(Label.TextProperty, "genreName");

            // The white bar has the same 3-unit height as the red underline, so toggling selection
            // keeps the cell height unchanged.
            var unselectedGenreLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    unselectedGenreName,
                    new BoxView
                    {
                        BackgroundColor = Color.White,
                        HeightRequest = 3,
                        CornerRadius = new CornerRadius(5)
                    }
                }
            };
            unselectedGenreLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotSelected");

            // A minimum width of 100 and a 10-unit right margin space the genres apart in the
            // horizontal strip.
            genreStack.Children.Add(new StackLayout
            {
                MinimumWidthRequest = 100,
                Margin = new Thickness(1, 0, 10, 0),
                Children = { selectedGenreLayout, unselectedGenreLayout }
            });

            return genreStack;
        });
    }
}
