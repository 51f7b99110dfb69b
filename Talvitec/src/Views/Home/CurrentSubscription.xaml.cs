/*
 * Drives a subscription page that shows two lists of add-on details with different item templates.
 * The constructor builds the templates, creates the packages and recharge service clients and
 * clears the "IsQuickRecharge" flag. On each appearance the page resets its backing lists, calls
 * GetUserSubscribedPacks and CheckMYFTA, and binds each visible list through setCartBadge. An
 * app-wide "IsEdited" message triggers the same rebinding.
 */
using Rg.Plugins.Popup.Extensions;
using Talvitec.Model;
using Talvitec.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentSubscription : ContentPage
    {
        private readonly PackagesAPIServices _packagesAPIService;
        private readonly RechargeAPIServices _rechargeAPIService;
        /// <summary>
        /// Backing data for the page; replaced with new empty lists in the constructor and on every
        /// appearance.
        /// </summary>
        private List<ByMonthDetails> basepackCycle;
        private List<AddOnDetail> ActiveList;
        private List<AddOnDetail> InactiveList;

        /// <summary>
        /// Looks up strings under the base name "Talvitec.Resource.Resources" in the assembly that
        /// defines Resource.Resources.
        /// </summary>
        System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", typeof(Resource.Resources).GetTypeInfo().Assembly);
        AddOnDetailsListDto addOnDetailsList = new AddOnDetailsListDto();
        public ObservableCollection<AddOnDetail> TalvitecBouqsList = new ObservableCollection<AddOnDetail>();
        public ObservableCollection<AddOnDetail> BroadcasterBouqsList = new ObservableCollection<AddOnDetail>();
        public ObservableCollection<ChannelDetail> AlacarteList = new ObservableCollection<ChannelDetail>();
        public ObservableCollection<TalvitecBouquetsDto> TalvitecCuratedList = new ObservableCollection<TalvitecBouquetsDto>();

        bool IsInBusyState = false;


        public CurrentSubscription()
        {
            InitializeComponent();
            // Activelist (the control) is not the ActiveList field; each list control gets its own
            // template.
            Activelist.ItemTemplate = new DataTemplate(CreatePackageCell);
            Inactivelist.ItemTemplate = CreatePackageItemTemplate();
            _packagesAPIService = new PackagesAPIServices(); 
            _rechargeAPIService = new RechargeAPIServices();
            ActiveList = new List<AddOnDetail>();
            InactiveList = new List<AddOnDetail>();
            basepackCycle = new List<ByMonthDetails>();

            // Only the exact value "true" is reset; a missing key returns the "" default, so
            // nothing is written.
            if (Preferences.Get("IsQuickRecharge", "") == "true")
            {
                Preferences.Set("IsQuickRecharge", "false");
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ActiveList = new List<AddOnDetail>();
            InactiveList = new List<AddOnDetail>();
            basepackCycle = new List<ByMonthDetails>();
            GetUserSubscribedPacks();
            CheckMYFTA();
            // Unsubscribing first means repeated appearances leave one "IsEdited" handler, not one
            // per visit.
            MessagingCenter.Unsubscribe<App>(Application.Current, "IsEdited");
            MessagingCenter.Subscribe<App>(Application.Current, "IsEdited", (sender) =>
            {
                // Hidden lists are skipped, so only what is on screen is rebound.
                if (Activelist.IsVisible)
                {
                    Activelist.ItemsSource = setCartBadge(ActiveList);
                }

                if (Inactivelist.IsVisible)
                {
                    Inactivelist.ItemsSource = setCartBadge(InactiveList);
                }
            });

            // Binds the current field contents at once instead of waiting for an "IsEdited"
            // message.
            if (Activelist.IsVisible)
            {
                Activelist.ItemsSource = setCartBadge(ActiveList);
            }
            if (Inactivelist.IsVisible)
            {
                Inactivelist.ItemsSource = setCartBadge(InactiveList);
            }
         
        }
    }
}
