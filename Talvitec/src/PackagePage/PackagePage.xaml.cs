/*
 * Shows the package menu: the customer's current plan name, a cart badge with the cart item count,
 * and one tap handler per tile that opens a modal page for bouquets, curated packs, broadcaster
 * bouquets, à la carte channels, the base plan, subscribed packs or the cart. Most tile handlers
 * follow the same order. They disable all seven tap targets, show the loader, choose between live
 * API data and rows cached in App.Database based on connectivity, push the modal page, then
 * re-enable the targets. The smartcard number read from preferences when the page is created
 * drives the plan-name lookup. The hardware back button opens a fresh MainPage instead of popping
 * this one.
 */
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static Talvitec.Common.Enums;

namespace Talvitec.PackagePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PackagePage : ContentPage
	{
		#region Private Variables
		private readonly LoginAPIServices loginAPIServices;
		private readonly PackagesAPIServices _packagesAPIServices;
		/// <summary>
		/// Guard used only by the cart handler, so overlapping cart taps are ignored while one is
		/// still running.
		/// </summary>
		private bool IsInBusyState;
		/// <summary>
		/// Looks up localized texts by key, such as toast messages, alert captions and plan labels,
		/// from the Talvitec.Resource.Resources table in this assembly.
		/// </summary>
		private readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Read once when the page instance is created; it is an empty string if no smartcard was
		/// stored, and later preference changes are not seen by this instance.
		/// </summary>
		private string smartCard = Preferences.Get("smartcard", "");
		#endregion

		#region Constructor
		/// <summary>
		/// The plan-name lookup is started without being awaited, so the constructor returns at
		/// once and the label fills in when the login call completes.
		/// </summary>
		public PackagePage ()
		{
			InitializeComponent ();
			loginAPIServices = new LoginAPIServices();
			_packagesAPIServices = new PackagesAPIServices();
			GetCustPlanDetails();
		}
		#endregion

		#region Life Cycle
		protected override void OnAppearing()
        {
			base.OnAppearing();
			// Refreshed on every appearance so the badge reflects items added or removed on pages
			// opened from here.
			SetCartBadge();
			// Makes the subscribed-plan tile match the base-plan tile's height as it stands when
			// the page appears.
			SubscribedPlanGrid.HeightRequest = BasePlanGrid.Height;
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Logs in again with the stored smartcard to read the current package name; the label is
		/// left as it is when the result is null or carries no package name, and without internet
		/// only a toast is shown.
		/// </summary>
		private async void GetCustPlanDetails()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
				// The login type is sent as the description text of LoginType.SMC, not as the enum
				// value itself.
				string loginType = GetEnumDescription(LoginType.SMC);
				LoginDetailsOutputDto loginOp = await loginAPIServices.LoginAync(smartCard, loginType);
				if (loginOp!=null && !String.IsNullOrEmpty(loginOp.Package_Name))
                {
					Cust_Plan.Text = loginOp.Package_Name;
                }
            }
			else
            {
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
				return;
			}
		}
		/// <summary>
		/// Opens the bouquets page, either live or from cached add-on details, unless the stored
		/// login marks the customer with the inactive-status combination.
		/// </summary>
		private async void TalvitecBouquets_Tapped(object sender, EventArgs e)
        {
			// Disabling every tile and the cart stops a second tap from starting another
			// navigation while this one is awaiting; the same seven targets are re-enabled at the
			// end of both branches.
			CurateTap.IsEnabled = false;
			TalvitecTap.IsEnabled = false;
			BouquetsTap.IsEnabled = false;
			AlacarteTap.IsEnabled = false;
			BaseClick.IsEnabled = false;
			subscribedTap.IsEnabled = false;
			Cart.IsEnabled = false;
			LoginDetailsOutputDto lgOp = new LoginDetailsOutputDto();
			lgOp = await App.Database.GetLoginDetails();
			// The warning is shown only when all of these hold: a login record exists, CUST_STATUS
			// is exactly "1", and both Package_ID and Package_Name are non-empty. In that case no
			// page is opened.
			if (lgOp != null && !string.IsNullOrEmpty(lgOp.CUST_STATUS) && lgOp.CUST_STATUS.Equals("1") && !string.IsNullOrEmpty(lgOp.Package_ID) && !string.IsNullOrEmpty(lgOp.Package_Name))
			{
				await DisplayAlert(resourceManager.GetString("InActiveWarning"),
                    resourceManager.GetString("InActiveUser"), resourceManager.GetString("Click_Ok"));
			}
			else
			{
				await Task.Run(() => 
				{ 
					ProgressBarLoader.SetBusyStateOn("Loading"); 
				});
				// Connectivity is read once so that both branch tests below see the same state.
				var networkAccess = Connectivity.NetworkAccess;
				AddOnDetailsListDto addOnListResult = await App.Database.GetAddonDetails();
				TalvitecBouquetsPage.TalvitecBouquetsPage talvitecBouquetpage = new TalvitecBouquetsPage.TalvitecBouquetsPage();
				// With internet the page starts loading its own add-on list and is pushed straight
				// away; offline it opens only when cached add-on details exist and
				// IsSubscribedPack is false, otherwise a no-connection toast is shown.
				if (networkAccess == NetworkAccess.Internet)
				{
					talvitecBouquetpage.GetAddOnDetailsList();
					await Navigation.PushModalAsync(talvitecBouquetpage);
				}
				else if (networkAccess != NetworkAccess.Internet && addOnListResult != null && !addOnListResult.IsSubscribedPack)
				{
					await Task.Run(() =>
					{
						talvitecBouquetpage.GetAddOnDetailsList();
					});
					await Navigation.PushModalAsync(talvitecBouquetpage);
				}
				else
				{
					DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
				}
				// Runs after either outcome of the branch, so the loader is turned off whether a
				// page was pushed or a toast was shown.
				ProgressBarLoader.SetBusyStateOff();
			}
            CurateTap.IsEnabled = true;
            TalvitecTap.IsEnabled = true;
            BouquetsTap.IsEnabled = true;
            AlacarteTap.IsEnabled = true;
            BaseClick.IsEnabled = true;
            subscribedTap.IsEnabled = true;
            Cart.IsEnabled = true;
        }

        /// <summary>
        /// Opens the curated packs page with a language list taken from the API when online or from
        /// the local database when offline.
        /// </summary>
        private async void TalviTecCuratePacks_Tapped(object sender, EventArgs e)
        {
            CurateTap.IsEnabled = false;
            TalvitecTap.IsEnabled = false;
            BouquetsTap.IsEnabled = false;
            AlacarteTap.IsEnabled = false;
            BaseClick.IsEnabled = false;
            subscribedTap.IsEnabled = false;
            Cart.IsEnabled = false;
            await Task.Run(() => 
			{ 
				ProgressBarLoader.SetBusyStateOn("Loading");
			});
            await Task.Run(() =>
            {
            });
            // Starts as an empty list and is replaced by whichever source the connectivity branch
            // reads.
            LanguageListDto languagelist = new LanguageListDto();
            // The language chosen on the packs page opens its packs once that page has closed.
            MessagingCenter.Unsubscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection");
            MessagingCenter.Subscribe<App, LanguagesDto>((App)Application.Current, "LanguageSelection", (sender, arg) =>
            {
                // The push is dispatched to the main thread because the message callback runs on
                // whichever thread sent the message.
                Device.BeginInvokeOnMainThread(() => Navigation.PushModalAsync(new Views.Package.ViewPackage.ViewPackage(arg.ILANGUAGEID, arg.VLANGUAGENAME, arg.VLanguageImage)));
            });
            // Online, the API result is passed to the packs page as returned; offline, the cached
            // list is used only if it is not null, and a no-connection toast is shown otherwise.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
				await Task.Run(async () =>
				{
					languagelist = await _packagesAPIServices.GetLanguagesList();
				});
                Package.TalviTecCuartePacks talviteccuratePack = new Package.TalviTecCuartePacks(languagelist);
                await Navigation.PushModalAsync(talviteccuratePack);
            }
            else
            {
				await Task.Run(async () =>
				{
					languagelist = await App.Database.GetPacksDetailsAsync();
				});

				if (languagelist != null)
					{
                    Package.TalviTecCuartePacks talviteccuratePack = new Package.TalviTecCuartePacks(languagelist);
                    await Navigation.PushModalAsync(talviteccuratePack);
					}
					else
					{
						DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
					}
				}
            // The loader and tiles are reset after all three outcomes: online push, offline push
            // or toast.
            ProgressBarLoader.SetBusyStateOff();
            CurateTap.IsEnabled = true;
            TalvitecTap.IsEnabled = true;
            BouquetsTap.IsEnabled = true;
            AlacarteTap.IsEnabled = true;
            BaseClick.IsEnabled = true;
            subscribedTap.IsEnabled = true;
            Cart.IsEnabled = true;
        }

        /// <summary>
        /// Opens the broadcaster bouquets page after the same inactive-customer check used by the
        /// bouquets tile.
        /// </summary>
        private async void BroadcasterBouquets_Tapped(object sender, EventArgs e)
        {
            CurateTap.IsEnabled = false;
            TalvitecTap.IsEnabled = false;
            BouquetsTap.IsEnabled = false;
            AlacarteTap.IsEnabled = false;
            BaseClick.IsEnabled = false;
            subscribedTap.IsEnabled = false;
            Cart.IsEnabled = false;
            LoginDetailsOutputDto lgOp = new LoginDetailsOutputDto();
            lgOp = await App.Database.GetLoginDetails();
            // Convert.ToString(1) yields "1", so this is the same inactive test as the bouquets
            // handler.
            if (lgOp != null && !string.IsNullOrEmpty(lgOp.CUST_STATUS) && lgOp.CUST_STATUS.Equals(Convert.ToString(1)) && !string.IsNullOrEmpty(lgOp.Package_ID) && !string.IsNullOrEmpty(lgOp.Package_Name))
            {
                await DisplayAlert(resourceManager.GetString("InActiveWarning"),
                    resourceManager.GetString("InActiveUser"), resourceManager.GetString("Click_Ok"));
            }
            else
            {
				await Task.Run(() =>
				{
					ProgressBarLoader.SetBusyStateOn("Loading");
				});
				// The cached network details are read before connectivity is checked; they matter
				// only for the offline case.
				NetworkDetailsListDto networkDetailsList = await App.Database.GetNetworksDetails();
				var networkAccess = Connectivity.NetworkAccess;
                // The cache test in this condition is satisfied either way, so with internet the
                // page opens whatever the cache holds; offline it needs a non-null cached list.
                if (networkAccess == NetworkAccess.Internet && (networkDetailsList == null || (networkDetailsList != null)))
                {
                    BroadcasterBouquest.BroadcasterBouquest broadCasterBouqtue = new BroadcasterBouquest.BroadcasterBouquest();
					await Task.Run(() =>
					{
						// The page's broadcaster list load is started on a worker thread before
						// the page is pushed.
						broadCasterBouqtue.GetBroadcasterListAsync();
					});
					await Navigation.PushModalAsync(broadCasterBouqtue);
                }
                else if (networkAccess != NetworkAccess.Internet && networkDetailsList != null)
                {
                    BroadcasterBouquest.BroadcasterBouquest broadCasterBouqtue = new BroadcasterBouquest.BroadcasterBouquest();
					await Task.Run(() =>
					{
						broadCasterBouqtue.GetBroadcasterListAsync();
					});
					await Navigation.PushModalAsync(broadCasterBouqtue);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
				ProgressBarLoader.SetBusyStateOff();
			}
            CurateTap.IsEnabled = true;
            TalvitecTap.IsEnabled = true;
            BouquetsTap.IsEnabled = true;
            AlacarteTap.IsEnabled = true;
            BaseClick.IsEnabled = true;
            subscribedTap.IsEnabled = true;
            Cart.IsEnabled = true;
        }

        /// <summary>
        /// Opens the à la carte page, with the same inactive check and the same connectivity rules
        /// as broadcaster bouquets, using cached à la carte details.
        /// </summary>
        private async void BroadcasterAlacarte_Tapped(object sender, EventArgs e)
        {
            CurateTap.IsEnabled = false;
            TalvitecTap.IsEnabled = false;
            BouquetsTap.IsEnabled = false;
            AlacarteTap.IsEnabled = false;
            BaseClick.IsEnabled = false;
            subscribedTap.IsEnabled = false;
            Cart.IsEnabled = false;
            LoginDetailsOutputDto lgOp = new LoginDetailsOutputDto();
            lgOp = await App.Database.GetLoginDetails();
            if (lgOp != null && !string.IsNullOrEmpty(lgOp.CUST_STATUS) && lgOp.CUST_STATUS.Equals(Convert.ToString(1)) && !string.IsNullOrEmpty(lgOp.Package_ID) && !string.IsNullOrEmpty(lgOp.Package_Name))
            {
                await DisplayAlert(resourceManager.GetString("InActiveWarning"),
                    resourceManager.GetString("InActiveUser"), resourceManager.GetString("Click_Ok"));
            }
            else
            {
                await Task.Run(() =>
                {
                    ProgressBarLoader.SetBusyStateOn("Loading");
                });
                AlacarteDetailsListDto alacarteDetailsList = await App.Database.GetAlacarteDetails();
                var networkAccess = Connectivity.NetworkAccess;
                if (networkAccess == NetworkAccess.Internet && (alacarteDetailsList == null || (alacarteDetailsList != null)))
                {
                    BroadCasterAlacarte.BroadCasterAlacarte broadCasterAlacarte = new BroadCasterAlacarte.BroadCasterAlacarte();
					// The list load is started on the calling thread and not awaited, so the page
					// is pushed while its data is still loading.
					broadCasterAlacarte.GetAlacarteListAsync();
					await Navigation.PushModalAsync(broadCasterAlacarte);
                }
                else if (networkAccess != NetworkAccess.Internet && alacarteDetailsList != null)
                {
                    BroadCasterAlacarte.BroadCasterAlacarte broadCasterAlacarte = new BroadCasterAlacarte.BroadCasterAlacarte();
					broadCasterAlacarte.GetAlacarteListAsync();
					await Navigation.PushModalAsync(broadCasterAlacarte);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
				ProgressBarLoader.SetBusyStateOff();
			}
            CurateTap.IsEnabled = true;
            TalvitecTap.IsEnabled = true;
            BouquetsTap.IsEnabled = true;
            AlacarteTap.IsEnabled = true;
            BaseClick.IsEnabled = true;
            subscribedTap.IsEnabled = true;
            Cart.IsEnabled = true;
        }

        /// <summary>
        /// Builds a one-item list describing the current base plan from the stored login record and
        /// opens the base plan page with it.
        /// </summary>
        private async void BasePlan_Tapped(object sender, EventArgs e)
        {
            CurateTap.IsEnabled = false;
            TalvitecTap.IsEnabled = false;
            BouquetsTap.IsEnabled = false;
            AlacarteTap.IsEnabled = false;
            BaseClick.IsEnabled = false;
            subscribedTap.IsEnabled = false;
            Cart.IsEnabled = false;
            Task.Run(() => 
			{ 
				ProgressBarLoader.SetBusyStateOn("Loading");
			});
			LoginDetailsOutputDto loginLocalDb = await App.Database.GetLoginDetails();
            List<TalvitecBouquetsDto> BasePlanList = new List<TalvitecBouquetsDto>();
            // Requires a stored package name and a package id that parses as a 64-bit number
            // greater than zero; for example, an id of "0" fails and a toast with the
            // empty-package text is shown instead.
            if (loginLocalDb != null && !string.IsNullOrEmpty(loginLocalDb.Package_Name) && !string.IsNullOrEmpty(loginLocalDb.Package_ID) && Convert.ToInt64(loginLocalDb.Package_ID) > 0)
            {
                TalvitecBouquetsDto temp = new TalvitecBouquetsDto();
                temp.PackageId = loginLocalDb.Package_ID;
                temp.PackageName = loginLocalDb.Package_Name;
                // Each optional field is copied only when present, so missing values leave the DTO
                // defaults in place.
                if (!string.IsNullOrEmpty(loginLocalDb.Channel_Count)) { temp.ChannelCount = Convert.ToInt32(loginLocalDb.Channel_Count); }
                if (!string.IsNullOrEmpty(loginLocalDb.CUST_PLAN_AMOUNT)) { temp.Price = Convert.ToInt64(loginLocalDb.CUST_PLAN_AMOUNT); }
                // For a CUST_PLAN_MONTH of "3" this gives the Package_For text, a space, "3", and
                // then the Package_Month text with no space before it.
                if (!string.IsNullOrEmpty(loginLocalDb.CUST_PLAN_MONTH)) { temp.Month = resourceManager.GetString("Package_For") + " " + loginLocalDb.CUST_PLAN_MONTH + resourceManager.GetString("Package_Month"); }
                if (!string.IsNullOrEmpty(loginLocalDb.dateFormat)) { temp.DueDate = resourceManager.GetString("Validity") + " " + loginLocalDb.dateFormat; }
                // Language and plan type appear only when both exist and are joined with a comma,
                // so L and T give "L, T".
                if (!string.IsNullOrEmpty(loginLocalDb.Language_Name) && !string.IsNullOrEmpty(loginLocalDb.CUST_TYPE)) { temp.PlanLanguageAndType = loginLocalDb.Language_Name + ", " + loginLocalDb.CUST_TYPE; }

                BasePlanList.Add(temp);
                Base_Plan.BasePlan basePlanPage = new Base_Plan.BasePlan(BasePlanList);
                await Navigation.PushModalAsync(basePlanPage);
                // The loader is cleared only after the base plan page push has completed.
                ProgressBarLoader.SetBusyStateOff();
            }
            else
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(Constants.EmptyPackageName);
            }
            CurateTap.IsEnabled = true;
            TalvitecTap.IsEnabled = true;
            BouquetsTap.IsEnabled = true;
            AlacarteTap.IsEnabled = true;
            BaseClick.IsEnabled = true;
            subscribedTap.IsEnabled = true;
            Cart.IsEnabled = true;
        }

        /// <summary>
        /// Opens the subscribed packs page when any record of a subscription is stored locally;
        /// otherwise it shows a toast.
        /// </summary>
        private async void SubscribedPlan_Tapped(object sender, EventArgs e)
		{
			CurateTap.IsEnabled = false;
			TalvitecTap.IsEnabled = false;
			BouquetsTap.IsEnabled = false;
			AlacarteTap.IsEnabled = false;
			BaseClick.IsEnabled = false;
			subscribedTap.IsEnabled = false;
			Cart.IsEnabled = false;
			await Task.Run(() =>
			{
				ProgressBarLoader.SetBusyStateOn("Loading");
			});
			await Task.Run(() =>
			{
			});
			AddOnDetailsListDto subscribedPackages = await App.Database.GetAddonSubscribedDetails();
			LoginDetailsOutputDto addonDb = await App.Database.GetLoginDetails();
			// Either a non-empty CUST_ACCOUNT_ADDON on the login record, or any of the three JSON
			// strings in the cached subscribed details, is enough to open the page.
			if ((addonDb != null && !string.IsNullOrEmpty(addonDb.CUST_ACCOUNT_ADDON)) || (subscribedPackages != null && (!string.IsNullOrEmpty(subscribedPackages.AlacarteJsonString) || !string.IsNullOrEmpty(subscribedPackages.TalvitecBouqJsonString) || !string.IsNullOrEmpty(subscribedPackages.AddonJsonString))))
			{
				SubscribedPacks.SubscribedPacks subscribedPacks = new SubscribedPacks.SubscribedPacks();
				await Navigation.PushModalAsync(subscribedPacks);
				ProgressBarLoader.SetBusyStateOff();
			}
			else
			{
				// With no subscriptions found, the toast depends on connectivity: "NoPacks" when
				// online, and a no-connection message when offline.
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					ProgressBarLoader.SetBusyStateOff();
					DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoPacks"));
				}
				else
				{
					ProgressBarLoader.SetBusyStateOff();
					DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
				}
			}
			CurateTap.IsEnabled = true;
			TalvitecTap.IsEnabled = true;
			BouquetsTap.IsEnabled = true;
			AlacarteTap.IsEnabled = true;
			BaseClick.IsEnabled = true;
			subscribedTap.IsEnabled = true;
			Cart.IsEnabled = true;
		}
        /// <summary>
        /// Opens the shopping cart only when the badge shows at least one item.
        /// </summary>
        private async void cartButton_Clicked(object sender, EventArgs e)
        {
            if (!IsInBusyState)
            {
                IsInBusyState = true;
                CurateTap.IsEnabled = false;
                TalvitecTap.IsEnabled = false;
                BouquetsTap.IsEnabled = false;
                AlacarteTap.IsEnabled = false;
                BaseClick.IsEnabled = false;
                subscribedTap.IsEnabled = false;
                Cart.IsEnabled = false;

                // The badge text is written only by SetCartBadge, which puts "0" when the cart is
                // empty, so the text always holds a count to parse.
                if (Convert.ToInt64(Cartbadgevalue.Text) > 0)
                {
                    Shoppingcart.ShoppingCart ShoppingCart = new Shoppingcart.ShoppingCart();
                    await Navigation.PushModalAsync(ShoppingCart);
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoItem"));
                }
                CurateTap.IsEnabled = true;
                TalvitecTap.IsEnabled = true;
                BouquetsTap.IsEnabled = true;
                AlacarteTap.IsEnabled = true;
                BaseClick.IsEnabled = true;
                subscribedTap.IsEnabled = true;
                Cart.IsEnabled = true;

                // Cleared after the tiles are re-enabled so the next cart tap is accepted again.
                IsInBusyState = false;
            }
        }
        /// <summary>
        /// Counts the cart rows from the local database synchronously; an empty cart hides the
        /// badge and stores "0" as its text.
        /// </summary>
        private void SetCartBadge()
        {
            List<ShoppingCart> addItems_list = App.Database.Cart_GetAllCartItems();
            if (addItems_list.Count > 0)
            {
                Cartbadge.IsVisible = true;
                Cartbadgevalue.Text = Convert.ToString(addItems_list.Count);
            }
            else
            {
                Cartbadgevalue.Text = "0";
                Cartbadge.IsVisible = false;
            }
        }
        /// <summary>
        /// Returning true stops the platform's default back handling; the replacement navigation is
        /// started without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
		{
			BackButtonPressed();
			return true;
		}
		/// <summary>
		/// Instead of popping this page, a new MainPage is pushed modally on top; on iOS the
		/// IsHomePageLoader preference is set to true first.
		/// </summary>
		public async Task BackButtonPressed()
		{
			if (Device.RuntimePlatform == "iOS")
			{
				Preferences.Set("IsHomePageLoader", true);
			}
			MainPage mainpage = new MainPage();
			Navigation.PushModalAsync(mainpage);
		}
		#endregion
	}
}
