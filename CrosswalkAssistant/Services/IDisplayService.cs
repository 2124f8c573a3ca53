/*
 * Contract for raising screen brightness fully and restoring it.
 */
namespace CrosswalkAssistant.Services
{
    public interface IDisplayService
    {
        void SetBrightnessToMaxLevel();
        void RevertBrightnessLevel();
    }
}
