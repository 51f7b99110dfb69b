/*
 * Shows one offer's details as a modal page, with an optional table of its detail rows, and can
 * open that offer's terms page. The offer-taking constructor stores the offer and marks whether it
 * has detail rows; OnAppearing then binds the layout to the offer and reveals the table grid only
 * when rows exist.
 */
using Talvitec.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home.offersanddiscountpages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersAndDiscountDetail : ContentPage {

        /// <summary>
        /// Holds the offer and its table flag from construction until OnAppearing reads them.
        /// </summary>
        public OfferContentDto content = new OfferContentDto();
        public OffersAndDiscountDetail() {
            InitializeComponent();
        }
        public OffersAndDiscountDetail(OffersListDto data) {
            InitializeComponent();
            content.data = data;
            // Details must not be null here; an offer with three detail rows sets the flag, while
            // an empty list leaves the grid hidden.
            if (data.Details.Count > 0) {
                content.IsHasTable = true;
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            MainLayout.BindingContext = content.data;
            if (content.IsHasTable) {
                GridShow.IsVisible = true;
                offerListView.ItemsSource = content.data.Details;
            }
        }

        private void BackButton_Clicked(object sender, EventArgs e) {
            Back_Button.IsEnabled = false;
            Navigation.PopModalAsync();
            Back_Button.IsEnabled = true;
        }

        private async void TermandCondition_Clicked(object sender, EventArgs e) {
            // Disabling the button while the push is awaited blocks repeated taps from stacking
            // several terms pages.
            TCEnable.IsEnabled = false;
            var item = new Terms_Condition(this.content.data);
            await Navigation.PushModalAsync(item);
            TCEnable.IsEnabled = true;

        }
    }
}
