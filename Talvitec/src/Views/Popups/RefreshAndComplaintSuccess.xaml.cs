/*
 * Shows a popup confirming either a refresh or a filed complaint, choosing which label to show by
 * comparing the passed message with localized resource strings. On OK, Android broadcasts a
 * navigation message carrying a home page item and the current modal stack, while other platforms
 * push a landing page modally; both then pop this popup.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefreshAndComplaintSuccess : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Localized strings come from the app's embedded resources, so callers must pass the same
        /// localized text for the comparisons to match.
        /// </summary>
        System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        public RefreshAndComplaintSuccess()
        {
            InitializeComponent();
        }

        public RefreshAndComplaintSuccess(String message, String CMSNo)
        {
            InitializeComponent();

            // Message must not be null; text matching neither string keeps the XAML layout
            // unchanged.
            if ((message.Equals(resourceManager.GetString("Label_Refresh_OK"))))
            {
                RefreshAndCMS.HeightRequest = 200;
                RefreshLabel.IsVisible = true;
                CMSLabel.IsVisible = false;

            }
            else if ((message.Equals(resourceManager.GetString("Label_CM_OK"))))
            {
                RefreshAndCMS.HeightRequest = 250;
                // The complaint number follows the localized prefix directly, with no separator
                // added here.
                CMSNoLabel.Text = resourceManager.GetString("Label_ComplaintId") + CMSNo;
                RefreshLabel.IsVisible = false;
                CMSLabel.IsVisible = true;
            }
        }

        void ok_Button_Clicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(Xamarin.Forms.Application.Current as App, "PageNavigation", new Talvitec.Model.NavigationPageModel
                {

                    pageItem = new Talvitec.Common.PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) },
                    pages = Navigation.ModalStack.ToList()

                });
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
            else
            {
                Navigation.PushModalAsync(new LandingPage());
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
