/*
 * Image service contract; it declares no members.
 */
namespace CrosswalkAssistant.Media
{
    public interface IImageService
    {
    }
}
