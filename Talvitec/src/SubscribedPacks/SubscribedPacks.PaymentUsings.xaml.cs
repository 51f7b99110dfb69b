using Rg.Plugins.Popup.Extensions;
using Talvitec.Payment;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribedPacks : ContentPage
    {
    }
}
