/*
 * Checks view models and converters directly, without launching the app, with only the fresh
 * storage folder from PhoneHome. Setters write Preferences at once and limit the values: -5
 * becomes 0 for the counter, 0 and -2.5 become 1 for the interval, and a null text becomes empty.
 * LocationPublish is stored as the string "Auto" or "Off" and read back by a new model.
 */
using System.Globalization;
using CrosswalkAssistant.Utils;
using CrosswalkAssistant.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace CrosswalkAssistant.Tests
{
    public class ModelRulesTests : PhoneHome
    {
        [Fact]
        public void SettingsModelStoresClampedValues()
        {
            var model = new SettingsPageModel();

            // No save call follows; each setter alone must write to Preferences.
            model.CrosswalkCounter = -5;
            model.BlinkingInterval = 0;
            model.StopText = null;

            Assert.Equal(0L, Preferences.Get("CrosswalkCounter", -1L));
            Assert.Equal(1f, Preferences.Get("BlinkingInterval", -1f));
            Assert.Equal(string.Empty, Preferences.Get("StopPageText", "unset"));

            // The getter returns the limited value as well, not the negative one that was set.
            model.BlinkingInterval = -2.5f;
            Assert.Equal(1f, model.BlinkingInterval);
        }

        [Fact]
        public void LocationPublishIsStoredAsAutoOrOffAndReadBack()
        {
            var model = new SettingsPageModel();
            // With nothing stored, publishing reads back as on.
            model.ReadStoredSettings();
            Assert.True(model.LocationPublish);

            model.LocationPublish = false;
            Assert.Equal("Off", Preferences.Get("LocationPublish", ""));

            var reread = new SettingsPageModel();
            reread.ReadStoredSettings();
            Assert.False(reread.LocationPublish);

            reread.LocationPublish = true;
            Assert.Equal("Auto", Preferences.Get("LocationPublish", ""));
        }

        [Fact]
        public void ColorPickerModelReadsTheTextFlagOfItsColour()
        {
            // With nothing stored, Color1's text shows and Color2's is hidden; a model created
            // after storing Color2 and its flag uses them.
            Assert.False(new ColorPickerPageModel { ColorCode = "Color1" }.ColorTextHidden);
            Assert.True(new ColorPickerPageModel { ColorCode = "Color2" }.ColorTextHidden);

            Preferences.Set("Color2TextVisible", true);
            Preferences.Set("Color2", System.Drawing.Color.Blue.ToArgb());
            var model = new ColorPickerPageModel { ColorCode = "Color2" };
            Assert.False(model.ColorTextHidden);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), model.Color.ToArgb());
        }

        [Fact]
        public void ConvertersMapValues()
        {
            // True gives opacity 1 and false gives 0, both as double.
            var opacity = new BooleanToOpacityConverter();
            Assert.Equal(1d, opacity.Convert(true, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.Equal(0d, opacity.Convert(false, typeof(double), null, CultureInfo.InvariantCulture));

            // A string with visible characters gives true; whitespace only or null gives false.
            var visible = new StringToBooleanConverter();
            Assert.Equal(true, visible.Convert("0:00:01", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, visible.Convert(" ", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, visible.Convert(null, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}
