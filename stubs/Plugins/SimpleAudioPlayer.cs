// Stand-in for Xam.Plugin.SimpleAudioPlayer: keeps the loaded sound and the playing state; the phone has no
// speaker here, so playing is a state that the phone's status line shows.
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Loop { get; set; }
        double Volume { get; set; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new PhoneAudioPlayer();
    }

    public class PhoneAudioPlayer : ISimpleAudioPlayer
    {
        byte[] _sound;

        public bool Loop { get; set; }
        public double Volume { get; set; } = 0.5;
        public bool IsPlaying { get; private set; }
        public int LoadedLength => _sound?.Length ?? 0;

        public bool Load(Stream audioStream)
        {
            Stop();
            if (audioStream == null)
                return false;
            using var copy = new MemoryStream();
            audioStream.CopyTo(copy);
            _sound = copy.ToArray();
            return _sound.Length > 0;
        }

        public void Play() => IsPlaying = LoadedLength > 0;

        public void Stop() => IsPlaying = false;
    }
}
