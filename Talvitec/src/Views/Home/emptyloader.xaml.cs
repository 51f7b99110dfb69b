/*
 * Code-behind for a Xamarin.Forms page that only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class emptyloader : ContentPage
	{
		public emptyloader()
		{
			InitializeComponent();
		}
	}
}
