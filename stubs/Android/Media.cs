// Stand-in for Android.Media: the camcorder profile, the audio manager's stream volumes, and the media recorder,
// which writes its output file when it starts and, when it stops, a minimal MP4 (ftyp, moov/mvhd) holding the
// recorded time.
using System;
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, Camcorder = 5 }
    public enum VideoSource { Default = 0, Camera = 1, Surface = 2 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }
    public enum VideoEncoder { Default = 0, H264 = 2 }
    public enum AudioEncoder { Default = 0, Aac = 3 }
    public enum CamcorderQuality { Low = 0, High = 1, Q480p = 4, Q720p = 5, Q1080p = 6 }
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3 }

    [Flags]
    public enum VolumeNotificationFlags { None = 0, ShowUi = 1, PlaySound = 4, RemoveSoundAndVibrate = 8 }

    public class CamcorderProfile : Java.Lang.Object
    {
        public int VideoFrameWidth { get; private set; }
        public int VideoFrameHeight { get; private set; }
        public int VideoFrameRate { get; private set; } = 30;

        /// <summary>
        /// The sizes are fixed rather than the device's. Low, High and Q1080p all give 1920x1080,
        /// and every profile runs at 30 fps.
        /// </summary>
        public static CamcorderProfile Get(CamcorderQuality quality) => quality switch
        {
            CamcorderQuality.Q480p => new CamcorderProfile { VideoFrameWidth = 720, VideoFrameHeight = 480 },
            CamcorderQuality.Q720p => new CamcorderProfile { VideoFrameWidth = 1280, VideoFrameHeight = 720 },
            _ => new CamcorderProfile { VideoFrameWidth = 1920, VideoFrameHeight = 1080 }
        };
    }

    public class AudioManager : Java.Lang.Object
    {
        readonly int[] _volumes = { 5, 7, 7, 7 };

        /// <summary>
        /// Every stream reports 15 here, whereas Android's maximum differs by stream and by device.
        /// </summary>
        public int GetStreamMaxVolume(Stream stream) => 15;

        public int GetStreamVolume(Stream stream) => _volumes[(int)stream];

        public void SetStreamVolume(Stream stream, int index, VolumeNotificationFlags flags) =>
            _volumes[(int)stream] = Math.Clamp(index, 0, GetStreamMaxVolume(stream));
    }

    public class MediaRecorder : Java.Lang.Object
    {
        string _outputFile;
        bool _prepared;
        Stopwatch _clock;

        /// <summary>The file being recorded by any recorder, null when none records.</summary>
        public static string Recording { get; private set; }

        /// <summary>
        /// These setters do nothing, so their order and values go unchecked. Android throws
        /// IllegalStateException when a setter comes in the wrong state.
        /// </summary>
        public void SetCamera(Android.Hardware.Camera camera) { }
        public void SetAudioSource(AudioSource source) { }
        public void SetVideoSource(VideoSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetVideoSize(int width, int height) { }
        public void SetVideoEncoder(VideoEncoder encoder) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetVideoEncodingBitRate(int bitRate) { }
        public void SetAudioEncodingBitRate(int bitRate) { }
        public void SetVideoFrameRate(int rate) { }
        public void SetOrientationHint(int degrees) { }
        public void SetPreviewDisplay(Android.Views.Surface surface) { }
        public void SetOutputFile(string path) => _outputFile = path;

        public void Prepare()
        {
            if (_outputFile == null)
                throw new Java.Lang.IllegalStateException("No output file");
            _prepared = true;
        }

        public void Start()
        {
            if (!_prepared)
                throw new Java.Lang.IllegalStateException("start called in an invalid state");
            File.WriteAllBytes(_outputFile, Mp4(0));
            _clock = Stopwatch.StartNew();
            Recording = _outputFile;
        }

        public void Stop()
        {
            if (_clock == null)
                throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            File.WriteAllBytes(_outputFile, Mp4((uint)_clock.ElapsedMilliseconds));
            _clock = null;
            if (Recording == _outputFile)
                Recording = null;
        }

        public void Reset()
        {
            _outputFile = null;
            _prepared = false;
            _clock = null;
        }

        /// <summary>
        /// Release only resets, so the recorder stays usable afterwards, unlike Android, where a
        /// released recorder cannot be used again.
        /// </summary>
        public void Release() => Reset();

        /// <summary>ftyp, then moov holding an mvhd box with a 1000 Hz time scale and the duration in ms.</summary>
        static byte[] Mp4(uint durationMs)
        {
            using var data = new MemoryStream();
            void U32(uint v) => data.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
            void Tag(string t) => data.Write(System.Text.Encoding.ASCII.GetBytes(t), 0, 4);

            U32(20); Tag("ftyp"); Tag("isom"); U32(0x200); Tag("isom");
            U32(8 + 108); Tag("moov");
            U32(108); Tag("mvhd");
            U32(0); U32(0); U32(0); U32(1000); U32(durationMs); U32(0x00010000);
            data.Write(new byte[] { 1, 0 }, 0, 2);
            data.Write(new byte[10], 0, 10);
            foreach (var m in new uint[] { 0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000 })
                U32(m);
            data.Write(new byte[24], 0, 24);
            U32(2);
            return data.ToArray();
        }
    }
}
