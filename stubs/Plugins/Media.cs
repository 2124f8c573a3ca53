// Stand-in for Xam.Plugin.Media: the phone has a camera that takes videos.
namespace Plugin.Media
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakeVideoSupported { get; }
    }

    public static class CrossMedia
    {
        class PhoneMedia : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsTakeVideoSupported => true;
        }

        public static IMedia Current { get; } = new PhoneMedia();
    }
}
