/*
 * Finds the first camera whose lens faces the requested way and stores its id, a recorder output
 * size chosen against the 1080p camcorder profile, and whether it has a flash. Later cameras are
 * not checked, and if none matches, the fields keep their previous values.
 */
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;

namespace CrosswalkAssistant.Droid.Services
{
    public partial class CameraService
    {
        /// <summary>
        /// Picks the camera with the requested facing, the recorder output size closest to the 1080p profile, and
        /// whether that camera has a flash.
        /// </summary>
        private void InitCameraIdAndOutputSizes(LensFacing requestedFacing)
        {
            foreach (var cameraId in CameraManager.GetCameraIdList())
            {
                var characteristics = CameraManager.GetCameraCharacteristics(cameraId);
                // A camera that reports no facing gives null here, which never equals the request,
                // so it is skipped.
                if ((characteristics.Get(CameraCharacteristics.LensFacing) as Java.Lang.Integer)?.IntValue() != (int)requestedFacing)
                    continue;

                _cameraId = cameraId;
                var map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
                var profile = CamcorderProfile.Get(CamcorderQuality.Q1080p);
                _optimalPreviewSize = GetOptimalPreviewSize(map?.GetOutputSizes(Java.Lang.Class.FromType(typeof(MediaRecorder))),
                    profile.VideoFrameWidth, profile.VideoFrameHeight);
                // A missing flash entry counts as no flash.
                IsFlashSupported = (characteristics.Get(CameraCharacteristics.FlashInfoAvailable) as Java.Lang.Boolean)?.BooleanValue() == true;
                return;
            }
        }
    }
}
