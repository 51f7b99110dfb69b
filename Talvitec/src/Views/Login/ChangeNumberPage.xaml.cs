/*
 * Lets the user submit a new 10-digit phone number. The click handler checks network access and
 * input length, shows a busy loader, and sends the stored "smartcard" and "password" preference
 * values with the entered number through LoginAPIServices.ChangeRMN. It then either pushes a
 * success popup or shows a toast chosen by comparing the returned status and PostMessage against
 * resource strings. The change button is disabled for the whole attempt and re-enabled at the end
 * of every path. Back navigation closes an open popup first and otherwise pops this modal page.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeNumberPage : ContentPage
    {
        private readonly LoginAPIServices _loginAPIServices;
        /// <summary>
        /// Resource lookups here serve both as user-visible text and as the expected response
        /// values that the result is compared with.
        /// </summary>
        readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Read once when the page instance is created, so a value saved to preferences later is
        /// not seen by this page.
        /// </summary>
        string smcNumber = Preferences.Get("smartcard", string.Empty);
        string password = Preferences.Get("password", string.Empty);
        public ChangeNumberPage()
        {
            InitializeComponent();
            _loginAPIServices = new LoginAPIServices();

        }
        private async void ChangeNumberButton_Clicked(object sender, EventArgs e)
        {
            // Disabled to block repeated submissions while the request runs, and re-enabled after
            // all the branches below finish.
            ChangeNum_Btn.IsEnabled = false;
            var newPhoneNumber = phoneNumberEntry.Text;
            var internetAccess = Connectivity.NetworkAccess;
            ChangeNumberDto changeNumber = new ChangeNumberDto();

            if (internetAccess == NetworkAccess.Internet)
            {
                // Only null, empty and exact length are checked, so "12345" or an 11-character
                // entry falls through to the placeholder toast.
                if (!string.IsNullOrEmpty(newPhoneNumber) && newPhoneNumber.Length == 10)
                {

                    // The loader is switched off separately in each branch below before any popup
                    // or toast is shown.
                    await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));

                    // The API call runs on a worker thread, and its result replaces the empty DTO
                    // created above.
                    await Task.Run(async () =>
                    {
                        changeNumber = await _loginAPIServices.ChangeRMN(smcNumber, password, phoneNumberEntry.Text);

                    });
                    // A response with PostStatus set but a status other than the success value
                    // still reaches the failure toasts in the else branch.
                    if (changeNumber.PostStatus)
                    {
                        if (changeNumber.status.Equals(resourceManager.GetString("passwordSuccessValue")))
                        {
                            var popsuccessimage = new SuccessChangeNumberPopup();
                            ProgressBarLoader.SetBusyStateOff();
                            await PopupNavigation.Instance.PushAsync(popsuccessimage, true);
                        }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();

                            // The status check and the PostMessage check below are independent, so
                            // one response can produce two toasts in a row.
                            if (!string.IsNullOrEmpty(changeNumber.status))
                                if (changeNumber.status.Equals(resourceManager.GetString("passwordFailureValue")))
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NumberFailureMessage"));
                                }
                            if (changeNumber.PostMessage.Equals(resourceManager.GetString("passwordFailureValue")))
                            {
                                // The text is built from the "Number" resource, the entered
                                // number, the "NORegister" resource, then the stored smartcard
                                // preference value.
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("Number") + phoneNumberEntry.Text + resourceManager.GetString("NORegister") + smcNumber);

                            }
                            else if (changeNumber.PostMessage.Equals(resourceManager.GetString("passwordIncorrectValue")))
                            {
                                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("InvalidPW"));
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage(changeNumber.PostMessage);
                            }
                        }
                    }
                    else
                    {
                        // The same PostMessage-to-toast mapping as the branch above, applied when
                        // PostStatus is false.
                        ProgressBarLoader.SetBusyStateOff();
                        if (changeNumber.PostMessage.Equals(resourceManager.GetString("passwordFailureValue")))
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("Number") + phoneNumberEntry.Text + resourceManager.GetString("NORegister") + smcNumber);

                        }
                        else if (changeNumber.PostMessage.Equals(resourceManager.GetString("passwordIncorrectValue")))
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("InvalidPW"));
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(changeNumber.PostMessage);
                        }
                    }
                }
                else
                {

                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("Mob_Placeholder"));
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }

            ChangeNum_Btn.IsEnabled = true;

        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {

            Back_Button.IsEnabled = false;
            Navigation.PopModalAsync();
            Back_Button.IsEnabled = true;
        }
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            // Returning true tells the platform the back press is handled, so leaving the page
            // happens only through BackButtonPressed.
            return true;
        }
        public async Task BackButtonPressed()
        {
            // A popup on the stack is dismissed first, so the hardware back key closes the success
            // popup before it leaves this page.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }

        }

    }
}
