/*
 * Lets a signed-in user replace their password. The handler checks both entries locally, then
 * sends the new password to LoginAPIServices together with the smartcard number and the stored
 * password from Preferences, and reports the outcome. A local validation failure redraws the red
 * hint label under the entries and returns early. Network and server outcomes end in a toast or,
 * on success, a popup. The choice of constructor sets IsBackNavigation, which decides whether the
 * hardware and on-screen back buttons close this modal page or ask to exit the app.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Services;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Common;
using Xamarin.Essentials;
using System.Net;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Services;
using Talvitec.Login;
using System.Diagnostics;

namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassword : ContentPage
    {
        /// <summary>
        /// Read once when the page is constructed, so later changes to these preference keys do not
        /// update these fields, including the removal after a successful change.
        /// </summary>
        string smcNumber = Preferences.Get("smartcard", "");
        string password = Preferences.Get("password", "");
        private readonly LoginAPIServices _loginAPIService;
        /// <summary>
        /// When true, both back paths ask whether to leave the app instead of popping this modal
        /// page.
        /// </summary>
        public bool IsBackNavigation = false;
        /// <summary>
        /// Holds the reply of the follow-up password query made after a successful change.
        /// </summary>
        UserPasswordDto userPassword = new UserPasswordDto();
        /// <summary>
        /// Every message shown and every server status compared below is looked up by key here.
        /// Changing a resource value therefore changes both what the user sees and what a server
        /// reply must equal.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(ChangePassword).GetTypeInfo().Assembly);
        public ChangePassword()
        {
            InitializeComponent();
            _loginAPIService = new LoginAPIServices();
            // Starts the hint label with the password rule text, so the requirement is visible
            // before the user types.
            ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
        }
        public ChangePassword(bool IsDefaultTrue)
        {
            InitializeComponent();
            // Callers pass true when this page must not be dismissed back to an earlier page.
            IsBackNavigation = IsDefaultTrue;
            _loginAPIService = new LoginAPIServices();
            ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
        }
        public void SetBusyStateOn()
        {
            // Each call resolves the platform IProgress implementation through DependencyService.
            var ProgressInstance = DependencyService.Get<IProgress>();
            ProgressInstance.LoadProgress("Loading");
        }
        public void setBusyStateOff()
        {
            var ProgressInstance = DependencyService.Get<IProgress>();
            ProgressInstance.StopProgress();
        }
        private async void ChangePasswordButton_Clicked(object sender, EventArgs e)
        {
            // Stays disabled for the whole attempt so it cannot be submitted twice, and every
            // return path below sets it back to true.
            ChangePwd_Btn.IsEnabled = false;
            bool IsError = false;
            string ErrorMessage = "";
            await Task.Run(() =>
            {

                SetBusyStateOn();
            });
            ChangePasswordDto userPasswordDto = new ChangePasswordDto();

            var connection = Connectivity.NetworkAccess;
            // Checks run in this order: empty entries, length, character classes, then network and
            // equality. The first failing check decides the message.
            if (string.IsNullOrEmpty(CreatepasswordEntry.Text) || string.IsNullOrEmpty(ConfirmpasswordEntry.Text))
            {
                IsError = true;
                ErrorMessage = resourceManager.GetString("EnterPassword");
                if (IsError)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    ConfirmPasswordValid.Text = ErrorMessage;
                    ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                }
                ChangePwd_Btn.IsEnabled = true;
                return;
            }
               
            else if (CreatepasswordEntry.Text.Length < 8 || ConfirmpasswordEntry.Text.Length < 8 )
            {
                // Either entry shorter than 8 characters lands here; for example "Abcde12" has 7.
                // The label then shows the passwordInValid text.
                IsError = true;
                ErrorMessage = resourceManager.GetString("CreatePWInvalid");


                if (IsError)
                {
                    ProgressBarLoader.SetBusyStateOff();
                    ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                    ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                }
             
                ChangePwd_Btn.IsEnabled = true;
                return;
            }
               
       
            

            // Both entries are tested separately. A mismatched pair that is each valid, such as
            // "Abcdefg1" and "Abcdefg2", passes here and is caught by the equality test further
            // down.
            bool p = passwordvalidation(CreatepasswordEntry.Text);
            bool q = passwordvalidation(ConfirmpasswordEntry.Text);
            if (!p)
            {
                ProgressBarLoader.SetBusyStateOff();
                ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                if (!q)
                {
                    ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                    ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                }
                
                ChangePwd_Btn.IsEnabled = true;
                return;
            }

            if (!q)
            {
                ProgressBarLoader.SetBusyStateOff();
                ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
               
                ChangePwd_Btn.IsEnabled = true;
                return;
            }

      
            // From here on, errors are not written to the label. They are collected in IsError and
            // ErrorMessage and reported once as a toast at the end.
            if(connection == NetworkAccess.Internet)
            {
                if (!string.IsNullOrEmpty(CreatepasswordEntry.Text) && !string.IsNullOrEmpty(ConfirmpasswordEntry.Text))
                {
                    if (CreatepasswordEntry.Text == ConfirmpasswordEntry.Text)
                    {
                        // The service call is awaited, and its reply replaces the empty
                        // ChangePasswordDto created above.
                        await Task.Run(async () =>
                        {
                            userPasswordDto = await _loginAPIService.GetChangePasswordAsync(smcNumber, password, CreatepasswordEntry.Text);
                        });
                        // A reply with PostStatus true counts as success only when status equals
                        // the passwordSuccessValue resource. Otherwise PostMessage is matched
                        // against the failure and incorrect-password values to choose the toast,
                        // with the generic failure message as the fallback.
                        if (userPasswordDto.PostStatus)
                        {
                            if (userPasswordDto.status.Equals(resourceManager.GetString("passwordSuccessValue")))
                            {
                               

                                // The old password is removed from Preferences once the server
                                // accepts the change. The smcNumber and password fields of this
                                // page keep their values.
                                Preferences.Remove("password");
                                if (connection == NetworkAccess.Internet)
                                {
                                    // The success popup follows whatever this reply is. The reply
                                    // only decides whether the passwordExist flag is cleared.
                                    userPassword = await _loginAPIService.GetUserPasswordAsync(smcNumber);
                                    if (userPassword != null && userPassword.PostStatus)
                                    {
                                        Preferences.Remove("passwordExist");

                                        IsError = false;
                                    }
                                }
                                else
                                {
                                    IsError = true;
                                    ErrorMessage = resourceManager.GetString("NoInternetConnection");
                                }

                            }
                            else
                            {
                                IsError = true;
                                ErrorMessage = resourceManager.GetString("passwordFailureMessage");
                            }
                        }
                        else if (userPasswordDto.PostMessage.Equals(resourceManager.GetString("passwordFailureValue")))
                        {
                            IsError = true;
                            ErrorMessage = resourceManager.GetString("passwordFailureMessage");
                        }
                        else if (userPasswordDto.PostMessage.Equals(resourceManager.GetString("passwordIncorrectValue")))
                        {
                            IsError = true;
                            ErrorMessage = resourceManager.GetString("passwordIncorrectMessage");
                        }
                        else
                        {
                            IsError = true;
                            ErrorMessage = resourceManager.GetString("passwordFailureMessage");
                        }
                    }

                    else
                    {
                        IsError = true;
                        ErrorMessage = resourceManager.GetString("valueMismatch");
                    }
                }
                else
                {
                    IsError = true;
                    ErrorMessage = resourceManager.GetString("EnterPassword");
                }
            }
            else
            {
                IsError = true;
                ErrorMessage = resourceManager.GetString("NoInternetConnection");
            }

            // Every path that reaches this line, success or error, passes through this call before
            // the result is shown.
            ProgressBarLoader.SetBusyStateOff();
            if (IsError)
            {

                DependencyService.Get<IMessage>().ToastMessage(ErrorMessage);
            }
            else
            {
                // Shown only when no error was recorded, meaning the server reported the success
                // status.
                await PopupNavigation.Instance.PushAsync(new SuccessChangePasswordPopup());
            }
            ChangePwd_Btn.IsEnabled = true;
        }
        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            // Disabled while the alert is open so repeated taps do not stack alerts.
            Back_Button.IsEnabled = false;
            if (IsBackNavigation)
            {
                // DisplayAlert returns true for the accept button, here the Yes text, so only a
                // confirmed exit ends the process.
                if (await this.DisplayAlert(resourceManager.GetString("ExitAccount"), resourceManager.GetString("ExitApp"), resourceManager.GetString("Yes"), resourceManager.GetString("No")))
                {

                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();
                    Process.GetCurrentProcess().Kill();
                }
            }
            else
            {
                // The pop is not awaited, so on this path the button is re-enabled right away.
                Navigation.PopModalAsync(true);
            }

            Back_Button.IsEnabled = true;
        }
        private void CreatepasswordShowText_Tapped(object sender, EventArgs e)
        {
            // Each tap flips the masking. A masked entry is revealed and its label changes to
            // Password_Hide, and the next tap reverses both.
            if (CreatepasswordEntry.IsPassword)
            {
                CreatepasswordShowText.Text = resourceManager.GetString("Password_Hide");
                CreatepasswordEntry.IsPassword = false;
            }
            else
            {

                CreatepasswordShowText.Text = resourceManager.GetString("Password_Show");
                CreatepasswordEntry.IsPassword = true;
            }
        }
        private void ConfirmpasswordShowText_Tapped(object sender, EventArgs e)
        {
            // Works the same way for the confirm entry, independently of the first entry's state.
            if (ConfirmpasswordEntry.IsPassword)
            {
                ConfirmpasswordShowText.Text = resourceManager.GetString("Password_Hide");
                ConfirmpasswordEntry.IsPassword = false;
            }
            else
            {
                ConfirmpasswordShowText.Text = resourceManager.GetString("Password_Show");
                ConfirmpasswordEntry.IsPassword = true;
            }
        }

        /// <summary>
        /// Returns true only when the text holds at least one a–z letter, one A–Z letter and one
        /// digit. For example, "Abcdefg1" passes, while "abcdefg1" fails because it has no
        /// uppercase letter. Length is not checked here. IsMatch throws on null, but the caller
        /// rules out empty entries first.
        /// </summary>
        public Boolean passwordvalidation(string password)
        {
            // The constant named UpperCase matches lowercase letters and the one named LowerCase
            // matches uppercase letters; together they still require one of each. IsMatch searches
            // the whole string, so a single matching character anywhere is enough.
            const string RegexPatternUpperCase = @"[a-z]+";
            const string RegexPatternLowerCase = @"[A-Z]+";
            const string RegexPatternNumber = @"[0-9]+";

            var regexUpperCase = new Regex(RegexPatternUpperCase);
            var regexLowerCase = new Regex(RegexPatternLowerCase);
            var regexNumber = new Regex(RegexPatternNumber);
            Boolean PasswordValid = false;

            if (regexUpperCase.IsMatch(password) && regexLowerCase.IsMatch(password) && regexNumber.IsMatch(password))
            {
                PasswordValid = true;
            }
            else
            {
                PasswordValid = false;
            }

            return PasswordValid;


        }
        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press is handled, so the default
        /// pop does not happen. The async method below decides what to do and is started without
        /// being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        /// <summary>
        /// Follows the same logic as BackButton_Clicked but without disabling a button, so hardware
        /// and on-screen back behave alike.
        /// </summary>
        public async Task BackButtonPressed()
        {
            if (IsBackNavigation)
            {
                if (await this.DisplayAlert(resourceManager.GetString("ExitAccount"), resourceManager.GetString("ExitApp"), resourceManager.GetString("Yes"), resourceManager.GetString("No")))
                {

                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();
                    Process.GetCurrentProcess().Kill();
                }
            }
            else
            {
                Navigation.PopModalAsync(true);
            }
        }
    }
   
    }
