/*
 * Lets shared code ask the platform to announce a text.
 */
namespace CrosswalkAssistant.Services
{
    public interface IAccessibilityManager
    {
        void AnnounceAccessibility(string text);
    }
}
