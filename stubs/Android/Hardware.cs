// Stand-in for Android.Hardware and Android.Hardware.Camera2: one back camera (id "0") with a flash, its
// characteristics and recorder output sizes, and the legacy camera that the recorder takes over.
using System;
using System.Collections.Generic;
using Android.Hardware.Camera2.Params;
using Android.Util;

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        /// <summary>
        /// Id 0 opens again every time, even while already open, unlike Android, which refuses to
        /// open a camera that is in use.
        /// </summary>
        public static Camera Open(int cameraId)
        {
            if (cameraId != 0)
                throw new Java.Lang.Exception($"Fail to connect to camera service: no camera {cameraId}");
            return new Camera();
        }

        public Parameters GetParameters() => new Parameters();

        public void StopPreview()
        {
        }

        public void Unlock()
        {
        }

        public void Reconnect()
        {
        }

        public void Release()
        {
        }

        public class Parameters : Java.Lang.Object
        {
            public IList<string> SupportedFlashModes { get; } = new List<string> { "off", "torch" };
        }
    }
}

namespace Android.Hardware.Camera2
{
    public enum LensFacing
    {
        Front = 0,
        Back = 1,
        External = 2
    }

    public enum CameraError
    {
        CameraInUse = 1,
        MaxCamerasInUse = 2,
        CameraDisabled = 3,
        CameraDevice = 4,
        CameraService = 5
    }

    public class CameraAccessException : Java.Lang.Exception
    {
        public CameraAccessException(string message) : base(message)
        {
        }
    }

    public abstract class CameraDevice : Java.Lang.Object
    {
        public abstract void Close();

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);

            public virtual void OnClosed(CameraDevice camera)
            {
            }
        }
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new Key("android.lens.facing");
        public static readonly Key FlashInfoAvailable = new Key("android.flash.info.available");
        public static readonly Key ScalerStreamConfigurationMap = new Key("android.scaler.streamConfigurationMap");

        readonly Dictionary<Key, Java.Lang.Object> _values;

        internal CameraCharacteristics(Dictionary<Key, Java.Lang.Object> values) => _values = values;

        public Java.Lang.Object Get(Key key) => _values.TryGetValue(key, out var value) ? value : null;

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) => Name = name;

            public string Name { get; }
        }
    }

    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList() => new[] { "0" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            // An unknown id throws System.ArgumentException here, whereas Xamarin.Android surfaces
            // Android's error as Java.Lang.IllegalArgumentException.
            if (cameraId != "0")
                throw new ArgumentException($"no camera {cameraId}");
            return new CameraCharacteristics(new Dictionary<CameraCharacteristics.Key, Java.Lang.Object>
            {
                { CameraCharacteristics.LensFacing, new Java.Lang.Integer((int)Camera2.LensFacing.Back) },
                { CameraCharacteristics.FlashInfoAvailable, new Java.Lang.Boolean(true) },
                { CameraCharacteristics.ScalerStreamConfigurationMap, new StreamConfigurationMap() }
            });
        }
    }
}

namespace Android.Hardware.Camera2.Params
{
    public class StreamConfigurationMap : Java.Lang.Object
    {
        /// <summary>
        /// The class argument is ignored, so every class gets the same four sizes; Android answers
        /// per device and per class.
        /// </summary>
        public Size[] GetOutputSizes(Java.Lang.Class klass) =>
            new[] { new Size(3840, 2160), new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
    }
}
