/*
 * Shows the outcome of a recharge by binding a RechargeResponseDto to the page, and handles
 * leaving it through either the back button or the hardware back key. Leaving clears both cart
 * tables and returns home. On Android it pops modal pages down to the bottom two and sends a
 * "PageNavigation" message for the home page; on other platforms it pushes a new LandingPage
 * modally. A static IsInBusyState flag, shared by every instance, keeps a second back request from
 * starting while one is still running.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Recharge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionDetail : ContentPage
    {
        /// <summary>
        /// Set true for the whole back flow and reset at its end, so overlapping taps or key
        /// presses fall through without doing anything.
        /// </summary>
        static bool IsInBusyState;
        System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        public TransactionDetail()
        {
            InitializeComponent();
        }

        public TransactionDetail(RechargeResponseDto inputData)
        {
            InitializeComponent();
            // The data is bound to the named TransDetailBindingContext element, not to the page
            // itself.
            TransDetailBindingContext.BindingContext = inputData;
            var IsSuccess = inputData.IsSuccess;
        }

        async void BackButton_Clicked(object sender, EventArgs e)
        {
            ProgressBarLoader.SetBusyStateOn("Loading");
            await BackFunctionality();
            ProgressBarLoader.SetBusyStateOff();
        }

        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                var Page_Config = Preferences.Get("MainPageInitCount", 0);
                // Example: a stored count of 3 is saved as 2 and the press is swallowed, and 2
                // becomes 1. Only a count below 2 runs the back flow, including the default 0 when
                // the key is missing.
                if (Page_Config < 2)
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                    BackFunctionality();
                    ProgressBarLoader.SetBusyStateOff();
                }
                else
                {
                    Preferences.Set("MainPageInitCount", Page_Config - 1);
                }
            }
            else
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
                BackFunctionality();
                ProgressBarLoader.SetBusyStateOff();
            }
            // Returning true marks the press as handled, so the platform's own back navigation
            // never runs.
            return true;
        }

        private async Task BackFunctionality()
        {
            if (Device.RuntimePlatform == "Android")
            {
                activity.IsEnabled = true;
                activity.IsRunning = true;
                activity.IsVisible = true;
                if (!IsInBusyState)
                {
                    IsInBusyState = true;

                    await Task.Run(() =>
                    {
                        return;
                    });
                    BackBtn.IsEnabled = false;

                    await App.Database.Cart_DeleteAllCartItems();
                    await App.Database.UnsubscribeCart_DeleteAllCartItems();

                    List<Page> pages = Navigation.ModalStack.ToList();
                    // The bound comes from the snapshot list, so with 5 modal pages the loop pops
                    // 3 and leaves the bottom two, and with 2 or fewer it pops nothing.
                    for (int i = 0; i < pages.Count() - 2; i++)
                    {
                        Navigation.PopModalAsync();
                    }

                    // The message carries the home PageItem and a fresh copy of the modal stack
                    // taken after the pops.
                    MessagingCenter.Send(Application.Current as App, "PageNavigation", new NavigationPageModel()
                    {
                        pageItem = new PageItem() { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) },
                        pages = Navigation.ModalStack.ToList(),
                    });

                    BackBtn.IsEnabled = true;

                    IsInBusyState = false;
                }
            }
            else
            {
                activity.IsEnabled = true;
                activity.IsRunning = true;
                activity.IsVisible = true;

                if (!IsInBusyState)
                {
                    IsInBusyState = true;

                    await Task.Run(() =>
                    {
                        return;
                    });

                    BackBtn.IsEnabled = false;

                    if (Device.RuntimePlatform == "iOS")
                    {
                        // The "IsHomePageLoader" preference is set only on iOS, before the landing
                        // page is pushed.
                        Preferences.Set("IsHomePageLoader", true);
                    }

                    await App.Database.Cart_DeleteAllCartItems();
                    await App.Database.UnsubscribeCart_DeleteAllCartItems();

                    // Off Android, home is reached by pushing a new LandingPage instead of popping
                    // the modal stack.
                    await Navigation.PushModalAsync(new LandingPage());

                    BackBtn.IsEnabled = true;

                    IsInBusyState = false;
                }
            }
        }
    }
}
