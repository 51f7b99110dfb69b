/*
 * Builds this pack-curation view in code: a hidden search bar, a row of language, SD and HD tabs,
 * and a package list. Tapping a tab only broadcasts a ReloadEvent through MessagingCenter, and
 * subscribers do the reloading. Typing in the search bar filters Packages into the list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
 using Talvitec.Resource;

namespace Talvitec.Views.Package.ContentViews
{
    [XamlFilePath("Views\\Package\\ContentViews\\CuratePacks.xaml")]
    public partial class CuratePacks : ContentView
    {
		private List<Talvitec.Model.Package.Publisher.TalviTecPackage> Packages { get; set; }

		public CuratePacks ()
		{
			InitializeComponent ();

            BindingContext = this;
        }

		private void InitializeComponent()
		{
			Resources.Add("Converter", new Talvitec.Common.BoolConverter());

			var rootLayout = new StackLayout { BindingContext = this };

			@this = this;

			SearchBar = new Xamarin.Forms.SearchBar
			{
				Placeholder = "Search packs...",
				IsVisible = false
			};
			SearchBar.TextChanged += OnTextChanged;
			rootLayout.Children.Add(SearchBar);

			var tabLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(5, 0)
			};

			var languageLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			var languageTap = new TapGestureRecognizer();
			languageTap.Tapped += Language_Tapped;
			languageLayout.GestureRecognizers.Add(languageTap);

			var languageIdLabel = new Label { IsVisible = false };
			languageIdLabel.SetBinding(Label.TextProperty, "LanguageId");
			languageLayout.Children.Add(languageIdLabel);

			var languageImage = new ImageButton
			{
				HorizontalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent
			};
			languageImage.SetBinding(ImageButton.SourceProperty, "ImagePath");
			languageLayout.Children.Add(languageImage);

			var languageNameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 14,
				FontFamily = "Nunito",
				TextColor = Color.FromHex("#EE3823")
			};
			languageNameLabel.SetBinding(Label.TextProperty, "LanguageName");
			languageLayout.Children.Add(languageNameLabel);

			var languageFrame = new Frame
			{
				Margin = new Thickness(0),
				CornerRadius = 8,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = Color.FromHex("#FFE8ED"),
				Padding = new Thickness(5, 0),
				HasShadow = Device.RuntimePlatform == Device.Android,
				Content = languageLayout
			};
			tabLayout.Children.Add(languageFrame);

			SDText = new StackLayout();
			var sdTap = new TapGestureRecognizer();
			sdTap.Tapped += SD_Tapped;
			SDText.GestureRecognizers.Add(sdTap);

			SDColorChange = new Label
			{
				Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_SD" }).ProvideValue(null),
				FontSize = 14,
				FontFamily = "Nunito",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10)
			};
			SDText.Children.Add(SDColorChange);
			tabLayout.Children.Add(SDText);

			tabLayout.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 1,
				BackgroundColor = Color.FromHex("#B9B9B9"),
				HeightRequest = 20
			});

			HDClick = new StackLayout();
			var hdTap = new TapGestureRecognizer();
			hdTap.Tapped += HD_Tapped;
			HDClick.GestureRecognizers.Add(hdTap);

			HDColorChange = new Label
			{
				Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Label_HD" }).ProvideValue(null),
				FontSize = 14,
				FontFamily = "Nunito",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10)
			};
			HDClick.Children.Add(HDColorChange);
			tabLayout.Children.Add(HDClick);

			rootLayout.Children.Add(tabLayout);

			TalviTecCuratePackage = new ListView
			{
				SelectionMode = ListViewSelectionMode.None,
				Footer = "",
				Margin = new Thickness(5, 0, 5, 0),
				HasUnevenRows = true,
				SeparatorColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				FooterTemplate = new DataTemplate(new FooterTemplateLoader { root = this }.LoadDataTemplate),
				ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate)
			};
			rootLayout.Children.Add(TalviTecCuratePackage);

			Content = rootLayout;
		}

		void Language_Tapped(object sender, EventArgs e)
		{
			// The view does not reload itself; whoever subscribed to "ReloadLanguage" reacts.
			MessagingCenter.Send<Talvitec.Model.Event.ReloadEvent>(new Talvitec.Model.Event.ReloadEvent(), "ReloadLanguage");
		}

		void SD_Tapped(object sender, EventArgs e)
		{
			MessagingCenter.Send<Talvitec.Model.Event.ReloadEvent>(new Talvitec.Model.Event.ReloadEvent(), "ReloadSDTab");
		}

		void HD_Tapped(object sender, EventArgs e)
		{
			MessagingCenter.Send<Talvitec.Model.Event.ReloadEvent>(new Talvitec.Model.Event.ReloadEvent(), "ReloadHDTab");
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Both the keyword and the names are lowercased, so "Mix" matches "mixpack".
			var keyword = e.NewTextValue.ToLower();
			LoadFilterSdPackage(keyword);
		}

		public void LoadData()
		{
		}

		private void LoadFilterSdPackage(string keyword)
		{
			// Where is deferred, so the filter runs when the list enumerates its items.
			TalviTecCuratePackage.ItemsSource = Packages.Where((package) => package.name.ToLower().Contains(keyword) && package.SourceType == Packages);
			TalviTecCuratePackage.HasUnevenRows = true;
		}
	}
}
