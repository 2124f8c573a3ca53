/*
 * Edits one stored color chosen by ColorCode, which doubles as the Preferences key. Assigning
 * ColorCode loads the stored ARGB value into Color, defaulting to red, and loads the
 * text-visibility flag for "Color1" or "Color2". ToSettingsCommand writes Color and that flag back
 * under the same keys, then replaces the main page with a new SettingsPage. ColorCode must
 * therefore be set before the command runs.
 */
using System;
using System.Drawing;
using CrosswalkAssistant.Properties;
using Reactive.Bindings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace CrosswalkAssistant.ViewModels
{
	public class ColorPickerPageModel : BaseModel
	{
		private string _colorCode;
		private Color  _color;
		private bool   _colorTextHidden;

		public ReactiveCommand ToSettingsCommand { get; set; } = new ReactiveCommand();

		public string ColorCode
		{
			get => _colorCode;
			set
			{
				if (_colorCode == value)
				{
					return;
				}

				_colorCode = value;
				OnPropertyChanged();

				// Set color to set in settings by ColorCode
				Color = Color.FromArgb(Preferences.Get(_colorCode, Color.Red.ToArgb()));

				// Runs after Color is loaded so both reflect the same code; any other code leaves
				// ColorTextHidden as it was.
				InitColorTextHiddenFlag();
			}
		}

		public Color Color
		{
			get => _color;
			set
			{
				if (_color == value)
				{
					return;
				}

				_color = value;
				OnPropertyChanged();
			}
		}

		public bool ColorTextHidden
		{
			get => _colorTextHidden;
			set
			{
				if (_colorTextHidden == value)
				{
					return;
				}

				_colorTextHidden = value;
				OnPropertyChanged();
				// ColorTextVisible is computed, so its listeners only hear of a change through
				// this second notification.
				OnPropertyChanged(nameof(ColorTextVisible));
			}
		}

		public bool ColorTextVisible => !this.ColorTextHidden;


		public ColorPickerPageModel()
		{
			this.ToSettingsCommand.Subscribe(
				param =>
					{
						Preferences.Set(this.ColorCode, this._color.ToArgb());

						// Setting ColorTextVisible
						switch (this.ColorCode)
						{
							case "Color1":
								Preferences.Set("Color1TextVisible", this.ColorTextVisible);
								break;
							case "Color2":
								Preferences.Set("Color2TextVisible", this.ColorTextVisible);
								break;
						}

						// Returning to SettingsPage
						Application.Current.MainPage = new SettingsPage();
					});
		}

		private void InitColorTextHiddenFlag()
		{
			switch (this.ColorCode)
			{
				case "Color1":
					this.ColorTextHidden = !Preferences.Get("Color1TextVisible", true);
					break;
				case "Color2":
					this.ColorTextHidden = !Preferences.Get("Color2TextVisible", false);
					break;
			}
		}
	}
}
