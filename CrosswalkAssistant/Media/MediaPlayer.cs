/*
 * Plays a looping sound, read from an embedded resource, through the shared cross-platform audio
 * player. TriggerMedia chooses between starting and stopping by asking that player whether it is
 * playing, so repeated triggers alternate the sound on and off.
 */
using Plugin.SimpleAudioPlayer;
using System.IO;
using System.Reflection;

namespace CrosswalkAssistant.Media
{
    public class MediaPlayer
    {
        public void StartMedia()
        {
            var stream = GetStreamFromFile("sound.wav");
            var audio = CrossSimpleAudioPlayer.Current;
            audio.Load(stream);
            audio.Loop = true;
            audio.Volume = 1.0;
            audio.Play();
        }

        public void StopMedia()
        {
            var audio = CrossSimpleAudioPlayer.Current;
            if (audio is { IsPlaying: true })
                audio.Stop();
        }

        private Stream GetStreamFromFile(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return null;
            }

            var assembly = typeof(App).GetTypeInfo().Assembly;
            // The resource name is the assembly name, then ".Resources.", then the file name. For
            // example "sound.wav" becomes "<AssemblyName>.Resources.sound.wav", and a name that
            // matches no resource yields a null stream.
            return assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources." + filename);
        }

        public void TriggerMedia()
        {
            if (CrossSimpleAudioPlayer.Current.IsPlaying)
            {
                StopMedia();
            }
            else
            {
                StartMedia();
            }
        }
    }
}
