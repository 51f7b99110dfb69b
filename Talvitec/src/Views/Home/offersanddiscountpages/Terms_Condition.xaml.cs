using Talvitec.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Home.offersanddiscountpages {
    /// <summary>
    /// The terms and conditions of one offer (OffersListDto.TermsCond).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Terms_Condition : ContentPage {
        public Terms_Condition(OffersListDto data) {
            InitializeComponent();
            // The page's bindings read their values from this offer.
            BindingContext = data;
        }

        private void BackButton_Clicked(object sender, EventArgs e) {
            // The pop is not awaited, so the handler returns before the page has closed.
            Navigation.PopModalAsync();
        }
    }
}
