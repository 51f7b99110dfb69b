/*
 * A Xamarin.Forms page that, when built with a non-empty URL, has the device open that URL outside
 * the app, and replaces back navigation with modally pushing a new MainPage.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Store : ContentPage
    {
        public Store()
        {
            InitializeComponent();
        }
        public Store(string url)
        {
            NavigationPage.SetHasBackButton(this, true);

            
            InitializeComponent();
            // A null or empty url skips the launch, leaving only the XAML content.
            if (!String.IsNullOrEmpty(url))
            {

                Device.OpenUri(new Uri(url));
            }
          



        }
        protected override bool OnBackButtonPressed()
        {
            BackButton_Clicked();

            // Returning true cancels the default back navigation.
            return true;
        }
        /// <summary>
        /// Because this is async void, OnBackButtonPressed returns before the modal push finishes.
        /// </summary>
        async void BackButton_Clicked()
        {
            // A new MainPage is built on every back press and pushed over this page, which stays
            // on the stack.
            MainPage mainPage = new MainPage();


            await Navigation.PushModalAsync(mainPage);

        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
           

        }



    }
}
