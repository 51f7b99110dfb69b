/*
 * Shows the outcome of an add-on purchase as a popup, splitting the returned add-ons into
 * succeeded and failed lists that feed two counters and two list views. The OK button closes the
 * popup and saves app properties, then on Android trims the modal stack and messages the app to
 * open the home page, while on other platforms it pushes a landing page first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Talvitec.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargeResult
    {
        /// <summary>
        /// Filled only by the constructor, then bound as the success list's item source.
        /// </summary>
        public List<AddOnDto> successlist = new List<AddOnDto>();
        public List<AddOnDto> failedlist = new List<AddOnDto>();
        /// <summary>
        /// Looks up localized strings, here the home menu title sent with the navigation message.
        /// </summary>
        System.Resources.ResourceManager resourceManager
                    = new System.Resources.ResourceManager
                    (typeof(Resource.Resources).FullName,
                    typeof(Resource.Resources).GetTypeInfo().Assembly);
        public RechargeResult(PurAddonDto purAddon)
        {
            InitializeComponent();
            // Sorting is by text alone: a Result such as "Add-on Activated Successfully" is
            // lowercased, matches "successfully" and counts as a success, while any other text
            // lands in the failed list.
            foreach (AddOnDto items in purAddon.AddOnOutputDtoList)
            {
                if (items.Result.ToLower().Contains("successfully"))
                {
                    successlist.Add(items);
                }
                else
                {
                    failedlist.Add(items);
                }
            }

            // One package reads "1 package successfully processed", as the failed line does.
            purchasedpackcount.Text = successlist.Count() > 1 ? successlist.Count().ToString() + " packages successfully processed" : successlist.Count().ToString() + " package successfully processed";
            Failedpackcount.Text = failedlist.Count() > 1 ? failedlist.Count().ToString() + " packages failed" : failedlist.Count().ToString() + " package failed";
            ListAddOnsuccess.ItemsSource = successlist;
            ListAddOnfailed.ItemsSource = failedlist;
        }

        async void Ok_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                OkBtn.IsEnabled = false;
                // Disables the button so a second tap cannot start another close and navigation.
                await Task.Run(() =>
                {
                    PopupNavigation.Instance.PopAsync();
                    Application.Current.SavePropertiesAsync();
                });
                var modelcount = Navigation.ModalStack.ToList();
                // The snapshot fixes the loop bound, so with five modal pages the loop pops three
                // and leaves the bottom two.
                for (int i = 0; i < modelcount.Count() - 2; i++)
                {
                    Navigation.PopModalAsync();
                }
                // Sends the home page item and the current modal stack for the app to handle.
                MessagingCenter.Send((App)Application.Current, "PageNavigation", new NavigationPageModel() { pageItem = new Common.PageItem() { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) }, pages = Navigation.ModalStack.ToList() });
                OkBtn.IsEnabled = true;
            }
            else
            {
                OkBtn.IsEnabled = false;
                await Application.Current.SavePropertiesAsync();
                Xamarin.Essentials.Preferences.Set("IsCartLoader", true);
                // The popup is closed without animation only after the landing page push has
                // finished.
                await Navigation.PushModalAsync(new LandingPage()).ContinueWith((_) => PopupNavigation.Instance.PopAsync(false));
                OkBtn.IsEnabled = true;
            }
        }
    }
}
