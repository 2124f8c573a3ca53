/*
 * Lets the user pick a color for one color code on a wheel and keeps the page model's Color in
 * step with the wheel. The model is set and bound before the XAML loads, then the wheel is seeded
 * from it. Each way back replaces the main page with the settings page.
 */
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CrosswalkAssistant.ViewModels;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerPage : ContentPageBase
    {
        public ColorPickerPageModel PageModel { get; set; } = new ColorPickerPageModel();
        public CultureInfo CurrentCulture { get; set; } = Thread.CurrentThread.CurrentUICulture;
        public ColorPickerPage(string colorCode = "Color1")
        {
            PageModel.ColorCode = colorCode;
            BindingContext = PageModel;

            InitializeComponent();

            // ColorWheel1 exists only after InitializeComponent, so the wheel must be seeded here.
            ColorWheel1.SelectedColor = PageModel.Color;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // 一つ前のViewに戻ります
            Application.Current.MainPage = new SettingsPage();
            // Returning true marks the back press as handled, so navigation happens only through
            // the MainPage swap.
            return true;
        }

        private void BackButton_OnClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        private void SwipeGestureRecognizer_OnSwiped(object sender, SwipedEventArgs e)
        {
            // Only iOS turns the swipe into a back action.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                OnBackButtonPressed();
            }
        }

        private void ColorWheel1_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This handler sees every wheel property change, and only SelectedColor updates the
            // model.
            if (e.PropertyName.Equals("SelectedColor"))
            {
                PageModel.Color = ColorWheel1.SelectedColor;
            }
        }
    }
}
