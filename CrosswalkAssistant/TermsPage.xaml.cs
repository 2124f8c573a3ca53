/*
 * Shows the terms of use in a web view bound to a TermsModel. The model's loading flag starts true
 * and is cleared once a navigation completes. Navigations to URLs that don't start with the
 * model's terms address are cancelled.
 */
using System;
using CrosswalkAssistant.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CrosswalkAssistant
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TermsPage : ContentPageBase
	{
		public TermsModel PageModel { get; set; }

		public TermsPage()
		{
			PageModel = new TermsModel
			            {
				            IsLoading = true
			            };
			BindingContext = PageModel;

			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		private void BrowserOnNavigated(object sender, WebNavigatedEventArgs e)
		{
			PageModel.IsLoading = false;
		}

		private void Ok_OnClick(object sender, EventArgs e)
		{
			this.OnBackButtonPressed();
		}

		protected override bool OnBackButtonPressed()
		{
			// Swaps the root for a new NavigationPage on MainPage; returning true marks the back
			// press handled.
			Application.Current.MainPage = new NavigationPage(new MainPage());
			return true;
		}

		private void Browser_OnNavigating(object sender, WebNavigatingEventArgs e)
		{
			if (!e.Url.StartsWith(PageModel.TermsPageUrl))
			{
				e.Cancel = true;
			}
		}
	}
}
