// Stand-in for the ColorPicker controls: a colour wheel holding the selected colour, and HSL sliders that set
// the colour of the wheel they are connected to (and follow it when it changes).
using Xamarin.Forms;

namespace ColorPicker
{
    public class ColorWheel : View
    {
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorWheel), Color.Default, BindingMode.TwoWay);

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public bool ShowLuminosityWheel { get; set; }
        public bool ShowAlphaSlider { get; set; }
        public bool ShowLuminositySlider { get; set; }
    }

    public class HSLSliders : StackLayout
    {
        public static readonly BindableProperty ConnectedColorPickerProperty =
            BindableProperty.Create(nameof(ConnectedColorPicker), typeof(ColorWheel), typeof(HSLSliders),
                propertyChanged: (b, o, n) => ((HSLSliders)b).Connect((ColorWheel)o, (ColorWheel)n));

        readonly Slider _hue = new Slider(0, 1, 0) { StyleId = "Hue" };
        readonly Slider _saturation = new Slider(0, 1, 0) { StyleId = "Saturation" };
        readonly Slider _luminosity = new Slider(0, 1, 0) { StyleId = "Luminosity" };
        bool _syncing;

        public HSLSliders()
        {
            foreach (var slider in new[] { _hue, _saturation, _luminosity })
            {
                slider.ValueChanged += (s, e) => SetConnectedColor();
                Children.Add(slider);
            }
        }

        public ColorWheel ConnectedColorPicker
        {
            get => (ColorWheel)GetValue(ConnectedColorPickerProperty);
            set => SetValue(ConnectedColorPickerProperty, value);
        }

        public bool ShowAlphaSlider { get; set; }

        void Connect(ColorWheel oldWheel, ColorWheel newWheel)
        {
            if (oldWheel != null)
                oldWheel.PropertyChanged -= OnWheelPropertyChanged;
            if (newWheel != null)
            {
                newWheel.PropertyChanged += OnWheelPropertyChanged;
                FollowWheel();
            }
        }

        void OnWheelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ColorWheel.SelectedColorProperty.PropertyName)
                FollowWheel();
        }

        void FollowWheel()
        {
            if (_syncing)
                return;
            _syncing = true;
            var color = ConnectedColorPicker.SelectedColor;
            _hue.Value = color.Hue;
            _saturation.Value = color.Saturation;
            _luminosity.Value = color.Luminosity;
            _syncing = false;
        }

        void SetConnectedColor()
        {
            if (_syncing || ConnectedColorPicker == null)
                return;
            _syncing = true;
            ConnectedColorPicker.SelectedColor = Color.FromHsla(_hue.Value, _saturation.Value, _luminosity.Value);
            _syncing = false;
        }
    }
}
