/*
 * Handles channel selection on the package detail page: toggling single channels, select or
 * deselect all, and back navigation. A tapped channel is changed in obj.ChannelDetail and then
 * copied into the matching channel of the selected genre in Genrelists, which all counting reads.
 * A channel with IsChannelUpdated false counts as selected when its ChannelSelectStatus is "1"; an
 * updated channel counts when IsChannelSelected is true. So IsChannelUpdated must be set before
 * the count is refreshed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talvitec.Model;
using Xamarin.Forms;

namespace Talvitec.Views.Package
{
    public partial class MyFTAPackageDetailAnimationPage : ContentPage
    {
        private void CheckBox_Clicked(object sender, EventArgs e)
        {
            var selectedChannel = (itemsets)((ImageButton)sender).BindingContext;

            var itemIndex = 0;
            // Channels are matched on both ChannelName and Poid, so channels with the same name
            // but different Poids stay apart.
            itemIndex = obj.ChannelDetail.FindIndex(a => a.ChannelName.Equals(selectedChannel.ChannelName) && a.Poid.Equals(selectedChannel.Poid));
            // The new state is the inverse of the tapped item's own flag, read from the button's
            // binding context.
            obj.ChannelDetail[itemIndex].IsChannelSelected = !selectedChannel.IsChannelSelected;
            obj.ChannelDetail[itemIndex].IsChannelUpdated = true;

            //Update Genre values
            var genreDetails = obj.GenreDetail.FirstOrDefault(a => a.IsSelected).genreName;

            // Only the genre currently marked IsSelected is updated, found by its name.
            var genrelist = Genrelists.FirstOrDefault(g => g.GenreName.Equals(genreDetails));
            var channelDetails = obj.ChannelDetail.Where(a => a.ChannelName.Equals(selectedChannel.ChannelName) && a.Poid.Equals(selectedChannel.Poid)).Select(a => new { a.ChannelName, a.IsChannelUpdated, a.IsChannelSelected }).FirstOrDefault();
            var selectedChannels = genrelist.Channels.FirstOrDefault(a => a.ChannelName.Equals(selectedChannel.ChannelName) && a.Poid.Equals(selectedChannel.Poid));
            selectedChannels.IsChannelSelected = channelDetails.IsChannelSelected;
            selectedChannels.IsChannelUpdated = channelDetails.IsChannelUpdated;

            // The count is read from Genrelists, so the copy above must come first.
            var count = UpdateSelectAllCheckboxes();

            if (TotalChannels == count)
            {
                SelectAllText.Text = "Deselect all";
            }
            else
            {
                SelectAllText.Text = "Select all";
            }

            // Setting the context to null and then back to obj makes the bindings read obj again,
            // because assigning the same object would not refresh them.
            StackLayoutChannelIcon.BindingContext = null;
            StackLayoutChannelIcon.BindingContext = obj;

            SelectedChannelCount = count;

            SelectedChannelsCount.Text = $"{count}/{TotalChannels} Channels selected";
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var bindingcontext = (StackBindingContent)ChannelFlexLAyout.BindingContext;
            var genreDetails = bindingcontext.GenreDetail.FirstOrDefault(a => a.IsSelected);
            var channelDetails = bindingcontext.ChannelDetail.ToList();
            var channels = Genrelists.FirstOrDefault(g => genreDetails.genreName.Equals(g.GenreName)).Channels;
            // Flags are copied by position, so this relies on ChannelDetail and the genre's
            // Channels being in the same order. If the lengths differ, nothing is copied, but the
            // count is still refreshed.
            if (channelDetails.Count == channels.Count)
            {
                for (int i = 0; i < channelDetails.Count; i++)
                {
                    if (channelDetails[i].IsChannelSelected != channels[i].IsChannelSelected)
                    {
                        channels[i].IsChannelSelected = channelDetails[i].IsChannelSelected;
                        channels[i].IsChannelUpdated = true;
                    }
                }
            }
            UpdateSelectAllCheckboxes();
        }

        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // Disabling the button while the page is popped stops repeated taps from popping
            // again.
            BackBtn.IsEnabled = false;
            await Navigation.PopModalAsync();

            BackBtn.IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            // Returning true marks the hardware back press as handled, so only BackButtonPressed,
            // which is not awaited, navigates.
            return true;
        }
        public async Task BackButtonPressed()
        {
            // When an Rg popup is open, back closes the top popup instead of the page.
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            }
            else
                await Navigation.PopModalAsync();

        }

        /// <summary>
        /// Whether Selectall is visible is the toggle state: visible means the next tap selects
        /// everything.
        /// </summary>
        private void Selectall_Clicked()
        {
            if (Selectall.IsVisible)
            {
                Selectall.IsVisible = false;
                Unselectall.IsVisible = true;
                SelectAllText.Text = "Deselect all";
            }
            else
            {
                Selectall.IsVisible = true;
                Unselectall.IsVisible = false;
                SelectAllText.Text = "Select all";
            }

            foreach (var genrelist in Genrelists)
            {
                foreach (var channel in genrelist.Channels)
                {
                    // Example: in deselect mode every channel gets false. In select mode, a
                    // channel with Poid "0" and status "1" gets false and stays not updated, so it
                    // is still counted through its status. All other channels become true and
                    // updated.
                    channel.IsChannelSelected = !(Selectall.IsVisible || channel.Poid == "0" && channel.ChannelSelectStatus == "1");
                    channel.IsChannelUpdated = (!(channel.Poid == "0" && channel.ChannelSelectStatus == "1"));
                }
            }
            InitializeHeading(false);
            var counter = 0;
            foreach (var channel in Genrelists)
            {
                // This is the same counting rule UpdateSelectAllCheckboxes uses.
                counter += channel.Channels.Where(a => a.IsChannelUpdated == false).Count(a => a.ChannelSelectStatus.Equals("1"));
                counter += channel.Channels.Where(a => a.IsChannelUpdated == true).Count(a => a.IsChannelSelected);
            }
            SelectedChannelCount = counter;
            SelectedChannelsCount.Text = $"{counter}/{TotalChannels} Channels selected";
        }

        private int UpdateSelectAllCheckboxes()
        {
            int counter = 0;
            foreach (var channel in Genrelists)
            {
                counter += channel.Channels.Where(a => a.IsChannelUpdated == false).Count(a => a.ChannelSelectStatus.Equals("1"));
                counter += channel.Channels.Where(a => a.IsChannelUpdated == true).Count(a => a.IsChannelSelected);
            }
            // The controls switch to "Deselect all" only when every one of TotalChannels is
            // counted.
            if (TotalChannels == counter)
            {
                Selectall.IsVisible = false;
                Unselectall.IsVisible = true;
                SelectAllText.Text = "Deselect all";
            }
            else
            {
                Selectall.IsVisible = true;
                Unselectall.IsVisible = false;
                SelectAllText.Text = "Select all";
            }
            SelectedChannelCount = counter;
            SelectedChannelsCount.Text = $"{counter}/{TotalChannels} Channels selected";
            return counter;
        }
    }
}
