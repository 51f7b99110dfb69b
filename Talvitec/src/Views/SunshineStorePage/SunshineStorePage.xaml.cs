/*
 * Looks up a store for a pincode the user types, shows its name, address and mobile number, and
 * offers buttons to dial that number or close the modal page. Each change to the pincode text
 * triggers the lookup once the text reaches the configured pincode length. With internet access
 * the details come from the web service; without it they come from the local database. The result
 * decides which panels are shown, and failures appear as toast messages.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Talvitec.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Talvitec.Common;
using static Rg.Plugins.Popup.Animations.MoveAnimation;
using Talvitec.Services;
using Talvitec.Model;
using System.Threading.Tasks;
using Talvitec.Resource;
using System.Resources;
using System.Reflection;
using System.Net;

namespace Talvitec.Views.SunshineStorePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SunshineStorePage : ContentPage
    {
        private readonly HelpAPIServices _HelpAPIServices;
        private readonly CommonFunctions _commonFunctions;
        public SunshineStorePage()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML bindings resolve against its own properties,
            // such as IsBusy.
            BindingContext = this;
            IsBusy = false;
            _HelpAPIServices = new HelpAPIServices();
            _commonFunctions = new CommonFunctions();
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Back_Button.IsEnabled = false;
            Navigation.PopModalAsync();
            Back_Button.IsEnabled = true;
        }

        /// <summary>
        /// Reads localized strings by key from the assembly that contains TranslateExtension.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TranslateExtension).GetTypeInfo().Assembly);
        /// <summary>
        /// Runs on every keystroke. Only text whose length equals Constants.pincodeLength starts a
        /// lookup; for example, with a length of 6, typing the sixth digit fetches the store.
        /// </summary>
        private async void PincodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SunShineStoreOutputDto _SunShineStoreOutputDto = new SunShineStoreOutputDto();
            IsBusy = true;
            string val = e.NewTextValue;
            int length = val.Length;
            if (length == Convert.ToInt32(Constants.pincodeLength))
            {
                 if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                        _SunShineStoreOutputDto = await _HelpAPIServices.GetSunShineStoreDetails(val);
                }
                else
                {
                    // The offline path reads stored store details and does not use the typed
                    // pincode.
                    _SunShineStoreOutputDto = await App.Database.GetSunshineStoreDetailsAsync();
                }

                // A null result is reported with the NoInternetConnection message rather than as
                // an unknown pincode.
                if (_SunShineStoreOutputDto != null)
                {
                    PincodeValid.IsVisible = false;
                    // When PostStatus is false, the service's PostMessage is shown as a toast and
                    // the store panels keep whatever they showed before.
                    if (_SunShineStoreOutputDto.PostStatus)
                        {
                            StoreDetails.IsVisible = true;
                            StoreContactDetails.IsVisible = true;
                            StoreCallNowImage.IsVisible = true;
                            StoreName.Text = _SunShineStoreOutputDto.fld_company;
                            StoreAddress.Text = _SunShineStoreOutputDto.fld_address1;
                            StoreContactNumber.Text = _SunShineStoreOutputDto.fld_mobile;
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                        DependencyService.Get<Resource.IMessage>().ToastMessage(_SunShineStoreOutputDto.PostMessage);
                    }
                }
                else
                {
                    PincodeValid.IsVisible = false;
                    IsBusy = false;
                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            // Shorter text, such as 4 digits, shows the PincodeValid hint and clears the busy
            // state.
            if (length < 6)
            {
                IsBusy = false;
                PincodeValid.IsVisible = true;
                PincodeValid.Text = resourceManager.GetString("PincodeValid");
            }
        }

        private void CallNowButton_Clicked(object sender, EventArgs e)
        {
            Call_Button.IsEnabled = false;
            // Dials whatever number the last successful lookup put into StoreContactNumber.
            _commonFunctions.OpenPhoneDialer(StoreContactNumber.Text);
            Call_Button.IsEnabled = true;
        }
    }
}
