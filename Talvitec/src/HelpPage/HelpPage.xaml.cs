/*
 * A Xamarin.Forms help page that loads a customer-care contact record when it is created and shows
 * its state name and phone number. The record comes from a web service when the device reports
 * internet access, and from the local database otherwise. It is kept in one field that the call
 * and mail handlers read later. The online path also saves the state name, chat link and email
 * into the application's persisted properties. Each tap handler disables its own control while it
 * works, and two of them also share a static busy flag.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Model;
using Talvitec.Common;
using Talvitec.Services;
using Talvitec.Resource;

namespace Talvitec.HelpPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        /// <summary>
        /// Starts as an empty object, so a handler that runs before loading finishes reads this
        /// instance rather than null. The load replaces it wholesale.
        /// </summary>
        CustomercareContactDto customercareContactDto = new CustomercareContactDto();
        readonly HelpAPIServices _helpAPISerices;
        readonly CommonFunctions _commonFunctions;
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        Log_Firebase log = new Log_Firebase();

        #region Constructor
        
        public HelpPage()
        {
            InitializeComponent();
            _helpAPISerices = new HelpAPIServices();
            _commonFunctions = new CommonFunctions();
            // Not awaited, because the method is async void. The constructor returns before any
            // data arrives, and the labels are filled in later.
            GetHelpDetails();
        }

        #endregion

        #region GetHelpDetails

        private async void GetHelpDetails()
        {
            // Read from preferences under the key "plan". If the key was never set this is an
            // empty string, which is passed to the service unchanged.
            string planName = Preferences.Get("plan", "");

            //If internet is ON
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The service call runs on a thread-pool thread. The field is replaced inside the
                // lambda, so the label updates after this await see the new record.
                await Task.Run(async () =>
                {
                    var apiHelpDetails = await _helpAPISerices.GetHelpDetails(planName);
                    customercareContactDto = apiHelpDetails;
                });

                StateName.Text = customercareContactDto.StateName + " " + resourceManager.GetString("Help_CustomerNo") + ".";
                Application.Current.Properties["StateName"] = customercareContactDto.StateName;
                CustomercareNumber.Text = customercareContactDto.Contact;
                Application.Current.Properties["ChatURL"] = customercareContactDto.ChatURL;
                Application.Current.Properties["Email"] = customercareContactDto.Email;
                // Persists the properties dictionary so the state, chat link and email survive an
                // app restart.
                await Application.Current.SavePropertiesAsync();
            }

            //If internet is OFF
            else
            {
                // The offline path sets StateName only in memory. It neither sets ChatURL or Email
                // nor saves the properties.
                customercareContactDto = await App.Database.GetHelpDetailsAsync();
                StateName.Text = customercareContactDto.StateName + " " + resourceManager.GetString("Help_CustomerNo") + ".";
                CustomercareNumber.Text = customercareContactDto.Contact;
                
                Application.Current.Properties["StateName"] = customercareContactDto.StateName;
            }
        }
        #endregion

        #region ViewOtherState_Clicked

        /// <summary>
        /// Static, so one flag is shared by every HelpPage instance and by both the other-states
        /// and store handlers. While either handler runs, taps on both are ignored.
        /// </summary>
        private static bool IsInBusyState = false;

        private async void ViewOtherState_Clicked(object e, EventArgs eventArgs)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                await Task.Run(() =>
                {
                    // The busy flag is set before the loader is turned on, and both are cleared
                    // on every path at the end of the handler.
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });

                ViewOtherStateEnble.IsEnabled = false;

                /// When Internet is ON
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    StateListDto stateListDto = new StateListDto();

                    await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });

                    // The state list is fetched off the UI thread, and the loader is turned off
                    // before the result page is built.
                    await Task.Run(async () =>
                    {
                        stateListDto = await _helpAPISerices.GetStateDetails();
                    });

                    ProgressBarLoader.SetBusyStateOff();

                    ViewOtherStates viewOtherStates = new ViewOtherStates(stateListDto);
                    // The flag and button are reset once this push completes, not when the modal
                    // page is dismissed.
                    await Navigation.PushModalAsync(viewOtherStates, true);
                }

                /// When Internet is Not ON
                else
                {
                    // Resolves the platform's IMessage implementation to show a short
                    // no-connection message.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }

                ViewOtherStateEnble.IsEnabled = true;
                IsInBusyState = false;
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        #endregion

        private async void SunshineStore_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Shares the busy flag with ViewOtherState_Clicked. Unlike that handler, it turns the
            // loader on directly rather than through Task.Run.
            if (!IsInBusyState)
            {
                ProgressBarLoader.SetBusyStateOn("Loading");

                IsInBusyState = true;
                SunShineStoreEnable.IsEnabled = false;

                var sunShinePage = new Talvitec.Views.SunshineStorePage.SunshineStorePage();
                await Navigation.PushModalAsync(sunShinePage, true);

                SunShineStoreEnable.IsEnabled = true;
                IsInBusyState = false;

                ProgressBarLoader.SetBusyStateOff();
            }
        }

        /// <summary>
        /// This handler does not use the busy flag. Only its own button is disabled, which blocks
        /// repeated taps while the page is pushed.
        /// </summary>
        private async void ChatWithUs_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Chat_Button.IsEnabled = false;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var chatWithUsPage = new Talvitec.Views.Help.ChatWithUs();
                await Navigation.PushModalAsync(chatWithUsPage);
            }

            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }

            Chat_Button.IsEnabled = true;
        }

        #region CallButton_Clicked
        private async void CallButton_Clicked(object sender, EventArgs e)
        {
            Call_Button.IsEnabled = false;

            try
            {
                // Dials whatever contact the last load produced. Any exception is logged, and the
                // button is re-enabled either way.
                _commonFunctions.OpenPhoneDialer(customercareContactDto.Contact);
            }
            catch (Exception ex)
            {
                await log.AddExceptionLog(ex);
            }
            Call_Button.IsEnabled = true;
        }
        #endregion

        private async void CallCustomerService_Tapped(object sender, EventArgs e)
        {
            CallService_Button.IsEnabled = false;

            try
            {
                // Uses a fixed constant number, independent of the loaded record.
                _commonFunctions.OpenPhoneDialer(Constants.CallCustomerService);
            }
            catch (Exception ex)
            {
                await log.AddExceptionLog(ex);
            }
            CallService_Button.IsEnabled = true;
        }

        private void MailCustomerService_Tapped(object sender, EventArgs e)
        {
            Mail_Service_Button.IsEnabled = false;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Opens the mail app only when an address was loaded. The mailto URI is built by
                // concatenation and handed to the operating system.
                if (customercareContactDto.Email != "")
                {
                    Device.OpenUri(new Uri("mailto:" + customercareContactDto.Email));
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
            Mail_Service_Button.IsEnabled = true;
        }
    }
}
