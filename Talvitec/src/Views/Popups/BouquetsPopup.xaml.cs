/*
 * Confirmation popup for unsubscribing one pack, identified by the poid and add-on type given to
 * the two-argument constructor. On OK, the stored "UnSubscribepasswordExist" preference picks the
 * path. If it is empty, this popup is swapped for a PasswordPopupPage with the same values. If it
 * equals the "passwordExist" resource, the unsubscribe service is called with the stored smart
 * card. On success it logs in again and opens SubscribedPacks modally; on failure it shows a
 * toast. Any other stored value makes OK do nothing.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.SubscribedPacks;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{ 

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BouquetsPopup : PopupPage
    {
        
        private readonly PackagesAPIServices _packageAPIService;
        private readonly LoginAPIServices _loginAPIServices;
        /// <summary>
        /// Read once when the popup is created; it is an empty string if no smart card was saved.
        /// </summary>
        private string smartCard = Preferences.Get("smartcard", "");
        /// <summary>
        /// Static, so every instance shares the values set by the most recent two-argument
        /// constructor.
        /// </summary>
        private static string Poid = "";
        private static string addOnsType = "";
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// This constructor leaves both API services null, so only the two-argument constructor
        /// supports the unsubscribe path in OkButton_Clicked.
        /// </summary>
        public BouquetsPopup()
        {
            InitializeComponent();
        }

        public BouquetsPopup(string poid, string AddonsType)
        {
            Poid = poid;
            addOnsType = AddonsType;
            _packageAPIService = new PackagesAPIServices();
            _loginAPIServices = new LoginAPIServices();
            InitializeComponent();
        }

        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            string data = Preferences.Get("UnSubscribepasswordExist", "");
            if (string.IsNullOrEmpty(data))
            {
                // Both navigations are started without awaiting, so the password popup replaces
                // this one while the handler returns.
                _ = PopupNavigation.Instance.PopAsync(true);
                _ = PopupNavigation.Instance.PushAsync(new PasswordPopupPage(Poid, addOnsType), true);
            }
            else if (data.Equals(resourceManager.GetString("passwordExist")))
            {
                var alacarteResponse = new UnsubscribeResponse();
                await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The awaited call replaces the empty default response; the PostStatus check
                    // below reads that result.
                    await Task.Run(async () =>
                    {
                        alacarteResponse = await _packageAPIService.UnSubscribedPacksDetails(smartCard, Poid);
                    });

                    if (alacarteResponse.PostStatus)
                    {
                        string mode = Common.Enums.GetEnumDescription(Common.Enums.LoginType.SMC);
                        await Task.Run(async () =>
                        {
                            // The login result is discarded, and SubscribedPacks opens once the
                            // call completes.
                            await _loginAPIServices.LoginAync(smartCard, mode);
                        });

                        ProgressBarLoader.SetBusyStateOff();
                        SubscribedPacks.SubscribedPacks subscribedPacks = new SubscribedPacks.SubscribedPacks(true, addOnsType);
                        _ = Navigation.PushModalAsync(subscribedPacks);
                        // Closes every popup on the stack, this one included, after the modal page
                        // is pushed.
                        _ = PopupNavigation.Instance.PopAllAsync(true);
                    }
                    else
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            StackHide.IsVisible = false;
                        }

                        ProgressBarLoader.SetBusyStateOff();
                        // A PostMessage of exactly "1" is replaced by the generic
                        // "PleaseTryAfterSometime" text; any other message is shown as received.
                        if (alacarteResponse.PostMessage.Equals("1"))
                        {
                            DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("PleaseTryAfterSometime"));

                        }
                        else
                        {
                            DependencyService.Get<Resource.IMessage>().ToastMessage(alacarteResponse.PostMessage);

                        }
                    }
                }
                else
                {
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<Resource.IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
                // Runs after every branch, so the busy indicator is always cleared even when a
                // branch already cleared it.
                ProgressBarLoader.SetBusyStateOff();
            }
        }



        private void CancelButton__Clicked(object sender, EventArgs e)
        {
            // Closes only this popup, without calling any service.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
