/*
 * Builds a page with four collapsible pack sections (curated packs, bouquets, broadcaster bouquets
 * and à la carte) plus a cart toolbar button. Both constructors clear the two "Package"
 * application properties and add the cart button. That button's command checks the stored login's
 * status and expiry against the two cart tables before it opens the summary page modally. Both
 * constructors also subscribe to "LanguageSelection", so a language picked elsewhere replaces
 * SpecificLanguage. Every header, plus and minus handler routes through InitialSetup, which
 * OnAppearing also calls to reopen the section saved in the static recentActivepage.
 * GetLanguageList fills the static languagelist from the API or the local database, then reruns
 * the curated setup if the list arrived after that section opened.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Talvitec.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talvitec.Package;
using System.Net.Http;
using Newtonsoft.Json;
using Talvitec.Views.Package.ContentViews;
using System.Collections.Generic;

namespace Talvitec.Views.Package.ViewPackage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPackage : ContentPage
    {
        /// <summary>
        /// Created in each constructor. OnAppearing uses it to request subscription details, and
        /// GetLanguageList uses it to fetch the language list when online.
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIServices;

        /// <summary>
        /// Static, so the last section touched (1 curated, 2 bouquets, 3 broadcaster bouquets, 4 à
        /// la carte) outlives this page instance. InitialSetup stores its pack argument even when
        /// collapsing, so after a minus tap on section 3 the next OnAppearing reopens section 3
        /// expanded.
        /// </summary>
        static int recentActivepage = 1;

        /// <summary>
        /// Static and shared by every instance of the page. GetLanguageList fills it, the language
        /// picker pages receive it, and InitialSetup reads its languagesList. Until the first load
        /// finishes it is null, so every read of it goes through null-conditional access.
        /// </summary>
        private static LanguageListDto languagelist;

        /// <summary>
        /// Language to show in the curated section. When it is non-null, InitialSetup binds it
        /// directly instead of resolving a language from preferences. The parameterless constructor
        /// leaves it null until a "LanguageSelection" message arrives.
        /// </summary>
        private LanguagesDto SpecificLanguage;

        /// <summary>
        /// Default entry: starts the language list load, resets the saved section to the curated
        /// one and clears the broadcaster bouquet's active pack name.
        /// </summary>
        public ViewPackage()
        {
            InitializeComponent();
            // The busy call runs on a pool thread and is not awaited, so the constructor continues
            // while the loader is being shown.
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");

            });

            Task.Run(() =>
            {

            });
            _packagesAPIServices = new PackagesAPIServices();
            // Both package slots are reset whenever the page is built, so choices held in them
            // from an earlier visit are dropped.
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            // A new page opened this way always starts with the curated section, whatever an
            // earlier instance left in the static field.
            recentActivepage = 1;
            // InitialSetup and the badge handler both address this button through
            // ToolbarItems.First(), so it must remain the first toolbar item.
            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "ic_cart.png",
                Text = "cart",
                Command = new Command(async () =>
                {
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");

                    });
                    await Task.Run(() =>
                    {

                    });
                    // Cart gate: the stored login decides which cart contents allow checkout. Only
                    // status "0" with a non-empty expiry on or after today uses both carts. Every
                    // other case (expired, another status, empty status) requires a base pack in
                    // the main cart.
                    var item = await App.Database.GetLoginDetails();
                    if (!string.IsNullOrEmpty(item.CUST_STATUS))
                    {
                        if (item.CUST_STATUS.Equals("0") && !string.IsNullOrEmpty(item.CUST_EXP))
                        {
                            // DateTime.Parse is compared with midnight today, so an expiry of
                            // today at any time passes; for example, an expiry of today at 18:00
                            // is greater than or equal to today at 00:00.
                            if (DateTime.Parse(item.CUST_EXP) >= DateTime.Now.Date)
                            {
                                var CartData = App.Database.Cart_GetAllCartItems();
                                var UnsubscribeCartData = App.Database.UnsubscribeCart_GetAllCartItems();
                                // An active subscriber may proceed with items in either table. An
                                // empty main cart and an empty unsubscribe cart together end here
                                // with the localized toast.
                                if (CartData.Any() || UnsubscribeCartData.Any())
                                {
                                    // With no base pack in the unsubscribe cart, the summary opens
                                    // even if the main cart is empty. The else-if below is the
                                    // exact complement, so it always runs when this test fails.
                                    if (UnsubscribeCartData.FirstOrDefault(a => a.IsBasepack) == null)
                                    {
                                        var cart = new Shoppingcart.SummaryPage();
                                        await Navigation.PushModalAsync(cart);
                                    }
                                    else if (UnsubscribeCartData.FirstOrDefault(a => a.IsBasepack) != null)
                                    {
                                        // When the unsubscribe cart holds a base pack, the main
                                        // cart must also contain one before checkout.
                                        if (CartData.FirstOrDefault(a => a.IsBasepack) != null)
                                        {
                                            var cart = new Shoppingcart.SummaryPage();
                                            await Navigation.PushModalAsync(cart);
                                        }
                                        else
                                        {
                                            DependencyService.Get<IMessage>().ToastMessage("Select Curate pack to proceed");
                                            // Each path that stays on this page turns the busy
                                            // state off itself. On the navigation paths the call
                                            // is not made here.
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                }
                                else
                                {
                                    // This toast text comes from the resource file through
                                    // resourceManager, while the other toasts in this command use
                                    // literal strings.
                                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("SelectAtleastOneItem"));
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {
                                // Expiry is in the past: the unsubscribe cart is ignored, and only
                                // a base pack in the main cart allows checkout.
                                if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                                {
                                    var cart = new Shoppingcart.SummaryPage();
                                    await Navigation.PushModalAsync(cart);
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage("Dear subscriber your account is due for renewal , kindly select a pack from Northstar curated packs to reconnect with us.");
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                        }
                        else
                        {
                            // Status is set but is not "0", or the expiry is empty: the same
                            // base-pack rule applies as for an expired subscription.
                            if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                            {
                                var cart = new Shoppingcart.SummaryPage();
                                await Navigation.PushModalAsync(cart);
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage("Dear subscriber your account is due for renewal , kindly select a pack from Northstar curated packs to reconnect with us.");
                                ProgressBarLoader.SetBusyStateOff();
                            }
                        }
                    }
                    else
                    {
                        // No status is stored at all: the same base-pack rule applies.
                        if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                        {
                            var cart = new Shoppingcart.SummaryPage();
                            await Navigation.PushModalAsync(cart);
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage("Dear subscriber your account is due for renewal , kindly select a pack from Northstar curated packs to reconnect with us.");
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }

                })
            });
            // This async void call is not awaited, so languagelist can still be null when
            // OnAppearing first runs InitialSetup; GetLanguageList's final check covers that case.
            GetLanguageList();
            // Unsubscribing before subscribing keeps only one handler under the App subscriber.
            // The newest page instance's handler replaces any older one, and only that newest
            // instance receives language picks.
            MessagingCenter.Unsubscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection");
            MessagingCenter.Subscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection", (sender, arg) =>
            {
                SpecificLanguage = arg;
            });
            // Clears the static active pack name on BroadcasterBouquet so a new page does not
            // carry over an earlier pack name.
            ContentViews.BroadcasterBouquet.ActivePackName = string.Empty;
        }

        /// <summary>
        /// Entry with a chosen language: seeds SpecificLanguage from the arguments, so the curated
        /// section binds it directly. This constructor does not reset recentActivepage and does not
        /// call GetLanguageList, so it relies on a languagelist already loaded by an earlier
        /// instance.
        /// </summary>
        public ViewPackage(int LanguageId,string LanguageName,string LanguageImage)
        {
            InitializeComponent();
            Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");

            });

            Task.Run(() =>
            {

            });
            _packagesAPIServices = new PackagesAPIServices();
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;

            // Same cart gate as the parameterless constructor. Only the toast texts differ, and
            // here they are all literal strings. It must also stay the first toolbar item.
            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = "ic_cart.png",
                Text = "cart",
                Command = new Command(async () =>
                {
                    await Task.Run(() =>
                    {
                        ProgressBarLoader.SetBusyStateOn("Loading");

                    });
                    await Task.Run(() =>
                    {

                    });
                    var item = await App.Database.GetLoginDetails();
                    if (!string.IsNullOrEmpty(item.CUST_STATUS))
                    {
                        if (item.CUST_STATUS.Equals("0") && !string.IsNullOrEmpty(item.CUST_EXP))
                        {
                            if (DateTime.Parse(item.CUST_EXP) >= DateTime.Now.Date)
                            {
                                var CartData = App.Database.Cart_GetAllCartItems();
                                var UnsubscribeCartData = App.Database.UnsubscribeCart_GetAllCartItems();
                                if (CartData.Any() || UnsubscribeCartData.Any())
                                {
                                    if (UnsubscribeCartData.FirstOrDefault(a=>a.IsBasepack) == null)
                                    {
                                        var cart = new Shoppingcart.SummaryPage();
                                        await Navigation.PushModalAsync(cart);
                                    }
                                    else if (UnsubscribeCartData.FirstOrDefault(a => a.IsBasepack) != null)
                                    {
                                        if (CartData.FirstOrDefault(a => a.IsBasepack) != null)
                                        {
                                            var cart = new Shoppingcart.SummaryPage();
                                            await Navigation.PushModalAsync(cart);
                                        }
                                        else
                                        {
                                            DependencyService.Get<IMessage>().ToastMessage("Select Curate pack to proceed");
                                            ProgressBarLoader.SetBusyStateOff();
                                        }
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage("Select packs to proceed");
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                            else
                            {
                                if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                                {
                                    var cart = new Shoppingcart.SummaryPage();
                                    await Navigation.PushModalAsync(cart);
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ToastMessage("Select curate pack to proceed");
                                    ProgressBarLoader.SetBusyStateOff();
                                }
                            }
                        }
                        else
                        {
                            if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                            {
                                var cart = new Shoppingcart.SummaryPage();
                                await Navigation.PushModalAsync(cart);
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ToastMessage("Select curate pack to proceed");
                                ProgressBarLoader.SetBusyStateOff();
                            }
                        }
                    }
                    else
                    {
                        if (App.Database.Cart_GetAllCartItems().FirstOrDefault(a => a.IsBasepack) != null)
                        {
                            var cart = new Shoppingcart.SummaryPage();
                            await Navigation.PushModalAsync(cart);
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ToastMessage("Select curate pack to proceed");
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }

                })
            });
            // A fresh DTO built from the three arguments. Only the id, the image and the name are
            // set.
            SpecificLanguage = new LanguagesDto();
            SpecificLanguage.ILANGUAGEID = LanguageId;
            SpecificLanguage.VLanguageImage = LanguageImage;
            SpecificLanguage.VLANGUAGENAME = LanguageName;
            // As in the other constructor, this replaces any earlier page's handler, so a later
            // pick overrides the language passed in.
            MessagingCenter.Unsubscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection");
            MessagingCenter.Subscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection", (sender, arg) =>
            {
                SpecificLanguage = arg;
            });
        }

        /// <summary>
        /// Sets up the cart badge listener, clears the cart after a quick recharge, requests
        /// subscription details when online and reopens the saved section.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The badge listener lives only while the page is visible; OnDisappearing removes it,
            // so hidden instances do not update their toolbar.
            MessagingCenter.Unsubscribe<App>(this, "SetCartBadge");
            MessagingCenter.Subscribe<App>(this, "SetCartBadge", (sender) =>
            {
                // A non-empty cart shows its count with the highlight colors. An empty cart shows
                // "0" with transparent colors, which hides the badge.
                if (App.Database.Cart_GetAllCartItems().Count() > 0)
                {
                    DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(),
                    App.Database.Cart_GetAllCartItems().Count().ToString(),
                        Color.FromHex("#DF3277"), Color.White);
                }
                else
                {
                    DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(), "0", Color.Transparent, Color.Transparent);
                }
                
            });

            // The flag is stored as the string "true". It is reset to "false" right after the cart
            // is emptied, so the clear happens once per quick recharge.
            if (Preferences.Get("IsQuickRecharge", "") == "true")
            {
                App.Database.Cart_DeleteAllCartItems();
                Preferences.Set("IsQuickRecharge", "false");
            }

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Not awaited, and its result is not used here; it runs only when full internet
                // access is reported.
                _packagesAPIServices.GetSubscriptionDetails(Preferences.Get("smartcard", ""));
            }
            // Reopens whichever section was last touched. It always expands, even if that section
            // was collapsed before leaving.
            InitialSetup(recentActivepage, true);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "SetCartBadge");
        }


      
        /// <summary>
        /// Opens or closes one section. Pack selects the section (1 to 4), and expand says whether
        /// to open it. The chosen header is highlighted at once. After a one-second delay, sections
        /// 4, 3, 2 and 1 are visited in that order: the chosen one loads its data and every other
        /// one is collapsed. With expand false, the chosen section also falls into its collapse
        /// branch. The &amp; operator on two plain bools gives the same result as &amp;&amp; here.
        /// </summary>
        private async void InitialSetup(int Pack, bool expand)
        {
            // Refreshes the badge on each call with the current count. It uses the highlight
            // colors even when the count is zero, unlike the message handler in OnAppearing.
            DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, ToolbarItems.First(),
                App.Database.Cart_GetAllCartItems().Count().ToString(),
                        Color.FromHex("#DF3277"), Color.White);

            // Saved even when collapsing, which is why OnAppearing later reopens this section.
            recentActivepage = Pack;
            if (Pack == 1 & expand)
            {
                TalvitecCuratePackLabel.TextColor = Color.FromHex("#EE3823");
                TalvitecCuratePackPlusButton.IsVisible = false;
                TalvitecCuratePackMinusButton.IsVisible = true;
                TalvitecCuratePackSearchButton.IsVisible = true;
                TalvitecCuratePackList.IsVisible = true;
            }

            if (Pack == 2 & expand)
            {
                TalvitecBouquetsLabel.TextColor = Color.FromHex("#EE3823");
                TalvitecBouquetsPlusButton.IsVisible = false;
                TalvitecBouquetsMinusButton.IsVisible = true;
                TalvitecBouquetsSearchButton.IsVisible = true;
                TalvitecBouquetsList.IsVisible = true;
            }
            if (Pack == 3 & expand)
            {
                BroadcasterBouquetLabel.TextColor = Color.FromHex("#EE3823");
                BroadcasterBouquetPlusButton.IsVisible = false;
                BroadcasterBouquetMinusButton.IsVisible = true;
                BroadcasterBouquetSearchButton.IsVisible = true;
                BroadcasterBouquetList.IsVisible = true;
            }
            


            if (Pack == 4 & expand)
            {
                BroadcasterAlacarteLabel.TextColor = Color.FromHex("#EE3823");
                BroadcasterAlacartePlusButton.IsVisible = false;
                BroadcasterAlacarteMinusButton.IsVisible = true;
                BroadcasterAlacarteSearchButton.IsVisible = true;
                BroadcasterAlacarteList.IsVisible = true;
            }
            
            // The busy state is turned off again only on the curated paths and the collapse path.
            // For Pack 2 to 4 with expand true, this method leaves it on.
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");

            });
            await Task.Run(() =>
            {

            });
            // Gives the busy state a second to start before the section lists are touched.
            await Task.Delay(1000);
            if (Pack == 4 & expand)
            {
                // The list loads start without being awaited, so InitialSetup returns while data
                // is still arriving.
                BroadcasterAlacarteList.GetAlacarteListAsync();
            }
            else
            {
                BroadcasterAlacarteLabel.TextColor = Color.FromHex("#333333");
                BroadcasterAlacartePlusButton.IsVisible = true;
                BroadcasterAlacarteMinusButton.IsVisible = false;
                BroadcasterAlacarteSearchButton.IsVisible = false;
                BroadcasterAlacarteList.IsVisible = false;
            }
            if (Pack == 3 & expand)
            {
                BroadcasterBouquetList.GetBroadcasterListAsync();
            }
            else
            {
                BroadcasterBouquetLabel.TextColor = Color.FromHex("#333333");
                BroadcasterBouquetPlusButton.IsVisible = true;
                BroadcasterBouquetMinusButton.IsVisible = false;
                BroadcasterBouquetSearchButton.IsVisible = false;
                BroadcasterBouquetList.IsVisible = false;
            }
            if (Pack == 2 & expand)
            {
                TalvitecBouquetsList.PackList();
            }
            else
            {
                TalvitecBouquetsLabel.TextColor = Color.FromHex("#333333");
                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                TalvitecBouquetsSearchButton.IsVisible = false;
                TalvitecBouquetsList.IsVisible = false;
            }
            // The curated language is resolved in this order: SpecificLanguage, then the saved
            // "LanguageName" preference matched without regard to case, then the first language in
            // the list. If none is found, PackageObject is cleared, the binding is cleared and
            // LanguageId is stored as 0.
            if (Pack == 1 & expand)
            {
                if (SpecificLanguage == null)
                {
                    string UserLanguagenName = Preferences.Get("LanguageName", string.Empty);
                    if (!string.IsNullOrEmpty(UserLanguagenName))
                    {
                        // Both names are lower-cased before comparison. For example, a saved
                        // "hindi" matches a list entry "Hindi".
                        var SelectedLanguage = languagelist?.languagesList?.Where(a => a.VLANGUAGENAME.ToLower().Equals(UserLanguagenName.ToLower())).FirstOrDefault();
                        if (SelectedLanguage != null)
                        {
                            Application.Current.Properties["PackageObject"] = SelectedLanguage;
                            // When the bound language already has this id, the package list is
                            // requested directly. Otherwise the context is set to null first, so
                            // the assignment always changes BindingContext, even if the same
                            // object was bound before.
                            if (TalvitecCuratePack.BindingContext != null && ((LanguagesDto)TalvitecCuratePack.BindingContext).ILANGUAGEID == SelectedLanguage.ILANGUAGEID)
                            {
                                TalvitecCuratePack.BindingContext = SelectedLanguage;
                                Preferences.Set("LanguageId", SelectedLanguage.ILANGUAGEID);
                                TalvitecCuratePackList.GetLanguagePackageList(SelectedLanguage.ILANGUAGEID.ToString());
                                ProgressBarLoader.SetBusyStateOff();
                            }
                            else
                            {
                                TalvitecCuratePack.BindingContext = null;
                                TalvitecCuratePack.BindingContext = SelectedLanguage;
                                Preferences.Set("LanguageId", SelectedLanguage.ILANGUAGEID);
                            }
                            ProgressBarLoader.SetBusyStateOff();
                        }
                        else
                        {
                            Application.Current.Properties["PackageObject"] = null;
                            TalvitecCuratePack.BindingContext = null;
                            Preferences.Set("LanguageId", 0);
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }
                    else
                    {
                        // No saved name, so the first entry of the loaded list becomes the default
                        // language.
                        var DefaultSelectedLanguage = languagelist?.languagesList?.FirstOrDefault();
                        if (DefaultSelectedLanguage != null)
                        {
                            Application.Current.Properties["PackageObject"] = DefaultSelectedLanguage;
                            if (TalvitecCuratePack.BindingContext != null && ((LanguagesDto)TalvitecCuratePack.BindingContext).ILANGUAGEID == DefaultSelectedLanguage.ILANGUAGEID)
                            {
                                TalvitecCuratePack.BindingContext = DefaultSelectedLanguage;
                                Preferences.Set("LanguageId", DefaultSelectedLanguage.ILANGUAGEID);
                                TalvitecCuratePackList.GetLanguagePackageList(DefaultSelectedLanguage.ILANGUAGEID.ToString());
                                ProgressBarLoader.SetBusyStateOff();
                            }
                            else
                            {
                                TalvitecCuratePack.BindingContext = null;
                                TalvitecCuratePack.BindingContext = DefaultSelectedLanguage;
                                Preferences.Set("LanguageId", DefaultSelectedLanguage.ILANGUAGEID);
                            }
                            ProgressBarLoader.SetBusyStateOff();
                        }
                        else
                        {
                            Application.Current.Properties["PackageObject"] = null;
                            TalvitecCuratePack.BindingContext = null;
                            Preferences.Set("LanguageId", 0);
                            ProgressBarLoader.SetBusyStateOff();
                        }
                    }
                }
                else
                {
                    // A picked or constructor-supplied language always rebinds through null. This
                    // path does not call GetLanguagePackageList directly.
                    Application.Current.Properties["PackageObject"] = SpecificLanguage;
                    TalvitecCuratePack.BindingContext = null;
                    TalvitecCuratePack.BindingContext = SpecificLanguage;
                    Preferences.Set("LanguageId", SpecificLanguage.ILANGUAGEID);
                    ProgressBarLoader.SetBusyStateOff();
                }
            }
            else
            {
                // Collapsing the curated section only changes visibility and colors; its binding
                // and PackageObject are left as they were.
                TalvitecCuratePackLabel.TextColor = Color.FromHex("#333333");
                TalvitecCuratePackPlusButton.IsVisible = true;
                TalvitecCuratePackMinusButton.IsVisible = false;
                TalvitecCuratePackSearchButton.IsVisible = false;
                TalvitecCuratePackList.IsVisible = false;
            }
            // The collapse path has no list load that could keep the loader busy, so it turns the
            // busy state off here.
            if (!expand)
            {
                ProgressBarLoader.SetBusyStateOff();
            }
        }

        /// <summary>
        /// Plus buttons open their section; minus buttons close it. Each one also records its
        /// section as the last one used.
        /// </summary>
        private void TalvitecCuratePackPlusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(1, true);
        }


        private void TalvitecCuratePackMinusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(1, false);
        }

        private void TalvitecBouquetsPlusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(2, true);
        }

        private void TalvitecBouquetsMinusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(2, false);
        }

        private void BroadcasterBouquetPlusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(3, true);
        }

        private void BroadcasterBouquetMinusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(3, false);
        }

        private void BroadcasterAlacartePlusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(4, true);
        }

        private void BroadcasterAlacarteMinusButton_Clicked(object sender, EventArgs e)
        {
            InitialSetup(4, false);
        }

        /// <summary>
        /// Opens the language picker modally and passes it the shared language list, which may
        /// still be empty if loading has not finished.
        /// </summary>
        private async Task LanguageSelection_Clicked(object sender, EventArgs e)
        {
            var languageSelectionpage = new TalviTecCuartePacks(languagelist);
            await Navigation.PushModalAsync(languageSelectionpage);
        }

        /// <summary>
        /// This reads the Talvitec.Resource.Resources strings from the executing assembly, which
        /// are used for the localized toast messages.
        /// </summary>
        private readonly System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Loads the language list from the API when online, or from the local database when
        /// offline. Either way the languageBlob JSON is parsed into languagesList. A missing
        /// offline copy also shows the localized no-connection toast.
        /// </summary>
        private async void GetLanguageList()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                languagelist = await _packagesAPIServices.GetLanguagesList();
                if (languagelist == null)
                {
                    // On a failed API call an empty DTO is stored, so later null checks on
                    // languagelist pass. Its languagesList can still be null, so InitialSetup
                    // checks that as well.
                    languagelist = new LanguageListDto();
                }
                else
                {
                    // languageBlob holds a JSON array of LanguagesDto, and the parsed list
                    // replaces whatever languagesList came back from the call.
                    languagelist.languagesList = JsonConvert.DeserializeObject<List<LanguagesDto>>(languagelist.languageBlob);
                }
            }
            else
            {
                // The offline copy is read from the local database; this method never writes the
                // list back there.
                languagelist = await App.Database.GetPacksDetailsAsync();
                if (languagelist == null)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    languagelist = new LanguageListDto();
                }
                else
                {
                    languagelist.languagesList = JsonConvert.DeserializeObject<List<LanguagesDto>>(languagelist.languageBlob);
                }
            }
            // The list may arrive after InitialSetup has already read it, so the open curated
            // section is set up again with the loaded list.
            if (recentActivepage == 1 && SpecificLanguage == null && TalvitecCuratePackList.IsVisible && TalvitecCuratePack.BindingContext == null)
            {
                InitialSetup(1, true);
            }
        }

        /// <summary>
        /// Same as LanguageSelection_Clicked, but the modal push is not awaited.
        /// </summary>
        private void Language_Tapped(object sender, EventArgs e)
        {
            var languageSelectionpage = new TalviTecCuartePacks(languagelist);
            Navigation.PushModalAsync(languageSelectionpage);
        }

        /// <summary>
        /// The search buttons only toggle the search bar inside the matching list view; the section
        /// state stays as it is.
        /// </summary>
        private void CurateSearch_Clicked(object sender, EventArgs e)
        {
            TalvitecCuratePackList.SearchBarVisiblity();
        }

        private void TalvitecBouquetSearch_Clicked(object sender, EventArgs e)
        {
            TalvitecBouquetsList.SearchBarVisiblity();
        }

        private void BroadcasterBouquetSearch_Clicked(object sender, EventArgs e)
        {
            BroadcasterBouquetList.SearchBarVisiblity();
        }

        private void BroadcasterAlacarteSearch_Clicked(object sender, EventArgs e)
        {
            BroadcasterAlacarteList.SearchBarVisiblity();
        }
        /// <summary>
        /// Header taps toggle: the visibility of the section's list decides whether InitialSetup
        /// opens or closes it.
        /// </summary>
        private void TalvitecCuratePack_Tapped(object sender, EventArgs e)
        {
            if (TalvitecCuratePackList.IsVisible)
            {
                InitialSetup(1, false);
            }
            else
            {
                InitialSetup(1, true);
            }
        }

        /// <summary>
        /// Same toggle for the bouquets section (pack 2).
        /// </summary>
        private void TalvitecBouquet_Tapped(object sender, EventArgs e)
        {
            if (TalvitecBouquetsList.IsVisible)
            {
                InitialSetup(2, false);
            }
            else
            {
                InitialSetup(2, true);
            }
        }
        /// <summary>
        /// Same toggle for the broadcaster bouquet section (pack 3).
        /// </summary>
        private void BroadcasterBouquet_Tapped(object sender, EventArgs e)
        {
            if (BroadcasterBouquetList.IsVisible)
            {
                InitialSetup(3, false);
            }
            else
            {
                InitialSetup(3, true);
            }
        }

        /// <summary>
        /// Same toggle for the à la carte section (pack 4), which loads through
        /// GetAlacarteListAsync when opened.
        /// </summary>
        private void BroadcasterAlacarte_Tapped(object sender, EventArgs e)
        {
            if (BroadcasterAlacarteList.IsVisible)
            {
                InitialSetup(4, false);
            }
            else
            {
                InitialSetup(4, true);
            }
        }
    }
}
