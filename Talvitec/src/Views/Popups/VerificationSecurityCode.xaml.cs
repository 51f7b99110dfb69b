#pragma warning disable CS0105
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Resource;
using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Model;
using Talvitec.Services;
using Talvitec.Views.Login;

namespace Talvitec.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerificationSecurityCode : PopupPage
	{
		readonly LoginAPIServices _loginAPIServices;
		ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());

		/// <summary>
		/// These are read once, when the popup is created, so later changes to these preferences
		/// are not seen by this instance.
		/// </summary>
		string RMNNumber = Preferences.Get("RMN", "");
		string smcNumber = Preferences.Get("smartcard", "");
		string test = Preferences.Get("passoword", "");
		Page LandingPage;
		bool sentotp;

		private bool iosNavigateToLinkPage = false;

		public VerificationSecurityCode(Page landingpage)
		{
			InitializeComponent();
			_loginAPIServices = new LoginAPIServices();
			LandingPage = landingpage;
			// The comparison ignores case. A user still on the default password cannot use the
			// password option, so that radio and its label are hidden and an OTP is sent at once.
			if (Preferences.Get("password", "").ToLower() == resourceManager.GetString("UserDefaultPassword").ToLower())
			{
				PasswordCheckbox.IsVisible = false;
				Pwdlbl.IsVisible = false;
				OTPOnSet();
			}

			Common.ProgressBarLoader.SetBusyStateOff();
		}

		private void ShowAndHidePassword_Tapped(object sender, EventArgs e)
		{
			if (passwordEntry.IsPassword)
			{
				passwordShowText.Text = resourceManager.GetString("Password_Hide");
				passwordEntry.IsPassword = false;
			}
			else
			{
				passwordShowText.Text = resourceManager.GetString("Password_Show");
				passwordEntry.IsPassword = true;
			}
		}

		private void BackButton_Clicked(object sender, EventArgs e)
		{
			BackBtn.IsEnabled = false;
			// With IsUpToDate false, closing the popup also replaces the main page with the login
			// page. In both branches the stored login is cleared first.
			if (Preferences.Get("IsUpToDate", false))
			{
				ClearLoginCache();
				PopupNavigation.Instance.PopAsync();
			}
			else
			{
				ClearLoginCache();
				PopupNavigation.Instance.PopAsync();
				Application.Current.MainPage = new LoginPageNew();
			}

			BackBtn.IsEnabled = true;
		}

		protected override bool OnBackButtonPressed()
		{
			BackBtn.IsEnabled = false;
			if (Preferences.Get("IsUpToDate", false))
			{
				ClearLoginCache();
				PopupNavigation.Instance.PopAsync();
			}
			else
			{
				ClearLoginCache();
				PopupNavigation.Instance.PopAsync();
				Application.Current.MainPage = new LoginPageNew();
			}

			BackBtn.IsEnabled = true;
			// Returning true consumes the hardware back press so that only the navigation above
			// runs.
			return true;
		}

		private void OnPasswordCheckBoxClicked(object sender, EventArgs e)
		{
			// Which verification method is selected is tracked only by the radio image's file
			// name. The cast assumes the source was set from a file name.
			if (((FileImageSource)PasswordCheckbox.Source).File == "ic_radio_unselected.png")
			{
				verification.IsVisible = true;
				passwordEntry.Text = "";
				PasswordCheckbox.Source = "ic_radio_selected.png";
				OTPCheckbox.Source = "ic_radio_unselected.png";
				Password.Text = resourceManager.GetString("Password_enter");
				ForgotPw.IsVisible = true;
				ResendOTP.IsVisible = false;
				ConfirmButtonOTP.IsVisible = false;
				ConfirmButtonPassword.IsVisible = true;
			}
		}

		private void OTPOnSet()
		{
			verification.IsVisible = true;
			passwordEntry.Text = "";
			OTPCheckbox.Source = "ic_radio_selected.png";
			PasswordCheckbox.Source = "ic_radio_unselected.png";
			if (RMNNumber != null && RMNNumber != "")
			{
				// Shows only the first two and last two characters, e.g. "9876543210" becomes
				// "98******10". The stored RMN must have at least two characters or Substring
				// throws.
				Password.Text = "Enter the OTP sent to +91 " + RMNNumber.Substring(0, 2) + "******" + RMNNumber.Substring(RMNNumber.Length - 2);
				SentOTP();
			}

			ResendOTP.IsVisible = true;
			ForgotPw.IsVisible = false;
			ConfirmButtonOTP.IsVisible = true;
			ConfirmButtonPassword.IsVisible = false;
		}

		private void OnOTPCheckBoxClicked(object sender, EventArgs e)
		{
			if (((FileImageSource)OTPCheckbox.Source).File == "ic_radio_unselected.png")
			{
				OTPOnSet();
			}
		}

		private void ForgotPassword_Clicked(object sender, EventArgs e)
		{
			ForgotPw.IsEnabled = false;
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				PopupNavigation.Instance.PopAsync();
				Preferences.Set("PasswordChangeNavigateToForgotPage", "true");
				ForgotPassword page = new ForgotPassword(true);
				Navigation.PushModalAsync(page);
			}
			else
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
			}

			ForgotPw.IsEnabled = true;
		}

		async void SendOtp_Clicked(object sender, EventArgs e)
		{
			SentOTP();
		}

		async void Password_Submit_Button_Clicked(object sender, EventArgs e)
		{
			ConfirmButtonPassword.IsEnabled = false;
			if (!string.IsNullOrEmpty(passwordEntry.Text))
			{
				// Checked against the locally stored password; the comparison is case-sensitive
				// and no server call is made.
				if (passwordEntry.Text == Preferences.Get("password", ""))
				{
					Preferences.Set("passwordExist", resourceManager.GetString("passwordExist"));
					Preferences.Set("LoginVerified", resourceManager.GetString("Verified"));
					// When IsUpToDate is already true, the version and customer-status checks are
					// skipped.
					if (Preferences.Get("IsUpToDate", false))
					{
						await Navigation.PushModalAsync(LandingPage);
						await PopupNavigation.Instance.PopAsync();
					}
					else
					{
						GetUpdateAndInActiveExist();
					}
				}
				else
				{
					string toastMessage = resourceManager.GetString("IncorrectPassword");
					DependencyService.Get<IMessage>().ToastMessage(toastMessage);
				}
			}
			else
			{
				string toastMessage = string.Empty;
				// An empty entry with neither radio selected means no method was chosen, so the
				// user is asked to pick one instead of entering a password.
				if (((FileImageSource)OTPCheckbox.Source).File == "ic_radio_unselected.png" && ((FileImageSource)PasswordCheckbox.Source).File == "ic_radio_unselected.png")
				{
					toastMessage = resourceManager.GetString("VerificationAlert");
				}
				else
				{
					toastMessage = resourceManager.GetString("EnterPW");
				}

				DependencyService.Get<IMessage>().ToastMessage(toastMessage);
			}

			ConfirmButtonPassword.IsEnabled = true;
		}

		async void OTPVerifyButton_Clicked(object sender, EventArgs e)
		{
			ConfirmButtonOTP.IsEnabled = false;
			ForgotPasswordOutputDto model = new ForgotPasswordOutputDto();
			string otp = passwordEntry.Text;
			// sentotp becomes true only after a send returns a non-empty Status, so verification
			// is refused until then.
			if (!sentotp)
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("Click_send_otp"));
			}
			else if (string.IsNullOrEmpty(passwordEntry.Text))
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("EnterOTP"));
			}
			else
			{
				await Task.Run(() => { Common.ProgressBarLoader.SetBusyStateOn("Loading"); });
				try
				{
					string trans_ID = "";
					// Trans_id is stored by SentOTP. Without it, or when it is empty, the entered
					// code cannot be matched to a request.
					if (Application.Current.Properties.ContainsKey("Trans_id"))
					{
						if (!string.IsNullOrEmpty((string)Application.Current.Properties["Trans_id"]))
						{
							trans_ID = (string)Application.Current.Properties["Trans_id"];
							if (Connectivity.NetworkAccess == NetworkAccess.Internet)
							{
								model = await _loginAPIServices.ForgotPasswordOTPVerifyAync(smcNumber, trans_ID, otp);
								// Only Status_code "0" counts as verified. Any other code shows
								// the server's PostMessage.
								if (model.Status_code == "0")
								{
									Common.ProgressBarLoader.SetBusyStateOff();
									Preferences.Set("LoginVerified", resourceManager.GetString("Verified"));

									if (Preferences.Get("IsUpToDate", false))
									{
										await Navigation.PushModalAsync(LandingPage);
										await PopupNavigation.Instance.PopAsync();
									}
									else
									{
										GetUpdateAndInActiveExist();
									}
								}
								else
								{
									Common.ProgressBarLoader.SetBusyStateOff();
									DependencyService.Get<IMessage>().ToastMessage(model.PostMessage);
								}
							}
							else
							{
								Common.ProgressBarLoader.SetBusyStateOff();
								DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
							}
						}
						else
						{
							Common.ProgressBarLoader.SetBusyStateOff();
							DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("ValidOTP"));
						}
					}
					else
					{
						Common.ProgressBarLoader.SetBusyStateOff();
						DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("ValidOTP"));
					}
				}
				catch (Exception)
				{
					Common.ProgressBarLoader.SetBusyStateOff();
					DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
				}
			}

			ConfirmButtonOTP.IsEnabled = true;
		}

		private async void SentOTP()
		{
			ResendOTP.IsEnabled = false;
			try
			{
				ForgotPasswordOutputDto frgtPassword = new ForgotPasswordOutputDto();
				await Task.Run(() => { Common.ProgressBarLoader.SetBusyStateOn("Loading"); });
				await Task.Run(async () =>
				{
					var otpmode = string.Empty;
					otpmode = "1";

					if (Connectivity.NetworkAccess == NetworkAccess.Internet)
					{
						frgtPassword = await _loginAPIServices.ForgotPasswordAync(smcNumber, otpmode);
						// The transaction id is kept in application properties so that
						// OTPVerifyButton_Clicked can send it with the entered code.
						Application.Current.Properties["Trans_id"] = frgtPassword.Trans_id;
					}
					else
					{
						Common.ProgressBarLoader.SetBusyStateOff();
						DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
					}
				});
				Common.ProgressBarLoader.SetBusyStateOff();
				// The status text from the response is shown as the toast. An empty Status leaves
				// sentotp unchanged.
				if (!string.IsNullOrEmpty(frgtPassword.Status))
				{
					var toastMessgae = frgtPassword.Status;
					sentotp = true;
					DependencyService.Get<IMessage>().ToastMessage(toastMessgae);
				}
			}
			catch (Exception ex)
			{
				string errovalue = ex.Message;
				DependencyService.Get<IMessage>().ToastMessage(errovalue);
				Common.ProgressBarLoader.SetBusyStateOff();
			}

			ResendOTP.IsEnabled = true;
		}

		/// <summary>
		/// Callers do not await this method, so the navigation that follows them runs while
		/// preferences, properties and the database are still being cleared.
		/// </summary>
		private async void ClearLoginCache()
		{
			//Remove preferrencess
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

			//Remove Property values
			Application.Current.Properties["smartcard"] = "";
			Application.Current.Properties["Password"] = "";
			Application.Current.Properties["RMN"] = "";
			Application.Current.Properties["CRId"] = "";
			Application.Current.Properties["CName"] = "";
			Application.Current.Properties["ChatURL"] = "";
			Application.Current.Properties["state"] = "";
			Application.Current.Properties["plan"] = "";
			Application.Current.Properties["Email"] = "";
			Application.Current.Properties["StateName"] = "";
			Application.Current.Properties["password"] = "";
			Application.Current.Properties["TalvitecBouquestlist"] = null;
			Application.Current.Properties["BroadCasteAlacartelist"] = null;
			Application.Current.Properties["PackageList"] = null;
			Application.Current.Properties["PackageObject"] = null;
			Application.Current.Properties["PackageList"] = null;
			Application.Current.Properties["Package1"] = null;
			Application.Current.Properties["Package2"] = null;
			Application.Current.Properties["BroadCasteBouquestlist"] = null;
			// Persists the blanked properties before the local database is cleared.
			await Application.Current.SavePropertiesAsync();
			await App.Database.ClearDatabase();
		}

		private async void GetUpdateAndInActiveExist()
		{

			// This proceeds only when LoginVerified matches the Verified resource string. Both
			// callers set it just before calling.
			if (Preferences.Get("LoginVerified", string.Empty).Equals(resourceManager.GetString("Verified")))
			{
				LoginDetailsOutputDto loginData = new LoginDetailsOutputDto();
				////For IOS vesion and cust status the source return updated values when device rotate has happen.
				////For IOS Avoiding this issue by taking from preferences.
				loginData = await App.Database.GetLoginDetails();

				// With no stored login details nothing happens, and the popup stays open.
				if (loginData != null)
				{


					// On platforms other than iOS and Android no branch runs, and the popup stays
					// open.
					if (Device.RuntimePlatform == "iOS")
					{
						// When VersionCheck returns true, the force-update popup replaces this
						// one, and IsUpToDate stays false so the check runs again next time.
						if (loginData != null && !string.IsNullOrEmpty(loginData.IOS_VersionNumber) && Common.CommonFunctions.VersionCheck(loginData.IOS_VersionNumber))
						{
							iosNavigateToLinkPage = true;
							Preferences.Set("IsUpToDate", false);
							InActiveAndForceUpdatePopup inActiveAndForceUpdatePopup = new InActiveAndForceUpdatePopup(
								resourceManager.GetString("Update_VersionWarning"), resourceManager.GetString("Update_Version"),
								"bt_updatenow.png");
							await PopupNavigation.Instance.PopAsync();
							await PopupNavigation.Instance.PushAsync(inActiveAndForceUpdatePopup);
							return;
						}
						else if (loginData != null && !string.IsNullOrEmpty(loginData.CUST_STATUS))
						{
							iosNavigateToLinkPage = false;
							// The inactive-user popup appears only when the status is inactive and
							// all three pack flags are zero. Any flag set lets the user through.
							if (loginData.CUST_STATUS.Equals(((int)CustomerStatus.InActive).ToString()) && loginData.IsPackDisabled == 0 && loginData.IsChurnPack == 0 && loginData.IsMarketPack == 0)
							{
								Preferences.Set("IsUpToDate", false);
								InActiveAndForceUpdatePopup inActiveUserPopup = new InActiveAndForceUpdatePopup(
									resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InActiveUser"), "bt_ok.png");
								await PopupNavigation.Instance.PopAsync();
								await PopupNavigation.Instance.PushAsync(inActiveUserPopup);
							}
							else
							{
								// Marks the session as up to date, so later verifications go
								// straight to the landing page.
								Preferences.Set("IsUpToDate", true);
								await Navigation.PushModalAsync(new LandingPage());
								await PopupNavigation.Instance.PopAsync();
							}
						}
						else
						{
							Preferences.Set("IsUpToDate", true);
							await Navigation.PushModalAsync(new LandingPage());
							await PopupNavigation.Instance.PopAsync();
						}
					}
					else if (Device.RuntimePlatform == "Android")
					{
						iosNavigateToLinkPage = false;
						if (loginData != null && !string.IsNullOrEmpty(loginData.Android_VersionNumber) && Common.CommonFunctions.VersionCheck(loginData.Android_VersionNumber))
						{
							Preferences.Set("IsUpToDate", false);
							InActiveAndForceUpdatePopup inActiveAndForceUpdatePopup = new InActiveAndForceUpdatePopup(
								resourceManager.GetString("Update_VersionWarning"), resourceManager.GetString("Update_Version"),
								"bt_updatenow.png");
							await PopupNavigation.Instance.PopAsync();
							await PopupNavigation.Instance.PushAsync(inActiveAndForceUpdatePopup);
						}
						else if (loginData != null && !string.IsNullOrEmpty(loginData.CUST_STATUS))
						{
							if (loginData.CUST_STATUS.Equals(((int)CustomerStatus.InActive).ToString()) && loginData.IsPackDisabled == 0 && loginData.IsChurnPack == 0 && loginData.IsMarketPack == 0)
							{
								Preferences.Set("IsUpToDate", false);
								InActiveAndForceUpdatePopup inActiveUserPopup = new InActiveAndForceUpdatePopup(
									resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InActiveUser"), "bt_ok.png");
								await PopupNavigation.Instance.PopAsync();
								await PopupNavigation.Instance.PushAsync(inActiveUserPopup);
							}
							else
							{
								Preferences.Set("IsUpToDate", true);
								await Navigation.PushModalAsync(LandingPage);
								await PopupNavigation.Instance.PopAsync();
							}
						}
						else
						{
							Preferences.Set("IsUpToDate", true);
							await Navigation.PushModalAsync(LandingPage);
							await PopupNavigation.Instance.PopAsync();
						}
					}
				}
			}
		}
	}
}
