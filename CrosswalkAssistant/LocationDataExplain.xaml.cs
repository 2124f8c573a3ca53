/*
 * Shows a compiled XAML page whose button handler leaves it by installing a new MainPage as the
 * application's root page.
 */
using System;
using CrosswalkAssistant.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDataExplain : ContentPage
    {
        public LocationDataExplain()
        {
            InitializeComponent();
        }

        private async void Button_OnClicked(object sender, EventArgs e)
        {
            // Replacing the root page, rather than pushing onto a navigation stack, leaves no back
            // path to this page.
            Application.Current.MainPage = new MainPage();
        }
    }
}
