using Rg.Plugins.Popup.Services;
using Talvitec.Resource;
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CurrentPassword : ContentPage
	{
		bool IsPassword;
		bool InitialPage;
		
		ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TranslateExtension).GetTypeInfo().Assembly);
		/// <summary>
		/// Leaves IsPassword false, so a correct password leads to the number change page.
		/// </summary>
		public CurrentPassword()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Value picks the flow: true verifies before changing the password, false before changing
		/// the number. isFirstPage only matters in the password flow, where it disables going back.
		/// </summary>
		public CurrentPassword(bool Value,bool isFirstPage)
		{
			InitializeComponent();
			IsPassword = Value;
			InitialPage = isFirstPage;
			passwordEntry.Text = "";
			if (IsPassword)
			{
				if(isFirstPage)
                {
					BackButton.IsEnabled = false;
				}
                else
                {
					BackButton.IsEnabled = true;
				}
				PageTitle.Text = resourceManager.GetString("changePassword");
			}
			else
            {
				BackButton.IsEnabled = true;
				PageTitle.Text = resourceManager.GetString("changeNumber");
			}
		}

		void ShowPasswordTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (passwordEntry.IsPassword)
			{
				// The label names the action the next tap will perform.
				passwordShowText.Text = resourceManager.GetString("Password_Hide");
				passwordEntry.IsPassword = false;
			}
			else
			{
				passwordShowText.Text = resourceManager.GetString("Password_Show");
				passwordEntry.IsPassword = true;
			}
		}

		private async void NextImageButton_Clicked(object sender, EventArgs e)
		{
			// Disabled while the check and the modal push run, so repeated taps push only one
			// page. It is re-enabled once the push completes.
			Btn_Next.IsEnabled = false;
			var password = Preferences.Get("password", "");
			if (String.IsNullOrEmpty(passwordEntry.Text))
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("EnterPassword"));
			}
			else if (passwordEntry.Text != password)
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("passwordIncorrectMessage"));
			}
			else if (IsPassword)
			{
				ChangePassword passwordPage = new ChangePassword();
				await Navigation.PushModalAsync(passwordPage);
			}
			else 
			{
				ChangeNumberPage changeNumberPage = new ChangeNumberPage();
				await Navigation.PushModalAsync(changeNumberPage);
			}
			Btn_Next.IsEnabled = true;
		}

        private void BackButton_Clicked(object sender, EventArgs e)
        {
			BackButton.IsEnabled = false;
			Navigation.PopModalAsync(true);
			BackButton.IsEnabled = true;
        }
    }
}
