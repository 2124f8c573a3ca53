// Stand-in for Plugin.MediaManager: media items read from MP4 files (the duration from their mvhd box) and a
// player that keeps what it plays; the phone has no screen decoder, so the video view shows the file by name.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace MediaManager.Library
{
    public interface IMediaItem
    {
        string FileName { get; }
        TimeSpan Duration { get; }
    }

    public class MediaItem : IMediaItem
    {
        public string FileName { get; set; }
        public TimeSpan Duration { get; set; }
    }
}

namespace MediaManager.Video
{
    public enum VideoAspectMode
    {
        None,
        AspectFit,
        AspectFill
    }
}

namespace MediaManager.Media
{
    using MediaManager.Library;

    public interface IMediaExtractor
    {
        Task<IMediaItem> CreateMediaItem(FileInfo file);
        Task<object> GetVideoFrame(IMediaItem mediaItem, TimeSpan timeFromStart);
    }

    public class Mp4Extractor : IMediaExtractor
    {
        public Task<IMediaItem> CreateMediaItem(FileInfo file)
        {
            using var stream = file.OpenRead();
            var duration = FindMovieDuration(new BinaryReader(stream), stream.Length)
                           ?? throw new InvalidDataException($"{file.Name} has no movie header");
            return Task.FromResult<IMediaItem>(new MediaItem { FileName = file.FullName, Duration = duration });
        }

        /// <summary>
        /// Always throws here, unlike the library, which returns a frame image.
        /// </summary>
        public Task<object> GetVideoFrame(IMediaItem mediaItem, TimeSpan timeFromStart) =>
            throw new NotSupportedException("The phone stand-in decodes no video frames.");

        /// <summary>Walks the MP4 boxes down to moov/mvhd and returns its duration over its time scale.</summary>
        static TimeSpan? FindMovieDuration(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 8 <= end)
            {
                var start = reader.BaseStream.Position;
                long size = ReadUInt32(reader);
                var type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1)
                    size = (long)ReadUInt64(reader);
                else if (size == 0)
                    size = end - start;
                if (size < 8 || start + size > end)
                    return null;

                if (type == "moov")
                    return FindMovieDuration(reader, start + size);
                if (type == "mvhd")
                {
                    var version = reader.ReadByte();
                    reader.ReadBytes(3);
                    reader.ReadBytes(version == 1 ? 16 : 8);
                    var timeScale = ReadUInt32(reader);
                    var duration = version == 1 ? ReadUInt64(reader) : ReadUInt32(reader);
                    return timeScale == 0 ? (TimeSpan?)null : TimeSpan.FromMilliseconds(duration * 1000.0 / timeScale);
                }

                reader.BaseStream.Position = start + size;
            }

            return null;
        }

        static uint ReadUInt32(BinaryReader reader)
        {
            var b = reader.ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        static ulong ReadUInt64(BinaryReader reader) => (ulong)ReadUInt32(reader) << 32 | ReadUInt32(reader);
    }
}

namespace MediaManager.Player
{
    using MediaManager.Video;

    public interface IMediaPlayer
    {
        VideoAspectMode VideoAspect { get; set; }
        bool AutoAttachVideoView { get; set; }
        bool ShowPlaybackControls { get; set; }
        Task Stop();
    }
}

namespace MediaManager
{
    using MediaManager.Library;
    using MediaManager.Media;
    using MediaManager.Player;
    using MediaManager.Video;

    public interface IMediaManager
    {
        IMediaExtractor Extractor { get; }
        IMediaPlayer MediaPlayer { get; }
        Task<IMediaItem> Play(FileInfo file);
    }

    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new PhoneMediaManager();
    }

    public class PhoneMediaManager : IMediaManager, IMediaPlayer
    {
        public IMediaExtractor Extractor { get; } = new Mp4Extractor();
        public IMediaPlayer MediaPlayer => this;
        public VideoAspectMode VideoAspect { get; set; }
        public bool AutoAttachVideoView { get; set; }
        public bool ShowPlaybackControls { get; set; }

        /// <summary>The file being played, null when stopped.</summary>
        public FileInfo Playing { get; private set; }

        /// <summary>
        /// Only records the file and reads its duration. Nothing is decoded or played, unlike the
        /// library's player.
        /// </summary>
        public Task<IMediaItem> Play(FileInfo file)
        {
            Playing = file;
            return Extractor.CreateMediaItem(file);
        }

        public Task Stop()
        {
            Playing = null;
            return Task.CompletedTask;
        }
    }
}

namespace MediaManager.Forms
{
    using Xamarin.Forms;

    /// <summary>
    /// Renders no video, unlike the library's view.
    /// </summary>
    public class VideoView : View
    {
        public static readonly BindableProperty VideoPlaceholderProperty =
            BindableProperty.Create(nameof(VideoPlaceholder), typeof(ImageSource), typeof(VideoView));

        public ImageSource VideoPlaceholder
        {
            get => (ImageSource)GetValue(VideoPlaceholderProperty);
            set => SetValue(VideoPlaceholderProperty, value);
        }
    }

    public static class ImageExtensions
    {
        /// <summary>
        /// Passes through only what is already an ImageSource and gives null for anything else,
        /// such as a platform bitmap, which the library converts.
        /// </summary>
        public static ImageSource ToImageSource(this object image) => image as ImageSource;
    }
}
