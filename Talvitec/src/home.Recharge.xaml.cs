/*
 * Handles the recharge actions on the home page: a balance refresh that signs the user out when
 * the login response is empty, back-button handling, and click handlers for recharge by amount,
 * quick recharge, managing subscriptions and the MyFTA pack. The click handlers share the
 * IsInBusyState flag so a tap that arrives while an earlier one is still awaiting is ignored, and
 * they turn ProgressBarLoader on and off around their network or database work. Data comes from
 * the login, recharge and packages API services when Connectivity reports Internet. Some paths
 * fall back to cached copies in App.Database when it does not. Quick recharge rebuilds the local
 * cart from the customer's subscription list, sets the IsQuickRecharge preference and opens
 * SummaryPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Package;
using Talvitec.Views.Package.ViewPackage;
using Talvitec.Views.Popups;
using Talvitec.Views.Shoppingcart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec
{
    public partial class home : ContentPage
    {
        /// <summary>
        /// Refreshes the balance label from a fresh login call made with the smartCard value. When
        /// the response carries neither CUST_BAL nor Wallet_LastUpdate, it treats the session as
        /// ended, wipes the stored session data and returns to the login page. Because the method
        /// is async void, exceptions are caught inside it, and the finally block turns the loader
        /// off on every path.
        /// </summary>
        private async void checkAvailableBalanceAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(smartCard))
                {
                    var current = Connectivity.NetworkAccess;
                    LoginDetailsOutputDto loginDetailsOutput = new LoginDetailsOutputDto();
                    if (current == NetworkAccess.Internet)
                    {
                        var logintype = Enums.GetEnumDescription(Enums.LoginType.SMC);
                        loginDetailsOutput = await _loginAPIServices.LoginAync(smartCard, logintype);
                        // Either field being non-empty counts as success. For example, a response
                        // with an empty CUST_BAL but a Wallet_LastUpdate value still takes this
                        // branch, and the label then shows the empty balance.
                        if (!string.IsNullOrEmpty(loginDetailsOutput.CUST_BAL) || !string.IsNullOrEmpty(loginDetailsOutput.Wallet_LastUpdate))
                        {
                            Current_Balance.Text = loginDetailsOutput.CUST_BAL;
                        }
                        else
                        {
                            // A single space blanks the label before the sign-out steps that
                            // follow.
                            Current_Balance.Text = " ";
                            // The server's PostMessage is shown to the user before the session
                            // data is cleared.
                            DependencyService.Get<IMessage>().ToastMessage(loginDetailsOutput.PostMessage);
                            // Removes each persisted Preferences key so the next launch finds no
                            // smart card, password or app-state flags from this session.
                            Preferences.Remove("smartcard");
                            Preferences.Remove("CName");
                            Preferences.Remove("plan");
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
                            // Application properties are overwritten rather than removed: string
                            // entries are set to empty and cached list or object entries to null.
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
                            Application.Current.Properties["PackageList"] = null;
                            Application.Current.Properties["TalvitecBouquestlist"] = null;
                            Application.Current.Properties["BroadCasteAlacartelist"] = null;
                            Application.Current.Properties["PackageObject"] = null;
                            Application.Current.Properties["PackageList"] = null;
                            Application.Current.Properties["Package1"] = null;
                            Application.Current.Properties["Package2"] = null;
                            Application.Current.Properties["BroadCasteBouquestlist"] = null;

                            // The blanked properties are saved and the local database cleared
                            // before MainPage is replaced, so the login page starts with no cached
                            // customer data.
                            await Application.Current.SavePropertiesAsync();
                            await App.Database.ClearDatabase();
                            // Assigning MainPage replaces the whole navigation stack, including
                            // this page.
                            Application.Current.MainPage = new Views.Login.LoginPageNew();
                        }
                    }
                    else
                    {
                        // Offline: the balance is left as it was and only a toast is shown.
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }

                }
                else
                {
                    // Without a smart card no call is made; the user gets the generic retry
                    // message.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                }
            }
            catch (Exception)
            {
                // Any exception from the login call or the sign-out steps ends here with the same
                // generic retry toast.
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
            }
            finally
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }
        /// <summary>
        /// Returning true suppresses the platform's default back action, so this page decides what
        /// back does. BackButtonPressed is started without awaiting so the override can return
        /// synchronously.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }
        /// <summary>
        /// Closes the topmost popup when one is open, otherwise pops this page off the modal stack.
        /// Back therefore dismisses open popups one at a time before it leaves the page.
        /// </summary>
        public async Task BackButtonPressed()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }
        /// <summary>
        /// Fetches the recharge-by-amount options and shows them in a ByAmountRechargePopUp.
        /// IsInBusyState drops taps that arrive while a previous tap is still awaiting. The flag is
        /// cleared at the end whether the fetch succeeded, threw or was skipped for lack of
        /// network.
        /// </summary>
        private async void Rechargenow_Clicked(object sender, EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var byAmountDetailsList = new RechargeByAmountOutputDto();
                    await Task.Run(() =>
                    {
                        // The loader is switched on from a thread-pool task, and the handler waits
                        // for it before starting the fetch.
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });
                    try
                    {
                        // GetAmountDetailsAPI runs on a thread-pool task, and its result is
                        // written to the captured local before the popup is built from it.
                        await Task.Run(async () => { byAmountDetailsList = await GetAmountDetailsAPI(); });
                        ProgressBarLoader.SetBusyStateOff();
                        // The popup receives the whole DTO, including the amtList parsed from
                        // amountBlob.
                        var rechargeViaAmountPopUp = new ByAmountRechargePopUp(byAmountDetailsList);
                        await PopupNavigation.Instance.PushAsync(rechargeViaAmountPopUp);
                    }
                    catch (Exception)
                    {
                        // On any failure the loader is hidden, no popup opens, and the generic
                        // retry toast is shown.
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("PleaseTry"));
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
                 IsInBusyState = false;
            }
           
        }

        /// <summary>
        /// Gets the amount options from the recharge service when online, or from the copy cached
        /// in App.Database when offline. In both cases amountBlob holds a JSON array that is
        /// deserialized into amtList before the DTO is returned.
        /// </summary>
        private async Task<RechargeByAmountOutputDto> GetAmountDetailsAPI()
        {
            RechargeByAmountOutputDto byAmountDetailsList = new RechargeByAmountOutputDto();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                byAmountDetailsList = await _rechargeAPIService.GetByAmountDetails();
                byAmountDetailsList.amtList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
            }
            else
            {
                byAmountDetailsList = await App.Database.GetAmountDetailAsync();
                byAmountDetailsList.amtList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ByAmountDto>>(byAmountDetailsList.amountBlob);
            }
            return byAmountDetailsList;
        }

        /// <summary>
        /// Rebuilds the cart from the customer's current subscriptions and opens SummaryPage. It
        /// branches on the expiry date: today or later uses GetSubscriptionDetails, an earlier date
        /// uses InactiveUserSubscriptioDetail. Both branches require a non-empty Package_ID and
        /// Package_Name, IsChurnPack and IsMarketPack equal to 0, and IsPackDisabled equal to 1.
        /// Offer packs (churn or market flag 1) get an offer-pack message; any other case gets the
        /// inactive warning.
        /// </summary>
        private async void QuickRecharge_Clicked(object sender, EventArgs e)
        {

            // The stored login details are read and CUST_EXP is parsed before the busy check runs.
            var LoginDetails = await App.Database.GetLoginDetails();
            var pack_id = LoginDetails.Package_ID;
            var package = LoginDetails.Package_Name;
            var Date = DateTime.Parse(LoginDetails.CUST_EXP);
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                // Only the date part of now is compared. For example, an expiry parsed as midnight
                // today equals DateTime.Now.Date and counts as active, while yesterday's date
                // takes the expired branch.
                if (Date >= DateTime.Now.Date)
                {
                    if (!string.IsNullOrEmpty(pack_id) && !string.IsNullOrEmpty(package) && LoginDetails.IsChurnPack == 0 && LoginDetails.IsMarketPack == 0 && LoginDetails.IsPackDisabled == 1)
                    {
                        List<ShoppingCart> Carts = new List<ShoppingCart>();
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            var detailsDto = new SubscriptionDetailsDto();
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });
                            await Task.Run(async () =>
                            {
                                // The smart card comes from Preferences, with an empty string as
                                // the default.
                                detailsDto = await _packagesAPIService.GetSubscriptionDetails(Preferences.Get("smartcard", ""));
                            });
                            if (detailsDto.PostStatus)
                            {
                                // If either the main cart or the unsubscribe cart already holds
                                // items, the user must confirm discarding them before the cart is
                                // rebuilt.
                                var items = App.Database.Cart_GetAllCartItems();
                                var itemsu = App.Database.UnsubscribeCart_GetAllCartItems();
                                if (items.Any() || itemsu.Any())
                                {
                                    if (await Application.Current.MainPage.DisplayAlert("Confirmation message", "Do you want to proceed with quick recharge ?", "Yes", "No"))
                                    {
                                        await App.Database.Cart_DeleteAllCartItems();
                                        await App.Database.UnsubscribeCart_DeleteAllCartItems();
                                    }
                                    else
                                    {
                                        // Declining cancels the quick recharge and leaves both
                                        // carts untouched; the cleanup is done here because the
                                        // method returns before the shared cleanup at the end.
                                        IsInBusyState = false;
                                        ProgressBarLoader.SetBusyStateOff();
                                        return;
                                    }
                                }
                                foreach (var item in detailsDto.subscriptionlist)
                                {
                                    // A null cycle becomes empty, then turns into a label: "0"
                                    // gives "Unlimited", "1" gives "1 month", "3" gives "3
                                    // months", and an empty value gives " months".
                                    item.Addon_Cycle = item.Addon_Cycle ?? "";
                                    if (item.Addon_Cycle == "0")
                                    {
                                        item.Addon_Cycle = "Unlimited";
                                    }
                                    else
                                    {
                                        item.Addon_Cycle = item.Addon_Cycle + (item.Addon_Cycle.Equals("1") ? " month" : " months");

                                    }
                                    // IsAlacarte is true for any Addon_type other than Bouquet or
                                    // Basepack, and IsBasepack is true only for Basepack, so a
                                    // Bouquet entry has both flags false.
                                    Carts.Add(new ShoppingCart
                                    {
                                        PackageName = item.Addon_Name,
                                        PackageId = item.PackageID,
                                        Price = item.Addon_Amount,
                                        Month = item.Addon_Cycle,
                                        Poid = item.Addon_Poid,
                                        IsAlacarte = item.Addon_type == "Bouquet" || item.Addon_type == "Basepack" ? false : true,
                                        IsBasepack = item.Addon_type == "Basepack" ? true : false
                                    });
                                }
                                if (Carts.Count > 0)
                                {
                                    // Both carts are emptied again before each built entry is
                                    // saved, so the cart ends up holding exactly the subscription
                                    // list.
                                    await App.Database.Cart_DeleteAllCartItems();
                                    await App.Database.UnsubscribeCart_DeleteAllCartItems();
                                    foreach (var cart in Carts)
                                    {
                                        await App.Database.Cart_SavePackge(cart);
                                    }
                                    // The quick-recharge flag is stored as the string "true"
                                    // before SummaryPage is pushed modally.
                                    Preferences.Set("IsQuickRecharge", "true");
                                    await Navigation.PushModalAsync(new SummaryPage());
                                }
                                else
                                {
                                    // The call succeeded but returned no subscriptions, so nothing
                                    // is saved or opened.
                                    DependencyService.Get<IMessage>().ToastMessage("No Subscribed Packs");
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage("No Subscribed Packs");
                            }

                            // The loader is turned off once the online branch finishes, whatever
                            // the outcome.
                            await Task.Run(() =>
                         {
                             ProgressBarLoader.SetBusyStateOff();
                         });
                        }
                        else
                        {
                            // Offline: the loader was never shown here, and only a toast is given.
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    else if (LoginDetails.IsChurnPack == 1 || LoginDetails.IsMarketPack == 1)
                    {
                        // An active offer pack cannot be quick-recharged; a simple alert explains
                        // this and the cart is not touched.
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("OfferPack"), resourceManager.GetString("ActiveOfferPack"), "Ok");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "Ok");
                    }
                }
                else
                {
                    // Expired branch: same eligibility rules, but subscriptions come from the
                    // inactive-user endpoint, and the failure cases show a popup that can lead to
                    // the packages page.
                    if (!string.IsNullOrEmpty(pack_id) && !string.IsNullOrEmpty(package) && LoginDetails.IsChurnPack == 0 && LoginDetails.IsMarketPack == 0 && LoginDetails.IsPackDisabled == 1)
                    {
                        List<ShoppingCart> Carts = new List<ShoppingCart>();
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            var detailsDto = new SubscriptionDetailsDto();
                            await Task.Run(() =>
                            {
                                ProgressBarLoader.SetBusyStateOn("Loading");
                            });
                            await Task.Run(async () =>
                            {
                                detailsDto = await _packagesAPIService.InactiveUserSubscriptioDetail(Preferences.Get("smartcard", ""));
                            });
                            if (detailsDto.PostStatus)
                            {
                                var items = App.Database.Cart_GetAllCartItems();
                                var itemsu = App.Database.UnsubscribeCart_GetAllCartItems();
                                // Same discard confirmation as the active branch, applied to both
                                // carts.
                                if (items.Any() || itemsu.Any())
                                {
                                    if (await Application.Current.MainPage.DisplayAlert("Confirmation message", "Do you want to proceed with quick recharge ?", "Yes", "No"))
                                    {
                                        await App.Database.Cart_DeleteAllCartItems();
                                        await App.Database.UnsubscribeCart_DeleteAllCartItems();
                                    }
                                    else
                                    {
                                        IsInBusyState = false;
                                        ProgressBarLoader.SetBusyStateOff();
                                        return;
                                    }
                                }
                                foreach (var item in detailsDto.subscriptionlist)
                                {
                                    item.Addon_Cycle = item.Addon_Cycle ?? "";
                                    if (item.Addon_Cycle == "0")
                                    {
                                        // Same cycle-label rules as the active branch.
                                        item.Addon_Cycle = "Unlimited";
                                    }
                                    else
                                    {
                                        item.Addon_Cycle = item.Addon_Cycle + (item.Addon_Cycle.Equals("1") ? " month" : " months");

                                    }
                                    Carts.Add(new ShoppingCart
                                    {
                                        PackageName = item.Addon_Name,
                                        PackageId = item.PackageID,
                                        Price = item.Addon_Amount,
                                        Month = item.Addon_Cycle,
                                        Poid = item.Addon_Poid,
                                        IsAlacarte = item.Addon_type == "Bouquet" || item.Addon_type == "Basepack" ? false : true,
                                        IsBasepack = item.Addon_type == "Basepack" ? true : false
                                    });
                                }
                                // Only the main cart is emptied here before the entries are saved.
                                // The unsubscribe cart was cleared earlier if it held items and
                                // the user confirmed.
                                if (Carts.Count > 0)
                                {
                                    await App.Database.Cart_DeleteAllCartItems();
                                    foreach (var cart in Carts)
                                    {
                                        await App.Database.Cart_SavePackge(cart);

                                    }
                                    Preferences.Set("IsQuickRecharge", "true");
                                    await Navigation.PushModalAsync(new SummaryPage());
                                }
                                else
                                {
                                    // Unsubscribing first keeps a single NavToPackages handler
                                    // registered on Application.Current, so repeated taps do not
                                    // stack handlers. The handler pushes ViewPackage whenever an
                                    // App instance sends that message.
                                    MessagingCenter.Unsubscribe<App>(Application.Current, "NavToPackages");
                                    MessagingCenter.Subscribe<App>(Application.Current, "NavToPackages", (sender2) =>
                                    {
                                        Navigation.PushAsync(new ViewPackage());
                                    });
                                    // The popup shows the inactive warning text together with the
                                    // bt_ok.png button image.
                                    var forceUpdatePopup = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                                    await PopupNavigation.Instance.PushAsync(forceUpdatePopup);
                                }
                            }
                            else
                            {
                                // A failed subscription call for an expired customer gets the same
                                // handler and popup as an empty subscription list.
                                MessagingCenter.Unsubscribe<App>(Application.Current, "NavToPackages");
                                MessagingCenter.Subscribe<App>(Application.Current, "NavToPackages", (sender2) =>
                                {
                                    Navigation.PushAsync(new ViewPackage());
                                });
                                var forceUpdatePopup = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                                await PopupNavigation.Instance.PushAsync(forceUpdatePopup);
                            }

                            // The loader is turned off after the expired online branch ends.
                            await Task.Run(() =>
                         {
                             ProgressBarLoader.SetBusyStateOff();
                         });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    else if (LoginDetails.IsChurnPack == 1 || LoginDetails.IsMarketPack == 1)
                    {
                        // An expired offer pack uses the popup pattern instead of a plain alert,
                        // with the offer-pack texts.
                        MessagingCenter.Unsubscribe<App>(Application.Current, "NavToPackages");
                        MessagingCenter.Subscribe<App>(Application.Current, "NavToPackages", (sender2) =>
                        {
                            Navigation.PushAsync(new ViewPackage());
                        });
                        var forceUpdatePopup = new InActiveAndForceUpdatePopup(resourceManager.GetString("OfferPack"), resourceManager.GetString("ActiveOfferPack"), "bt_ok.png");
                        await PopupNavigation.Instance.PushAsync(forceUpdatePopup);
                    }
                    else
                    {
                        // Any other ineligible expired account gets the inactive warning popup,
                        // which leads to ViewPackage through the message handler.
                        MessagingCenter.Unsubscribe<App>(Application.Current, "NavToPackages");
                        MessagingCenter.Subscribe<App>(Application.Current, "NavToPackages", (sender2) =>
                        {
                            Navigation.PushAsync(new ViewPackage());
                        });
                        var forceUpdatePopup = new InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InactiveOldPack"), "bt_ok.png");
                        await PopupNavigation.Instance.PushAsync(forceUpdatePopup);
                    }
                }
            }
            // Runs after whichever branch finished; the declined-confirmation returns do the same
            // cleanup themselves.
            ProgressBarLoader.SetBusyStateOff();
            IsInBusyState = false;
        }
        /// <summary>
        /// Shows the loader and opens the package management page. The busy flag is held while the
        /// push is awaited so repeated taps are ignored.
        /// </summary>
        private async void ManageSubscriptions_Clicked(object sender, EventArgs e)
        {
            if (!IsInBusyState)
            {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                await Task.Run(() =>
               {
               });
                IsInBusyState = true;
                await Navigation.PushAsync(new ViewPackage());
                IsInBusyState = false;
            }
        }
        /// <summary>
        /// Opens the MyFTA detail page for the customer's current pack after three checks, each of
        /// which clears the busy flag and returns when it fails. The package name must equal
        /// Constants.MYFTA ignoring case, the PlanExpires preference must not be in the past, and
        /// at least one of IsPackDisabled, IsChurnPack or IsMarketPack must be nonzero.
        /// </summary>
        private async void ManageFTA_Clicked(object sender, EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                var packChannelsList = new PackChannelsListNewDto();
                var current = Connectivity.NetworkAccess;
                var loginDetailsOutput = new LoginDetailsOutputDto();
                var LoginDetails = await App.Database.GetLoginDetails();
                loginDetailsOutput = LoginDetails;
                // Both sides are lowercased, so names that differ only in letter case still match.
                // This check runs before the loader is shown, so a non-MyFTA pack only gets an
                // alert.
                if (!(loginDetailsOutput.Package_Name.ToLower().Equals(Constants.MYFTA.ToLower())))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert!", resourceManager.GetString("msg_NonMyFTAModify"), "Ok");
                    IsInBusyState = false;
                    return;
                }
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                // Only dates are compared, so a plan expiring today is still allowed through.
                if (DateTime.Parse(Preferences.Get("PlanExpires", "")).Date < DateTime.Now.Date)
                {
                    DependencyService.Get<IMessage>().ToastMessage("Kindly renew your subscription");
                    
                    ProgressBarLoader.SetBusyStateOff();
                    IsInBusyState = false;

                    return;
                }
                // All three flags at 0 stops the flow with a toast.
                if (loginDetailsOutput.IsPackDisabled == 0 && loginDetailsOutput.IsChurnPack == 0 && loginDetailsOutput.IsMarketPack == 0)
                {
                    DependencyService.Get<IMessage>().ToastMessage("NoPackageName");
                    ProgressBarLoader.SetBusyStateOff();
                    IsInBusyState = false;
                    return ;
                }
                if (current == NetworkAccess.Internet)
                {
                    await Task.Run(async () =>
                    {
                        // Online, the channel list is requested with the pack id, pack name, smart
                        // card and CUST_PLAN_MONTH.
                        packChannelsList = await _packagesAPIService.GetFTAPackChannelDetailsListNew(loginDetailsOutput.Package_ID.ToString(), loginDetailsOutput.Package_Name, smartCard, loginDetailsOutput.CUST_PLAN_MONTH);
                    });
                }
                else
                {
                   await Task.Run(async () =>
                    {
                        // Offline, the cached MyFTA channel details are used. A null result means
                        // nothing is cached, which is reported as no connection.
                        packChannelsList = await App.Database.GetMyFTaChannelDetailsNew();
                    });
                    if (packChannelsList == null)
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        IsInBusyState = false;
                        return;
                    }
                }
                // A false PostStatus shows the server's PostMessage instead of opening the page.
                if (packChannelsList.PostStatus)
                {
                    if (!string.IsNullOrEmpty(packChannelsList.GenreJsonString))
                    {
                        // The channel data arrives as JSON text in GenreJsonString holding a list.
                        // Only its first element is kept and replaces packChannelsList; an empty
                        // list gives null and a return with no message.
                        packChannelsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackChannelsListNewDto>>(packChannelsList.GenreJsonString).FirstOrDefault();
                        if (packChannelsList == null)
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            IsInBusyState = false;
                            return;
                        }
                        // The detail page gets an AddOnDetail marked as the base plan, with the
                        // expiry taken from CUST_EXP and PackageExistPrice converted to a double.
                        var packageList = new MyFTAPackageDetailAnimationPage(new AddOnDetail
                        {
                            PackageId = packChannelsList.PackageId,
                            PackageName = packChannelsList.PackageName,
                            AddonChannelCount = packChannelsList.OverAllChannelCount,
                            Date = loginDetailsOutput.CUST_EXP,
                            ISBasePlan = true,
                            PackageNewPrice = Convert.ToDouble(packChannelsList.PackageExistPrice),
                            Genres = packChannelsList.Genres

                        }, false, true);
                        // The loader is hidden before the modal push so it does not stay over the
                        // new page.
                        ProgressBarLoader.SetBusyStateOff();
                        await Navigation.PushModalAsync(packageList);

                    }
                    else
                    {
                        // An empty GenreJsonString only hides the loader; no page opens and no
                        // message is shown.
                        ProgressBarLoader.SetBusyStateOff();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(packChannelsList.PostMessage);
                    ProgressBarLoader.SetBusyStateOff();
                }
                // Reached after the online or cached paths that did not return early, so the next
                // tap is accepted.
                IsInBusyState = false;
            }
        }
    }
}
