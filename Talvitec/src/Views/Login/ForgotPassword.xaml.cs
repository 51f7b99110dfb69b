/*
 * Runs a two-step one-time-code check before the user may reset a password or change the
 * registered mobile number. SendOtp_Clicked requests a code for the smart card number read from
 * Preferences and keeps the returned transaction id in Application.Current.Properties.
 * OTPVerifyButton_Clicked reads that id back and verifies the typed code against it. The sentotp
 * flag links the two handlers, so verification is refused until a send has returned a status. On
 * success, navigation flags read from Preferences when the page was built choose the
 * reset-password or change-number page, and the flag that was used is then removed.
 */
using AiForms.Layouts;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Resources;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        #region Variables
        /// <summary>
        /// Created in the constructor, and every send and verify call goes through this instance.
        /// </summary>
        private readonly LoginAPIServices _loginAPIServices;

        // SMC Number:     
        string smcNumber = Preferences.Get("smartcard", "");
        string RMNNumber = Preferences.Get("RMN", "");

        /// <summary>
        /// A non-empty value in either flag names the page to open after a successful verification.
        /// The password flag is checked first, so if both are set the reset page wins.
        /// </summary>
        string IsRMNChangePage = Preferences.Get("RMNChangeNavigateToForgotPage","");
        string IsPasswordChangePage = Preferences.Get("PasswordChangeNavigateToForgotPage", "");

        /// <summary>
        /// Set only after a send returns a non-empty Status, and the verify handler refuses to call
        /// the service while it is false.
        /// </summary>
        bool sentotp;

        /// <summary>
        /// Looks up localized strings by key from the Talvitec.Resource.Resources set embedded in
        /// the executing assembly.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

        #endregion

        #region Construction and Initialization
        /// <summary>
        /// The flag only picks the heading text, and the send and verify flow is the same for both
        /// uses. The phone entry is prefilled with the stored RMN.
        /// </summary>
        public ForgotPassword(bool IsForgotPassword)
        {
            InitializeComponent();
            BindingContext = this;
            IsBusy = false;

            _loginAPIServices = new LoginAPIServices();
            phoneNumberEntry.Text = RMNNumber;

            if (IsForgotPassword)
            {
                ChangeNumberOrFP.Text = resourceManager.GetString("ForgotPassword_Title");
            }
            else
            {
                ChangeNumberOrFP.Text = resourceManager.GetString("changeNumber");
            }
        }
        #endregion

        #region Event Handlers         

        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabled during the animated pop so that a second tap cannot pop another modal page.
            Back_Button.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            Back_Button.IsEnabled = true;
        }

        private async void SendOtp_Clicked(object sender, EventArgs e)
        {
            // Enabled again at the end even after a caught exception, because the catch does not
            // rethrow.
            SendOTPField.IsEnabled = false;
            try
            {
                var forgotPassword = new ForgotPasswordOutputDto();

                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");

                });

                await Task.Run(async () =>
                {
                    string nounce = string.Empty;
                    // The nonce sent with every request is the fixed value "1".
                    nounce = "1";

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The smart card number read at construction identifies the account, and
                        // the phone entry's text is not sent.
                        forgotPassword = await _loginAPIServices.ForgotPasswordAync(smcNumber, nounce);

                        // Only a send made while connected stores its Trans_id, so an offline tap
                        // keeps any id stored by an earlier send.
                        Application.Current.Properties["Trans_id"] = forgotPassword.Trans_id;
                    }
                    else
                    {
                        // When offline no request is made, so forgotPassword keeps the fresh
                        // object created above.
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                });

                // Turned off here on both paths, although the offline branch has already turned it
                // off.
                ProgressBarLoader.SetBusyStateOff();

                // Only a non-empty Status marks the code as sent, and that status text is shown to
                // the user as it is.
                if (!string.IsNullOrEmpty(forgotPassword.Status))
                {
                    string message = forgotPassword.Status;
                    sentotp = true;
                    DependencyService.Get<IMessage>().ToastMessage(message);
                }
            }
            catch (Exception ex)
            {
                // The exception's own message is shown as the toast.
                string message = ex.Message;
                DependencyService.Get<IMessage>().ToastMessage(message);
                ProgressBarLoader.SetBusyStateOff();
            }

            SendOTPField.IsEnabled = true;
        }

        private async void OTPVerifyButton_Clicked(object sender, EventArgs e)
        {
            Btn_Verify.IsEnabled = false;
            var loginVerification = new ForgotPasswordOutputDto();
            var otp = otpEntry.Text;

            // Checks run in order: first no successful send, then an empty entry. Each shows a
            // toast and skips the service call.
            if (!sentotp)
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("Click_send_otp"));
            }

            else if (string.IsNullOrEmpty(otpEntry.Text))
            {
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("EnterOTP"));
            }

            else
            {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");

                });

                try
                {
                    string lasttransactionid = "";

                    // Without a stored transaction id there is nothing to verify against, so the
                    // user is asked for a valid code, whether the key is missing or its value is
                    // empty.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Trans_id"))
                    {
                        if (!string.IsNullOrEmpty((string)Application.Current.Properties["Trans_id"]))
                        {
                            lasttransactionid = (string)Application.Current.Properties["Trans_id"];

                            if (otp.Length >= 0)
                            {
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    // Sends the smart card number, the stored transaction id and
                                    // the typed code together. The id comes from the latest send
                                    // made while connected.
                                    loginVerification = await _loginAPIServices.ForgotPasswordOTPVerifyAync(smcNumber, lasttransactionid, otp);

                                    // A Status_code of "0" means success, and any other code shows
                                    // the service's PostMessage instead.
                                    if (loginVerification.Status_code == "0")
                                    {
                                        // Marks the login as verified in Preferences, storing the
                                        // localized "Verified" string as the value.
                                        Preferences.Set("LoginVerified", resourceManager.GetString("Verified"));

                                        if (!string.IsNullOrEmpty(IsPasswordChangePage))
                                        {
                                            var resetPasswordPage = new ResetPassword();
                                            ProgressBarLoader.SetBusyStateOff();
                                            await Navigation.PushModalAsync(resetPasswordPage);
                                            // The flag is removed only after the push completes,
                                            // so a page instance built later from Preferences will
                                            // not reopen this target.
                                            Preferences.Remove("PasswordChangeNavigateToForgotPage");
                                        }                                        

                                        else if (!string.IsNullOrEmpty(IsRMNChangePage) )
                                        {
                                            var ChangeNumberpage = new ChangeNumberPage();
                                            ProgressBarLoader.SetBusyStateOff();
                                            await Navigation.PushModalAsync(ChangeNumberpage);
                                            Preferences.Remove("RMNChangeNavigateToForgotPage");
                                        }
                                    }
                                    else
                                    {
                                        ProgressBarLoader.SetBusyStateOff();
                                        DependencyService.Get<IMessage>().ToastMessage(loginVerification.PostMessage);
                                    }
                                }
                                else
                                {
                                    ProgressBarLoader.SetBusyStateOff();
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                }
                            }
                        }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("ValidOTP"));
                        }
                    }

                    else
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("ValidOTP"));
                    }
                }
                catch (Exception)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
            }
            // Reached on every path, including the early toasts, so the button is usable again
            // after each tap.
            Btn_Verify.IsEnabled = true;
        }

        #endregion
    }
}
