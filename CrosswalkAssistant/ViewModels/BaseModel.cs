/*
 * Base for view models: OnPropertyChanged raises PropertyChanged with the name defaulting to the
 * calling member, and BackToMainScreenLabel prefixes the localized main-screen text with "< ".
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CrosswalkAssistant.Properties;

namespace CrosswalkAssistant.ViewModels
{
	public abstract class BaseModel : INotifyPropertyChanged
	{
		public string BackToMainScreenLabel => "< " + Resources.MainScreen;

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string name = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
