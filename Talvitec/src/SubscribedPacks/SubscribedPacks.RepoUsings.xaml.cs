#pragma warning disable
using Talvitec.Abstraction;
using Talvitec.Assemblers;
using Talvitec.Models.Common;
using Talvitec.Models.Common.Dashboard;
using Talvitec.Models.Common.DataModels;
using Talvitec.Repo;
using Talvitec.Repo.PackageRepo;
using Talvitec.SubscribedPacks;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribedPacks : ContentPage
    {
    }
}
