/*
 * Shows a list of offers and discounts, fetched from the home API service when the device has
 * internet and otherwise from the local database. Both sources return a DTO whose offer list may
 * arrive as a JSON string, which is deserialized before being bound to the list view. Failures are
 * stored in IsError and ErrorMessage rather than shown at once, and OnAppearing turns them into a
 * toast. Back navigation depends on whether the page was opened by deep link: if so it pushes a
 * fresh MainPage, otherwise it pops a modal page or, when none is stacked, pushes MainPage.
 */
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Home.offersanddiscountpages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersAndDiscounts : ContentPage
    {
        readonly HomeAPIService _homeAPIService;
        /// <summary>
        /// Replaced by the DTO's PostMessage or a localized no-connection text whenever a load
        /// fails.
        /// </summary>
        private string ErrorMessage = "Error";
        private bool IsError;
        private bool IsDeeplinkingEnable;
        public ObservableCollection<OffersAndDiscountsDto> offersAndDiscountsList { get; set; }
        public List<OffersAndDiscountsDto> offers = new List<OffersAndDiscountsDto>();
        /// <summary>
        /// Looks up localized strings, such as the no-connection message, from the
        /// Talvitec.Resource.Resources table in the running assembly.
        /// </summary>
        System.Resources.ResourceManager resourceManager
           = new System.Resources.ResourceManager("Talvitec.Resource.Resources",
               System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// This constructor does not start a load, so the list stays empty unless
        /// GetOffersAndDiscounts is called separately.
        /// </summary>
        public OffersAndDiscounts()
        {
            InitializeComponent();
            _homeAPIService = new HomeAPIService();
        }

        public OffersAndDiscounts(bool isDeeplinking)
        {
            InitializeComponent();
            // Set to true whatever argument is passed; BackButtonPressed reads it to push MainPage
            // instead of popping.
            IsDeeplinkingEnable = true;
            _homeAPIService = new HomeAPIService();
            GetOffersAndDiscounts();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only errors already recorded by the time the page appears are toasted.
            if (IsError)
            {
                DependencyService.Get<IMessage>().ToastMessage(ErrorMessage);
            }
        }

        public async void GetOffersAndDiscounts()
        {
            var current = Connectivity.NetworkAccess;
            OffersAndDiscountsDto offersAndDiscountsDto = new OffersAndDiscountsDto();
            if (current == NetworkAccess.Internet)
            {
                offersAndDiscountsDto = await _homeAPIService.GetOffersAndDiscountsAsync();
                if (offersAndDiscountsDto.PostStatus)
                {
                    // When the JSON string is empty, OffersList keeps whatever value the service
                    // returned.
                    if (!string.IsNullOrEmpty(offersAndDiscountsDto.offerListJsonString))
                    {
                        offersAndDiscountsDto.OffersList = JsonConvert.DeserializeObject<List<OffersListDto>>(offersAndDiscountsDto.offerListJsonString);
                    }
                    OffersAndDiscountsListView.ItemsSource = offersAndDiscountsDto.OffersList;
                }
                else
                {
                    IsError = true;
                    ErrorMessage = offersAndDiscountsDto.PostMessage;
                }
            }
            else
            {
                offersAndDiscountsDto = await App.Database.GetOffersandDiscountsDetails();
                // A null result means there is no cached data, which is reported as having no
                // internet connection.
                if (offersAndDiscountsDto != null)
                {
                    if (offersAndDiscountsDto.PostStatus)
                    {
                        if (!string.IsNullOrEmpty(offersAndDiscountsDto.offerListJsonString))
                        {
                            offersAndDiscountsDto.OffersList = JsonConvert.DeserializeObject<List<OffersListDto>>(offersAndDiscountsDto.offerListJsonString);
                        }
                        OffersAndDiscountsListView.ItemsSource = offersAndDiscountsDto.OffersList;
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = offersAndDiscountsDto.PostMessage;
                    }
                }
                else
                {
                    IsError = true;
                    ErrorMessage = resourceManager.GetString("NoInternetConnection");
                }
            }
        }

        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled while navigation runs so repeated taps cannot start a second back
            // navigation.
            Back_Button.IsEnabled = false;
            await BackButtonPressed();
            Back_Button.IsEnabled = true;
        }

        async void Offers_Clicked(object sender, EventArgs e)
        {
            // Each list row is a StackLayout bound to one OffersListDto, which is handed to the
            // detail page.
            var selectedoffer = (OffersListDto)((StackLayout)sender).BindingContext;
            // Blocks further taps until the detail page has been pushed.
            OffersAndDiscountsListView.IsEnabled = false;
            OffersAndDiscountDetail offersAndDiscounts = new OffersAndDiscountDetail(selectedoffer);
            await Navigation.PushModalAsync(offersAndDiscounts);
            OffersAndDiscountsListView.IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Not awaited; returning true stops the platform's default back handling, so this
            // method alone decides where navigation goes.
            BackButtonPressed();
            return true;
        }
        public async Task BackButtonPressed()
        {
            ProgressBarLoader.SetBusyStateOn("Loading Home");
            try
            {
                if (IsDeeplinkingEnable)
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    {
                        // On iOS a preference flag is set before MainPage is pushed.
                        Xamarin.Essentials.Preferences.Set("IsHomePageLoader", true);
                    }
                    await Navigation.PushModalAsync(new MainPage());
                }
                else if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PushModalAsync(new MainPage());
                }
            }
            catch
            {
                // Any navigation exception falls back to pushing a new MainPage so the user is not
                // left on this page.
                await Navigation.PushModalAsync(new MainPage());
            }
            ProgressBarLoader.SetBusyStateOff();
        }
    }
}
