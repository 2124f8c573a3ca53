/*
 * Contract for raising the volume to maximum and restoring it.
 */
namespace CrosswalkAssistant.Services
{
    public interface IVolumeService
    {
        void SetVolumeToMaxLevel();
        void RevertVolumeLevel();
    }
}
