/*
 * Compares two channel packages side by side, using the selections held in
 * Application.Current.Properties under "Package1" and "Package2", where a null value means that
 * side is empty. GetCompareDetails fills the shared ComparePageDto header with name, price,
 * period, channel count and price list, and binds it. Comparelogic fetches each package's channel
 * details through PackagesAPIServices and builds one comparison row per genre in the bound
 * collection item. The close buttons clear one side in the shared properties and rebuild the rows,
 * and the plus and minus buttons toggle a row's selection. The constructors and OnAppearing call
 * neither GetCompareDetails nor Comparelogic, so the code that opens the page has to call them.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.ComparePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComparePage : ContentPage
    {
        /// <summary>
        /// Created in each constructor and used only by Comparelogic to load channel details.
        /// </summary>
        private readonly PackagesAPIServices _packagesAPIService;

        /// <summary>
        /// Guards the plus and minus handlers so a second tap during the scale animation is ignored
        /// until the first one finishes.
        /// </summary>
        private bool IsBusyState { get; set; }

        /// <summary>
        /// Header model bound to ComparePackageDetails. The same instance is also handed to
        /// RechargePopup, so the popup sees the values GetCompareDetails last wrote.
        /// </summary>
        ComparePageDto cpdto = new ComparePageDto();
        TalvitecBouquetsDto Data1 = new TalvitecBouquetsDto();
        TalvitecBouquetsDto Data2 = new TalvitecBouquetsDto();
        /// <summary>
        /// Rows for the genre list, one per genre name. The same instance is always cleared and
        /// refilled rather than replaced, so the list view's binding stays valid.
        /// </summary>
        ObservableCollection<LanguageWiseCompare> item = new ObservableCollection<LanguageWiseCompare>();
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources",
            Assembly.GetExecutingAssembly());
        PackChannelsListDto packageChanneldetail1 = new PackChannelsListDto();
        PackChannelsListDto packageChanneldetail2 = new PackChannelsListDto();
        /// <summary>
        /// Never changed in the code shown, so every RechargePopup receives "SD".
        /// </summary>
        string channeltype = "SD";
        private bool IsAnimationPageNavigation { get; set; }

        private bool IsSDCustomer { get; set; }

        public ComparePage(bool isSDCustomer = false)
        {
            InitializeComponent();
            // The two logo templates are stored in the page resources after InitializeComponent,
            // under the keys Channels1Logo and Channels2Logo, one for each package column.
            Resources["Channels1Logo"] = new DataTemplate(new ChannelLogoTemplates.FirstPackageLogoTemplate().LoadDataTemplate);
            Resources["Channels2Logo"] = new DataTemplate(new ChannelLogoTemplates.SecondPackageLogoTemplate().LoadDataTemplate);
            _packagesAPIService = new PackagesAPIServices();
            IsSDCustomer = isSDCustomer;
        }
        /// <summary>
        /// Same setup as the other constructor, plus the flag that makes AddPackage_Clicked send
        /// extra messages when it pops.
        /// </summary>
        public ComparePage(bool isAnimationPageNavigation = false, bool isSdCustomer = false)
        {
            InitializeComponent();
            Resources["Channels1Logo"] = new DataTemplate(new ChannelLogoTemplates.FirstPackageLogoTemplate().LoadDataTemplate);
            Resources["Channels2Logo"] = new DataTemplate(new ChannelLogoTemplates.SecondPackageLogoTemplate().LoadDataTemplate);
            _packagesAPIService = new PackagesAPIServices();
            IsAnimationPageNavigation = isAnimationPageNavigation;
            IsSDCustomer = isSdCustomer;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public void GetCompareDetails()
        {
            // Both keys must already exist in Properties. A null value is treated as an empty slot
            // below.
            Data1 = Data1 = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
            Data2 = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];
           

            if (Data1 != null)
            {
                cpdto.Package1Name = Data1.PackageName;
                cpdto.Package1Price = Convert.ToString(Data1.Packprice);
                cpdto.Package1Period = resourceManager.GetString("CompareMonth");
                // For example, a ChannelCount of 120 gives "120 " followed by the localized
                // Compare_Channels text.
                cpdto.Package1channelCount = Convert.ToString(Data1.ChannelCount) + " " + resourceManager.GetString("Compare_Channels");
            }
            else
            {
                // With no package on this side, the package widgets are hidden and the add-package
                // placeholder is shown instead.
                PackageNameLeft.IsVisible = false;
                PackageImageLeft.IsVisible = false;
                LeftAddPackage.IsVisible = false;
                LeftHeaderPackage.IsVisible = false;
                LeftAddPackageClose.IsVisible = true;
                cpdto.Package1Name = "";
                cpdto.Package1Price = "";
                cpdto.Package1Period = resourceManager.GetString("CompareMonth");
                // The count text keeps its leading space and localized suffix even with no number,
                // so the header shape stays the same.
                cpdto.Package1channelCount = " " + resourceManager.GetString("Compare_Channels");
            }
            if (Data2 != null)
            {
                cpdto.Package2Name = Data2.PackageName;
                cpdto.Package2Price = Convert.ToString(Data2.Packprice);
                cpdto.Package2Period = resourceManager.GetString("CompareMonth");
                cpdto.Package2channelCount = Convert.ToString(Data2.ChannelCount) + " " + resourceManager.GetString("Compare_Channels");
            }
            else
            {
                PackageNameRight.IsVisible = false;
                PackageImageRight.IsVisible = false;
                RightAddPackage.IsVisible = false;
                RightHeaderPackage.IsVisible = false;
                RightAddPackageClose.IsVisible = true;
                cpdto.Package2Name = "";
                cpdto.Package2Price = "";
                cpdto.Package2Period = resourceManager.GetString("CompareMonth");
                cpdto.Package2channelCount = " " + resourceManager.GetString("Compare_Channels");
            }
            // An empty list stands in for a missing package, so RechargePopup never receives a
            // null price list from here.
            cpdto.Package1_Pricelist = Data1 != null ? Data1.listprice : new List<PriceListDto>();
            cpdto.Package2_Pricelist = Data2 != null ? Data2.listprice : new List<PriceListDto>();

            // Bound only after every field is set.
            ComparePackageDetails.BindingContext = cpdto;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. It returns to them at the first
        /// await and finishes filling item later.
        /// </summary>
        public async void Comparelogic(bool compare)
        {
            // Clearing first means repeated calls rebuild the rows from scratch instead of
            // appending to old rows.
            item.Clear();
            TalvitecBouquetsDto Package1 = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
            TalvitecBouquetsDto Package2 = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];

            if (Package1 != null)
            {
                packageChanneldetail1 = await _packagesAPIService.GetPackChannelDetailsList(Package1.PackageId, Package1.PackageName,0);
                if (packageChanneldetail1 != null && !string.IsNullOrEmpty(packageChanneldetail1.GenreJsonString))
                {
                    // GenreJsonString holds a JSON array of PackChannelsListDto, and only the
                    // first element's Genres are kept. An empty array leaves Genres null.
                    packageChanneldetail1.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(packageChanneldetail1.GenreJsonString)?.FirstOrDefault()?.Genres;

                }
            }
            if (Package2 != null)
            {
                packageChanneldetail2 = await _packagesAPIService.GetPackChannelDetailsList(Package2.PackageId, Package2.PackageName,0);
                if (packageChanneldetail2 != null && !string.IsNullOrEmpty(packageChanneldetail2.GenreJsonString))
                {
                    packageChanneldetail2.Genres = JsonConvert.DeserializeObject<List<PackChannelsListDto>>(packageChanneldetail2.GenreJsonString)?.FirstOrDefault()?.Genres;

                }
            }
            // Each one-sided branch needs at least one genre. A single package with no genres
            // falls through to the final placeholder row.
            if (Package1 != null && Package2 == null && packageChanneldetail1?.Genres?.Count > 0)
            {
                foreach (var res in packageChanneldetail1.Genres)
                {
                    item.Add(new LanguageWiseCompare { LanguageName = res.GenreName.ToUpper(), Package1Count = Convert.ToString(res.Channels.Count) + " " + resourceManager.GetString("Compare_Channels"), Package2Count = resourceManager.GetString("NoPackageSelected"), Channels1 = res.Channels, Channels2 = null });
                }
            }
            else if (Package1 == null && Package2 != null && packageChanneldetail2?.Genres?.Count > 0)
            {
                foreach (var res in packageChanneldetail2.Genres)
                {

                    item.Add(new LanguageWiseCompare { LanguageName = res.GenreName.ToUpper(), Package1Count = resourceManager.GetString("NoPackageSelected"), Package2Count = Convert.ToString(res.Channels.Count) + " " + resourceManager.GetString("Compare_Channels"), Channels1 = null, Channels2 = res.Channels });
                }
            }
            else
            {
                if (Package1 != null && Package2 != null)
                {
                    if (packageChanneldetail1?.Genres?.Count > 0 || packageChanneldetail2?.Genres?.Count > 0)
                    {
                        // Package 1 genres become rows first, in their own order, with
                        // "NoPackageSelected" in the package 2 column until a matching package 2
                        // genre fills it.
                        foreach (var result in packageChanneldetail1?.Genres ?? new List<Genrelist>())
                        {
                            item.Add(new LanguageWiseCompare { LanguageName = result.GenreName.ToUpper(), Package1Count = Convert.ToString(result.Channels.Count) + " " + resourceManager.GetString("Compare_Channels"), Package2Count = resourceManager.GetString("NoPackageSelected"), Channels1 = result.Channels, Channels2 = null });
                        }
                        // Example: package 1 has Hindi(10) and Tamil(4), and package 2 has
                        // Hindi(8) and Sports(5). The rows become HINDI 10/8, TAMIL
                        // 4/NoPackageSelected and SPORTS NoPackageSelected/5.
                        foreach (var result1 in packageChanneldetail2?.Genres ?? new List<Genrelist>())
                        {
                            var genreName = result1.GenreName.ToUpper();
                            // Matching is case-insensitive equality. A package 2 genre joins the
                            // existing row of the same name.
                            var matchingRow = item.Where(x => x.LanguageName.ToLower().Equals((genreName.ToLower()))).FirstOrDefault();
                            if (matchingRow != null)
                            {
                                var rowIndex = item.IndexOf(matchingRow);
                                // The matched row is changed in place, so package 1's order is
                                // kept and package 2-only genres are added after it.
                                item[rowIndex].Package2Count = Convert.ToString(result1.Channels.Count) + " " + resourceManager.GetString("Compare_Channels");
                                item[rowIndex].Channels2 = result1.Channels;
                            }
                            else
                            {
                                item.Add(new LanguageWiseCompare { LanguageName = result1.GenreName.ToUpper(), Package1Count = resourceManager.GetString("NoPackageSelected"), Package2Count = Convert.ToString(result1.Channels.Count) + " " + resourceManager.GetString("Compare_Channels"), Channels1 = null, Channels2 = result1.Channels });
                            }
                        }
                    }
                    else
                    {
                        // Both packages are selected but neither has any genres, so a single
                        // placeholder row is shown.
                        item.Add(new LanguageWiseCompare { LanguageName = resourceManager.GetString("NoPackageSelected"), Package1Count = resourceManager.GetString("NoPackageSelected"), Package2Count = resourceManager.GetString("NoPackageSelected"), Channels1 = null, Channels2 = null });
                    }
                }
                else
                {
                    // Reached when neither package is selected, or when only one is selected and
                    // it has no genres.
                    item.Add(new LanguageWiseCompare { LanguageName = resourceManager.GetString("NoPackageSelected"), Package1Count = resourceManager.GetString("NoPackageSelected"), Package2Count = resourceManager.GetString("NoPackageSelected"), Channels1 = null, Channels2 = null });
                }
            }
            // The close handlers pass false and assign ItemsSource themselves.
            if (compare)
            {
                langaugeWise.ItemsSource = item;
            }
        }

        /// <summary>
        /// SD customers get an upgrade alert instead of the recharge popup.
        /// </summary>
        private async void SelectTapGestureRecognizer_LeftPackage(object sender, EventArgs e)
        {
            if (!IsSDCustomer)
            {
                // Opens the recharge popup with package 1's price list, the shared header model,
                // the channel type and the localized Pack1 label.
                await PopupNavigation.Instance.PushAsync(new RechargePopup(cpdto.Package1_Pricelist, cpdto, channeltype, resourceManager.GetString("Pack1")));
            }
            else
            {
                await DisplayAlert(resourceManager.GetString("Alert"),
                    resourceManager.GetString("Upgrade_set_top_Box"),
                    resourceManager.GetString("Click_Ok"));
            }
        }

        /// <summary>
        /// Mirror of the left handler for package 2, using the Pack2 label.
        /// </summary>
        private async void SelectTapGestureRecognizer_RightPackage(object sender, EventArgs e)
        {
            if (!IsSDCustomer)
            {
                await PopupNavigation.Instance.PushAsync(new RechargePopup(cpdto.Package2_Pricelist, cpdto, channeltype, resourceManager.GetString("Pack2")));
            }
            else
            {
                await DisplayAlert(resourceManager.GetString("Alert"),
                    resourceManager.GetString("Upgrade_set_top_Box"),
                    resourceManager.GetString("Click_Ok"));
            }
        }
        private void AddPackage_Clicked(object sender, EventArgs e)
        {
            // With the flag set, ComparePackChanged is sent before the pop and OnTwoPop after it.
            // The pop is not awaited, so both messages go out before the pop animation completes.
            if (IsAnimationPageNavigation)
            {
                MessagingCenter.Send(App.Current as App, "ComparePackChanged");
                Navigation.PopModalAsync();
                MessagingCenter.Send(App.Current as App, "OnTwoPop");
            }
            else
                Navigation.PopModalAsync();
        }

        private async void LeftCloseButton_Clicked(object sender, EventArgs e)
        {
            PackageImageLeft.IsEnabled = false;
            // PackageList must exist and Package1 must be non-null here, or the cast or the
            // PackageName read throws. Every list entry with the same name is marked as
            // unselected.
            List<TalvitecBouquetsDto> getPackages = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
            TalvitecBouquetsDto package1 = (TalvitecBouquetsDto)Application.Current.Properties["Package1"];
            for (int i = 0; i < getPackages.Count; i++)
            {
                if (getPackages[i].PackageName == package1.PackageName)
                {
                    getPackages[i].IsSelected = false;
                    getPackages[i].IsNotSelected = true;
                }
            }
            Application.Current.Properties["PackageList"] = getPackages;
            // Clearing this slot makes Comparelogic take the package 2-only branch or show the
            // placeholder row.
            Application.Current.Properties["Package1"] = null;

            PackageNameLeft.IsVisible = false;
            PackageImageLeft.IsVisible = false;
            LeftAddPackage.IsVisible = false;
            LeftHeaderPackage.IsVisible = false;
            LeftAddPackageClose.IsVisible = true;
            // Shows the loader before the rows are rebuilt.
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            // Comparelogic is not awaited, so the steps below run as soon as it reaches its first
            // await. The rows still appear because item is the bound collection and fills as it is
            // built.
            Comparelogic(false);
            langaugeWise.ItemsSource = item;
            ProgressBarLoader.SetBusyStateOff();
            // Re-enabled at the end so this side cannot be closed twice while the rebuild starts.
            PackageImageLeft.IsEnabled = true;
        }

        /// <summary>
        /// Mirror of LeftCloseButton_Clicked for package 2. It needs PackageList and a non-null
        /// Package2, and afterwards Comparelogic takes the package 1-only branch or shows the
        /// placeholder.
        /// </summary>
        private async void RightCloseButton_Clicked(object sender, EventArgs e)
        {
            PackageImageRight.IsEnabled = false;
            List<TalvitecBouquetsDto> getPackages = (List<TalvitecBouquetsDto>)Application.Current.Properties["PackageList"];
            TalvitecBouquetsDto package2 = (TalvitecBouquetsDto)Application.Current.Properties["Package2"];
            for (int i = 0; i < getPackages.Count; i++)
            {
                if (getPackages[i].PackageName == package2.PackageName)
                {
                    getPackages[i].IsSelected = false;
                    getPackages[i].IsNotSelected = true;
                }
            }
            Application.Current.Properties["PackageList"] = getPackages;
            Application.Current.Properties["Package2"] = null;

            PackageNameRight.IsVisible = false;
            PackageImageRight.IsVisible = false;
            RightAddPackage.IsVisible = false;
            RightHeaderPackage.IsVisible = false;
            RightAddPackageClose.IsVisible = true;
            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });
            Comparelogic(false);
            langaugeWise.ItemsSource = item;
            ProgressBarLoader.SetBusyStateOff();
            PackageImageRight.IsEnabled = true;
        }

        /// <summary>
        /// Shows the in-page information panel. The button is disabled only while the visibility
        /// changes.
        /// </summary>
        private void information_Clicked(object e, EventArgs eventArgs)
        {
            InfoBtn.IsEnabled = false;
            InformationPopup.IsVisible = true;
            InfoBtn.IsEnabled = true;
        }

        /// <summary>
        /// Back and OK on the information panel both just hide it again.
        /// </summary>
        private void InformationbackButton_Clicked(object e, EventArgs eventArgs)
        {
            Backk_Btn.IsEnabled = false;
            InformationPopup.IsVisible = false;
            Backk_Btn.IsEnabled = true;

        }
        private void OkButton_ClickEvent(object e, EventArgs eventArgs)
        {
            OKBtn.IsEnabled = false;
            InformationPopup.IsVisible = false;
            OKBtn.IsEnabled = true;
        }

        /// <summary>
        /// Tells listeners that the comparison may have changed, then closes the modal with
        /// animation and waits for it to finish.
        /// </summary>
        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            Back_Btn.IsEnabled = false;
            MessagingCenter.Send(App.Current as App, "ComparePackChanged");
            await Navigation.PopModalAsync(true);
            Back_Btn.IsEnabled = true;

        }
        /// <summary>
        /// CommandParameter must be the LanguageWiseCompare row behind the tapped button.
        /// </summary>
        private async void PlusButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusyState)
            {
                IsBusyState = true;
                try
                {
                    var button = (ImageButton)sender;
                    await button.ScaleTo(0.5, 100);
                    var lang = (LanguageWiseCompare)button.CommandParameter;
                    lang.IsSelected = true;
                    lang.IsNotSelected = false;
                    int index = -1;
                    // The loop only checks whether any row has the same name, ignoring case. The
                    // index itself comes from IndexOf(lang), which is -1 if lang is not in item,
                    // and then nothing is replaced.
                    foreach (LanguageWiseCompare temp in item)
                    {
                        if (temp.LanguageName.ToLower().Equals(lang.LanguageName.ToLower()))
                        {
                            index = item.IndexOf(lang);
                            break;
                        }

                    }
                    if (index > -1)
                    {
                        // Removing and reinserting the same row at the same index makes the list
                        // view redraw it with its new selection flags.
                        item.RemoveAt(index);
                        item.Insert(index, lang);
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a wrong sender or parameter type, shows a TryAgain
                    // toast. The busy flag is still reset below.
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                langaugeWise.ItemsSource = item;
                IsBusyState = false;
            }
        }
        /// <summary>
        /// Mirror of PlusButton_Clicked that clears the row's selection instead of setting it.
        /// </summary>
        private async void MinusButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusyState)
            {
                IsBusyState = true;
                try
                {
                    var button = (ImageButton)sender;
                    await button.ScaleTo(0.5, 100);
                    var lang = (LanguageWiseCompare)button.CommandParameter;
                    lang.IsSelected = false;
                    lang.IsNotSelected = true;
                    int index = -1;
                    foreach (LanguageWiseCompare temp in item)
                    {
                        if (temp.LanguageName.ToLower().Equals(lang.LanguageName.ToLower()))
                        {
                            index = item.IndexOf(lang);
                            break;
                        }
                    }
                    if (index > -1)
                    {
                        item.RemoveAt(index);
                        item.Insert(index, lang);
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("TryAgain"));
                }
                langaugeWise.ItemsSource = item;
                IsBusyState = false;
            }
        }

        /// <summary>
        /// Returning true stops the platform's default back handling. BackButtonPressed runs
        /// without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed();
            return true;
        }

        public async Task BackButtonPressed()
        {
            // An open popup is closed first. Only when no popups are open does the page report a
            // change and close itself.
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
            }
            else
            {
                MessagingCenter.Send(App.Current as App, "ComparePackChanged");
                await Navigation.PopModalAsync();
            }
        }
    }
}
