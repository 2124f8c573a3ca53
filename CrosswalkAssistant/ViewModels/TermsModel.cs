/*
 * Loading flag for the terms page; each change also re-raises TermsPageUrl, the fixed address
 * TermsPage limits navigation to.
 */
namespace CrosswalkAssistant.ViewModels
{
	public class TermsModel : BaseModel
	{
		private bool _isLoading;
		public string TermsPageUrl => "https://crosswalk-app.example/#/terms-of-use";

		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				if (_isLoading == value)
				{
					return;
				}
				_isLoading = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(TermsPageUrl));
			}
		}
	}
}
