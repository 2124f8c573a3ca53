/*
 * Backs the recordings list with an observable collection of Record entries and a loading flag.
 * Each notifies only when the assigned value differs, the collection being compared by reference.
 */
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace CrosswalkAssistant.ViewModels
{
	public class RecordsPageModel : BaseModel
	{
		private ObservableCollection<Record> _records   = new ObservableCollection<Record>();
		private bool                         _isLoading = false;

		public ObservableCollection<Record> Records
		{
			get => _records;
			set
			{
				var prevValue = this._records;
				_records = value;
				if (prevValue != value)
				{
					OnPropertyChanged();
				}
			}
		}

		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				var prevValue = this._isLoading;
				_isLoading = value;
				if (prevValue != value)
				{
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// One list row with preformatted duration, date and time strings, a title, the recording
		/// file and its thumbnail.
		/// </summary>
		public class Record
		{
			public string    DurationString { get; set; }
			public string    DateString     { get; set; }
			public string    TimeString     { get; set; }
			public string    Title          { get; set; }
			public FileInfo  File           { get; set; }
			public ImageSource Thumbnail { get; set; }
		}
	}
}
