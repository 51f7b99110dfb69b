/*
 * Drives an accordion of three pack sections on the page, Talvitec bouquets, broadcaster bouquets
 * and a-la-carte, and opens unsubscribe popups for rows in them. Each section has a plus/minus
 * button pair and two content views: a list, or a no-data placeholder, picked by that section's
 * count field. Three flag fields record which section is open. Every expand/collapse handler below
 * writes all three flags, and at most one is left true, so opening one section closes the other
 * two. The unsubscribe handlers do not touch these flags; they read the tapped row's bound item
 * and push a popup keyed by its Poid.
 */
using System;
using AiForms.Layouts;
using Talvitec.Model;
using Talvitec.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.SubscribedPacks
{
    public partial class SubscribedPacks : ContentPage
    {
        /// <summary>
        /// Collapses every section, not only Talvitec bouquets. It gives the same end state as the
        /// collapse branch of each toggle handler: all flags false, all plus buttons shown, all
        /// minus buttons hidden.
        /// </summary>
        private void TalvitecBouquetsMinusButton_Clicked(object sender, EventArgs e)
        {
            // With all flags cleared, the next tap on any section's toggle takes its expand
            // branch.
            BroadCasterBouquetsStackExpandCollapse = false;
            TalvitecBouquetsStackExpandCollapse = false;
            AlacarteStackExpandCollapse = false;

            TalvitecBouquetsPlusButton.IsVisible = true;
            TalvitecBouquetsMinusButton.IsVisible = false;
            // Only one content view per section is hidden, chosen by the count at call time. For
            // example, with TalvitecBouquetscount 0 it hides SunBouquetsNOData and leaves
            // TalvitecBouquestlist as it is.
            if (TalvitecBouquetscount > 0)
            {
                TalvitecBouquestlist.IsVisible = false;
            }
            else
            {
                SunBouquetsNOData.IsVisible = false;
            }
           


            AlacartePlusButton.IsVisible = true;
            AlacarteMinusButton.IsVisible = false;
            if (BroadcasterAlacartecount > 0)
            {
                AlacartePacksList.IsVisible = false;
            }
            else
            {
                AlacarteNOData.IsVisible = false;
            }


            BroadcasterBouquetsPlusButton.IsVisible = true;
            BroadcasterBouquetsMinusButton.IsVisible = false;
            if (BroadcasterBouquetscount > 0)
            {
                BroadcasterPacksList.IsVisible = false;
            }
            else
            {
                BouquetsNOData.IsVisible = false;
            }
        }

        /// <summary>
        /// Toggles the a-la-carte section using AlacarteStackExpandCollapse as its open flag. When
        /// the flag is false, it opens this section and closes the other two. When the flag is
        /// true, it closes all three.
        /// </summary>
        private void AlacarteExapandCollapse(object sender, EventArgs e)
        {
            if (!AlacarteStackExpandCollapse)
            {
                // Setting this flag true and the other two false keeps at most one section marked
                // open. A later tap on another section's toggle then sees its own flag false and
                // expands.
                AlacarteStackExpandCollapse = true;
                TalvitecBouquetsStackExpandCollapse = false;
                BroadCasterBouquetsStackExpandCollapse = false;


                AlacartePlusButton.IsVisible = false;
                AlacarteMinusButton.IsVisible = true;
                // With BroadcasterAlacartecount 0 the AlacarteNOData placeholder is shown instead
                // of an empty AlacartePacksList. With a count of 3 the list is shown and the
                // placeholder is not changed.
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = true;
                }
                else
                {
                    AlacarteNOData.IsVisible = true;
                }


                // The other two sections are collapsed here even if they were already closed, so
                // the page shows only a-la-carte content whichever section was open before.
                BroadcasterBouquetsPlusButton.IsVisible = true;
                BroadcasterBouquetsMinusButton.IsVisible = false;
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = false;
                }
                else
                {
                    BouquetsNOData.IsVisible = false;
                }



                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = false;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = false;
                }

            }
            else
            {

                // Collapse branch: every flag is cleared and every section shows its plus button,
                // so all content views end hidden.
                AlacarteStackExpandCollapse = false;
                TalvitecBouquetsStackExpandCollapse = false;
                BroadCasterBouquetsStackExpandCollapse = false;

                AlacartePlusButton.IsVisible = true;
                AlacarteMinusButton.IsVisible = false;
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = false;

                }
                else
                {
                    AlacarteNOData.IsVisible = false;
                }


                BroadcasterBouquetsPlusButton.IsVisible = true;
                BroadcasterBouquetsMinusButton.IsVisible = false;
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = false;
                }
                else
                {
                    BouquetsNOData.IsVisible = false;
                }


                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = false;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Toggles the Talvitec bouquets section with TalvitecBouquetsStackExpandCollapse,
        /// following the same pattern as AlacarteExapandCollapse. Only this section's buttons and
        /// content views are made visible on expand.
        /// </summary>
        private void TalvitecBouquetExapandCollapse(object sender, EventArgs e)
        {
            if (!TalvitecBouquetsStackExpandCollapse)
            {
                TalvitecBouquetsStackExpandCollapse = true;
                BroadCasterBouquetsStackExpandCollapse = false;
                AlacarteStackExpandCollapse = false;
                TalvitecBouquetsPlusButton.IsVisible = false;
                TalvitecBouquetsMinusButton.IsVisible = true;
                // TalvitecBouquetscount decides between TalvitecBouquestlist and
                // SunBouquetsNOData. A count of 0 shows the placeholder.
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = true;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = true;
                }

                AlacartePlusButton.IsVisible = true;
                AlacarteMinusButton.IsVisible = false;
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = false;
                }
                else
                {
                    AlacarteNOData.IsVisible = false;
                }


                BroadcasterBouquetsPlusButton.IsVisible = true;
                BroadcasterBouquetsMinusButton.IsVisible = false;
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = false;

                }
                else
                {
                    BouquetsNOData.IsVisible = false;
                }
            }
            else
            {
                // Collapse branch: the same reset as TalvitecBouquetsMinusButton_Clicked, so
                // either control can close the open Talvitec section.
                TalvitecBouquetsStackExpandCollapse = false;
                BroadCasterBouquetsStackExpandCollapse = false;
                AlacarteStackExpandCollapse = false;

                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = false;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = false;
                }

                AlacartePlusButton.IsVisible = true;
                AlacarteMinusButton.IsVisible = false;
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = false;

                }
                else
                {
                    AlacarteNOData.IsVisible = false;
                }


                BroadcasterBouquetsPlusButton.IsVisible = true;
                BroadcasterBouquetsMinusButton.IsVisible = false;
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = false;


                }
                else
                {
                    BouquetsNOData.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Toggles the broadcaster bouquets section with BroadCasterBouquetsStackExpandCollapse.
        /// Expanding it collapses a-la-carte and Talvitec bouquets.
        /// </summary>
        private void BroadCasterBouquetExapandCollapse(object sender, EventArgs e)
        {
            if (!BroadCasterBouquetsStackExpandCollapse)
            {
                BroadCasterBouquetsStackExpandCollapse = true;
                TalvitecBouquetsStackExpandCollapse = false;
                AlacarteStackExpandCollapse = false;
                BroadcasterBouquetsPlusButton.IsVisible = false;
                BroadcasterBouquetsMinusButton.IsVisible = true;
                // BroadcasterBouquetscount greater than 0 shows BroadcasterPacksList. Otherwise
                // BouquetsNOData is shown.
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = true;
                }
                else
                {
                    BouquetsNOData.IsVisible = true;
                }


                AlacartePlusButton.IsVisible = true;
                AlacarteMinusButton.IsVisible = false;
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = false;

                }
                else
                {
                    AlacarteNOData.IsVisible = false;
                }



                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = false;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = false;
                }
            }
            else
            {
                // Collapse branch: all three flags false and all plus buttons visible, as in the
                // other toggles.
                BroadCasterBouquetsStackExpandCollapse = false;
                TalvitecBouquetsStackExpandCollapse = false;
                AlacarteStackExpandCollapse = false;

                BroadcasterBouquetsPlusButton.IsVisible = true;
                BroadcasterBouquetsMinusButton.IsVisible = false;
                if (BroadcasterBouquetscount > 0)
                {
                    BroadcasterPacksList.IsVisible = false;
                }
                else
                {
                    BouquetsNOData.IsVisible = false;
                }


                AlacartePlusButton.IsVisible = true;
                AlacarteMinusButton.IsVisible = false;
                if (BroadcasterAlacartecount > 0)
                {
                    AlacartePacksList.IsVisible = false;

                }
                else
                {
                    AlacarteNOData.IsVisible = false;
                }



                TalvitecBouquetsPlusButton.IsVisible = true;
                TalvitecBouquetsMinusButton.IsVisible = false;
                if (TalvitecBouquetscount > 0)
                {
                    TalvitecBouquestlist.IsVisible = false;
                }
                else
                {
                    SunBouquetsNOData.IsVisible = false;
                }
            }
        }




        /// <summary>
        /// Handles the unsubscribe tap on an a-la-carte row. The row's data comes from the tapped
        /// button's BindingContext, not from a lookup by index.
        /// </summary>
        private void UnSubscribe_Clicked_Alacarte(object sender, EventArgs e)
        {
            // Both direct casts throw InvalidCastException if the sender is not an ImageButton or
            // its BindingContext is not a ChannelDetail. A null BindingContext passes the cast but
            // then fails on the Poid read.
            var imagebutton = (ImageButton)sender;
            var packdetails = (ChannelDetail)imagebutton.BindingContext;
            // A null or empty Poid skips the popup, so the tap does nothing for that row.
            if (!string.IsNullOrEmpty(packdetails.Poid))
            {
                // PushAsync is not awaited, so the handler returns without waiting for the push
                // task. The AlacartePopup receives the Poid plus the "AlacarteAddons" tag, and the
                // true argument animates the push.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlacartePopup(packdetails.Poid, "AlacarteAddons"), true);
            }
        }

        /// <summary>
        /// Broadcaster bouquet rows bind AddOnDetail rather than ChannelDetail, so the cast type
        /// differs from the a-la-carte handler. A mismatched BindingContext throws
        /// InvalidCastException.
        /// </summary>
        private void UnSubscribe_Clicked_BroadcasterBouquets(object sender, EventArgs e)
        {
            var imagebutton = (ImageButton)sender;
            var packdetails = (AddOnDetail)imagebutton.BindingContext;
            if (!string.IsNullOrEmpty(packdetails.Poid))
            {
                // Opens BouquetsPopup tagged "BroadCasterBouquetsAddons". The Talvitec handler
                // uses the same popup class, and only this tag string tells the two sources apart.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new BouquetsPopup(packdetails.Poid, "BroadCasterBouquetsAddons"), true);
            }
        }

        /// <summary>
        /// Same flow as the broadcaster handler: AddOnDetail cast, a Poid check that skips null or
        /// empty values, then a non-awaited push.
        /// </summary>
        private void UnSubscribed_Clicked_TalvitecBouquets(object sender, EventArgs e)
        {
            var imagebutton = (ImageButton)sender;
            var packdetails = (AddOnDetail)imagebutton.BindingContext;
            if (!string.IsNullOrEmpty(packdetails.Poid))
            {
                // The "TalvitecBouquetsAddons" tag is the only value separating this call from the
                // broadcaster bouquet one, since both pass a Poid to BouquetsPopup.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new BouquetsPopup(packdetails.Poid, "TalvitecBouquetsAddons"), true);
            }
        }
    }
}
