#pragma warning disable 1591

namespace Talvitec.Views.Help {
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Help\\ChatWithUs.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class ChatWithUs : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ImageButton Back_Button;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ProgressBar progress;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.WebView ChatWithUsWebView;
        
        public ChatWithUs() {
            this.InitializeComponent();
            string url = ((string)(Xamarin.Forms.Application.Current.Properties["ChatURL"]));
            if (!string.IsNullOrEmpty(url))
            {
                var uri = new Uri(url);
                ChatWithUsWebView.Source = uri;

                if (Device.RuntimePlatform == "Android")
                {
                    ChatWithUsWebView.Navigated += ChatViewUrl;
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    ChatWithUsWebView.Navigating += ChatViewNavigatingUrl;
                }
            }
        }
        
        private void ChatViewUrl(object sender, WebNavigatedEventArgs e)
        {
            if (e.Url.Contains("closeModal"))
            {
                Navigation.PopModalAsync(true);
            }
        }
        private void ChatViewNavigatingUrl(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("closeModal"))
            {
                Navigation.PopModalAsync(true);
            }
        }
        
        private void BackButton_Clicked(object sender, System.EventArgs e)
        {
            Back_Button.IsEnabled = false;
            Navigation.PopModalAsync(true);
            Back_Button.IsEnabled = true;
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            await progress.ProgressTo(0.9, 900, Easing.SpringIn);
        }
        
        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            progress.IsVisible = true;
        }
        
        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            progress.IsVisible = false;
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery {
                AssemblyName = typeof(ChatWithUs).GetTypeInfo().Assembly.GetName(),
                ResourcePath = "Views/Help/ChatWithUs.xaml",
                Instance = this,
            })) {
                this.__InitComponentRuntime();
                return;
            }
            if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null)) {
                this.__InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.OnPlatform<Thickness> __ParamLift_0 = new global::Xamarin.Forms.OnPlatform<Thickness>();
            global::Xamarin.Forms.ImageButton __ImageButton1 = new global::Xamarin.Forms.ImageButton();
            Talvitec.Resource.TranslateExtension __TranslateExtension1 = new Talvitec.Resource.TranslateExtension();
            global::Xamarin.Forms.TapGestureRecognizer __TapGestureRecognizer1 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Label __Label2 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.StackLayout __StackLayout2 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Frame __Frame1 = new global::Xamarin.Forms.Frame();
            global::Xamarin.Forms.ProgressBar __ProgressBar1 = new global::Xamarin.Forms.ProgressBar();
            global::Xamarin.Forms.WebView __WebView1 = new global::Xamarin.Forms.WebView();
            global::Xamarin.Forms.StackLayout __StackLayout1 = new global::Xamarin.Forms.StackLayout();
            ChatWithUs Chat = this;
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(Chat);
            if (nameScope is null) global::Xamarin.Forms.Internals.NameScope.SetNameScope(Chat, nameScope = new global::Xamarin.Forms.Internals.NameScope());
            nameScope.RegisterName("Back_Button", Back_Button = __ImageButton1);
            if (Back_Button.StyleId==null) {
                Back_Button.StyleId = "Back_Button";
            }
            nameScope.RegisterName("progress", progress = __ProgressBar1);
            if (progress.StyleId==null) {
                progress.StyleId = "progress";
            }
            nameScope.RegisterName("ChatWithUsWebView", ChatWithUsWebView = __WebView1);
            if (ChatWithUsWebView.StyleId==null) {
                ChatWithUsWebView.StyleId = "ChatWithUsWebView";
            }
            __ParamLift_0.iOS = new global::Xamarin.Forms.Thickness(0, 30, 0, 0);

            #line 10 "Views\\Help\\ChatWithUs.xaml"
            __ParamLift_0.Android = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            Chat.SetValue(global::Xamarin.Forms.Page.PaddingProperty, (global::Xamarin.Forms.Thickness)__ParamLift_0);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ParamLift_0, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 10, 10);

            #line 12 "Views\\Help\\ChatWithUs.xaml"
            __Frame1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0));

            #line 13 "Views\\Help\\ChatWithUs.xaml"
            __Frame1.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10));

            #line 15 "Views\\Help\\ChatWithUs.xaml"
            __StackLayout2.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);

            #line 16 "Views\\Help\\ChatWithUs.xaml"
            __StackLayout2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10));

            #line 20 "Views\\Help\\ChatWithUs.xaml"
            __ImageButton1.SetValue(global::Xamarin.Forms.ImageButton.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_back.png"));

            #line 21 "Views\\Help\\ChatWithUs.xaml"
            __ImageButton1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);

            #line 22 "Views\\Help\\ChatWithUs.xaml"
            __ImageButton1.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);

            #line 23 "Views\\Help\\ChatWithUs.xaml"
            __ImageButton1.Clicked += this.BackButton_Clicked;
            __StackLayout2.Children.Add(__ImageButton1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ImageButton1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 23, 22);

            #line 24 "Views\\Help\\ChatWithUs.xaml"
            __TranslateExtension1.Text = "Label_Chat";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __Label2_Text_ProvideValue_ServiceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __Label2_Text_ValueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { __Label2, __StackLayout2, __Frame1, __StackLayout1, this}, global::Xamarin.Forms.Label.TextProperty, (global::Xamarin.Forms.Internals.INameScope) nameScope);
            __Label2_Text_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __Label2_Text_ValueTargetProvider);
            __Label2_Text_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __Label2_Text_ValueTargetProvider);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __Label2_Text_NamespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __Label2_Text_NamespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            __Label2_Text_NamespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __Label2_Text_NamespaceResolver.Add("d", "http://xamarin.com/schemas/2014/forms/design");
            __Label2_Text_NamespaceResolver.Add("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            __Label2_Text_NamespaceResolver.Add("localResource", "clr-namespace:Talvitec.Resource");
            __Label2_Text_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver((global::System.Xml.IXmlNamespaceResolver)__Label2_Text_NamespaceResolver, typeof(ChatWithUs).GetTypeInfo().Assembly));
            __Label2_Text_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo (24, 28)));
            object __Label2_Text_ValueProvider = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__TranslateExtension1).ProvideValue(__Label2_Text_ProvideValue_ServiceProvider);
            __Label2.Text = (string)__Label2_Text_ValueProvider;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Label2_Text_ValueProvider, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 24, 28);

            #line 25 "Views\\Help\\ChatWithUs.xaml"
            __Label2.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);

            #line 26 "Views\\Help\\ChatWithUs.xaml"
            __Label2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);

            #line 27 "Views\\Help\\ChatWithUs.xaml"
            __Label2.SetValue(global::Xamarin.Forms.Label.TextColorProperty, new global::Xamarin.Forms.Color(0.93333333730697632, 0.21960784494876862, 0.13725490868091583, 1D));

            #line 28 "Views\\Help\\ChatWithUs.xaml"
            __Label2.SetValue(global::Xamarin.Forms.Label.FontFamilyProperty, "Nunito");

            #line 29 "Views\\Help\\ChatWithUs.xaml"
            __Label2.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __Label2_FontSize_ProvideValue_ServiceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __Label2_FontSize_ValueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { __Label2, __StackLayout2, __Frame1, __StackLayout1, this}, global::Xamarin.Forms.Label.FontSizeProperty, (global::Xamarin.Forms.Internals.INameScope) nameScope);
            __Label2_FontSize_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __Label2_FontSize_ValueTargetProvider);
            __Label2_FontSize_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __Label2_FontSize_ValueTargetProvider);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __Label2_FontSize_NamespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __Label2_FontSize_NamespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            __Label2_FontSize_NamespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __Label2_FontSize_NamespaceResolver.Add("d", "http://xamarin.com/schemas/2014/forms/design");
            __Label2_FontSize_NamespaceResolver.Add("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            __Label2_FontSize_NamespaceResolver.Add("localResource", "clr-namespace:Talvitec.Resource");
            __Label2_FontSize_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver((global::System.Xml.IXmlNamespaceResolver)__Label2_FontSize_NamespaceResolver, typeof(ChatWithUs).GetTypeInfo().Assembly));
            __Label2_FontSize_ProvideValue_ServiceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo (24, 204)));
            __Label2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("16", __Label2_FontSize_ProvideValue_ServiceProvider));

            #line 31 "Views\\Help\\ChatWithUs.xaml"
            __TapGestureRecognizer1.Tapped += this.BackButton_Clicked;
            __Label2.GestureRecognizers.Add(__TapGestureRecognizer1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__TapGestureRecognizer1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 26, 30);
            __StackLayout2.Children.Add(__Label2);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Label2, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 24, 22);
            __Frame1.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __StackLayout2);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__StackLayout2, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 22, 18);
            __StackLayout1.Children.Add(__Frame1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Frame1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 21, 14);

            #line 35 "Views\\Help\\ChatWithUs.xaml"
            __ProgressBar1.SetValue(global::Xamarin.Forms.ProgressBar.ProgressProperty, 0.2);

            #line 36 "Views\\Help\\ChatWithUs.xaml"
            __ProgressBar1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);

            #line 37 "Views\\Help\\ChatWithUs.xaml"
            __ProgressBar1.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));

            #line 38 "Views\\Help\\ChatWithUs.xaml"
            __ProgressBar1.SetValue(global::Xamarin.Forms.ProgressBar.ProgressColorProperty, new global::Xamarin.Forms.Color(0.93333333730697632, 0.21960784494876862, 0.13725490868091583, 1D));
            __StackLayout1.Children.Add(__ProgressBar1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ProgressBar1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 31, 14);

            #line 42 "Views\\Help\\ChatWithUs.xaml"
            __WebView1.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 1000D);

            #line 43 "Views\\Help\\ChatWithUs.xaml"
            __WebView1.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 1000D);

            #line 44 "Views\\Help\\ChatWithUs.xaml"
            __WebView1.Navigating += this.OnNavigating;

            #line 45 "Views\\Help\\ChatWithUs.xaml"
            __WebView1.Navigated += this.OnNavigated;

            #line 46 "Views\\Help\\ChatWithUs.xaml"
            __WebView1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            __StackLayout1.Children.Add(__WebView1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__WebView1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 36, 14);
            Chat.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, __StackLayout1);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__StackLayout1, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 20, 10);
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(Chat, new global::System.Uri("Views\\Help\\ChatWithUs.xaml;assembly=Talvitec", global::System.UriKind.RelativeOrAbsolute), 2, 2);
        }
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChatWithUs));
            Back_Button = this.FindByName<global::Xamarin.Forms.ImageButton>("Back_Button");
            progress = this.FindByName<global::Xamarin.Forms.ProgressBar>("progress");
            ChatWithUsWebView = this.FindByName<global::Xamarin.Forms.WebView>("ChatWithUsWebView");
        }
    }
}
