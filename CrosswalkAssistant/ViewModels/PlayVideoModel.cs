/*
 * Holds the video file to play, notifying only when a different FileInfo reference is assigned.
 */
using System.IO;

namespace CrosswalkAssistant.ViewModels
{
	public class PlayVideoModel : BaseModel
	{
		private FileInfo _fileToPlay;

		public FileInfo FileToPlay
		{
			get => _fileToPlay;
			set
			{
				var prevValue = this._fileToPlay;
				_fileToPlay = value;
				if (prevValue != value)
				{
					OnPropertyChanged();
				}
			}
		}
	}
}
