/*
 * Saves the music stream's level before the first raise and sets it back on revert; a null field
 * means nothing is saved, so repeated raises keep the original level.
 */
using Android.App;
using Android.Content;
using Android.Media;
using CrosswalkAssistant.Services;

namespace CrosswalkAssistant.Droid.Services
{
    /// <summary>
    /// Raises the media volume to its maximum and puts back the level it had before.
    /// </summary>
    public class VolumeService : IVolumeService
    {
        private readonly AudioManager _audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
        private int? _previousVolume;

        public void SetVolumeToMaxLevel()
        {
            _previousVolume ??= _audioManager.GetStreamVolume(Stream.Music);
            // No flags sets the level without showing the volume panel or playing a sound.
            _audioManager.SetStreamVolume(Stream.Music, _audioManager.GetStreamMaxVolume(Stream.Music), VolumeNotificationFlags.None);
        }

        public void RevertVolumeLevel()
        {
            if (_previousVolume == null)
                return;
            _audioManager.SetStreamVolume(Stream.Music, _previousVolume.Value, VolumeNotificationFlags.None);
            _previousVolume = null;
        }
    }
}
