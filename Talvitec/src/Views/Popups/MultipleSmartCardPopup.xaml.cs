using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Services;
using Talvitec.Views.Login;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultipleSmartCardPopup : PopupPage
    {
        string selectedsmc;
        readonly LoginAPIServices _loginAPIServices;
        ObservableCollection<MultiSmcList> obsmclist = new ObservableCollection<MultiSmcList>();
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        private bool IsFirstPage;

        public MultipleSmartCardPopup()
        {
            InitializeComponent();
            this._loginAPIServices = new LoginAPIServices();
        }

        public MultipleSmartCardPopup(List<String> smclist)
        {
            InitializeComponent();

            foreach (var item in smclist)
            {
                obsmclist.Add(new MultiSmcList() { smc = item });
            }

            // Each card string becomes one row, in the order given; this constructor is the one
            // that fills the list, the parameterless one shows an empty popup.
            this.SMClist.ItemsSource = this.obsmclist;
            this._loginAPIServices = new LoginAPIServices();
        }

        private void Smc_Tapped(object sender, EventArgs e)
        {
            StackLayout stackLayout = sender as StackLayout;
            // Expects the tapped view to be a StackLayout bound to a MultiSmcList; any other
            // sender or context throws here.
            MultiSmcList multiSmcList = (MultiSmcList)stackLayout.BindingContext;

            selectedsmc = multiSmcList.smc;

            foreach (var item in obsmclist)
            {
                // Compared by card string, so duplicate entries of the same card are all
                // highlighted together.
                if (item.smc.Equals(multiSmcList.smc))
                {
                    item.bgcolor = "#EE3823";
                }
                else
                {
                    item.bgcolor = "#666666";
                }
            }

            // Clearing and re-setting the source makes the list rebuild its rows and pick up the
            // new bgcolor values.
            this.SMClist.ItemsSource = null;
            this.SMClist.ItemsSource = this.obsmclist;
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            Boolean IsError = false;
            Boolean IsMultipleSMC = false;
            LoginDetailsOutputDto Login_details = new LoginDetailsOutputDto();
            string ErrorMessage = "";
            var connectionProfiles = Connectivity.NetworkAccess;
            Page page = new Page();
            UserPasswordDto passwordDto = new UserPasswordDto();
            Boolean IsDefaultPassword = false;


            await Task.Run(() =>
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            });

            // Network and database calls run off the UI thread; results come back through the
            // captured locals, and the toast and navigation below run after the await.
            await Task.Run(async () =>
            {
                var current = Connectivity.NetworkAccess;
                if (current != NetworkAccess.Internet)
                {
                    IsError = true;
                    ErrorMessage = resourceManager.GetString("NoInternetConnection");
                    return;
                }

                // With no card tapped, no login request is sent and the user is asked to pick one.
                if (!String.IsNullOrEmpty(selectedsmc))
                {
                    Login_details = await _loginAPIServices.LoginAync(selectedsmc, Common.Enums.GetEnumDescription(Common.Enums.LoginType.SMC));
                }
                else
                {
                    IsError = true;
                    ErrorMessage = "Please " + resourceManager.GetString("SelectASMC");
                    return;
                }

                if (Login_details != null && !IsError)
                {
                    // One resolved card leads to the password check; a returned card list reopens
                    // this popup; anything else shows the server's message.
                    if (Login_details.PostStatus && !String.IsNullOrEmpty(Login_details.CUST_SMARTCARD))
                    {
                        // The password lookup uses the card saved in preferences, not selectedsmc.
                        var _Smc = Preferences.Get("smartcard", "");
                        if (current == NetworkAccess.Local || current == NetworkAccess.None)
                        {
                            IsError = true;
                            ErrorMessage = resourceManager.GetString("NoInternetConnection");
                        }
                        else
                        {
                            if (connectionProfiles == NetworkAccess.Internet)
                            {
                                passwordDto = await _loginAPIServices.GetUserPasswordAsync(_Smc);
                            }
                            else
                            {
                                passwordDto = await App.Database.GetUserPasswordDetails();
                            }

                            if (passwordDto != null)
                            {
                                if (passwordDto.PostStatus)
                                {
                                    Application.Current.Properties["password"] = passwordDto.UserPassword;
                                    // Case-insensitive match against the default password, so
                                    // "Abc" and "abc" both count and send the user to
                                    // ChangePassword.
                                    if(passwordDto.UserPassword.ToLower() == resourceManager.GetString("UserDefaultPassword").ToLower())
                                    {
                                        IsDefaultPassword = true;
                                    }
                                    else
                                    {
                                        IsDefaultPassword = false;
                                    }
                                }
                                else
                                {
                                    IsError = true;
                                    ErrorMessage = passwordDto.PostMessage;
                                }
                            }
                        }

                    }
                    else if (Login_details.PostStatus && Login_details.smartcardList != null && Login_details.smartcardList.Count > 0)
                    {
                        IsMultipleSMC = true;
                        IsError = false;
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = Login_details.PostMessage;
                    }
                }

            });

            if (IsError)
            {
                DependencyService.Get<Resource.IMessage>().ToastMessage(ErrorMessage);
            }
            else
            {
                if(IsMultipleSMC)
                {
                    // This popup is closed before a new one opens with the returned list, so
                    // popups don't stack.
                    await PopupNavigation.Instance.PopAsync(true);
                    await PopupNavigation.Instance.PushAsync(new MultipleSmartCardPopup(Login_details.smartcardList), true);
                }
                else
                {
                    if(IsDefaultPassword)
                    {
                        IsFirstPage = true;
                        page = new ChangePassword();
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Preferences.Set("IsHomePageLoader", true);
                        }
                        await PopupNavigation.Instance.PopAsync(true);
                        page = new LandingPage();
                    }   

                    // Both paths pass through security-code verification, which receives the page
                    // to show next.
                    await PopupNavigation.Instance.PushAsync(new VerificationSecurityCode(page), true);
                }
                
            }

            // Reached on every path, so the loader is cleared after errors too.
            ProgressBarLoader.SetBusyStateOff();

        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            CloseBtn.IsEnabled = false;
            PopupNavigation.Instance.PopAsync(true);
            CloseBtn.IsEnabled = true;
        }
    }

}
