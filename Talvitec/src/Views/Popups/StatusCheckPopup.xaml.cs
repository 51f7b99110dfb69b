/*
 * Shows a popup with a case number, a turnaround value and a status, switching to an alternate
 * status layout when no turnaround is given, and closes itself from a back button.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using ImageButton = Xamarin.Forms.ImageButton;
using Rg.Plugins.Popup.Services;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusCheckPopup : PopupPage
    {
        public StatusCheckPopup(string CMSRno, string Tat, string status)
        {
            InitializeComponent();
            this.CMNumber.Text = CMSRno;
            if (!string.IsNullOrEmpty(Tat))
            {
                this.TAT.Text = Tat;
            }
            else
            {
                // With no turnaround value, the turnaround header and value are hidden and the
                // StatusHide pair replaces StatusOk.
                StatusHideHeader.IsVisible = true;
                StatusHide.IsVisible = true;
                StatusOk.IsVisible = false;
                TATHeader.IsVisible = false;
                TAT.IsVisible = false;
            }
            if (!string.IsNullOrEmpty(status))
            {
                this.Status.Text = status;
                // Both status labels get the text so whichever layout is visible shows it.
                this.StatusHide.Text = status;
            }

        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            BackBtn.IsEnabled = false;
            // Removes the topmost popup with animation.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            BackBtn.IsEnabled = true;
        }
    }
}
