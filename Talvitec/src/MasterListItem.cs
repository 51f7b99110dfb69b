using Xamarin.Forms;

namespace Talvitec.UI
{
    /// <summary>
    /// Drawer row: the icon and the title of a PageItem.
    /// </summary>
    public class MasterListItem : ViewCell
    {
        /// <summary>
        /// Icon and Title are binding paths read from each row's item. An item lacking either
        /// leaves that image or text blank instead of throwing.
        /// </summary>
        public MasterListItem()
        {
            var icon = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, "Icon");

            var title = new Label { TextColor = Color.FromHex("#333333"), FontFamily = "Nunito", FontSize = 16, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "Title");

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 10),
                Spacing = 15,
                Children = { icon, title }
            };
        }
    }
}
