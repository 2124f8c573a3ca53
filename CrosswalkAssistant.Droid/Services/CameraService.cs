/*
 * Records video from one camera through the legacy android.hardware.Camera and MediaRecorder APIs,
 * while also acting as a Camera2 state callback that tracks the opened CameraDevice.
 * StartRecording opens and unlocks the legacy camera, SetupMediaRecorderOldStyle prepares the
 * recorder against an offscreen preview surface and a new output file, and StopRecording stops and
 * releases both. ReStartRecording chains stop and start so recording continues in the next
 * numbered file. CreateVideoOutputFile keeps the current file name in a field so that later files
 * can reuse its stem with an incremented counter. IsRecording gates TriggerFlash, which switches
 * the flashlight only while nothing is being recorded.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;

using Java.Lang;
using System.Linq;
using System.Text.RegularExpressions;
using CrosswalkAssistant.Media;
using Xamarin.Essentials;
using Exception = System.Exception;
using static Android.Views.View;
using Environment = Android.OS.Environment;
using File = System.IO.File;
using Math = System.Math;
using Size = Android.Util.Size;
using Surface = Android.Views.Surface;

namespace CrosswalkAssistant.Droid.Services
{
    public partial class CameraService : CameraDevice.StateCallback, ICameraService
    {

        /// <summary>
        /// Parsed with int.Parse in StartRecording to open the legacy camera, so it must hold a
        /// numeric camera id.
        /// </summary>
        private string _cameraId;
        private string _flashCameraId;
        private CameraDevice _cameraDevice;
        private SurfaceTexture _cameraPreviewSurfaceTexture;
        /// <summary>
        /// Surface over an offscreen SurfaceTexture, handed to MediaRecorder as its preview display
        /// so recording needs no visible view.
        /// </summary>
        private Surface _cameraPreviewSurface;
        private MediaRecorder _recorder;
        private Size _optimalPreviewSize;
        private DisplayRotation _recordingWithRotation;
        /// <summary>
        /// Name of the file currently being written; CreateVideoOutputFile derives the next file's
        /// name from it.
        /// </summary>
        private string _startedRecordingFileName;
        private Camera _oldCamera;
        private Camera.Parameters _oldCameraParams;
        private Camera _flashCamera;
        private Camera.Parameters _flashCameraParams;
        private string _flashModeOn;
        private string _flashModeOff;
        /// <summary>
        /// Group 1 is everything up to and including the hyphen before the final digits, group 2 is
        /// the counter; "clip-7.mp4" gives "clip-" and "7".
        /// </summary>
        readonly Regex _reFileNameCounter = new Regex(@"^(.+-)(\d+)\.mp4$", RegexOptions.IgnoreCase);

        public CameraManager CameraManager { get; set; }
        public string VideoOutputDirectory { get; set; }
        public CameraDevice Camera { get; set; }
        public bool IsRecording { get; private set; }
        public bool IsFlashSupported { get; private set; }

        /// <summary>
        /// The preview surface is built before InitCameraIdAndOutputSizes runs, so it exists for
        /// any later recorder setup.
        /// </summary>
        public CameraService(LensFacing requestedForRecordingCameraFacing)
        {
            CameraManager = (CameraManager)Application.Context.GetSystemService(Context.CameraService);
            _cameraPreviewSurfaceTexture = new SurfaceTexture(0);
            _cameraPreviewSurface = new Surface(_cameraPreviewSurfaceTexture);
            InitCameraIdAndOutputSizes(requestedForRecordingCameraFacing);
        }


        /// <summary>
        /// Closes and clears the tracked device and resets the recorder to its idle state so it can
        /// be configured again.
        /// </summary>
        public override void OnDisconnected(CameraDevice camera)
        {
            Camera?.Close();
            Camera = null;
            _recorder?.Reset();
        }

        public override void OnError(CameraDevice camera, CameraError error)
        {
            Log.Error("CameraService", error.ToString());
            camera.Close();
            _recorder?.Reset();
        }

        public override void OnOpened(CameraDevice camera)
        {
            Camera = camera;
        }

        /// <summary>
        /// StopRecording does nothing unless IsRecording is set, so a close without an active
        /// recording has no effect.
        /// </summary>
        public override void OnClosed(CameraDevice camera)
        {
            StopRecording();
        }

        /// <summary>
        /// Leaves _recorder prepared on success and null on any failure; StartRecording relies on
        /// that null to detect an error.
        /// </summary>
        private void SetupMediaRecorderOldStyle(Camera camera1, bool writeSubsequentFile = false, DisplayRotation rotation = DisplayRotation.Unknown)
        {
            string outputFile = CreateVideoOutputFile(writeSubsequentFile);
            try
            {
                // An existing recorder is reset and reused rather than replaced.
                if (_recorder == null)
                {
                    _recorder = new MediaRecorder();
                }else{
                    _recorder.Reset();
                }

                _recorder.SetCamera(camera1);

                // MediaRecorder needs sources set before the output format, and the format before
                // the size, encoders and output file; reordering these calls makes them throw.
                _recorder.SetAudioSource(AudioSource.Camcorder);
                _recorder.SetVideoSource(VideoSource.Camera);

                // The 1080p profile supplies the frame size and frame rate; the size is overridden
                // below when an optimal preview size is known.
                var profile = CamcorderProfile.Get(CamcorderQuality.Q1080p);

                _recorder.SetOutputFormat(OutputFormat.Mpeg4);

                _recorder.SetVideoSize(profile.VideoFrameWidth, profile.VideoFrameHeight);
                _recorder.SetVideoEncoder(VideoEncoder.Default);
                _recorder.SetAudioEncoder(AudioEncoder.Default);
                // Fixed bit rates: 3145728 is 3 × 1024 × 1024 bits per second for video and 98304
                // is 96 × 1024 for audio.
                _recorder.SetVideoEncodingBitRate(3145728);
                _recorder.SetAudioEncodingBitRate(98304);
                _recorder.SetVideoFrameRate(profile.VideoFrameRate);
                _recorder.SetOutputFile(outputFile);

                // Rotation90 maps to a hint of 0 and Rotation270 to 180; every other rotation
                // leaves the hint unset.
                switch (rotation)
                {
                    case DisplayRotation.Rotation90:
                        _recorder.SetOrientationHint(0);
                        break;
                    case DisplayRotation.Rotation270:
                        _recorder.SetOrientationHint(180);
                        break;
                }

                _recorder.SetPreviewDisplay(_cameraPreviewSurface);

                // Replaces the profile's 1080p size with the preview size chosen for this device.
                if (_optimalPreviewSize != null)
                {
                    _recorder.SetVideoSize(_optimalPreviewSize.Width, _optimalPreviewSize.Height);
                }

                _recorder.Prepare();
            }
            catch (CameraAccessException e)
            {
                Log.Error(nameof(CameraService), e.Message);
                _recorder?.Release();
                _recorder = null;
                return;
            }
            catch (IllegalStateException e)
            {
                Log.Error(nameof(CameraService), e.Message ?? e.HResult.ToString());
                _recorder?.Release();
                _recorder = null;
                return;
            }
            catch (IOException e)
            {
                Log.Error(nameof(CameraService), e.Message);
                _recorder?.Release();
                _recorder = null;
                return;
            }
            catch (Exception e)
            {
                Log.Error(nameof(CameraService), e.Message);
                _recorder?.Release();
                _recorder = null;
                return;
            }
        }

        /// <summary>
        /// Returns the full path for the next recording and updates _startedRecordingFileName as a
        /// side effect.
        /// </summary>
        private string CreateVideoOutputFile(bool writeSubsequentFile = false)
        {
            DirectoryInfo path = GetRecordsDirectory();

            if (!writeSubsequentFile)
            {
                // A new recording starts at counter 1 with a local-time stamp as its stem.
                _startedRecordingFileName = $"{DateTime.Now:yyyy_MM_dd-HH_mm_ss}" + "-1.mp4";
            }
            else
            {
                Match m = _reFileNameCounter.Match(_startedRecordingFileName);
                if (m.Success && m.Groups.Count > 2 && int.TryParse(m.Groups[2].Value, out int counter))
                {
                    // Rewrites only the counter, so "clip-7.mp4" becomes "clip-8.mp4"; the pattern
                    // is anchored, so the one match covers the whole name.
                    _startedRecordingFileName = _reFileNameCounter.Replace(_startedRecordingFileName, 
                        $"{m.Groups[1].Value}{++counter}.mp4", 1);
                }
                else
                {
                    // When the stored name has no counter, a fresh name starts again at 1.
                    _startedRecordingFileName = $"{DateTime.Now:s}" + "-1.mp4";
                }
            }

            var filePath = path.FullName + "/" + _startedRecordingFileName;

            // Removes any file already at this path so the recorder writes to an empty file.
            if (File.Exists(filePath)) File.Delete(filePath);
            return filePath;
        }

        /// <summary>
        /// Uses the app's external DCIM folder, or the app data directory when that is unavailable,
        /// creates a CrosswalkAssistant subfolder if needed and stores its path in
        /// VideoOutputDirectory.
        /// </summary>
        public DirectoryInfo GetRecordsDirectory()
        {
            var rootPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDcim)?.AbsolutePath;
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                rootPath = FileSystem.AppDataDirectory;
            }

            var path = new DirectoryInfo(System.IO.Path.Combine(rootPath, "CrosswalkAssistant"));
            if (!path.Exists)
            {
                path.Create();
            }

            VideoOutputDirectory = path.FullName;
            return path;
        }

        /// <summary>
        /// no camera2 api for flash turning on/off,
        /// just using batching methods for flash on/off
        /// </summary>
        public void TriggerFlash(bool on)
        {
            // Does nothing while recording; the returned tasks are not awaited, so the method
            // returns before the flashlight changes.
            if (!IsRecording)
            {
                if (on)
                {
                    Flashlight.TurnOnAsync();
                }
                else
                {
                    Flashlight.TurnOffAsync();
                }
            }
        }
        
        /// <summary>
        /// Chooses the size with the height closest to h among sizes whose aspect ratio is within
        /// 0.2 of w/h. For 1920×1080 it skips 1440×1080 (ratio difference 0.44) and prefers
        /// 1920×1080 (height difference 0) over 1280×720 (difference 360). Ties keep the earlier
        /// size. If no size matches the ratio, the second pass ignores the ratio. Null or empty
        /// input returns null.
        /// </summary>
        private Size GetOptimalPreviewSize(Size[] sizes, int w, int h)
        {
            if (sizes == null) sizes = new Size[]{};
            const double aspectTolerance = 0.2;
            double targetRatio = (double)w / h;
            Size bestSize = null;
            double minDifference = double.MaxValue;
            var targetHeight = h;

            foreach (var size in sizes)
            {
                double ratio = (double)size.Width / size.Height;
                if (Math.Abs(ratio - targetRatio) > aspectTolerance) continue;

                if (Math.Abs(size.Height - targetHeight) < minDifference)
                {
                    bestSize = size;
                    minDifference = Math.Abs(size.Height - targetHeight);
                }
            }

            if (bestSize == null)
            {
                minDifference = double.MaxValue;
                foreach (var size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDifference)
                    {
                        bestSize = size;
                        minDifference = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return bestSize;
        }

        /// <summary>
        /// for camera2 api will be required to recreate CameraCaptureSession
        /// </summary>
        public void StopRecording()
        {
            try
            {
                // Everything below runs only for an active recording, so calling this twice is
                // harmless.
                if (IsRecording)
                {
                    // Stop has to come before Reset and Release; the camera is then reconnected so
                    // this process can release it. Stop throws when nothing was recorded yet, and
                    // the recorder and the camera are released all the same.
                    try
                    {
                        _recorder?.Stop();
                    }
                    finally
                    {
                        IsRecording = false;
                        _recorder?.Reset();
                        _recorder?.Release();
                        _recorder = null;
                        _oldCamera.Reconnect();
                        _oldCamera.StopPreview();
                        _oldCamera.Release();
                    }
                }
            }
            catch (Java.Lang.Exception e)
            {
                e.PrintStackTrace();
            }
            catch (Exception e)
            {
                Log.Error(nameof(CameraService), e.Message);
            }
        }

        /// <summary>
        /// for camera2 api will be required to recreate CameraCaptureSession
        /// </summary>
        public void StartRecording(bool writeSubsequentFile = false, DisplayRotation rotation = DisplayRotation.Unknown)
        {
            try
            {
                // Opens the legacy camera anew on every start; StopRecording releases it again.
                _oldCamera = Android.Hardware.Camera.Open(int.Parse(_cameraId));
                _oldCameraParams = _oldCamera.GetParameters();
                _oldCamera.StopPreview();
                // MediaRecorder can only take the legacy camera after it has been unlocked from
                // this process, so preview is stopped and the camera unlocked first.
                _oldCamera.Unlock();

                SetupMediaRecorderOldStyle(_oldCamera, writeSubsequentFile, rotation);
                if (_recorder == null)
                    throw new IllegalStateException("MediaRecorder could not be prepared");
                _recorder.Start();
                // Set only after Start succeeds, so a failed start leaves IsRecording false and
                // StopRecording skips cleanup.
                IsRecording = true;
                _recordingWithRotation = rotation;
            }
            catch (Exception e)
            {
                Log.Error(nameof(CameraService), e.Message);
                // Frees the legacy camera opened above so a later StartRecording can open it
                // again.
                _oldCamera?.Release();
                return;
            }
        }

        private void InitFlashModes()
        {
            // Takes the first supported mode named "torch" or "on" in the order the camera lists
            // them, and "off" for switching off; either stays null when the camera lists no such
            // mode.
            if (_flashCameraParams != null && _flashCamera != null)
            {
                _flashModeOn = _flashCameraParams.SupportedFlashModes.FirstOrDefault(mode => mode == "torch" || mode == "on");
                _flashModeOff = _flashCameraParams.SupportedFlashModes.FirstOrDefault(mode => mode == "off");
            }
        }
        
        /// <summary>
        /// for camera2 api will be required to recreate CameraCaptureSession
        /// </summary>
        public void ReStartRecording(DisplayRotation rotation = DisplayRotation.Unknown)
        {
            // Passing true makes the new file continue the counter, so "clip-1.mp4" is followed by
            // "clip-2.mp4".
            if (IsRecording)
            {
                StopRecording();
                StartRecording(true, rotation);
            }
        }

        /// <summary>
        /// Disposes each held wrapper without calling StopRecording or Release on the camera or
        /// recorder.
        /// </summary>
        public void Dispose()
        {
            _oldCamera?.Dispose();
            _flashCamera?.Dispose();
            _cameraDevice?.Dispose();
            _cameraPreviewSurfaceTexture?.Dispose();
            _cameraPreviewSurface?.Dispose();
            _recorder?.Dispose();
            CameraManager?.Dispose();
        }
    }
}
