/*
 * Shows the two packages being compared and lets the user swap either one for a candidate package.
 * On appearing it reads both compared packages and the full package list from
 * Application.Current.Properties and fills in names, product types and prices. A swap button puts
 * the constructor's candidate into Package1 or Package2, flips the selection flags of the outgoing
 * and incoming packages inside the list, and stores the list back. Refreshlist then builds a
 * compare page off the UI thread, shows it modally and closes this popup, opening the
 * curate-package page instead if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Talvitec.Model;
using Talvitec.Common;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComparePackagePopup : PopupPage
    {
        /// <summary>
        /// Passed unchanged to the ComparePage that Refreshlist builds.
        /// </summary>
        public bool sdcustomer;
        /// <summary>
        /// The candidate package that a swap button puts into Package1 or Package2.
        /// </summary>
        TalvitecBouquetsDto item = new TalvitecBouquetsDto();
        /// <summary>
        /// Local copy of the shared PackageList, loaded in OnAppearing and edited by the swap
        /// handlers before being stored back.
        /// </summary>
        List<TalvitecBouquetsDto> list = new List<TalvitecBouquetsDto>();
        public ComparePackagePopup()
        {
            InitializeComponent();
        }

        public ComparePackagePopup(TalvitecBouquetsDto items, bool isSDcustomer)
        {
            InitializeComponent();
            item = items;
            sdcustomer = isSDcustomer;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TalvitecBouquetsDto pack = new TalvitecBouquetsDto();
            if (Application.Current.Properties["Package1"] != null)
            {
                pack = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
                Package1Name.Text = pack.PackageName;
                ProductType1Name.Text = pack.ProductTypeName;
                // Falls back from Price to the Packprice value when Price is not positive. For
                // example, Price 0 and Packprice "150" show "150", and if neither is positive the
                // label shows "0".
                if (pack.Price > 0)
                {
                    Package1Price.Text = Convert.ToString(pack.Price);
                }
                else if (Convert.ToDouble(pack.Packprice) > 0)
                {
                    Package1Price.Text = Convert.ToString(pack.Packprice);
                }
                else
                {
                    Package1Price.Text = "0";
                }
            }
            if (Application.Current.Properties["Package2"] != null)
            {
                pack = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];
                Package2Name.Text = pack.PackageName;
                ProductType2Name.Text = pack.ProductTypeName;
                if (pack.Price > 0)
                {
                    Package2Price.Text = Convert.ToString(pack.Price);
                }
                else if (Convert.ToDouble(pack.Packprice) > 0)
                {
                    Package2Price.Text = Convert.ToString(pack.Packprice);
                }
                else
                {
                    Package2Price.Text = "0";
                }
            }
            // The list must be loaded here because both swap handlers search it by PackageName.
            if (Application.Current.Properties["PackageList"] != null)
            {
                list = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
            }
        }

        private void Pack1SwapButton_Clicked(object sender, EventArgs e)
        {
            // Disabled while the swap runs. Refreshlist is async void and not awaited, so the
            // button is enabled again once Refreshlist reaches its first await, not when
            // navigation finishes.
            Pack1Click.IsEnabled = false;
            if (Application.Current.Properties["Package1"] != null)
            {
                #region packagename update in list
                var oldPack = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
                // Reading the property back means newPack is the same object as item, so the flag
                // changes below also apply to item.
                Application.Current.Properties["Package1"] = item;
                var newPack = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];

                int itemToRemoveIndex = -1;
                // Finds the first list entry whose PackageName matches the outgoing package and
                // stops there.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].PackageName.Equals(oldPack.PackageName))
                    {
                        itemToRemoveIndex = i;
                        break;
                    }
                }

                int itemToReplaceIndex = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].PackageName.Equals(newPack.PackageName))
                    {
                        itemToReplaceIndex = i;
                        break;
                    }
                }

                // The outgoing package is marked unselected and the incoming one selected. The
                // pair of flags is always set as opposites.
                oldPack.IsSelected = false;
                oldPack.IsNotSelected = true;
                newPack.IsSelected = true;
                newPack.IsNotSelected = false;

                // Writes the updated objects back into the positions where their names were found,
                // so the list keeps its order and length.
                list.RemoveAt(itemToRemoveIndex);
                list.Insert(itemToRemoveIndex, oldPack);

                list.RemoveAt(itemToReplaceIndex);
                list.Insert(itemToReplaceIndex, newPack);

                // Storing the list back lets later readers of PackageList see the new selection
                // flags.
                Application.Current.Properties["PackageList"] = list;
                #endregion
            }
            Refreshlist();
            Pack1Click.IsEnabled = true;
        }

        private async void Refreshlist()
        {
            try
            {
                // Uses ContainsKey here, so no compare page is built unless both slots exist. The
                // popup is still closed either way.
                if (Application.Current.Properties.ContainsKey("Package1") && Application.Current.Properties.ContainsKey("Package2"))
                {
                    await Task.Run(() => {
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });

                    var packagregist = (LanguagesDto)Application.Current.Properties["PackageObject"];
                    var compare = new ComparePage.ComparePage(sdcustomer);

                    // Fetching and comparing run on a worker thread. Only the modal push happens
                    // back on the calling context after the await.
                    await Task.Run(() =>
                    {
                        compare.GetCompareDetails();
                        compare.Comparelogic(true);
                    });
                    Navigation.PushModalAsync(compare);

                    ProgressBarLoader.SetBusyStateOff();
                }
                // Runs whether or not a compare page was shown, so this popup always closes when
                // no exception is thrown.
                PopupNavigation.Instance.PopAsync();
            }
            catch (Exception)
            {
                var packagregist = (LanguagesDto)Application.Current.Properties["PackageObject"];
                var compare = new TalviTecCuratePackage.TalvitecCuratePackage(packagregist.ILANGUAGEID, packagregist.VLANGUAGENAME, packagregist.VLanguageImage);
                Navigation.PushModalAsync(compare);
            }
        }

        private void Pack2SwapButton_Clicked(object sender, EventArgs e)
        {
            Pack2Click.IsEnabled = false;
            if (Application.Current.Properties["Package2"] != null)
            {
                #region packagename update in list
                var oldPack = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];
                Application.Current.Properties["Package2"] = item;
                var newPack = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];

                int itemToRemoveIndex = -1;
                // Unlike the Package1 handler there is no break, so the last matching entry's
                // index is kept.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].PackageName.Equals(oldPack.PackageName))
                    {
                        itemToRemoveIndex = i;
                    }
                }

                int itemToReplaceIndex = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].PackageName.Equals(newPack.PackageName))
                    {
                        itemToReplaceIndex = i;
                    }
                }

                oldPack.IsSelected = false;
                oldPack.IsNotSelected = true;
                newPack.IsSelected = true;
                newPack.IsNotSelected = false;

                list.RemoveAt(itemToRemoveIndex);
                list.Insert(itemToRemoveIndex, oldPack);

                list.RemoveAt(itemToReplaceIndex);
                list.Insert(itemToReplaceIndex, newPack);

                Application.Current.Properties["PackageList"] = list;
                #endregion
            }
            Refreshlist();
            Pack2Click.IsEnabled = true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Back_Btn.IsEnabled = false;
            // PopAsync is not awaited, so the button is re-enabled right after the pop is started.
            PopupNavigation.Instance.PopAsync();
            Back_Btn.IsEnabled = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Notifies any subscriber to the "OnPopUpClosed" message sent from the App instance,
            // whichever way the popup was closed.
            MessagingCenter.Send((App)Application.Current, "OnPopUpClosed");
        }
    }
}
