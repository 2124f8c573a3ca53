/*
 * Camera contract for shared code: records folder and flash switching.
 */
using System.IO;

namespace CrosswalkAssistant.Media
{
    public interface ICameraService
    {
        DirectoryInfo GetRecordsDirectory();
        void TriggerFlash(bool on);
    }
}
