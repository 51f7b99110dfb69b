/*
 * Shows a popup listing recharge amounts from a RechargeByAmountOutputDto and lets the user pick
 * one before paying. The constructor that takes the DTO binds its amtList to StackBinding, or
 * shows its PostMessage as a toast when the post failed or the list is empty. Amount_Tapped
 * highlights the chosen tile, stores its value in Amount and shows RechargeButton.
 * Recharge_Button_Clicked then closes the popup and opens Payments with that amount.
 */
using Rg.Plugins.Popup.Pages;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Recharge;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ByAmountRechargePopUp : PopupPage
    {
        readonly RechargeAPIServices _rechargeAPIServices;
        /// <summary>
        /// Holds the amount of the last tapped tile and stays 0 until Amount_Tapped runs.
        /// </summary>
        double Amount;
        RechargeByAmountOutputDto byAmountDetailsList = new RechargeByAmountOutputDto();

        public ByAmountRechargePopUp()
        {
            InitializeComponent();
            _rechargeAPIServices = new RechargeAPIServices();
        }

        public ByAmountRechargePopUp(RechargeByAmountOutputDto byAmountDetails)
        {
            InitializeComponent();
            _rechargeAPIServices = new RechargeAPIServices();
            byAmountDetailsList = byAmountDetails;
            GetByAmountDetailsAsync();
        }

        private void GetByAmountDetailsAsync()
        {
            if (byAmountDetailsList.PostStatus)
            {
                if (byAmountDetailsList != null && 
                    byAmountDetailsList.amtList != null &&
                    byAmountDetailsList.amtList.Count > 0
                    )
                {
                    foreach (var amountDetail in byAmountDetailsList.amtList)
                    {
                        // Every tile starts unselected, with a white background and black text.
                        amountDetail.BgColor = "#FFF";
                        amountDetail.TextColor = "#000";
                    }
                    StackBinding.BindingContext = byAmountDetailsList;
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(byAmountDetailsList.PostMessage);
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ToastMessage(byAmountDetailsList.PostMessage);
            }
        }

        private void Amount_Tapped(object sender, EventArgs e)
        {
            var isTapped = false;
            // The sender is the tapped Frame, whose BindingContext is one ByAmountDto from
            // amtList.
            var v = (ByAmountDto)((Frame)sender).BindingContext;
            foreach (var item in byAmountDetailsList.amtList)
            {
                // isTapped makes only the first matching amount the selected one. For amounts 10,
                // 20 and 20, tapping a 20 highlights the first 20 only.
                if (!isTapped && item.amt == v.amt)
                {
                    isTapped = true;
                    item.BgColor = "#EE3823";
                    item.TextColor = "#FFF";
                }
                else
                {
                    item.BgColor = "#FFF";
                    item.TextColor = "#000";
                }
            }
            Amount = v.amt;
            // Clearing and then reassigning the context makes the bound views re-read the changed
            // colours.
            StackBinding.BindingContext = null;
            StackBinding.BindingContext = byAmountDetailsList;
            RechargeButton.IsVisible = true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        private void Recharge_Button_Clicked(object sender, EventArgs e)
        {
            RechargeButton.IsEnabled = false;
            // The amount goes to Payments as a string, so 50.0 becomes "50".
            Payments page = new Payments(Convert.ToString(Amount));
            // Neither navigation call is awaited, so RechargeButton is enabled again as soon as
            // both have started.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            Navigation.PushModalAsync(page);
            RechargeButton.IsEnabled = true;
        }
    }
}
