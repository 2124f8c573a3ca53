/*
 * Extension methods for a Xamarin.Forms StreamImageSource that open the stream its delegate
 * supplies and either return it as is or copy it into a byte array. Both return null when the
 * source has no stream delegate.
 */
namespace CrosswalkAssistant.Extensions
{
    using System.Threading.Tasks;
    using System.Threading;
    using System.IO;
    using Xamarin.Forms;

    public static class ImageSourceExtensions
    {
        public static async Task<Stream> GetStreamAsync(this StreamImageSource imageSource, CancellationToken cancellationToken = default)
        {
            if (imageSource.Stream != null)     
                return await imageSource.Stream(cancellationToken);
            return null;
        }

        public static async Task<byte[]> GetBytesAsync(this StreamImageSource imageSource, CancellationToken cancellationToken = default)
        {

            if (imageSource.Stream != null)
            {
                // The stream is disposed when the block exits. The array is sized from
                // stream.Length, so the stream must report its length.
                using var stream = await imageSource.Stream(cancellationToken);
                byte[] bytes = new byte[stream.Length];
                _ = await stream.ReadAsync(bytes, 0, bytes.Length, cancellationToken);
                return bytes;
            }

            return null;
        }
    }
}
