/*
 * Drives a complaint page with two tabs: one files a new complaint, the other checks the status of
 * an existing service request by its SR number. On construction the page loads complaint
 * categories, from the help service when online or from the local database otherwise. It
 * deserializes their JSON strings and pre-selects the first call type and subtype for the type
 * picker. Picking a type fills the symptom picker, and the submit handler validates the form,
 * builds a request from the selections held in fields, and shows a success popup with the SR
 * number parsed from the reply. Tab buttons slide the two panels by the page width captured in
 * OnSizeAllocated, and back presses close an open popup before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using Talvitec.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Help
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class COMPLAINT_MANAGEMENT : ContentPage
    {
        /// <summary>
        /// Created in the constructor before loading starts, and used for all three remote calls:
        /// loading categories, submitting a complaint and checking status.
        /// </summary>
        private readonly HelpAPIServices _helpAPIService;
        /// <summary>
        /// Looks up localized messages and picker titles by key; the SelectType string it returns
        /// is also compared against the type picker title during validation.
        /// </summary>
        private readonly ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources",
            typeof(COMPLAINT_MANAGEMENT).Assembly);

        /// <summary>
        /// Both values are read from preferences once, when the page is created, and default to an
        /// empty string; RMN pre-fills the contact number field and SMC is sent as Smc with each
        /// complaint.
        /// </summary>
        private readonly string RMN = Preferences.Get("RMN", "");
        private readonly string SMC = Preferences.Get("smartcard", "");
        /// <summary>
        /// The lists below hold the category tree at each level; the public strings after them hold
        /// the current selection that SubmitButton_Clicked copies into the request.
        /// </summary>
        private List<SR_Type> SRTypesDtos = new List<SR_Type>();
        private List<Call_Type> CallTypesDtos = new List<Call_Type>();
        private List<Service_Type> ServiceTypesDtos = new List<Service_Type>();
        private List<Call_Sympton> CallSymptomTypesDtos = new List<Call_Sympton>();
        private List<Call_SubType> CallSubTypesDtos = new List<Call_SubType>();
        public string CallSubName = "";
        public string CallSymptomName = "";
        public string CallSymptomId = "";
        public string CallSubId = "";
        public string CallSubTypeId = "";
        public string CallType = "";
        public string TypeId = "";
        public string SVCType = "";
        /// <summary>
        /// Used only as a one-time flag in OnSizeAllocated: zero means the tab indicator has not
        /// been sized yet.
        /// </summary>
        private double previousScrollPosition;
        /// <summary>
        /// Last allocated page width; the tab handlers move panels by this amount to slide them
        /// fully off one side.
        /// </summary>
        public double _width;
        public double _height;
        /// <summary>
        /// Filled from the first successful submission only, because the parse step runs only while
        /// this is still empty.
        /// </summary>
        public string SRNumberOutput = "";

        public COMPLAINT_MANAGEMENT()
        {
            InitializeComponent();
            _helpAPIService = new HelpAPIServices();
            // The symptom picker stays disabled until a type is chosen, since its list comes from
            // the selected subtype.
            ErrorSymptomList.IsEnabled = false;
            ContactNo.Text = RMN;

            // Async void and not awaited, so the constructor returns before categories arrive; the
            // busy indicator covers the wait.
            GetCMTypesDetails();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            _width = width;
            _height = height;

            // Layout can run many times; the flag makes the indicator take the status tab label's
            // width only on the first pass.
            if (previousScrollPosition == 0)
            {
                Scrollbar.WidthRequest = StatusCheckLabel.Width;
                previousScrollPosition = 1;
            }
        }

        /// <summary>
        /// Both branches deserialize the same two JSON string properties into lists, then shared
        /// code below pre-selects defaults and fills the type picker, or shows PostMessage when
        /// PostStatus is false.
        /// </summary>
        private async void GetCMTypesDetails()
        {
            ComplaintManagementDto CMTypeList = new ComplaintManagementDto();
            await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The service call runs on a pool thread; after the await, execution continues on
                // the calling context so the pickers can be updated.
                await Task.Run(async () => { CMTypeList = await _helpAPIService.GetComplaintManagementQuery(); });
                if (CMTypeList != null)
                {
                    CMTypeList.SR_Type =
                        JsonConvert.DeserializeObject<List<SR_Type>>(CMTypeList.CMSR_TypeListString);
                    CMTypeList.Service_Type =
                        JsonConvert.DeserializeObject<List<Service_Type>>(CMTypeList.CMService_TypeListString);

                    // This loop has no break, so with several SR types the last one wins: with
                    // types A and B, TypeId ends as B's name and B's call types are used.
                    if (CMTypeList.SR_Type != null)
                        foreach (var typeDto in CMTypeList.SR_Type)
                        {
                            TypeId = typeDto.SRName;
                            CallTypesDtos = typeDto.Call_Type;
                        }

                    // Unlike the SR loop, this stops at the first service type, so SVCType is the
                    // first entry's name.
                    if (CMTypeList.Service_Type != null)
                        foreach (var serviceType in CMTypeList.Service_Type)
                        {
                            SVCType = serviceType.SRName;
                            break;
                        }
                }
            }
            else
            {
                // The offline path reads the cached category record; the same deserialization and
                // selection follow as in the online branch.
                var CMTypeLoaclDB = await App.Database.GetCMTypeDetailsAsync();
                CMTypeList = CMTypeLoaclDB;
                if (CMTypeList != null)
                {
                    CMTypeList.SR_Type =
                        JsonConvert.DeserializeObject<List<SR_Type>>(CMTypeList.CMSR_TypeListString);
                    CMTypeList.Service_Type =
                        JsonConvert.DeserializeObject<List<Service_Type>>(CMTypeList.CMService_TypeListString);

                    if (CMTypeList.SR_Type != null)
                        foreach (var typeDto in CMTypeList.SR_Type)
                        {
                            TypeId = typeDto.SRName;
                            CallTypesDtos = typeDto.Call_Type;
                        }

                    if (CMTypeList.Service_Type != null)
                        foreach (var serviceType in CMTypeList.Service_Type)
                        {
                            SVCType = serviceType.SRName;
                            break;
                        }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }

            // A null result reaches the outer else, which shows the connection message.
            if (CMTypeList != null)
                if (CMTypeList.PostStatus)
                {
                    // Takes the first call type and its first subtype as defaults, so CallType,
                    // CallSubId and CallSubName are set before the user picks anything.
                    if (CallTypesDtos != null)
                    {
                        foreach (var callTypesDto in CallTypesDtos)
                        {
                            CallType = callTypesDto.CallName;
                            CallSubTypesDtos = callTypesDto.Call_SubType;

                            break;
                        }

                        foreach (var SubTypesDto in CallSubTypesDtos)
                        {
                            CallSubId = SubTypesDto.CallSubID;
                            CallSubName = SubTypesDto.CallSubName;

                            break;
                        }
                    }

                    ProgressBarLoader.SetBusyStateOff();
                    // The picker lists the subtypes of the first call type only; other call types
                    // are not offered.
                    ErrorTypeList.ItemsSource = CallSubTypesDtos;
                }
                else
                {
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(CMTypeList.PostMessage);
                }
            else
            {
                ProgressBarLoader.SetBusyStateOff();
                DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
            }
        }

        /// <summary>
        /// Runs when the type picker changes; it enables the symptom picker, hides the type error
        /// and reloads symptoms for the chosen subtype.
        /// </summary>
        private void ErrorTypeSelection(object sender, EventArgs e)
        {
            ErrorSymptomList.IsEnabled = true;
            ErrorTypeRequired.IsVisible = false;
            var typeSelect = (Call_SubType) ErrorTypeList.SelectedItem;

            if (typeSelect != null)
            {
                CallSubName = typeSelect.CallSubName;
            }

            if (CallTypesDtos != null)
            {
                ErrorTypeList.Title = typeSelect.CallSubName;
                

                if (CallSubTypesDtos != null)
                {
                    // Matches by name, not id, and keeps the first subtype with that name; if none
                    // matches, the symptom list from the previous choice stays in place.
                    foreach (var symptom in CallSubTypesDtos)
                        if (symptom.CallSubName.Equals(CallSubName))
                        {
                            CallSymptomTypesDtos = symptom.Call_Sympton;

                            break;
                        }

                    if (CallSymptomTypesDtos != null)
                    {
                        ErrorSymptomList.Title = resourceManager.GetString("SelectSymptom");
                        ErrorSymptomList.ItemsSource = CallSymptomTypesDtos;
                    }
                }

                ErrorTypeList.Focus();
            }
        }

        /// <summary>
        /// Stores the chosen symptom's id and name and shows the name as the picker title; a null
        /// selection changes nothing.
        /// </summary>
        private void ErrorSymptomSelection(object sender, EventArgs e)
        {
            var usertypeSelect = (Call_Sympton) ErrorSymptomList.SelectedItem;
            if (usertypeSelect != null)
            {
                SymptomRequired.IsVisible = false;
                CallSymptomId = usertypeSelect.CallSymID;
                ErrorSymptomList.Title = usertypeSelect.CallSymName;
                CallSymptomName = usertypeSelect.CallSymName;

                ErrorSymptomList.Focus();
            }
        }
        /// <summary>
        /// Runs every check before acting, so all invalid fields show their error labels at once;
        /// the request is built only when every check passed.
        /// </summary>
        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {
            ComplaintManagementInputDto complaintManagementInputSent;
            ComplaintManagementOutputDto
                CompalintManagementOuputOk;
            var validate = true;

            if (string.IsNullOrEmpty(ContactNo.Text))
            {
                validate = false;
                MobileNumberRequired.IsVisible = true;
                MobileNumberRequired.Text = resourceManager.GetString("FieldRequired");
            }

            // An empty number fails both checks, so the label ends up showing the NumberValidation
            // text rather than FieldRequired; a number of 9 or 11 characters also fails here.
            if (!ContactNo.Text.Length.Equals(10))
            {
                validate = false;
                MobileNumberRequired.IsVisible = true;
                MobileNumberRequired.Text = resourceManager.GetString("NumberValidation");
            }

            // CallSubName already holds the first subtype's name after loading, so the picker
            // title is compared with the SelectType text to tell whether the user has actually
            // chosen a type.
            if (string.IsNullOrEmpty(CallSubName) || ErrorTypeList.Title.Equals(resourceManager.GetString("SelectType")))
            {
                validate = false;
                ErrorTypeRequired.IsVisible = true;
                ErrorTypeRequired.Text = resourceManager.GetString("FieldRequired");
            }

            if (string.IsNullOrEmpty(CallSymptomName))
            {
                validate = false;
                SymptomRequired.IsVisible = true;
                SymptomRequired.Text = resourceManager.GetString("FieldRequired");
            }

            if (string.IsNullOrEmpty(Summary.Text))
            {
                validate = false;
                SummaryRequired.IsVisible = true;
                SummaryRequired.Text = resourceManager.GetString("FieldRequired");
            }

            if (validate)
            {
                MobileNumberRequired.IsVisible = false;
                ErrorTypeRequired.IsVisible = false;
                SymptomRequired.IsVisible = false;
                SummaryRequired.IsVisible = false;

                CompalintManagementOuputOk = new ComplaintManagementOutputDto();
                complaintManagementInputSent = new ComplaintManagementInputDto();
                complaintManagementInputSent.Smc = SMC;
                // Empty selections are skipped, leaving those request properties at their
                // defaults.
                if (!string.IsNullOrEmpty(TypeId)) complaintManagementInputSent.TypeID = TypeId;
                if (!string.IsNullOrEmpty(CallType)) complaintManagementInputSent.Fld_CallType = CallType;
                if (!string.IsNullOrEmpty(CallSubName)) complaintManagementInputSent.Fld_CallSubType = CallSubName;
                if (!string.IsNullOrEmpty(CallSymptomName))
                    complaintManagementInputSent.Fld_Symptom = CallSymptomName;
                if (!string.IsNullOrEmpty(SVCType)) complaintManagementInputSent.SVCType = SVCType;
                if (!string.IsNullOrEmpty(Summary.Text)) complaintManagementInputSent.message = Summary.Text;
                if (!string.IsNullOrEmpty(ContactNo.Text)) complaintManagementInputSent.My_MobileNo = ContactNo.Text;
                // Fixed values sent with each complaint; the status check below passes the same
                // "33" text.
                complaintManagementInputSent.Auth_Display_Name = "EXAMPLE DEALER";
                complaintManagementInputSent.Auth_User_ID = "33";

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });

                    await Task.Run(async () =>
                    {
                        CompalintManagementOuputOk = await _helpAPIService.SubmitComplaintQuery(complaintManagementInputSent);
                    });
                    if (CompalintManagementOuputOk != null)
                        if (CompalintManagementOuputOk.PostStatus)
                        {
                            // The SR number is taken as the last space-separated word of the
                            // reply: for "Request registered SR000000000001" the loop starts with
                            // i equal to 3, reads index 2 and breaks at once.
                            if (CompalintManagementOuputOk.message.Contains("SR") &&
                                string.IsNullOrEmpty(SRNumberOutput))
                            {
                                var cmos = CompalintManagementOuputOk.message.Split(' ');
                                for (var i = cmos.Length; i >= 0; i--)
                                {
                                    SRNumberOutput = cmos[i - 1];
                                    break;
                                }
                            }

                            ProgressBarLoader.SetBusyStateOff();
                            // The popup shows the localized success text with the parsed SR
                            // number, which stays empty when the reply had no "SR" in it.
                            var ComplaintSuccess = new RefreshAndComplaintSuccess(
                                resourceManager.GetString("Label_CM_OK"), SRNumberOutput);
                            await PopupNavigation.Instance.PushAsync(ComplaintSuccess);
                        }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(CompalintManagementOuputOk.PostMessage);
                        }
                    else
                    {
                        ProgressBarLoader.SetBusyStateOff();
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
        }

        /// <summary>
        /// Moves the indicator under the new complaint tab and slides the status panel right off
        /// the page. It then places the complaint panel just off the left edge with a zero-length
        /// move and slides it in. The active label gets the highlight color and the other the muted
        /// one.
        /// </summary>
        private async void NewComplaint_Clicked(object sender, EventArgs e)
        {
            await Scrollbar.TranslateTo(0, 0, 100, Easing.SinOut);
            await StatusCheck.TranslateTo(_width, 0, 100, Easing.SinOut);
            StatusCheck.IsVisible = false;
            NewComplaint.IsVisible = true;
            await NewComplaint.TranslateTo(-_width, 0, 0, Easing.SinOut);
            await NewComplaint.TranslateTo(0, 0, 100, Easing.SinOut);

            NewComplaintLabel.TextColor = Color.FromHex("#EE3823");
            StatusCheckLabel.TextColor = Color.FromHex("#B9B9B9");
        }

        /// <summary>
        /// Mirror of NewComplaint_Clicked: the indicator moves to its own width minus 10, the
        /// complaint panel exits left and the status panel enters from the right.
        /// </summary>
        private async void StatuscheckButton_Clicked(object sender, EventArgs e)
        {
            await Scrollbar.TranslateTo(Scrollbar.Width - 10, 0, 100, Easing.SinOut);
            await NewComplaint.TranslateTo(-_width, 0, 100, Easing.SinOut);
            NewComplaint.IsVisible = false;
            StatusCheck.IsVisible = true;
            await StatusCheck.TranslateTo(_width, 0, 0, Easing.SinOut);
            await StatusCheck.TranslateTo(0, 0, 100, Easing.SinOut);

            NewComplaintLabel.TextColor = Color.FromHex("#B9B9B9");
            StatusCheckLabel.TextColor = Color.FromHex("#EE3823");
        }

        private async void SubmitCheckButton_Clicked(object sender, EventArgs e)
        {
            StatusOk CompalintStatusOk;
            if (string.IsNullOrEmpty(SRContactNo.Text))
            {
                SRNoRequired.IsVisible = true;
                SRNoRequired.Text = resourceManager.GetString("FieldRequired");
            }
            else
            {
                var n = SRContactNo.Text;
                // Match searches within the text, and the word boundaries require SR plus exactly
                // twelve digits as a whole word: "SR123456789012" passes, "SR12345" and
                // "xSR123456789012" fail, and " SR123456789012 " passes; the full entry text, not
                // just the match, is sent to the service.
                var validSr = System.Text.RegularExpressions.Regex.Match(n, @"\bSR[0-9]{12}\b");
                if (!validSr.Success)
                {
                    SRNoRequired.IsVisible = true;
                    SRNoRequired.Text = resourceManager.GetString("Message_InvalidSR");
                }
                else
                {
                    SRNoRequired.IsVisible = false;

                    CompalintStatusOk = new StatusOk();

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await Task.Run(() => { ProgressBarLoader.SetBusyStateOn("Loading"); });

                        await Task.Run(async () =>
                        {
                            // Sends the entered SR text with the same fixed "33" value used for
                            // complaints; on success the popup shows the SR, TAT and message from
                            // the reply.
                            CompalintStatusOk = await _helpAPIService.SubmitCMSStatus(SRContactNo.Text, "33");
                        });
                        if (CompalintStatusOk != null)
                            if (CompalintStatusOk.PostStatus)
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                var SRStatus = new StatusCheckPopup(SRContactNo.Text, CompalintStatusOk.TAT,
                                    CompalintStatusOk.message);
                                PopupNavigation.Instance.PushAsync(SRStatus);
                            }
                            else
                            {
                                ProgressBarLoader.SetBusyStateOff();
                                DependencyService.Get<IMessage>().ToastMessage(CompalintStatusOk.PostMessage);
                            }
                        else
                        {
                            ProgressBarLoader.SetBusyStateOff();
                            DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                    }
                }
            }
        }

        /// <summary>
        /// An open popup consumes the hardware back press and is closed instead of the page;
        /// returning true stops the default navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Same rule for a back button inside the page: close the top popup if there is one,
        /// otherwise pop this page from the modal stack.
        /// </summary>
        public async Task BackButtonPressed()
        {
            if (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.PopAsync();
            else
                await Navigation.PopModalAsync();
        }
    }
}
