/*
 * Shows the result of an add-on purchase in a popup, then returns the app to its home page. The
 * constructor builds an AddonResultDto from the purchase result, choosing a green success or red
 * failure header, and binds it to the add-on list. The OK handler closes the popup, saves
 * application properties, trims the modal stack and broadcasts a "PageNavigation" message for the
 * home page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Resources;
using Talvitec.Model;
using Xamarin.Essentials;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddonResultPage : PopupPage
    {
        /// <summary>
        /// Supplies the localized home menu title sent in the navigation message.
        /// </summary>
        private readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(global::Talvitec.Resource.Resources).GetTypeInfo().Assembly);
        public AddonResultPage(PurAddonDto purAddon)
        {
            InitializeComponent();
            AddonResultDto addonResultDto = new AddonResultDto();
            addonResultDto.addonlist = purAddon.AddOnOutputDtoList;
            // Only a failed post puts text in a count field, showing PostMessage through
            // FailureAddonCount; success leaves both empty.
            if (purAddon.PostStatus)
            {
                addonResultDto.HeaderLabel = "SUCCESS !";
                addonResultDto.HeaderBackground = "#8ED936";
                addonResultDto.SuccessfullAddonCount = "";
                addonResultDto.FailureAddonCount = "";
            }
            else
            {
                addonResultDto.HeaderLabel = "FAILURE !";
                addonResultDto.HeaderBackground = "#D93636";
                addonResultDto.SuccessfullAddonCount = "";
                addonResultDto.FailureAddonCount = purAddon.PostMessage;
            }
            // Only the list gets this context, so other page bindings do not see the DTO.
            ListAddOn.BindingContext = addonResultDto;
            
        }

        async void Ok_Button_Clicked(object sender, System.EventArgs e)
        {
            // Disabling the button until the end keeps repeated taps from starting a second
            // close-and-navigate sequence.
            OkBtn.IsEnabled = false;

            if (Device.RuntimePlatform == "iOS")
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                await Application.Current.SavePropertiesAsync();
                if (Device.RuntimePlatform == "iOS")
                {
                    Preferences.Set("IsCartLoader", true);
                }
                List<Page> modelPages = Navigation.ModalStack.ToList();
                // Requests Count - 2 pops, so the two bottom pages stay: five modal pages give
                // three pops, and two or fewer give none.
                for (int page = 0; page < modelPages.Count() - 2; page++)
                {
                    Navigation.PopModalAsync();
                }
                // The pages value is the modal stack read after the pops were requested.
                MessagingCenter.Send((App)Application.Current, "PageNavigation", new NavigationPageModel { pageItem = new Common.PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) }, pages = Navigation.ModalStack.ToList() });
            }
            else
            {
                // Other platforms run the same popup close and property save inside Task.Run.
                await Task.Run(() => { Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true); Application.Current.SavePropertiesAsync(); });
                List<Page> modelPages = Navigation.ModalStack.ToList();
                for (int page = 0; page < modelPages.Count() - 2; page++)
                {
                    Navigation.PopModalAsync();
                }
                MessagingCenter.Send((App)Application.Current, "PageNavigation", new NavigationPageModel { pageItem = new Common.PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) }, pages = Navigation.ModalStack.ToList() });

            }
            OkBtn.IsEnabled = true;
        }
    }
}
