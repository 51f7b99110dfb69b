/*
 * Builds the slide-out navigation menu and fills its header with the stored customer's name and
 * balance. Each time the page appears, OnAppearing rebuilds the item list, binds it to the list
 * view, then starts setalldata without awaiting it. The labels therefore update only after the
 * database read finishes. DrawerItems exposes the list view to callers, and CloseHamburger
 * broadcasts a message rather than closing the menu itself.
 */
using Talvitec.Common;
using Talvitec.UI;
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.Generic;
using Talvitec.Model;
using System.Threading.Tasks;
using System.Resources;

namespace Talvitec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        List<PageItem> ItemList;
        public ListView DrawerItems
        {
            get { return MasterListView; }
        }
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        public MasterPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var Allitems = new PageItem { Title = resourceManager.GetString("Menu_home"), Icon = "Home.png", PageType = typeof(home) };
            var Package = new PageItem { Title = resourceManager.GetString("Menu_package"), Icon = "Viewpackages.png", PageType = typeof(Views.Package.ViewPackage.ViewPackage) };
            var Complaint = new PageItem { Title = resourceManager.GetString("Menu_complaint"), Icon = "Complaint_management.png", PageType = typeof(Views.Help.COMPLAINT_MANAGEMENT) };
            var Trouble = new PageItem { Title = resourceManager.GetString("Menu_Refreshsettopbox"), Icon = "Refresh_set_top_box.png", PageType = typeof(Views.Help.RefreshAndTroubleShoot) };
            var contact = new PageItem { Title = resourceManager.GetString("Menu_contact"), Icon = "Contact_us.png", PageType = typeof(HelpPage.HelpPage) };
            var Logout = new PageItem { Title = resourceManager.GetString("Menu_Logout"), Icon = "Logout.png", Action = NavAction.LogOut };
            ItemList = new List<PageItem>();
            // The preference defaults to false, so when the key was never stored the menu holds
            // only the Logout entry.
            if (!Preferences.Get("IsUpToDate", false))
            {
                ItemList.Add(Logout);

            }
            else
            {
                ItemList.Add(Allitems);
                ItemList.Add(Package);
                ItemList.Add(Complaint);
                ItemList.Add(Trouble);
                ItemList.Add(contact);
                ItemList.Add(Logout);

            }
            // A fresh list is assigned on every appearance, so the menu follows the current
            // preference value and entries never pile up across visits.
            MasterListView.ItemsSource = ItemList;
            MasterListView.ItemTemplate = new DataTemplate(typeof(MasterListItem));
            // Not awaited, so OnAppearing returns before Amount and Header are set.
            setalldata();
        }
        public async Task setalldata()
        {
            LoginDetailsOutputDto login = new LoginDetailsOutputDto();
            UserPasswordDto login2 = new UserPasswordDto();
            await Task.Run(async () =>
            {
                login = await App.Database.GetLoginDetails();
            });
            // An empty balance string is shown as zero, giving the currency symbol followed by "
            // 0".
            Amount.Text = resourceManager.GetString("Label_RsSymbol") + " " + (login.CUST_BAL == "" ? "0" : login.CUST_BAL);
            Header.Text = login.CUST_FNAME;
        }
        async void CloseHamburger(object sender, EventArgs e)
        {
            // Closing the menu depends on a subscriber to "CloseMasterMenu" for MasterPage
            // senders, since this method only sends the message.
            MessagingCenter.Send<MasterPage>(this, "CloseMasterMenu");
        }
    }
}
