/*
 * Settings screen model whose setters persist each value to Preferences as soon as it changes,
 * under the keys ReadStoredSettings reads back. The constructor installs defaults without writing
 * them and wires ToColorPickerCommand to open a ColorPickerPage for the color key passed in. Until
 * ReadStoredSettings runs, the properties show those defaults rather than stored values.
 */
using System;
using System.Drawing;
using CrosswalkAssistant.Enums;
using Reactive.Bindings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace CrosswalkAssistant.ViewModels
{
	public class SettingsPageModel : BaseModel
	{
		private long   _crosswalkCounter;
		private string _stopText;
		private float  _blinkingInterval;
		private Color  _color1;
		private Color  _color2;
		private bool   _color1TextVisible;
		private bool   _color2TextVisible;
		private bool   _locationPublish;

		/// <summary>
		/// These values are the Preferences keys and the codes ColorPickerPageModel recognizes, so
		/// renaming either breaks the round trip.
		/// </summary>
		public string SettingsPropNameColor1 => "Color1";
		public string SettingsPropNameColor2 => "Color2";

		public ReactiveCommand<string> ToColorPickerCommand { get; set; } = new ReactiveCommand<string>();

		public long CrosswalkCounter
		{
			get => _crosswalkCounter;
			set
			{
				// Otherwise change of entry.Text will set CrosswalkCounter to 0
				if (this._crosswalkCounter == value)
				{
					return;
				}

				// Negative input clamps to 0; the guard above compares the raw value, so -5 while
				// the counter is 0 still notifies and rewrites 0.
				_crosswalkCounter = value > 0 ? value : 0;
				OnPropertyChanged();
				Preferences.Set("CrosswalkCounter", this._crosswalkCounter);
			}
		}

		public string StopText
		{
			get => _stopText;
			set
			{
				// Otherwise change of entry.Text will set StopText to empty string
				if (this._stopText == value)
				{
					return;
				}

				// Null becomes an empty string before it is stored.
				_stopText = value ?? String.Empty;
				OnPropertyChanged();
				Preferences.Set("StopPageText", this._stopText);
			}
		}

		public float BlinkingInterval
		{
			get => _blinkingInterval;
			set
			{
				// Otherwise change of entry.Text will set BlinkingInterval to 0
				if (this._blinkingInterval == value)
				{
					return;
				}

				// Zero or negative becomes 1, e.g. -2 stores 1, so the stored interval is always
				// positive.
				_blinkingInterval = value > 0 ? value : 1;
				OnPropertyChanged();
				Preferences.Set("BlinkingInterval", this._blinkingInterval);
			}
		}

		public Color Color1
		{
			get => _color1;
			set
			{
				if (this._color1 == value)
				{
					return;
				}

				_color1 = value;
				OnPropertyChanged();
				Preferences.Set("Color1", this._color1.ToArgb());
			}
		}

		public Color Color2
		{
			get => _color2;
			set
			{
				if (this._color2 == value)
				{
					return;
				}

				_color2 = value;
				OnPropertyChanged();
				Preferences.Set("Color2", this._color2.ToArgb());
			}
		}

		public bool Color1TextVisible
		{
			get => _color1TextVisible;
			set
			{
				if (_color1TextVisible == value)
				{
					return;
				}

				_color1TextVisible = value;
				OnPropertyChanged();
				Preferences.Set("Color1TextVisible", this._color1TextVisible);
			}
		}

		public bool Color2TextVisible
		{
			get => _color2TextVisible;
			set
			{
				if (this._color2TextVisible == value)
				{
					return;
				}

				_color2TextVisible = value;
				OnPropertyChanged();
				Preferences.Set("Color2TextVisible", this._color2TextVisible);
			}
		}

		public bool LocationPublish
		{
			get => _locationPublish;
			set
			{
				if (this._locationPublish == value)
				{
					return;
				}

				this._locationPublish = value;
				OnPropertyChanged();
				// Saved as the enum member name, "Auto" when on and "Off" when off, which
				// ReadStoredSettings parses back.
				Preferences.Set("LocationPublish", this._locationPublish ? TriStatePreferenceValue.Auto.ToString() : TriStatePreferenceValue.Off.ToString());
			}
		}

		public SettingsPageModel()
		{
			// Defaults values
			// Are loaded from Preferences in ReadStoredSettings()
			this._stopText = "STOP";
			_blinkingInterval = 1;
			_color1 = Color.Red;
			_color2 = Color.Yellow;
			_color1TextVisible = true;
			_color2TextVisible = false;

			// Colorpicker changes
			ToColorPickerCommand.Subscribe(
				code =>
					{
						// Posts the page swap to the main thread, so the command's caller returns
						// before the page changes.
						Application.Current.Dispatcher.BeginInvokeOnMainThread(
							() =>
								{
									Application.Current.MainPage = new ColorPickerPage(code);
								});
					});
		}

		public void ReadStoredSettings()
		{
			// Each assignment goes through its setter, so a value equal to the current default is
			// skipped while a differing one is written straight back to Preferences.
			this.CrosswalkCounter    = Preferences.Get("CrosswalkCounter", 0L);
			this.StopText            = Preferences.Get("StopPageText", "STOP");
			this.BlinkingInterval    = Preferences.Get("BlinkingInterval", 1f);
			this.Color1              = Color.FromArgb(Preferences.Get("Color1", Color.Red.ToArgb()));
			this.Color2              = Color.FromArgb(Preferences.Get("Color2", Color.Yellow.ToArgb()));
			this.Color1TextVisible   = Preferences.Get("Color1TextVisible", true);
			this.Color2TextVisible   = Preferences.Get("Color2TextVisible", false);

			// Enum.Parse throws on unrecognised text; "Auto" maps to true and any other parsed
			// value, such as "On", to false.
			var locationPublishSetting = (TriStatePreferenceValue)Enum.Parse(typeof(TriStatePreferenceValue),
				Preferences.Get("LocationPublish", TriStatePreferenceValue.Auto.ToString()));
			this.LocationPublish = locationPublishSetting == TriStatePreferenceValue.Auto;
		}

	}
}
