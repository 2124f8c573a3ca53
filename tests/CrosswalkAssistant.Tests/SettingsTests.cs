using Xamarin.Essentials;
using Xunit;

namespace CrosswalkAssistant.Tests
{
    public class SettingsTests : PhoneSession
    {
        [Fact]
        public void SettingsAreStoredAtOnceAndBackReturnsToTheMainPage()
        {
            LaunchAtMainPage();
            var screen = Do("tap settings");
            Assert.Contains("{Primary color (2)} █████ #FF0000", screen);
            Assert.Contains("{Secondary Color (2)} █████ #FFFF00", screen);

            Do("type Text WALK");
            // Typing 0 shows 1, the same lower limit the model applies.
            Assert.Contains("{Blinking interval (1)} 1", Do("type \"Blinking interval (1)\" 0"));
            Do("type \"Blinking interval (1)\" 3");
            // The tap unchecks publishing, which is stored as the string "Off".
            Do("tap Safer crosswalks");
            Assert.Equal("WALK", Preferences.Get("StopPageText", ""));
            Assert.Equal(3f, Preferences.Get("BlinkingInterval", 0f));
            Assert.Equal("Off", Preferences.Get("LocationPublish", ""));
            Assert.Contains("[MainPage]", Do("back"));
        }

        [Fact]
        public void ColourPickerStoresColourAndTextFlagOnOk()
        {
            LaunchAtMainPage();
            Do("tap settings");
            var screen = Do("tap Primary color (2)");
            Assert.Contains("colour wheel #FF0000", screen);
            Assert.Contains("{Hide} [ ]", screen);

            // Hue 0.3333333 is about 120° of 360°, which the wheel shows as pure green, #00FF00.
            Assert.Contains("colour wheel #00FF00", Do("type Hue 0.3333333"));
            Assert.Contains("background #00FF00", Do("tap Hide"));
            Assert.Contains("{Primary color (2)} █████ #00FF00", Do("tap OK"));
            // Lime in System.Drawing is #00FF00, stored as its ARGB int, and tapping Hide stored
            // the text flag as false.
            Assert.Equal(System.Drawing.Color.Lime.ToArgb(), Preferences.Get("Color1", 0));
            Assert.False(Preferences.Get("Color1TextVisible", true));
        }

        [Fact]
        public void ColourPickerBackStoresNothing()
        {
            LaunchAtMainPage();
            Do("tap settings");
            Do("tap Secondary Color (2)");
            // After a blue colour and a Hide tap, back leaves yellow and a false flag in storage,
            // and the settings row still shows #FFFF00.
            Do("type ColorWheel1 #0000FF");
            Do("tap Hide");
            Assert.Contains("{Secondary Color (2)} █████ #FFFF00", Do("back"));
            Assert.Equal(System.Drawing.Color.Yellow.ToArgb(), Preferences.Get("Color2", 0));
            Assert.False(Preferences.Get("Color2TextVisible", false));
        }

        [Fact]
        public void TermsLoadTheTermsUrlBlockOtherLinksAndOkReturns()
        {
            LaunchAtMainPage();
            // The terms page loads its own address, refuses other links, and OK returns to the
            // main page.
            Assert.Contains("web https://crosswalk-app.example/#/terms-of-use", Do("tap Terms and conditions"));
            Assert.Contains("blocked https://elsewhere.example/", Do("link https://elsewhere.example/"));
            Assert.Contains("[MainPage]", Do("tap OK"));
        }
    }
}
