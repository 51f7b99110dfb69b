/*
 * Builds, in code, the row template for the page's cart list: each row is a ViewCell whose Frame
 * holds a three-column grid with a delete icon, the package name and month with an edit button,
 * and the price with a GST note. Labels bind to the row item's PackageName, Month, Price and
 * GstExtraLabel. The delete and edit controls take their visibility from IsDeleteDisabled and
 * IsEditDisabled through BooleanConverter, and they raise the page's DeleteButton_Clicked and
 * EditdButton_Clicked handlers.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Talvitec.Common;
using Talvitec.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Shoppingcart
{
	public partial class Cart : ContentPage
	{
		#region Templates
		private DataTemplate CreateCartItemTemplate()
		{
			// The factory runs once for each cell the list creates, so every row gets its own
			// controls and its own handler subscriptions.
			return new DataTemplate(() =>
			{
				var deleteImage = new Image
				{
					Source = "delete.png"
				};
				deleteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDeleteDisabled", converter: new BooleanConverter()));

				var deleteLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				// The tap is attached to the wrapping layout rather than the image, so the
				// layout's bounds form the touch area.
				var deleteTap = new TapGestureRecognizer();
				// The sender passed to the handler inherits the row's BindingContext, which is how
				// one shared page handler can tell rows apart.
				deleteTap.Tapped += DeleteButton_Clicked;
				deleteLayout.GestureRecognizers.Add(deleteTap);
				deleteLayout.Children.Add(deleteImage);

				var deleteColumn = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start
				};
				deleteColumn.Children.Add(deleteLayout);
				// Column 0 is Auto-sized, so it is only as wide as the delete icon.
				Grid.SetColumn(deleteColumn, 0);

				var packageNameLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 14,
					FontFamily = "Nunito",
					LineBreakMode = LineBreakMode.CharacterWrap
				};
				packageNameLabel.SetBinding(Label.TextProperty, "PackageName");

				var packageNameLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				packageNameLayout.Children.Add(packageNameLabel);

				var monthLabel = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					TextColor = Color.FromHex("#666666"),
					FontSize = 12,
					FontFamily = "Nunito",
					LineBreakMode = LineBreakMode.CharacterWrap
				};
				monthLabel.SetBinding(Label.TextProperty, "Month");

				var editButton = new ImageButton
				{
					BackgroundColor = Color.White,
					Source = "edit.png"
				};
				// Visibility is bound through the converter rather than directly, so the shown
				// state follows whatever BooleanConverter returns for IsEditDisabled.
				editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditDisabled", converter: new BooleanConverter()));
				editButton.Clicked += EditdButton_Clicked;

				var monthLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};
				monthLayout.Children.Add(monthLabel);
				monthLayout.Children.Add(editButton);

				var detailsColumn = new StackLayout
				{
					Margin = new Thickness(20, 0, 0, 0),
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				detailsColumn.Children.Add(packageNameLayout);
				detailsColumn.Children.Add(monthLayout);
				// Column 1 is the Star column, so the name and month take all width left after the
				// two Auto columns and wrap by character when the text is long.
				Grid.SetColumn(detailsColumn, 1);

				var rupeeImage = new Image
				{
					Source = "india_rupee_currency_symbol_pink.png"
				};

				var priceLabel = new Label
				{
					TextColor = Color.FromHex("#EE3823"),
					FontSize = 16,
					FontFamily = "Nunito",
					LineBreakMode = LineBreakMode.CharacterWrap
				};
				priceLabel.SetBinding(Label.TextProperty, "Price");

				// EndAndExpand pushes the rupee symbol and amount to the right edge of the price
				// column.
				var priceLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Orientation = StackOrientation.Horizontal
				};
				priceLayout.Children.Add(rupeeImage);
				priceLayout.Children.Add(priceLabel);

				var gstLabel = new Label
				{
					HorizontalOptions = LayoutOptions.End,
					TextColor = Color.FromHex("#999999"),
					FontSize = 10,
					FontFamily = "Nunito",
					LineBreakMode = LineBreakMode.CharacterWrap
				};
				gstLabel.SetBinding(Label.TextProperty, "GstExtraLabel");

				var priceDetailsLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				priceDetailsLayout.Children.Add(priceLayout);
				priceDetailsLayout.Children.Add(gstLabel);

				var priceColumn = new StackLayout
				{
					Margin = new Thickness(0, 0, 0, 0),
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				};
				priceColumn.Children.Add(priceDetailsLayout);
				Grid.SetColumn(priceColumn, 2);

				// The Auto, Star, Auto widths keep the delete and price columns at their content
				// size. For example, on a 360-unit row with a 24-unit icon and a 70-unit price,
				// about 266 units are left for the details, less spacing.
				var itemGrid = new Grid();
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				itemGrid.Children.Add(deleteColumn);
				itemGrid.Children.Add(detailsColumn);
				itemGrid.Children.Add(priceColumn);
				// The item grid sits in row 0 of the outer grid.
				Grid.SetRow(itemGrid, 0);

				var outerGrid = new Grid();
				outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				outerGrid.Children.Add(itemGrid);

				var frame = new Frame
				{
					HasShadow = false,
					VerticalOptions = LayoutOptions.EndAndExpand,
					Content = outerGrid
				};

				return new ViewCell
				{
					View = frame
				};
			});
		}
		#endregion
	}
}
