/*
 * A confirmation popup that removes a subscribed add-on pack, identified by a pack id and add-on
 * type passed to the constructor. Removal depends on a stored preference. If it is empty, this
 * popup is swapped for a password popup. If it matches the resource string "passwordExist", the
 * pack is unsubscribed for the stored smart card, a fresh login refreshes the packages, and the
 * subscribed packs page opens. Failures and lack of internet are reported as toast messages, and
 * Cancel just closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.SubscribedPacks;
using System;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlacartePopup : PopupPage
    {
        #region Private

        /// <summary>
        /// Static, so the id and type set by the two-argument constructor are shared by every
        /// instance and keep their last values after this popup closes.
        /// </summary>
        private static string Poid = "";

        private static String addOnsType = "";

        private readonly PackagesAPIServices _packageAPIService;

        private readonly LoginAPIServices _loginAPIServices;
        #endregion

        #region Fields
        /// <summary>
        /// Read once when the popup is created, so a smart card saved afterwards is not seen by
        /// this instance.
        /// </summary>
        string smartCard = Preferences.Get("smartcard", "");

        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves both service fields unset and the static id and type as last assigned.
        /// </summary>
        public AlacartePopup()
        {
            //Signing Component Intialize
            InitializeComponent();
        }

        public AlacartePopup(string poid, String AddonsType)
        {
            //Initial Declaration
            Poid = poid;
            addOnsType = AddonsType;
            _packageAPIService = new PackagesAPIServices();
            _loginAPIServices = new LoginAPIServices();
            //Signing Component Intialize
            InitializeComponent();
        }
        #endregion

        #region Private Method

        //To Removing the Subscribed Channel
        async private void RemoveButton_Clicked(object sender, EventArgs e)
        {
            // An empty value opens the password popup, and the resource value runs the
            // unsubscribe; any other value does nothing.
            string unsubscribeResetPassword = Preferences.Get("UnSubscribepasswordExist", "");
            if (string.IsNullOrEmpty(unsubscribeResetPassword))
            {
                // Pops this popup first so the password popup replaces it on the popup stack,
                // receiving the same id and type.
                PopupNavigation.Instance.PopAsync();
                PopupNavigation.Instance.PushAsync(new PasswordPopupPage(Poid, addOnsType));

            }
            else if (unsubscribeResetPassword.Equals(resourceManager.GetString("passwordExist")))
            {
                UnsubscribeResponse unsubscribeResponse = new UnsubscribeResponse();
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                //Checking With internet is Enable or Not
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Run(async () =>
                    {
                        unsubscribeResponse = await _packageAPIService.UnSubscribedPacksDetails(smartCard, Poid);
                    });
                    if (unsubscribeResponse.PostStatus == true)
                    {
                        // The login reuses the smart card with the SMC mode description, so
                        // package data reflects the removal before the subscribed packs page is
                        // shown.
                        string mode = Enums.GetEnumDescription(Enums.LoginType.SMC);

                        //REFRESH THE PACKAGES TO CATCH UP LATEST
                        await Task.Run(async () =>
                        {
                            await _loginAPIServices.LoginAync(smartCard, mode);
                        });
                        ProgressBarLoader.SetBusyStateOff();
                        // Receives true and the add-on type; the modal push and the closing of all
                        // popups are not awaited.
                        SubscribedPacks.SubscribedPacks subscribedPacks = new SubscribedPacks.SubscribedPacks(true, addOnsType);
                        Navigation.PushModalAsync(subscribedPacks);
                        PopupNavigation.Instance.PopAllAsync();

                    }
                    else if (("iOS" == Xamarin.Forms.Device.RuntimePlatform))
                    {
                        // Only iOS hides StackHide before the toast; the other branch leaves it
                        // visible.
                        StackHide.IsVisible = false;

                        //Stop the loader
                        ProgressBarLoader.SetBusyStateOff();

                        //Showing the Alert message from Service Side
                        if (unsubscribeResponse.PostMessage.Equals("1"))
                        {
                            // A PostMessage of "1" is replaced by the localized retry message; any
                            // other message is shown as returned.
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTryAfterSometime"));
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(unsubscribeResponse.PostMessage);
                        }
                    }
                    else
                    {

                        //Stop the loader
                        ProgressBarLoader.SetBusyStateOff();

                        //Showing the Alert message from Service Side
                        if (unsubscribeResponse.PostMessage.Equals("1"))
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTryAfterSometime"));
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(unsubscribeResponse.PostMessage);
                        }
                    }

                }
                else
                {
                    //Stop the loader
                    ProgressBarLoader.SetBusyStateOff();

                    // Internet connection is not
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
                // Runs after every branch of the password-exists path, turning the loader off
                // again even though each branch already did.
                ProgressBarLoader.SetBusyStateOff();
            }
        }

        //To Cancel in popup
        private void CancelButton__Clicked(object sender, EventArgs e)
        {
            // Closes only the topmost popup, without unsubscribing anything.
            PopupNavigation.Instance.PopAsync();
        }
        #endregion
    }
}
