/*
 * Turns the cart into a payment flow: filters the cart list by search text, builds purchase
 * requests from cart items, recalculates totals when the wallet box changes, reopens an item's
 * cycle picker, and handles back navigation. The recharge handler clears the shared bouquets,
 * channels and rechargepacks lists on every click. It fills rechargepacks from cart items and,
 * unless quick recharge is set, fills bouquets and channels from the live subscription. Which of
 * these lists are non-empty decides whether it opens the password popup, opens Payments directly,
 * or first buys packs from the wallet and then opens Payments. The TotalPrice values set by
 * WalletAmountClicked supply the amounts passed to Payments.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Linq;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Talvitec.Views.Popups;
using System.Resources;
using Rg.Plugins.Popup.Contracts;
using Talvitec.Common;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Talvitec.Views.Shoppingcart
{
	public partial class Cart : ContentPage
	{
		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				NoPackage.IsVisible = false;
				cartList.ItemsSource = Cartlist;
			}
			else
			{
				// Any name that passes StartsWith or Equals also passes Contains, so the filter
				// works as a case-insensitive substring match: "spo" matches "Sports HD".
				var searchResult = Cartlist.Where(x => x.PackageName.ToLower().StartsWith(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Equals(e.NewTextValue.ToLower()) || x.PackageName.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
				if (searchResult.Count > 0)
				{
					NoPackage.IsVisible = false;
					cartList.ItemsSource = searchResult;
				}
				else
				{
					// The list is emptied so that only the NoPackage message shows.
					cartList.ItemsSource = null;
					NoPackage.IsVisible = true;
				}
			}
		}

		private async void RechargeButton_ClickEvent(object e, EventArgs eventArgs)
		{
			// The button stays disabled until one of the exits below turns it back on, which stops
			// double taps from starting two purchases.
			rechargeButton.IsEnabled = false;
			await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
			if (SearchText.IsVisible)
			{
				SearchText.Text = "";
				SearchText.IsVisible = false;
			}
			// Clearing the lists keeps a repeated click from resending items from the previous
			// attempt.
			bouquets.Clear();
			channels.Clear();
			rechargepacks.Clear();

			if (Cartlist != null)
			{
				foreach (var item in Cartlist)
				{
					// Items flagged Isunsubscribe never enter rechargepacks.
					if (!item.Isunsubscribe)
					{

						#region alacarte
						if (item.IsAlacarte)
						{
							if (item.Month != null)
							{
								// The regex match is taken from Month itself, and any string
								// contains it, even when the match is empty, so only "Unlimited"
								// reaches the rewrite to "0 Month". Addon_Cycle below reads the
								// text before the first space, so "3 Months" gives 3 and
								// "Unlimited" gives 0.
								if (!item.Month.Contains(Regex.Match(item.Month, @"\d+").Value) || item.Month.Contains("Unlimited"))
								{
									if (item.Month.Contains("Unlimited"))
									{
										item.Month = "0 Month";
									}
								}
							}
							else
							{
								// A missing Month counts as a one-month cycle.
								item.Month = "1 Month";
							}

							// PackageId, Price and the cycle number go through int.Parse and
							// double.Parse, so text that is not numeric throws FormatException.
							rechargepacks.Add(new PaymentCartInputDto()
							{
								PackageId = int.Parse(item.PackageId),
								Addon_amount = double.Parse(item.Price),
								Addon_Cycle = int.Parse(item.Month.Split(' ')[0]),
								Addon_name = item.PackageName,
								Addon_poid = item.Poid,
								Addon_type = "Addon",
							});
							// Continue keeps an alacarte item from also being added as a base pack
							// or addon.
							continue;
						}
						#endregion

						#region Base pack
						// Base packs use Month without normalizing it or giving it a default.
						if (item.IsBasepack == true)
						{
							rechargepacks.Add(new PaymentCartInputDto()
							{
								PackageId = int.Parse(item.PackageId),
								Addon_amount = double.Parse(item.Price),
								Addon_Cycle = int.Parse(item.Month.Split(' ')[0]),
								Addon_name = item.PackageName,
								Addon_poid = item.Poid,
								Addon_type = "Basepack",
							});
							continue;
						}
						#endregion

						#region Addon Pack
						// Every remaining item is an addon and gets the same Month normalization
						// as alacarte items.
						if (item.Month != null)
						{
							if (!item.Month.Contains(Regex.Match(item.Month, @"\d+").Value) || item.Month.Contains("Unlimited"))
							{
								if (item.Month.Contains("Unlimited"))
								{
									item.Month = "0 Month";
								}
							}
						}
						else
						{
							item.Month = "1 Month";
						}

						rechargepacks.Add(new PaymentCartInputDto()
						{
							PackageId = int.Parse(item.PackageId),
							Addon_amount = double.Parse(item.Price),
							Addon_Cycle = int.Parse(item.Month.Split(' ')[0]),
							Addon_name = item.PackageName,
							Addon_poid = item.Poid,
							Addon_type = "Addon"
						});
						#endregion
					}
				}
			}
			// When the recharge includes a base pack, base-pack rows are dropped from this list.
			// Their subscription entries are then not removed below and stay in bouquets.
			var Cartlistdata = App.Database.UnsubscribeCart_GetAllCartItems();
			if (rechargepacks.Select(a=>a.Addon_type).Contains("Basepack"))
			{
				Cartlistdata = Cartlistdata.Where(a => a.IsBasepack == false).ToList();
			}

			// A missing preference reads as "", so the subscription step runs unless the stored
			// value is exactly "true".
			if (Preferences.Get("IsQuickRecharge", "") != "true")
			{
				if (Cartlistdata.Count > 0)
				{
					// .Result blocks the handler until the subscription call finishes.
					var subdetails = _packagesAPIServices.GetSubscriptionDetails(smartCard).Result;
					if (subdetails.PostStatus)
					{
						foreach (var item in Cartlistdata)
						{
							// Removing each unsubscribe-cart package leaves only the subscriptions
							// the customer keeps.
							var common = subdetails.subscriptionlist.FirstOrDefault(a => a.PackageID == item.PackageId);
							if (common != null)
							{
								subdetails.subscriptionlist.Remove(common);
							}
						}
						// Bouquets and base packs go to bouquets and everything else to channels.
						// A new id is added with Type "E", and a repeated id flips the existing
						// entry to "R". Bouquet cycles use the number before the first space,
						// while channel cycles parse the whole Addon_Cycle string.
						foreach (var item in subdetails.subscriptionlist)
						{
							if (item.Addon_type == "Bouquet")
							{
								if (bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) is null)
								{
									bouquets.Add(new CartInputDto()
									{
										Addon_id = int.Parse(item.PackageID),
										Addon_cycle = int.Parse(item.Addon_Cycle.Split(' ')[0]),
										Type = "E"
									});
								}
								else
								{
									bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type= "R" ;
								}
							}
							else if (item.Addon_type == "Basepack")
							{
								if (bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) is null)
								{
									bouquets.Add(new CartInputDto()
									{
										Addon_id = int.Parse(item.PackageID),
										Addon_cycle = int.Parse(item.Addon_Cycle.Split(' ')[0]),
										Type = "E"
									});
								}
								else
								{
									bouquets.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type = "R";
								}
							}
							else
							{
								if (channels.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)) is null)
								{
									channels.Add(new CartInputDto()
									{
										Addon_id = int.Parse(item.PackageID),
										Addon_cycle = int.Parse(item.Addon_Cycle),
										Type = "E"
									});
								}
								else
								{
									channels.FirstOrDefault(d => d.Addon_id == int.Parse(item.PackageID)).Type = "R";
								}
							}
						}
					}
				}
			}
			
			ProgressBarLoader.SetBusyStateOff();
			Page? page = null;
			// A toast is shown when none of the three lists has anything to buy.
			if (bouquets.Count == 0 && channels.Count == 0 && rechargepacks.Count == 0)
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("SelectAtleastOneItem"));
			}
			else
			{
				if (bouquets.Count > 0 || channels.Count > 0)
				{
					// With no recharge packs, the password popup handles the purchase of the
					// bouquets and channels.
					if (rechargepacks.Count == 0)
					{
						#region Purchase API
						await PopupNavigation.Instance.PushAsync((PopupPage)new PasswordPopupPage(true, bouquets, channels), true);
						rechargeButton.IsEnabled = true;
						return;
						#endregion
					}
				}

				// With only recharge packs, Payments gets Gross as the amount along with the packs
				// as JSON. The wallet flag is true only when the box is checked and Gross is above
				// zero.
				if (bouquets.Count == 0 && channels.Count == 0 && rechargepacks.Count > 0)
				{
					if (WalletChecbox.IsChecked && TotalPrice.Gross > 0)
					{
						page = new Views.Recharge.Payments(Convert.ToString(TotalPrice.Gross), JsonConvert.SerializeObject(rechargepacks), Convert.ToString(TotalPrice.Gross), true);
					}
					else
					{
						page = new Views.Recharge.Payments(Convert.ToString(TotalPrice.Gross), JsonConvert.SerializeObject(rechargepacks), Convert.ToString(TotalPrice.Gross), false);
					}
					await Navigation.PushModalAsync(page);
					rechargeButton.IsEnabled = true;
					return;
				}
				// In the mixed case, bouquets and channels are bought from the wallet first, and
				// Payments opens only if that call reports PostStatus. Otherwise the page stays
				// open with no message.
				var purAddon = new PurAddonDto();
				await Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
				await Task.Run(async () =>
				{
					// purAddon is assigned inside the background task and read only after it has
					// been awaited.
					purAddon = await _rechargeAPIService.PurchasePacksWallet(JsonConvert.SerializeObject(bouquets), JsonConvert.SerializeObject(channels), smartCard);
				});


				if (purAddon.PostStatus)
				{
					if (WalletChecbox.IsChecked && TotalPrice.Gross > 0)
					{
						page = new Views.Recharge.Payments(Convert.ToString(TotalPrice.Gross), JsonConvert.SerializeObject(rechargepacks), Convert.ToString(TotalPrice.Gross), true);
					}
					else
					{
						page = new Views.Recharge.Payments(Convert.ToString(TotalPrice.Gross), JsonConvert.SerializeObject(rechargepacks), Convert.ToString(TotalPrice.Gross), false);
					}
					await Navigation.PushModalAsync(page);
				}
				ProgressBarLoader.SetBusyStateOff();
			}
			rechargeButton.IsEnabled = true;
		}
		/// <summary>
		/// Online, the amounts come from the recharge service; offline, they come from the local
		/// database. In both cases amountBlob is deserialized into amtList.
		/// </summary>
		private async Task<RechargeByAmountOutputDto> GetAmountDetailsAPI()
		{

			RechargeByAmountOutputDto? amountOutput = new RechargeByAmountOutputDto();
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				amountOutput = await _rechargeAPIService.GetByAmountDetails();
				amountOutput.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(amountOutput.amountBlob);
			}
			else
			{
				amountOutput = await App.Database.GetAmountDetailAsync();
				amountOutput.amtList = JsonConvert.DeserializeObject<List<ByAmountDto>>(amountOutput.amountBlob);
			}
			return amountOutput;
		}

		protected override bool OnBackButtonPressed()
		{
			BackButtonPressed();
			// Returning true suppresses the default back handling, and BackButtonPressed runs
			// without being awaited.
			return true;
		}

		/// <summary>
		/// Closes the top popup if one is open; otherwise it closes this modal page.
		/// </summary>
		public async Task BackButtonPressed()
		{
			if (PopupNavigation.PopupStack.Count > 0)
			{
				_ = PopupNavigation.PopAsync(true);
			}
			else
			{
				await Navigation.PopModalAsync(true);
			}
		}

		/// <summary>
		/// Rebuilds TotalPrice from GetCartCalculations and treats empty strings as 0. CUST_BAL has
		/// no such default.
		/// </summary>
		private void WalletAmountClicked(object sender, CheckedChangedEventArgs e)
		{

			_ = Task.Run(() => ProgressBarLoader.SetBusyStateOn("Loading"));
			var cartcalu = GetCartCalculations();
			// Clearing and later resetting the BindingContext makes the grid show the new totals.
			TotalPrice_Grid.BindingContext = null;
			TotalPrice.ProductPrice = double.Parse(string.IsNullOrEmpty(cartcalu.PackagePrice) ? "0" : cartcalu.PackagePrice);
			TotalPrice.Walletamount = double.Parse(loginDetailsOutput.CUST_BAL);
			TotalPrice.NCF = double.Parse(string.IsNullOrEmpty(cartcalu.NCF) ? "0" : cartcalu.NCF);
			TotalPrice.AmountPayable = double.Parse(string.IsNullOrEmpty(cartcalu.AmountPayable) ? "0" : cartcalu.AmountPayable);
			TotalPrice.total = double.Parse(string.IsNullOrEmpty(cartcalu.TotalPrice) ? "0" : cartcalu.TotalPrice);
			TotalPrice.Gst = double.Parse(string.IsNullOrEmpty(cartcalu.GSTPrice) ? "0" : cartcalu.GSTPrice);
			TotalPrice.Gross = double.Parse(string.IsNullOrEmpty(cartcalu.GrandTotal) ? "0" : cartcalu.GrandTotal);
			GstLabel.Text = string.Format(resourceManager.GetString("gstdetailLabel"), cartcalu.GSTPercentage);
			_ = Task.Run(() => ProgressBarLoader.SetBusyStateOff());
			if (WalletChecbox.IsChecked)
			{
				WalletChecbox.Color = Color.FromHex("#FF512E");
				WalletLabel.TextColor = Color.FromHex("#FF512E");
				// When the wallet covers the whole amount (Gross 0 or less), the pay-now button
				// replaces the recharge button.
				if (TotalPrice.Gross <= 0)
				{
					rechargeButton.IsVisible = false;
					paynowButton.IsVisible = true;
					TotalPrice.IsWalletNotChecked = false;
					TotalPrice_Grid.BindingContext = TotalPrice;
					return;
				}
				else
				{
					rechargeButton.IsVisible = true;
					paynowButton.IsVisible = false;
					TotalPrice.IsWalletNotChecked = true;
					TotalPrice_Grid.BindingContext = TotalPrice;
					return;
				}
			}
			else
			{
				// Unchecking resets the colours to grey and always shows the recharge button.
				WalletChecbox.Color = Color.FromHex("#666666");
				WalletLabel.TextColor = Color.FromHex("#666666");
				rechargeButton.IsVisible = true;
				paynowButton.IsVisible = false;
				TotalPrice.IsWalletNotChecked = true;
				TotalPrice_Grid.BindingContext = TotalPrice;
				return;
			}
		}

		/// <summary>
		/// Finds the tapped item in Cartlist by ID and opens a cycle picker for it. Base packs get
		/// RechargePopup with their month options, and other items get MutipleCyclePopup with their
		/// cycle strings.
		/// </summary>
		private async void EditdButton_Clicked(object sender, EventArgs e)
		{
			var clickcount = sender as ImageButton;
			var currentcodeCard = (CartDto)clickcount.BindingContext;
			// -1 marks "not found". It stays -1 when the button has no CartDto bound, and the
			// handler then shows the TryAgain toast.
			int editindex = -1;
			for (int i = 0; i < Cartlist.Count; i++)
			{
				if (currentcodeCard != null)
				{
					if (Cartlist[i].ID.Equals(currentcodeCard.ID))
					{
						editindex = i;
						break;
					}
				}
			}
			if (editindex > -1)
			{
				if (Cartlist[editindex].IsBasepack)
				{
					if (Cartlist[editindex].BasePackCycle != null)
					{
						if (Cartlist[editindex].BasePackCycleJsonString != null)
						{
							if (JsonConvert.DeserializeObject<List<ByMonthDetails>>(Cartlist[editindex].BasePackCycleJsonString).Count > 0)
							{
								var dailog = new RechargePopup(JsonConvert.DeserializeObject<List<ByMonthDetails>>(Cartlist[editindex].BasePackCycleJsonString), SetShoppingCart(currentcodeCard), true);
								await PopupNavigation.Instance.PushAsync(dailog, true);
							}
						}
					}
				}
				else
				{
					if (Cartlist[editindex].Cycle != null)
					{
						// This reads only CycleJsonString, after checking that Cycle is non-null.
						if (JsonConvert.DeserializeObject<List<string>>(Cartlist[editindex].CycleJsonString).Count> 0)
						{
							var dailog = new MutipleCyclePopup(JsonConvert.DeserializeObject<List<string>>(Cartlist[editindex].CycleJsonString), SetShoppingCart(currentcodeCard), true);
							await PopupNavigation.Instance.PushAsync(dailog, true);
						}
					}
				}
			}
			else
			{
				DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
			}
		}
	}
}
