/*
 * Lets the signed-in user set a new password, and also lets them switch to a different account.
 * The smartcard number and the current password are read from preferences when the page is built.
 * The confirm handler checks both entries for presence and for a length of at least eight. It then
 * uses passwordvalidation to require a lower-case letter, an upper-case letter and a digit. When
 * the device is online and both entries match, it posts the change through LoginAPIServices, then
 * fetches the user's password record and opens a verification popup. The account switch handler
 * clears stored preferences, application properties and the local database before showing the
 * login page, and failures along any path are shown as toast messages.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Talvitec.Resource;
using Talvitec.Model;
using Talvitec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Common;
using System.Resources;
using Rg.Plugins.Popup.Services;
using Talvitec.Views.Popups;

namespace Talvitec.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassword : ContentPage
    {
        /// <summary>
        /// Read once per page instance, so a value written to preferences after construction is not
        /// seen by the handlers; an absent key gives an empty string.
        /// </summary>
        string smcNumber = Preferences.Get("smartcard", "");
        /// <summary>
        /// Sent as the current password together with the new one in the change request;
        /// Confirm_Clicked removes this preference after a successful change, but this field keeps
        /// its value.
        /// </summary>
        string password = Preferences.Get("password", "");
        readonly LoginAPIServices _loginAPIService;
        /// <summary>
        /// Looks up localized texts, and also the expected server status values, by name from the
        /// app's resource set.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Holds the last response from the password lookup made after a successful change.
        /// </summary>
        UserPasswordDto userPassword = new UserPasswordDto();
        public ResetPassword()
        {
            InitializeComponent();
            // Prefills the phone number from the stored registered number, or leaves it empty when
            // none is stored.
            PhoneNumber.Text = Preferences.Get("RMN", "");
            _loginAPIService = new LoginAPIServices();
            // Starts with the password rule hint so the user sees the requirements before typing.
            ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
        }

        /// <summary>
        /// Toggles masking of the new-password entry; the link text always names the opposite
        /// action, so it reads hide while the text is visible.
        /// </summary>
        void CreatepasswordShowText_Tapped(object sender, EventArgs e)
        {
            if (CreatepasswordEntry.IsPassword == true)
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

        /// <summary>
        /// Same toggle as for the new-password entry, applied to the confirmation entry and its own
        /// link.
        /// </summary>
        void ConfirmpasswordShowText_Tapped(object sender, EventArgs e)
        {
            if (ConfirmpasswordEntry.IsPassword == true)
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
        /// Checks run in order: empty entries, length, character classes, network, then equality,
        /// and the server is called only when all of them pass. The button stays disabled for the
        /// whole run, which blocks a second tap during the awaited calls, and it is re-enabled at
        /// the end on every path.
        /// </summary>
        async void Confirm_Clicked(object e, EventArgs eventArgs)
        {
            Btn_Confirm.IsEnabled = false;
            string displaymessage = "";
            ChangePasswordDto changePassword = new ChangePasswordDto();
            // Network state is sampled once here and reused below, so a connection lost after this
            // point is not caught by these checks.
            NetworkAccess connection = Connectivity.NetworkAccess;
            //Validate Create and Confirm Password
            if (string.IsNullOrEmpty(CreatepasswordEntry.Text) || string.IsNullOrEmpty(ConfirmpasswordEntry.Text))
            {
                displaymessage = resourceManager.GetString("EnterPassword");
                ProgressBarLoader.SetBusyStateOff();
                ConfirmPasswordValid.Text = displaymessage;
                ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
            }
            else if (CreatepasswordEntry.Text.Length < 8 || ConfirmpasswordEntry.Text.Length < 8)
            {
                displaymessage = resourceManager.GetString("CreatePWInvalid");
                ProgressBarLoader.SetBusyStateOff();
                ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
            }
            else
	        {
                // Both entries are checked separately, so the rule hint appears whenever either
                // one fails; "Passw0rd" passes, while "password1" fails because it has no
                // upper-case letter.
                bool result = passwordvalidation(CreatepasswordEntry.Text);
                bool result1 = passwordvalidation(ConfirmpasswordEntry.Text);
                if (result == false)
                {
                    ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                    ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                    if (result1 == false)
                    {
                        ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                        ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                    }
                }
                else if (result1 == false)
                {
                    ConfirmPasswordValid.Text = resourceManager.GetString("passwordInValid");
                    ConfirmPasswordValid.TextColor = Color.FromHex("#EE3823");
                }
                else
                {
                    if (connection == NetworkAccess.Internet)
                    {
                        // Equality is an exact, case-sensitive comparison, checked only after both
                        // entries pass the character rules.
                        if (CreatepasswordEntry.Text == ConfirmpasswordEntry.Text)
                        {
                            //ChangePassWord Method Call
                            await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                            // The request sends the smartcard number, the password read at
                            // construction and the new password; PostStatus reports whether the
                            // call went through, and status carries the server's result.
                            changePassword = await _loginAPIService.GetChangePasswordAsync(smcNumber, password, CreatepasswordEntry.Text);

                            if (changePassword.PostStatus)
                            {
                                // Success is decided by comparing the server status with a value
                                // from resources, so changing that resource entry changes what
                                // counts as success.
                                if (changePassword.status.Equals(resourceManager.GetString("passwordSuccessValue")))
                                {
                                    // The success toast is shown on Android only; other platforms
                                    // go straight on to the password lookup.
                                    if (Device.RuntimePlatform == "Android")
                                    {
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("passwordSuccessMessage"));
                                    }

                                    Preferences.Remove("password");
                                    if (connection == NetworkAccess.Internet)
                                    {
                                        // Fetches the password record for the same smartcard; a
                                        // null response leaves the loader state as it is and opens
                                        // nothing.
                                        userPassword = await _loginAPIService.GetUserPasswordAsync(smcNumber);
                                        if (userPassword != null)
                                        {
                                            if (userPassword.PostStatus)
                                            {
                                                ProgressBarLoader.SetBusyStateOff();
                                                // The verification popup is given a new landing page
                                                // instance as its argument and is pushed with
                                                // animation.
                                                PopupNavigation.Instance.PushAsync(new VerificationSecurityCode(new LandingPage()), true);
                                            }
                                            else
                                            {
                                                DependencyService.Get<IMessage>().ToastMessage(userPassword.PostMessage);
                                                ProgressBarLoader.SetBusyStateOff();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                                        ProgressBarLoader.SetBusyStateOff();
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {
                                // When PostStatus is false, the server message is matched against
                                // two known resource values, the failure value and the
                                // incorrect-password value, and each gets its own toast; any other
                                // message gets a generic retry toast.
                                if (changePassword.PostMessage.Equals(resourceManager.GetString("passwordFailureValue")))
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("passwordFailureMessage"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                                else if (changePassword.PostMessage.Equals(resourceManager.GetString("passwordIncorrectValue")))
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("passwordIncorrectMessage"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("valueMismatch"));
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        ProgressBarLoader.SetBusyStateOff();
                    }
                }
	        }
            Btn_Confirm.IsEnabled = true;
        }
        /// <summary>
        /// Disabling the button while the modal is popped keeps a double tap from popping twice.
        /// </summary>
        async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            Back_Button.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            Back_Button.IsEnabled = true;
        }

        /// <summary>
        /// Asks for confirmation first; on No, nothing is cleared and only the label is re-enabled.
        /// </summary>
        async void ChangeAccount_Clicked(object sender, EventArgs e)
        {
            ChangeAcc_Label.IsEnabled = false;
            var Accountremove = await DisplayAlert("Warning !", "Are you sure want to change the Account ?", "Yes", "No");
            if (Accountremove == true)
            {
                // Removes the account-specific preferences, so the next login starts without the
                // previous user's smartcard, phone number, password, device id or update flags.
                Preferences.Remove("smartcard");
                Preferences.Remove("plan");
                Preferences.Remove("CName");
                Preferences.Remove("password");
                Preferences.Remove("passwordExist");
                Preferences.Remove("IsForceUpdateBackButtonpressPopupShow");
                Preferences.Remove("UnSubscribepasswordExist");
                Preferences.Remove("RMN");
                Preferences.Remove("ISUpdatePage");
                Preferences.Remove("PasswordChangeNavigateToForgotPage");
                Preferences.Remove("RMNChangeNavigateToForgotPage");
                Preferences.Remove("DeviceId");
                Preferences.Remove("PushTokenStatus");
                Preferences.Remove("IsDeepLinking");
                Preferences.Remove("playstoreurl");
                Preferences.Remove("appstoreurl");
                Preferences.Remove("LoginVerified");
                Preferences.Remove("IsUpToDate");
                // These in-memory properties are set to empty strings or null rather than removed,
                // and are then written out by the save call below.
                App.Current.Properties["smartcard"] = "";
                App.Current.Properties["Password"] = "";
                App.Current.Properties["RMN"] = "";
                App.Current.Properties["CRId"] = "";
                App.Current.Properties["CName"] = "";
                App.Current.Properties["ChatURL"] = "";
                App.Current.Properties["state"] = "";
                App.Current.Properties["plan"] = "";
                App.Current.Properties["Email"] = "";
                App.Current.Properties["StateName"] = "";
                App.Current.Properties["password"] = "";
                App.Current.Properties["TalvitecBouquestlist"] = null;
                App.Current.Properties["BroadCasteAlacartelist"] =  null;
                App.Current.Properties["PackageList"] = null;
                App.Current.Properties["PackageObject"] = null;
                App.Current.Properties["PackageList"] = null;
                App.Current.Properties["Package1"] = null;
                App.Current.Properties["Package2"] = null;
                App.Current.Properties["BroadCasteBouquestlist"] = null;
                Application.Current.SavePropertiesAsync();
                // The local database is cleared before the login page replaces the current main
                // page.
                App.Database.ClearDatabase();
                Application.Current.MainPage = new LoginPageNew();
            }
            ChangeAcc_Label.IsEnabled = true;
        }

        //Password Validation
        public bool passwordvalidation(string password)
        {
            //Validation For Lower , Upper , Number
            System.Text.RegularExpressions.Regex regexLower = new System.Text.RegularExpressions.Regex("[a-z]+");
            // Together with the lower-case pattern above, these check that at least one character
            // of each class appears anywhere in the string; no symbol is required, and any other
            // characters are allowed.
            System.Text.RegularExpressions.Regex regexUpper = new System.Text.RegularExpressions.Regex("[A-Z]+");
            System.Text.RegularExpressions.Regex regexNumber = new System.Text.RegularExpressions.Regex("[0-9]+");

            bool isValidPassword = false;

            // The checks are nested, so the first missing class settles the result: "Abc12345"
            // matches all three and returns true, while "ABC12345" fails here and returns false
            // without testing the others.
            if (regexLower.IsMatch(password))
            {
                if (regexUpper.IsMatch(password))
                {
                    if (regexNumber.IsMatch(password))
                    {
                        isValidPassword = true;
                    }
                    else
                    {
                        isValidPassword = false;
                    }
                }
                else
                {
                    isValidPassword = false;
                }
            }
            else
            {
                isValidPassword = false;
            }

            return isValidPassword;

        }
    }
}
