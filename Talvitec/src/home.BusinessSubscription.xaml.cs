/*
 * Adds the business subscription flow to the home page. It reads the stored login details. If the
 * customer's expiry date has not passed, it opens the current subscription page. Otherwise it
 * shows a loading indicator and opens a subscription page chosen by package ID. A busy flag stops
 * the flow from starting again while navigation is in progress.
 */
using Talvitec.Common;
using Talvitec.Validator;
using Talvitec.Views.Common;
using Talvitec.Views.Home;
using System;
using System.Net.Http;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class home : ContentPage
    {


        private async void LoadBusinessSubscription()
        {
            var loginDetailOutput = await App.Database.GetLoginDetails();
            var PackageId = loginDetailOutput.Package_ID;
            var PackageName = loginDetailOutput.Package_Name;
            DateTime expirydate = DateTime.Parse(loginDetailOutput.CUST_EXP);

            if (!IsInBusyState)
            {
                IsInBusyState = true;
                // Compares with today's date at midnight, so an expiry date equal to today still
                // counts as active and opens CurrentSubscription.
                if (expirydate >= DateTime.Now.Date)
                {
                    await Navigation.PushModalAsync(new CurrentSubscription());
                }
                else
                {
                    await Task.Run(() =>
                    {
                        //Busy State
                        ProgressBarLoader.SetBusyStateOn("Loading");
                    });

                    // Navigation is pushed on the UI thread.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Task.Delay(500);
                        //Page Content Here

                        switch (PackageId)
                        {
                            // A package ID other than "1", "2" or "3" matches no case, so no page
                            // is opened.
                            case "1":
                                await Navigation.PushModalAsync(new CompanyChequeSubscription());
                                break;
                            case "2":
                                await Navigation.PushModalAsync(new BusinessInvoiceSubscription());
                                break;
                            case "3":
                                await Navigation.PushModalAsync(new CompanyInvoiceSubscription());
                                break;
                        }
                        //End Page Content
                    });
                }

                // Reset after either branch finishes its navigation, so the flow can be started
                // again.
                IsInBusyState = false;
            }
        }
    }
}
