/*
 * Maps the inherited tri-state sound and camera settings onto two toggles. IsSoundAuto switches
 * between Auto and On. IsCameraAuto switches between Auto and Off, and reads false whenever the
 * camera is unavailable.
 */
using CrosswalkAssistant.Enums;
using Xamarin.Forms;

namespace CrosswalkAssistant.ViewModels
{
	/// <summary>
	/// Model of MainPage
	/// </summary>
	public class MainPageModel : ViewModel
	{
		protected override void ReadStoredSettings() {}

		public bool IsSoundAuto
		{
			get => this.SoundSetting == TriStatePreferenceValue.Auto;
			set
			{
				SoundSetting = value ? TriStatePreferenceValue.Auto : TriStatePreferenceValue.On;
				OnPropertyChanged(nameof(IsSoundAuto));
				OnPropertyChanged(nameof(SoundImage));
			}
		}

		public bool IsCameraAuto
		{
			get => this.CameraSetting == TriStatePreferenceValue.Auto && this.IsCameraAvailable;
			set
			{
				// Acts only on a real change: true while the setting is On becomes Auto, but false
				// while On leaves it On rather than forcing Off.
				if ((value && this.CameraSetting != TriStatePreferenceValue.Auto) ||
					(!value && this.CameraSetting == TriStatePreferenceValue.Auto))
				{
					CameraSetting = value ? TriStatePreferenceValue.Auto : TriStatePreferenceValue.Off;

					// For not to wait video initialization
					Application.Current.Dispatcher.BeginInvokeOnMainThread(
						() =>
							{
								OnPropertyChanged(nameof(IsCameraAuto));
								OnPropertyChanged(nameof(CameraImage));
							});
				}
			}
		}
	}
}
