/*
 * Shows a list of states and the helpline number for the chosen one, and lets the user dial it.
 * Each time the page appears, the page parses the state JSON carried by the passed StateListDto,
 * preselects the state that matches the "StateName" app property, and binds the list. The
 * helpLineNumber field is set by that load and by later list selections, and the call button dials
 * whatever it holds at that moment.
 */
using Newtonsoft.Json;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.HelpPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewOtherStates : ContentPage
    {
        private readonly HelpAPIServices _helpAPIService;
        private readonly CommonFunctions _commonFunctions;
        /// <summary>
        /// Number passed to the dialer; stays empty until a loaded state matches or the user picks
        /// one.
        /// </summary>
        private string helpLineNumber = "";
        private System.Resources.ResourceManager resourceManager
            = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        StateListDto state = new StateListDto();
        public ViewOtherStates(StateListDto statelist)
        {
            InitializeComponent();
            _helpAPIService = new HelpAPIServices();
            _commonFunctions = new CommonFunctions();
            state = statelist;


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetStateDetails();
        }
        private async void GetStateDetails()
        {

            await Task.Run((() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            }));
            if (state !=null)
            {
                if (state.PostStatus)
                {
                    // The JSON is parsed again on every appearance, replacing any earlier
                    // stateDtos.
                    state.stateDtos = JsonConvert.DeserializeObject<List<StateDto>>(state.stateJsonString);
                    if (state.stateDtos!=null)
                    {
                        string stateName = (string)App.Current.Properties["StateName"];
                        if (!string.IsNullOrEmpty(stateName))
                        {
                            foreach (StateDto statelists in state.stateDtos)
                            {
                                // Spaces and case are ignored, so a stored "Tamil Nadu" matches
                                // "TAMILNADU"; the loop stops at the first match.
                                string State = stateName.Replace(" ","");
                                if (statelists.fld_state.Replace(" ", "").ToLower()== State.ToLower())
                                {                                      
                                    StateList.Title =statelists.fld_state.ToString();
                                    helplineNo.Text = statelists.fld_contact_no;
                                    helpLineNumber = statelists.fld_contact_no;
                                    break;
                                }
                                
                            }
                        }
                        // The loader is turned off here only when parsing gave a non-null list;
                        // the list is bound even when no state matched.
                        ProgressBarLoader.SetBusyStateOff();
                        StateList.ItemsSource = state.stateDtos;
                    }
                   
                }
                else
                {
                    // When PostStatus is false, the list is not bound and the PostMessage is shown
                    // as a toast.
                    ProgressBarLoader.SetBusyStateOff();
                    DependencyService.Get<IMessage>().ToastMessage(state.PostMessage);
                }
            }
        }

        public void StateSelection_Selection(object e, EventArgs eventArgs)
        {
          var  stateSelected = (StateDto)StateList.SelectedItem;
            if (stateSelected == null)
                return;
            // On selection the title becomes the localized "State_Selection" text rather than the
            // chosen state's name.
            StateList.Title = resourceManager.GetString("State_Selection");
            helplineNo.Text = stateSelected.fld_contact_no;
            helpLineNumber =stateSelected.fld_contact_no;
            StateList.Focus();
        }
        private async void BackButton_Clicked(object e, EventArgs eventArgs)
        {
            // The button stays disabled while the modal pop is awaited, so repeated taps cannot
            // pop twice.
            Back_Button.IsEnabled = false;
            await Navigation.PopModalAsync(true);
            Back_Button.IsEnabled = true;
        }

        private void HelplineCallButton_Clicked(object sender, System.EventArgs e)
        {
            // The button is disabled only during the synchronous dialer call.
            Call_Button.IsEnabled = false;
            _commonFunctions.OpenPhoneDialer(helpLineNumber);
            Call_Button.IsEnabled = true;
        }
    }
    }
