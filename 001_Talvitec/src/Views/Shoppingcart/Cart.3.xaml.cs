using Talvitec.Common;
using Newtonsoft.Json;
using Talvitec.Model;
using Talvitec.Resource;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Talvitec.Views.Shoppingcart
{
    public partial class Cart : ContentPage
    {
    }
}
