/*
 * Shows one transaction's detail lines in a modal page. The constructor only stores the history
 * record; loading waits for the first size allocation, which calls GetTransactionDetailsAsync
 * once. That method deserializes the record's JSON, copies each entry with the currency symbol
 * added to its credit or debit amount, and binds the copies to the list view. If the post failed,
 * it shows a toast and closes the page instead.
 */
using Newtonsoft.Json;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Collections.Generic;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionDetails : ContentPage
    {
        readonly ProfileAPIServices _profileAPIServices;
        /// <summary>
        /// Reads localized strings, such as the currency symbol, from the Resources set in this
        /// assembly.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(TransactionDetails).Assembly);
        double exact;
        double i;
        /// <summary>
        /// Starts empty, so the list view binds to an empty list when nothing is parsed or the post
        /// failed.
        /// </summary>
        List<TransactionDetailsOutputDto> result = new List<TransactionDetailsOutputDto>();
        TransactionHistoryDto transactionDetailsList = new TransactionHistoryDto();
        bool isExact = false;

        double _height;

        /// <summary>
        /// Method for Load component.
        /// </summary>
        /// <param name="transactionDetails"></param>
        public TransactionDetails(TransactionHistoryDto transactionDetails)
        {
            InitializeComponent();
            this._profileAPIServices = new ProfileAPIServices();
            // Nothing is loaded here; the first OnSizeAllocated starts the load.
            this.transactionDetailsList = transactionDetails;
        }

        /// <summary>
        /// Close detail pop up
        /// </summary>
        /// <param name="e"></param>
        private async void BackButton_Clicked(Object e, EventArgs eventArgs)
        {
            // Disabled while the pop animation is awaited, so a second tap cannot pop another
            // page.
            BackBtn.IsEnabled = false;

            await Navigation.PopModalAsync(true);

            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// Get transaction details and binding that to list
        /// </summary>
        public async void GetTransactionDetailsAsync()
        {
            TransactionDetailsOutputDto output = new TransactionDetailsOutputDto();
            if (transactionDetailsList.PostStatus)
            {
                if (!string.IsNullOrEmpty(transactionDetailsList.TransactionJsonString))
                {
                    // The JSON is parsed again on every call, so repeated calls do not re-prefix
                    // amounts that were already formatted.
                    transactionDetailsList.transactionDetailsOutputDtoList = JsonConvert.DeserializeObject<List<TransactionDetailsOutputDto>>(transactionDetailsList.TransactionJsonString);

                    if (transactionDetailsList != null && transactionDetailsList.transactionDetailsOutputDtoList != null && transactionDetailsList.transactionDetailsOutputDtoList.Count > 0)
                    {
                        List<TransactionDetailsOutputDto> resultList = new List<TransactionDetailsOutputDto>();

                        foreach (var order in transactionDetailsList.transactionDetailsOutputDtoList)
                        {
                            output = new TransactionDetailsOutputDto();
                            output.Description = order.Description;
                            output.RecDate = order.RecDate;
                            output.Tnxid = order.Tnxid;

                            // Rs Symbol
                            if (!string.IsNullOrEmpty(order.Credit))
                            {
                                output.Credit = resourceManager.GetString("Label_RsSymbol") + " " + order.Credit;
                                output.CreditisVisible = true;
                            }
                            else if (!string.IsNullOrEmpty(order.Debit))
                            {
                                output.Debit = resourceManager.GetString("Label_RsSymbol") + " " + order.Debit;
                                output.DebitisVisible = true;
                            }

                            resultList.Add(output);
                        }
                        // The formatted copies replace the parsed entries on the record.
                        transactionDetailsList.transactionDetailsOutputDtoList = resultList;
                        //Binding List View
                        result = transactionDetailsList.transactionDetailsOutputDtoList;
                    }
                }
            }
            else
            {
                //Show the failure message and close the page
                DependencyService.Get<IMessage>().ToastMessage(transactionDetailsList.PostMessage);
                await Navigation.PopModalAsync(true);
            }

            // Runs after the failure branch too, binding the empty list to a page that is closing.
            TransactionDetailsHistory.ItemsSource = result;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            _height = height;
            // Layout can call this many times, for example on rotation; the flag keeps the load to
            // the first call.
            if (!isExact)
            {
                int margin = 20;
                int padding = 20;
                double sum = (width - margin - i - padding);
                // With width 400 and i at its default 0: sum = 400 - 20 - 0 - 20 = 360, and exact
                // = 90 + 10 + 10 + 0 = 110. Here margin / 2 uses integer division.
                exact = (sum / 4) + margin / 2 + (padding / 2) + i / 2;
                // This async void call is not awaited, so isExact becomes true before loading
                // finishes.
                GetTransactionDetailsAsync();
                isExact = true;
            }
        }
    }
}
