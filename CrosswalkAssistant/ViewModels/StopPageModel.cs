/*
 * Stop screen model holding the background color (red by default), stop text, label rotation (90
 * degrees by default) and label visibility. Only StopText persists, sharing the "StopPageText" key
 * with SettingsPageModel.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using CrosswalkAssistant.Properties;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace CrosswalkAssistant.ViewModels
{
	public class StopPageModel : ViewModel
	{
		private Color _backColor = Color.Red;
		private string _stopText;
		private int _labelRotationDegrees = 90;
		private bool _labelVisibility = true;

		public Color BackColor
		{
			get => _backColor;
			set
			{
				if (_backColor == value)
				{
					return;
				}
				_backColor = value;
				OnPropertyChanged();
			}
		}

		public string StopText
		{
			get => _stopText;
			set
			{
				// There is no equality check here, so every assignment notifies and rewrites
				// Preferences, including the one in ReadStoredSettings that stores the value it
				// just read.
				_stopText = value ?? string.Empty;
				OnPropertyChanged();
				Preferences.Set("StopPageText", _stopText);
			}
		}
		
		public int LabelRotationDegrees
		{
			get => _labelRotationDegrees;
			set
			{
				if (_labelRotationDegrees == value)
				{
					return;
				}

				_labelRotationDegrees = value;
				OnPropertyChanged();
			}
		}

		public bool LabelVisibility
		{
			get => _labelVisibility;
			set
			{
				if (_labelVisibility == value)
				{
					return;
				}
				_labelVisibility = value;
				OnPropertyChanged();
			}
		}

		protected override void ReadStoredSettings()
		{
			this.StopText = Preferences.Get("StopPageText", "STOP");
		}
	}
}
